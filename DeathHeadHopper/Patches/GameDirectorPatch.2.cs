using DeathHeadHopper.DeathHead;
using DeathHeadHopper.Helpers;
using DeathHeadHopper.Managers;
using HarmonyLib;
using UnityEngine;

namespace DeathHeadHopper.Patches
{
	[HarmonyPatch(typeof(GameDirector))]
	public static class GameDirectorPatch
	{
		/// <summary>
		/// Add needed components on game state start
		/// </summary>
		[HarmonyPatch(nameof(GameDirector.gameStateStart))]
		[HarmonyPostfix]
		public static void GameStateStart_Postfix()
		{
			// Only run when in a level or the shop and is playing
			if (GameDirector.instance.currentState != GameDirector.gameState.Main
				|| (!SemiFunc.RunIsLevel() && !SemiFunc.RunIsShop())
			) return;

			// Check if the player already has DeathHeadHopper enabled
			const string deathHeadHopperName = "DHHInputManager";
			string spectatePointName = PlayerAvatar.instance.spectatePoint.gameObject.name;

			if (spectatePointName == deathHeadHopperName)
			{
				DeathHeadHopper.Logger.LogDebug($"Player already has DeathHeadHopper enabled");
				return;
			}

			// Add the PunManager and get the local and host version of DHH
			DHHPunManager punManager = new GameObject("DHHPunManager").AddComponent<DHHPunManager>();
			punManager.VersionCheck();

			// Create a GameObject for our mod
			DeathHeadHopper.Logger.LogDebug("Creating DeathHeadHopper object instance...");
			DHHFunc.DeathHeadHopperObj = new GameObject(deathHeadHopperName);
			if (DHHFunc.DeathHeadHopperObj == null)
			{
				DeathHeadHopper.Logger.LogError("Failed to create DeathHeadHopper object instance :(");
				return;
			}
			DHHFunc.DeathHeadHopperObj.SetActive(false); // make the gameobject inactive, so nothing runs when it spawns

			// Add the input script for DeathHeadHopper
			DHHFunc.DeathHeadHopperObj.AddComponent<DHHInputManager>(); // Normal destination: With the player
			DHHFunc.DeathHeadHopperObj.transform.SetParent(PlayerAvatar.instance.transform.parent, false); // parent in the player object list instead of in the player to not cause issues
			DeathHeadHopper.Logger.LogDebug("DeathHeadHopper object instance created!");

			// Add attachment to all player heads
			foreach (PlayerAvatar player in GameDirector.instance.PlayerList)
			{
				// Add the DeathHeadController and NetworkingHandler scripts to the players' head
				player.playerDeathHead.gameObject.AddComponent<DeathHeadController>();
			}
			DeathHeadHopper.Logger.LogDebug("Added DeathHeadController to player heads!");
		}

		/// <summary>
		/// Disables the DeathHeadHopper object when the player is revived
		/// </summary>
		[HarmonyPatch(nameof(GameDirector.Revive))]
		[HarmonyPrefix]
		private static void Revive_Prefix()
		{
			if (DHHFunc.DeathHeadHopperObj == null || !DHHFunc.DeathHeadHopperObj.activeSelf)
				return;

			DeathHeadHopper.Logger.LogInfo("You are revived! Disabling DeathHeadHopper");
			
			// Disable the DeathHeadHopper object
			DHHFunc.DeathHeadHopperObj.SetActive(false);
		}
	}
}
