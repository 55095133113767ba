// Host example: does the mod loader's and the game's part, and no more. It loads the plugins as BepInEx
// would (a GameObject each, the plugin component added), with BepInEx's config folder set from the
// command line, builds a level (Level.cs), then reads commands from standard input, one a line, and
// steps frames.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

string configFolder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "config");
Directory.CreateDirectory(configFolder);
BepInEx.Paths.ConfigPath = configFolder;

foreach (Type plugin in new[] { typeof(DeathHeadHopper.DeathHeadHopper), typeof(PlayerCounterMod) })
{
    var manager = new GameObject(plugin.Name);
    UnityEngine.Object.DontDestroyOnLoad(manager);
    manager.AddComponent(plugin);
}
Level.Load("Level");

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0 || words[0].StartsWith("#")) continue;
    if (words[0] == "wait")
        Level.Step(words.Length > 1 && int.TryParse(words[1], out int frames) ? frames : 1);
    else if (!Level.Event(words[0], words.ElementAtOrDefault(1)) && !Level.Press(words))
    {
        Console.WriteLine($"Unknown command: {line.Trim()}");
        continue;
    }
    string counter = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().FirstOrDefault(t => t.name == "PlayerCounter")?.text ?? "(no counter yet)";
    Console.WriteLine($"> {line.Trim()} | {Level.State()} | counter: {counter}");
}
