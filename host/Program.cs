// Host example: does the mod loader's and the game's part, and no more. It loads the plugins as BepInEx
// would (a GameObject each, the plugin component added), with BepInEx's config folder set from the
// command line, then reads commands from standard input, one a line, and steps frames.
using System;
using System.IO;
using System.Linq;
using Photon.Pun;
using UnityEngine;

string configFolder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "config");
Directory.CreateDirectory(configFolder);
BepInEx.Paths.ConfigPath = configFolder;

new GameObject("PlayerCounterMod").AddComponent<PlayerCounterMod>();
Step(1);

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0 || words[0].StartsWith("#")) continue;
    switch (words[0].ToLowerInvariant())
    {
        case "wait":
            Step(words.Length > 1 && int.TryParse(words[1], out int frames) ? frames : 1);
            break;
        case "room":
            PhotonNetwork.SetRoom(words.Length > 1 && int.TryParse(words[1], out int players) ? players : 1);
            Step(1);
            break;
        case "leave":
            PhotonNetwork.SetRoom(0);
            Step(1);
            break;
        default:
            Console.WriteLine($"Unknown command: {line.Trim()}");
            continue;
    }
    string counter = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().FirstOrDefault(t => t.name == "PlayerCounter")?.text ?? "(no counter yet)";
    Console.WriteLine($"> {line.Trim()} | counter: {counter}");
}

static void Step(int frames)
{
    for (int i = 0; i < frames; i++) Stubs.Engine.Frame();
}
