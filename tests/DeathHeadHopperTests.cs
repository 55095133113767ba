/*
 * Runs the plugin end to end through the test helpers. Each test calls Game.Start, which loads the
 * plugin on a fresh engine and config folder and clears the managers' static collections left by
 * earlier tests, so it must come first. Most tests then kill the local player with Game.Die and
 * feed in level events, key presses and fixed steps through Level. They assert on the head's
 * handlers, the managers' state, the HUD or the captured log. Level.Step advances a given number
 * of steps, so the timing asserts depend on those counts.
 */
using System.IO;
using System.Linq;
using DeathHeadHopper.DeathHead;
using DeathHeadHopper.DeathHead.Handlers;
using DeathHeadHopper.Helpers;
using DeathHeadHopper.Managers;
using DeathHeadHopper.UI;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DeathHeadHopperTests
{
    [Fact]
    public void PluginStartBindsConfigPatchesAndLoadsTheBundle()
    {
        // With run null no level loads, so only the plugin's own start-up runs: binding config
        // defaults, patching and loading the bundle.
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
        // This config holds an unknown key and the old AnchorOnAllStages setting. After start-up
        // both are gone from the file, and the old true has become AnchorMode.Always.
        Game.Start(run: null, config: "[General]\nOldKey = 1\n[Host Client Config]\nAnchorOnAllStages = true\n");
        string config = File.ReadAllText(Game.ConfigFile);
        Assert.DoesNotContain("OldKey", config);
        Assert.DoesNotContain("AnchorOnAllStages", config);
        Assert.Equal(AnchorMode.Always, DHHConfigManager.anchorMode.Value);
        // A false value, or the key outside any section, leaves the default
        // ExtractionPointsCompleted.
        Game.Start(run: null, config: "AnchorOnAllStages = false\n");
        Assert.Equal(AnchorMode.ExtractionPointsCompleted, DHHConfigManager.anchorMode.Value);
    }

    [Fact]
    public void AMissingBundleIsLoggedAndThePluginGoesOn()
    {
        string bundle = Path.Combine(Path.GetDirectoryName(typeof(DHHAssetManager).Assembly.Location), "deathheadhopper");
        // The bundle is moved aside and put back in the finally block, so later tests still find
        // it even if an assert here fails.
        File.Move(bundle, bundle + ".away");
        try
        {
            string log = Game.Log(() => Game.Start(run: null));
            // Both lines must appear: the failure is logged, and start-up still reaches its loaded
            // message with no shop items.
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
        // Running the game-state start a second time must not add a second controller to the head.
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
        // SetRoom(2) makes a two-player room where the local player is master. PlayerList[1] is
        // the second player, shown as Player2 in the log.
        PhotonNetwork.SetRoom(2);
        var info = new PhotonMessageInfo { Sender = PhotonNetwork.PlayerList[1] };
        Assert.Contains("Player Player2 has a different version", Game.Log(() => DHHPunManager.instance.VersionCheckRPC("1.0.0", info)));
        // A sender reporting 2.1.7 draws no warning, so the test treats that as the matching
        // version.
        Assert.DoesNotContain("different version", Game.Log(() => DHHPunManager.instance.VersionCheckRPC("2.1.7", info)));
        // Off the master client, the same mismatch is reported as the master's version instead.
        PhotonNetwork.IsMasterClient = false;
        Assert.Contains("Master client has a different version", Game.Log(() => DHHPunManager.instance.VersionCheckRPC("1.0.0", info)));
    }

    [Fact]
    public void TranspiledSpectateCameraStopsOnOnesOwnDeadHeadAndKeepsJumpAndHeightForIt()
    {
        Game.Start();
        Game.Die();
        var camera = SpectateCamera.instance;
        // Switching the camera away to the teammate puts it back on the local player, whose dead
        // head it follows.
        camera.player = Level.teammate;
        camera.PlayerSwitch();
        Assert.Same(Level.player, camera.player);
        // With the camera at y -2 and Jump held, StateNormal must neither switch player nor move
        // the camera's height.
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
        // Forward plus JUMP gives the head a velocity above 1 both upward and along z, the forward
        // axis.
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
        // A crouch hop goes straight up: the forward speed stays 0 to two decimals.
        Assert.Equal(0f, Level.Controller.rb.velocity.z, 2);
    }

    [Fact]
    public void JumpIsBufferedBrieflyAndJumpAndHopHoldEachOtherOff()
    {
        Game.Start();
        Game.Die();
        DeathHeadController head = Level.Controller;
        head.rb.mass = 1000f;
        int jumps = 0, hops = 0;
        head.m_HeadJumpEvent.AddListener(() => jumps++);
        head.m_HeadHopEvent.AddListener(() => hops++);
        // The first jump fires within one step, so jumps becomes 1.
        head.jumpHandler.JumpHead(Vector3.forward);
        Level.Step(1);
        // A hop and a jump asked for right after the first jump: 50 steps later neither has fired.
        head.hopHandler.HopRealign(Vector3.forward, Vector3.zero);
        head.jumpHandler.JumpHead(Vector3.forward);
        Level.Step(50);
        Assert.Equal((1, 0), (jumps, hops));
        // This time the hop fires within 20 steps, and the jump asked for with it is held off.
        head.hopHandler.HopRealign(Vector3.forward, Vector3.zero);
        head.jumpHandler.JumpHead(Vector3.forward);
        Level.Step(20);
        Assert.Equal((1, 1), (jumps, hops));
        // 34 steps after it was asked for, the held jump still has not fired. Its buffer ran out
        // rather than firing late.
        Level.Step(14);
        Assert.Equal(1, jumps);
        // A fresh jump after the hop fires within one step.
        head.jumpHandler.JumpHead(Vector3.forward);
        Level.Step(1);
        Assert.Equal(2, jumps);
    }

    /// <summary>
    /// Helper that sets the enemy's weight class, applies the charge upgrade and dies. It then
    /// presses slot 1, checks the windup has begun and runs 150 steps so the charge plays out.
    /// </summary>
    private static ChargeHandler ChargeAtTheEnemy(EnemyType type = EnemyType.Medium)
    {
        Level.enemy.Type = type;
        Level.Event("upgrade", "charge");
        Game.Die();
        Level.Press(new[] { "INVENTORY1" });
        Assert.Equal(ChargeHandler.ChargeState.Windup, Level.Controller.chargeHandler.State);
        Level.Step(150);
        return Level.Controller.chargeHandler;
    }

    [Fact]
    public void ChargeWindsUpLaunchesSpendsEnergyStartsTheCooldownStunsTheEnemyAndCanBeUsedAgain()
    {
        Game.Start();
        ChargeHandler charge = ChargeAtTheEnemy();
        // Energy starts at 100 and charge level 1 costs 40, leaving 60. At least one cooldown
        // image is no longer fully filled.
        Assert.Equal(60f, Level.Controller.abilityEnergyHandler.Energy);
        Assert.Contains(Object.FindObjectsOfType<AbilityCooldown>(), c => c.GetComponent<Image>().fillAmount < 1f);
        // A medium enemy is stunned for 6. The heavier classes in the theory below get 4.5 and 3,
        // each class 1.5 less.
        Assert.Equal(6f, Level.enemy.StateStunned.stunTimer);
        Assert.Equal(ChargeHandler.ChargeState.None, charge.State);
        // After 400 steps a second charge runs and spends 40 more, taking energy from 60 to 20.
        Level.Step(400);
        Level.Press(new[] { "INVENTORY1" });
        Level.Step(650);
        Assert.Equal(ChargeHandler.ChargeState.None, charge.State);
        Assert.Equal(20f, Level.Controller.abilityEnergyHandler.Energy);
    }

    [Theory]
    [InlineData(EnemyType.Heavy, 4.5f)]
    [InlineData(EnemyType.VeryHeavy, 3f)]
    public void HeavierEnemiesAreStunnedShorter(EnemyType type, float stun)
    {
        Game.Start();
        ChargeAtTheEnemy(type);
        Assert.Equal(stun, Level.enemy.StateStunned.stunTimer);
    }

    [Fact]
    public void ChargeIsRefusedAtLevelZeroOrWithoutEnergy()
    {
        Game.Start();
        Game.Die();
        ChargeHandler charge = Level.Controller.chargeHandler;
        // Before any upgrade the charge level is zero, so the windup is refused and the state
        // stays None.
        charge.ChargeWindup(Vector3.forward);
        Assert.Equal(ChargeHandler.ChargeState.None, charge.State);
        Level.Event("upgrade", "charge");
        // Taking 70 from 100 leaves 30, which is under the 40 that level 1 costs, so the windup is
        // refused again.
        Level.Controller.abilityEnergyHandler.DecreaseEnergy(70f);
        charge.ChargeWindup(Vector3.forward);
        Assert.Equal(ChargeHandler.ChargeState.None, charge.State);
    }

    [Fact]
    public void JumpCancelsTheWindupButNotTheCharge()
    {
        Game.Start();
        Level.enemy.gameObject.SetActive(false);
        Level.Event("upgrade", "charge");
        Game.Die();
        ChargeHandler charge = Level.Controller.chargeHandler;
        Level.Press(new[] { "INVENTORY1" });
        // A jump during the windup drops the state back to None.
        Level.Press(new[] { "JUMP" });
        Assert.Equal(ChargeHandler.ChargeState.None, charge.State);
        Level.Press(new[] { "INVENTORY1" });
        Level.Step(150);
        // Once the charge has launched, CancelCharge leaves the state at Charging.
        charge.CancelCharge();
        Assert.Equal(ChargeHandler.ChargeState.Charging, charge.State);
    }

    [Fact]
    public void ChargeEndsAfterMoreThanItsMaxBounces()
    {
        Game.Start();
        Level.enemy.gameObject.SetActive(false);
        ChargeHandler charge = ChargeAtTheEnemy();
        var wall = new Collision();
        // The collision's collider is set through reflection to the cart's collider.
        typeof(Collision).GetProperty(nameof(Collision.collider)).SetValue(wall, Level.cart.GetComponent<Collider>());
        // Each pass checks the charge is still running before the exit. It survives three exits
        // and ends on the fourth.
        for (int bounce = 1; bounce <= 4; bounce++)
        {
            Assert.Equal(ChargeHandler.ChargeState.Charging, charge.State);
            Stubs.Engine.Call(charge, "OnCollisionExit", wall);
            Level.Step(10);
        }
        Assert.Equal(ChargeHandler.ChargeState.None, charge.State);
    }

    [Fact]
    public void AnchorTethersTheHeadAfterExtractionPullsItBackAndBreaksWhenCarriedOff()
    {
        Game.Start();
        Game.Die();
        Level.Event("cart", null);
        Level.Step(30);
        Level.Head.physGrabObject.Teleport(new Vector3(0f, 0.25f, 0f), Quaternion.identity);
        Level.Step(5);
        // Before any extraction the head is neither touching a cart nor anchored.
        Assert.Null(Level.Controller.collisionHandler.collidingCart);
        Assert.False(Level.Controller.anchorHandler.isAnchored);
        // Under the default ExtractionPointsCompleted mode, the extract event anchors the head.
        Level.Event("extract", null);
        Assert.True(Level.Controller.anchorHandler.isAnchored);
        // When the head is moved 12 units out along x, it is pulled back and its x velocity turns
        // negative.
        Level.Head.physGrabObject.Teleport(new Vector3(12f, 0.25f, 0f), Quaternion.identity);
        Level.Step(5);
        Assert.True(Level.Controller.rb.velocity.x < 0f);
        // Being grabbed breaks the tether within 30 steps.
        Level.Event("grab", null);
        Level.Step(30);
        Assert.False(Level.Controller.anchorHandler.isAnchored);
    }

    [Fact]
    public void AHeadAnchoredToACartIsPhasedBackBesideItWhenTheCartIsPulledAway()
    {
        Game.Start();
        Game.Die();
        Level.Event("cart", null);
        Level.Step(30);
        Level.Event("extract", null);
        // The cart is moved by an argument of 20. After 240 steps the anchored head ends within 1
        // unit of the cart.
        Level.Event("cart", "20");
        Level.Step(240);
        Assert.True(Vector3.Distance(Level.Head.transform.position, Level.cart.transform.position) < 1f);
    }

    [Theory]
    [InlineData("Always", null, true)]
    [InlineData("Never", "extract", false)]
    public void AnchorModeDecidesWhenTheHeadIsTethered(string mode, string extract, bool anchored)
    {
        // Always anchors the head on death with no extraction. Never leaves it unanchored even
        // after extract.
        Game.Start(config: $"[Host Client Config]\nAnchorMode = {mode}\n");
        Game.Die();
        if (extract != null) Level.Event(extract, null);
        Assert.Equal(anchored, Level.Controller.anchorHandler.isAnchored);
    }

    [Fact]
    public void AnAnchoredHeadInTheTruckWaitsToBeCarriedInMouseTalksAndIsRescuedFromAFall()
    {
        Game.Start();
        Game.Die();
        Level.Event("extract", null);
        Level.Event("truck", null);
        Level.Step(5);
        // Anchored in the truck, the head's revive timer reads 0.4 and the mouse-talk sounds have
        // played.
        Assert.Equal(0.4f, Level.Head.inTruckReviveTimer);
        AudioHandler audio = Level.Controller.audioHandler;
        Assert.True(audio.mouseTalkSound1.timesPlayed + audio.mouseTalkSound2.timesPlayed > 0);
        // Once the timer is cleared, a grabbed head keeps it at 0.
        Level.Head.inTruckReviveTimer = 0f;
        Level.Event("grab", null);
        Level.Step(5);
        Assert.Equal(0f, Level.Head.inTruckReviveTimer);
        Level.Event("release", null);
        // Dropped to y -60, the head is put at the truck safety spawn point and loses its anchor.
        Level.Head.transform.position = new Vector3(5f, -60f, 5f);
        Level.Controller.FixDeathHeadTpWhenOutsideRoom();
        Assert.Equal(TruckSafetySpawnPoint.instance.transform.position, Level.Head.transform.position);
        Assert.False(Level.Controller.anchorHandler.isAnchored);
    }

    [Fact]
    public void ATeammatesHeadInTheTruckShowsTheDiscoverEffectOnce()
    {
        Game.Start();
        Level.Event("extract", null);
        Level.Event("die", "teammate");
        Level.Event("truck", "teammate");
        Level.Step(10);
        // A teammate's head reaching the truck after extraction makes exactly one discover effect
        // in 10 steps.
        Assert.Equal(1, ValuableDiscover.instance.created);
    }

    [Fact]
    public void WithoutAnchorsTheTruckRevivesAHeadOnAGrabbedCart()
    {
        Game.Start(config: "[Host Client Config]\nAnchorMode = Never\n");
        Game.Die();
        DeathHeadController head = Level.Controller;
        Level.Event("truck", null);
        Level.Step(5);
        // Under Never, being in the truck is not enough. The head must also be on the cart, and
        // the cart grabbed.
        Assert.False(head.ShouldReviveInTruck());
        Level.Event("cart", null);
        Level.Step(10);
        Level.cart.physGrabObject.grabbed = true;
        Level.Step(5);
        Assert.True(head.ShouldReviveInTruck());
    }

    [Fact]
    public void AbilityHudShowsTheChargeSlotAndEasedEnergyOnlyWhileOnesOwnHeadIsSpectated()
    {
        Game.Start();
        Level.Event("upgrade", "charge");
        // Level.State lists slot 1 as Charge level 1 with cost 40, yet the HUD stays hidden while
        // the player is alive.
        Assert.Contains("slot 1 Charge LV. 1 cost 40", Level.State());
        Assert.False(AbilityUI.instance.shown);
        Game.Die();
        Assert.True(AbilityUI.instance.shown && AbilityEnergyUI.instance.shown);
        Level.Step(30);
        Assert.Equal("100", AbilityEnergyUI.instance.textCurrent.text);
        // After 40 is spent, the shown number eases down: one step later it is still above 60, and
        // 60 steps later it reads 60.
        Level.Controller.abilityEnergyHandler.DecreaseEnergy(40f);
        Level.Step(1);
        Assert.True(float.Parse(AbilityEnergyUI.instance.textCurrent.text) > 60f);
        Level.Step(60);
        Assert.Equal("60", AbilityEnergyUI.instance.textCurrent.text);
        // Spectating the teammate hides the ability HUD within 2 steps.
        SpectateCamera.instance.player = Level.teammate;
        Level.Step(2);
        Assert.False(AbilityUI.instance.shown);
    }

    [Theory]
    [InlineData("True", 3)]
    [InlineData("False", 0)]
    public void TheShopOffersThePluginsItemsOnAtticShelvesOnlyWhenItemsAppearInShop(string itemsAppearInShop, int items)
    {
        Game.Start("Shop", $"[Host Client Config]\nItemsAppearInShop = {itemsAppearInShop}\n");
        // The config decides whether 3 plugin items or none appear among the potential items and
        // item volumes.
        Assert.Equal(items, ShopManager.instance.potentialItems.Count(DHHAssetManager.shopItems.ContainsValue));
        Assert.Equal(items, ShopManager.instance.itemVolumes.Count);
        // Either way, the icon camera must have a target texture.
        Assert.NotNull(Object.FindObjectOfType<SemiIconMaker>().iconCamera.targetTexture);
    }

    [Fact]
    public void ItemSetupAddsThePluginsItemsInMultiplayerAndRemovesThemInSinglePlayer()
    {
        Game.Start();
        // In a two-player room ItemSetup adds all 3 plugin items to the item dictionary. After
        // SetRoom(0) it removes them.
        PhotonNetwork.SetRoom(2);
        LevelGenerator.Instance.ItemSetup();
        Assert.Equal(3, DHHAssetManager.shopItems.Keys.Count(StatsManager.instance.itemDictionary.ContainsKey));
        PhotonNetwork.SetRoom(0);
        LevelGenerator.Instance.ItemSetup();
        Assert.DoesNotContain(DHHAssetManager.shopItems.Keys, StatsManager.instance.itemDictionary.ContainsKey);
    }

    [Fact]
    public void TheHeadChargerDrainsItsBatteryIntoTheHeadsEnergyWithoutLookAtOrLifeCheck()
    {
        Game.Start();
        Game.Die();
        Level.Controller.abilityEnergyHandler.DecreaseEnergy(50f);
        var charger = Object.Instantiate(DHHAssetManager.shopItems["Item Head Charger"].prefab).GetComponent<ItemBattery>();
        charger.batteryLifeInt = 0;
        Level.Step(600);
        // After 600 steps the head's energy goes from 50 to 100. The charger's battery reads 50
        // and is still active, and it was never looked at.
        Assert.Equal(100f, Level.Controller.abilityEnergyHandler.Energy);
        Assert.Equal(50f, charger.batteryLife);
        Assert.True(charger.batteryActive);
        Assert.Equal(0, charger.lookedAt);
    }

    [Fact]
    public void UpgradeItemsRaiseTheLevelsOfThePlayerWhoUsesThemOnEveryClient()
    {
        Game.Start();
        PhotonNetwork.SetRoom(2);
        int localUpgrades = 0;
        DHHStatsManager.instance.m_LocalPlayerUpgrade.AddListener(() => localUpgrades++);
        float jumpForce = Level.Controller.jumpHandler.JumpForce;
        // One power upgrade raises the jump force and lifts EnergyMax to 120 and AnchorRadius to
        // 10.
        Level.Event("upgrade", "power");
        Assert.Equal(1, DHHStatsManager.GetHeadPowerUpgrade(Level.player.steamID));
        Assert.True(Level.Controller.jumpHandler.JumpForce > jumpForce);
        Assert.Equal(120f, Level.Controller.abilityEnergyHandler.EnergyMax);
        Assert.Equal(10f, Level.Controller.anchorHandler.AnchorRadius);
        // The charge upgrade used by the teammate raises only the teammate's level. The
        // local-upgrade event therefore counts just the earlier power upgrade.
        DHHAssetManager.shopItems["Item Upgrade Head Charge"].prefab.GetComponent<DeathHeadHopper.Items.DHHItemUpgrade>().Upgrade(Level.teammate);
        Assert.Equal(1, DHHStatsManager.GetHeadChargeUpgrade(Level.teammate.steamID));
        Assert.Equal(0, DHHStatsManager.GetHeadChargeUpgrade(Level.player.steamID));
        Assert.Equal(1, localUpgrades);
    }

    [Fact]
    public void StatsRiseByTheIncreaseAndPastTheFirstLevelsByLessEachLevel()
    {
        // With base 8 and increase 2, level 0 gives 8 and level 10 gives 8 + 2 × 10 = 28. Level 12
        // gives 28 + 2 × 0.9 + 2 × 0.81 = 31.42, so each level past the tenth adds less.
        Assert.Equal(8f, DHHFunc.StatWithDiminishingReturns(8f, 2f, 0, 10, 0.9f));
        Assert.Equal(28f, DHHFunc.StatWithDiminishingReturns(8f, 2f, 10, 10, 0.9f));
        Assert.Equal(31.42f, DHHFunc.StatWithDiminishingReturns(8f, 2f, 12, 10, 0.9f), 3);
    }
}
