/*
 * Tests build a PlayerCounterMod on stubbed engine and Photon state and check the text it shows.
 * LoadCounter points the config path at a fresh temp folder, optionally writes the config, sets
 * the room size, adds the component, runs frames and reads the one Text object. Parallel runs are
 * disabled because the engine stubs and config path are shared static state.
 */
using System.IO;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PlayerCounterModTests
{
    private static string LoadCounter(string config, int roomPlayers, int frames = 70)
    {
        // Reset clears objects left by earlier tests, so Single() finds only this mod's Text.
        Stubs.Engine.Reset();
        string folder = Directory.CreateTempSubdirectory().FullName;
        BepInEx.Paths.ConfigPath = folder;
        // A null config writes no file, covering the missing-file fallback.
        if (config != null) File.WriteAllText(Path.Combine(folder, "modmaker.MorePlayers.cfg"), config);
        PhotonNetwork.SetRoom(roomPlayers);
        new GameObject("PlayerCounterMod").AddComponent<PlayerCounterMod>();
        for (int i = 0; i < frames; i++) Stubs.Engine.Frame();
        return Object.FindObjectsOfType<UnityEngine.UI.Text>().Single().text;
    }

    [Fact]
    public void CounterShowsPlayersInRoomAgainstMaxPlayersFromConfig()
    {
        Assert.Equal("3/10 Players", LoadCounter("[General]\nMaxPlayers = 10\n", 3));
    }

    [Theory]
    [InlineData("MaxPlayers = many\n")]
    [InlineData("[General]\nOther = 4\n")]
    [InlineData(null)]
    public void MaxPlayersFallsBackToSixWhenUnparsableMissingOrNoFile(string config)
    {
        Assert.Equal("2/6 Players", LoadCounter(config, 2));
    }

    [Fact]
    public void CounterShowsNotInALobbyAfterLeavingTheRoom()
    {
        LoadCounter(null, 2);
        // The next frame must show that the room has been left.
        PhotonNetwork.SetRoom(0);
        Stubs.Engine.Frame();
        Assert.Equal("Not in a lobby", Object.FindObjectsOfType<UnityEngine.UI.Text>().Single().text);
    }

    [Fact]
    public void AnUnreadableConfigIsLoggedAsAReadError()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        string config = Path.Combine(folder, "modmaker.MorePlayers.cfg");
        File.WriteAllText(config, "MaxPlayers = 10\n");
        // FileShare.None keeps the file present but makes the mod's read fail.
        using (new FileStream(config, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
            BepInEx.Paths.ConfigPath = folder;
            string log = Game.Log(() => new GameObject("PlayerCounterMod").AddComponent<PlayerCounterMod>());
            Assert.Contains("Error reading modmaker.MorePlayers.cfg", log);
        }
    }
}
