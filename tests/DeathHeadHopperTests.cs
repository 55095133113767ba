using System.IO;
using System.Linq;
using DeathHeadHopper.DeathHead;
using DeathHeadHopper.DeathHead.Handlers;
using DeathHeadHopper.Helpers;
using DeathHeadHopper.Managers;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Xunit;

public class DeathHeadHopperTests
{
    [Fact]
    public void PluginStartBindsConfigPatchesAndLoadsTheBundle()
    {
        Game.Start(run: null);
        string config = File.ReadAllText(Game.ConfigFile);
        Assert.Contains("FlashlightFlicker = True", config);
        Assert.Contains("AnchorMode = ExtractionPointsCompleted", config);
        Assert.Contains("ItemsAppearInShop = True", config);
        Assert.Contains(AccessTools.Method(typeof(GameDirector), "gameStateLoad"), Harmony.GetAllPatchedMethods());
        Assert.Equal(3, REPOLib.Modules.Items.RegisteredItems.Count);
        Assert.Equal(3, DHHAssetManager.shopItems.Count);
        Assert.Contains(DHHAbilityManager.abilities, a => a.name == "Charge");
        Assert.NotNull(DHHUIManager.abilityUIPrefab);
        Assert.NotNull(DHHShopManager.shopAtticShelvesPrefab);
    }

    [Fact]
    public void ConfigDropsOrphanedKeysAndMovesATrueAnchorOnAllStagesIntoAnchorModeAlways()
    {
        Game.Start(run: null, config: "[General]\nOldKey = 1\n[Host Client Config]\nAnchorOnAllStages = true\n");
        string config = File.ReadAllText(Game.ConfigFile);
        Assert.DoesNotContain("OldKey", config);
        Assert.DoesNotContain("AnchorOnAllStages", config);
        Assert.Equal(AnchorMode.Always, DHHConfigManager.anchorMode.Value);
        Game.Start(run: null, config: "AnchorOnAllStages = false\n");
        Assert.Equal(AnchorMode.ExtractionPointsCompleted, DHHConfigManager.anchorMode.Value);
    }

    [Fact]
    public void AMissingBundleIsLoggedAndThePluginGoesOn()
    {
        string bundle = Path.Combine(Path.GetDirectoryName(typeof(DHHAssetManager).Assembly.Location), "deathheadhopper");
        File.Move(bundle, bundle + ".away");
        try
        {
            string log = Game.Log(() => Game.Start(run: null));
            Assert.Contains("Failed to load asset bundle :(", log);
            Assert.Contains("has loaded!", log);
            Assert.Empty(DHHAssetManager.shopItems);
        }
        finally { File.Move(bundle + ".away", bundle); }
    }

    [Fact]
    public void LevelSetupPutsAControllerOnEveryHeadAndTheInputObjectInactiveOnce()
    {
        Game.Start();
        Assert.All(new[] { Level.player, Level.teammate }, p => Assert.NotNull(p.playerDeathHead.GetComponent<DeathHeadController>().jumpHandler));
        Assert.False(DHHFunc.DeathHeadHopperObj.activeSelf);
        Assert.NotNull(DHHStatsManager.instance);
        Assert.NotNull(DHHPunManager.instance);
        GameDirector.instance.gameStateStart();
        Assert.Single(Level.Head.GetComponents<DeathHeadController>());
    }

    [Fact]
    public void DeathTurnsDeathHeadPlayOnAndReviveTurnsItOff()
    {
        Game.Start();
        Assert.Contains("You died! Enabling DeathHeadHopper", Game.Log(Game.Die));
        Assert.True(DHHFunc.DeathHeadHopperObj.activeSelf);
        Level.Event("revive", null);
        Assert.False(DHHFunc.DeathHeadHopperObj.activeSelf);
    }

    [Fact]
    public void VersionCheckWarnsOfAnotherVersionOnEitherSide()
    {
        Game.Start();
        PhotonNetwork.SetRoom(2);
        var info = new PhotonMessageInfo { Sender = PhotonNetwork.PlayerList[1] };
        Assert.Contains("Player Player2 has a different version", Game.Log(() => DHHPunManager.instance.VersionCheckRPC("1.0.0", info)));
        Assert.DoesNotContain("different version", Game.Log(() => DHHPunManager.instance.VersionCheckRPC("2.1.7", info)));
        PhotonNetwork.IsMasterClient = false;
        Assert.Contains("Master client has a different version", Game.Log(() => DHHPunManager.instance.VersionCheckRPC("1.0.0", info)));
    }

    [Fact]
    public void TranspiledSpectateCameraStopsOnOnesOwnDeadHeadAndKeepsJumpAndHeightForIt()
    {
        Game.Start();
        Game.Die();
        var camera = SpectateCamera.instance;
        camera.player = Level.teammate;
        camera.PlayerSwitch();
        Assert.Same(Level.player, camera.player);
        camera.transform.position = new Vector3(0f, -2f, 0f);
        SemiFunc.down.Add(InputKey.Jump);
        camera.StateNormal();
        SemiFunc.down.Clear();
        Assert.Same(Level.player, camera.player);
        Assert.Equal(-2f, camera.transform.position.y);
    }

    [Fact]
    public void JumpKeyJumpsTheHeadUpAndAlongTheMovement()
    {
        Game.Start();
        Game.Die();
        Level.Press(new[] { "forward", "JUMP" });
        Assert.True(Level.Controller.rb.velocity.y > 1f);
        Assert.True(Level.Controller.rb.velocity.z > 1f);
    }

    [Fact]
    public void CrouchKeyHopsTheHeadStraightUp()
    {
        Game.Start();
        Game.Die();
        Level.Press(new[] { "CROUCH" });
        Assert.True(Level.Controller.rb.velocity.y > 1f);
        Assert.Equal(0f, Level.Controller.rb.velocity.z, 2);
    }
}
