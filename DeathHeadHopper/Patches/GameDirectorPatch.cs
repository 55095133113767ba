/*
 * Hooks the game director's state changes to set up and toggle death-head play. On state load it
 * ensures the stats manager exists and, in levels, the shop or the lobby, that the PUN manager
 * exists with a PhotonView. On state start it creates the ability and UI managers, adds a
 * DeathHeadController to every player's head and builds an inactive input-manager object beside
 * the local avatar. Reviving deactivates that object, and the spectate-camera patch activates it
 * on death.
 */
using DeathHeadHopper.Helpers;
using DeathHeadHopper.Managers;
using HarmonyLib;
using Unity.VisualScripting;
using UnityEngine;

namespace DeathHeadHopper.Patches
{
    [HarmonyPatch(typeof(GameDirector))]
    public static class GameDirectorPatch
    {
        [HarmonyPatch("gameStateLoad")]
        [HarmonyPrefix]
        public static void GameStateLoad_Prefix()
        {
            if(DHHStatsManager.instance == null)
            {
                new GameObject("DHHStatsManager").AddComponent<DHHStatsManager>();
            }

            if (!SemiFunc.RunIsLevel() && !SemiFunc.RunIsShop() && !SemiFunc.RunIsLobby())
            {
                return;
            }

            if (DHHPunManager.instance == null || DHHPunManager.instance.gameObject == null)
            {
                // A freshly created manager runs its version check and returns. An existing
                // manager only has its PhotonView restored when that view is missing.
                var instance = new GameObject("DHHPunManager").AddComponent<DHHPunManager>();
                instance.VersionCheck();

                return;
            }

            if (DHHPunManager.instance.GetComponent<Photon.Pun.PhotonView>() == null)
            {
                DHHPunManager.instance.EnsurePhotonView();
            }
        }

        [HarmonyPatch("gameStateStart")]
        [HarmonyPostfix]
        public static void GameStateStart_Postfix()
        {
            if (GameDirector.instance.currentState != GameDirector.gameState.Main || (!SemiFunc.RunIsLevel() && !SemiFunc.RunIsShop()))
            {
                return;
            }

            string name = "DHHInputManager";

            // Setup is skipped when the avatar's spectate point object already has the
            // input-manager name, so the managers and head controllers are not added twice.
            if (PlayerAvatar.instance.spectatePoint.gameObject.name == name)
            {
                DeathHeadHopper.Logger.LogDebug("Player already has DeathHeadHopper enabled");
                return;
            }

            new GameObject("DHHAbilityManager").AddComponent<DHHAbilityManager>();
            new GameObject("DHHUIManager").AddComponent<DHHUIManager>();

            DeathHeadHopper.Logger.LogDebug("DeathHeadHopper object instance created!");

            foreach (var player in GameDirector.instance.PlayerList)
            {
                player.playerDeathHead.AddComponent<DeathHead.DeathHeadController>();
            }

            DeathHeadHopper.Logger.LogDebug("Added DeathHeadController to player heads!");

            DeathHeadHopper.Logger.LogDebug("Creating DeathHeadHopper object instance...");

            // The object is created inactive and parented under the avatar's parent with local
            // coordinates kept. DHHFunc holds the reference so the spectate and revive hooks can
            // toggle it.
            DHHFunc.DeathHeadHopperObj = new GameObject(name);
            DHHFunc.DeathHeadHopperObj.AddComponent<DHHInputManager>();
            DHHFunc.DeathHeadHopperObj.SetActive(false);
            DHHFunc.DeathHeadHopperObj.transform.SetParent(PlayerAvatar.instance.transform.parent, false);
        }

        [HarmonyPatch("Revive")]
        [HarmonyPrefix]
        private static void Revive_Prefix()
        {
            // There is nothing to do when setup never ran or the mode is already off.
            if (DHHFunc.DeathHeadHopperObj == null || !DHHFunc.DeathHeadHopperObj.activeSelf)
            {
                return;
            }

            DeathHeadHopper.Logger.LogInfo("You are revived! Disabling DeathHeadHopper");
            DHHFunc.DeathHeadHopperObj.SetActive(false);
        }
    }
}
