// Test helper: starts DeathHeadHopper as the host example does (plugin on a GameObject, then a level),
// on a fresh engine, config folder and plugin state.
using System;
using System.IO;
using DeathHeadHopper.Managers;
using Photon.Pun;
using UnityEngine;

public static class Game
{
    public static string ConfigFile => Path.Combine(BepInEx.Paths.ConfigPath, "Pelbebex.DeathHeadHopper.cfg");

    public static void Start(string run = "Level", string config = null)
    {
        DeathHeadHopper.DeathHeadHopper.Instance?.Unpatch();
        Stubs.Engine.Reset();
        PhotonNetwork.SetRoom(0);
        DHHAssetManager.shopItems.Clear();
        DHHAbilityManager.abilities.Clear();
        REPOLib.Modules.Items.RegisteredItems.Clear();
        BepInEx.Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        if (config != null) File.WriteAllText(ConfigFile, config);
        new GameObject("DeathHeadHopper").AddComponent<DeathHeadHopper.DeathHeadHopper>();
        if (run != null) Level.Load(run);
    }

    /// <summary>Dies and lets the head settle on the floor.</summary>
    public static void Die()
    {
        Level.Event("die", null);
        Level.Step(60);
    }

    /// <summary>The log lines written while the action runs.</summary>
    public static string Log(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }
}
