/*
 * Entry point for the BepInEx plugin. Awake records the plugin and its version, detaches and hides
 * its own GameObject, and creates the persistent DHHManager object. It then binds the config,
 * applies every Harmony patch in the assembly, and loads the asset bundle.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using DeathHeadHopper.Helpers;
using DeathHeadHopper.Managers;
using HarmonyLib;
using UnityEngine;

namespace DeathHeadHopper
{
	[BepInPlugin("Pelbebex.DeathHeadHopper", "DeathHeadHopper", "1.3.3")]
	public class DeathHeadHopper : BaseUnityPlugin
	{
		public static DHHManager dhhManager;
		internal static DeathHeadHopper Instance { get; private set; }
		internal static Version Version { get; private set; }
		internal new static ManualLogSource Logger => Instance._logger;
		private ManualLogSource _logger => base.Logger;
		internal Harmony Harmony { get; set; }

		internal void Awake()
		{
			// This must be set first, because the static Logger reads Instance._logger, and
			// BindConfig and every later step log through it.
			Instance = this;

			// Save version for later use
			Version = base.Info.Metadata.Version;

			// Don't destroy on load
			gameObject.transform.parent = null;
			gameObject.hideFlags = HideFlags.HideAndDontSave;

			// Create DHHManager
			dhhManager = new GameObject("DHHManager").AddComponent<DHHManager>();

			// Bind config to file
			DHHConfig.BindConfig(base.Config);

			// Patch methods
			Patch();

			// Load assets
			DHHAssetManager.LoadAssets();

			Logger.LogInfo($"{base.Info.Metadata.GUID} v{base.Info.Metadata.Version} has loaded!");
		}

		internal void Patch()
		{
			// Created once and keyed by the plugin GUID. Repeated Patch calls reuse it, and
			// Unpatch removes only the patches made under this id.
			Harmony ??= new Harmony(base.Info.Metadata.GUID);

			Harmony.PatchAll();
		}

		internal void Unpatch()
		{
			Harmony?.UnpatchSelf();
		}
	}
}
