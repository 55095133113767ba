/*
 * Entry point of the plugin. Awake stores the instance and version for static access, then
 * detaches and hides its game object so it is not destroyed when a scene loads. It then binds
 * configuration, applies every Harmony patch in the assembly and loads assets, in that order.
 */
using BepInEx;
using BepInEx.Logging;
using DeathHeadHopper.Managers;
using DeathHeadHopper.Patches;
using HarmonyLib;
using REPOLib.Modules;
using System;
using UnityEngine;

namespace DeathHeadHopper
{
    [BepInPlugin("Pelbebex.DeathHeadHopper", "DeathHeadHopper", "2.1.7")]
    [BepInDependency("REPOLib", BepInDependency.DependencyFlags.HardDependency)]
    public class DeathHeadHopper : BaseUnityPlugin
    {
        internal static DeathHeadHopper Instance { get; private set; } = null!;
        internal static Version Version { get; private set; } = null!;
        /// <summary>
        /// This static property hides the base Logger so other classes can log through the plugin.
        /// It only works after Awake has set Instance.
        /// </summary>
        internal static new ManualLogSource Logger => Instance._logger;
        private ManualLogSource _logger => base.Logger;
        internal Harmony? Harmony { get; set; }

        internal void Awake()
        {
            Instance = this;

            Version = Info.Metadata.Version;

            gameObject.transform.parent = null;
            gameObject.hideFlags = HideFlags.HideAndDontSave;

            DHHConfigManager.BindConfig(Config);

            Patch();

            DHHAssetManager.LoadAssets();

            Logger.LogInfo($"{Info.Metadata.GUID} v{Info.Metadata.Version} has loaded!");
        }

        internal void Patch()
        {
            // The existing Harmony instance is reused, so calling Patch again does not create a
            // second instance with the same ID.
            Harmony ??= new Harmony(Info.Metadata.GUID);
            Harmony.PatchAll();
        }

        internal void Unpatch()
        {
            Harmony?.UnpatchAll(Harmony.Id);
        }
    }
}
