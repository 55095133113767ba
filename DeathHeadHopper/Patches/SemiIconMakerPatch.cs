/*
 * Before an icon is created from the render texture, this gives the icon camera the maker's
 * renderTexture if the camera has no target texture. That way the camera renders into it instead
 * of having no target.
 */
using HarmonyLib;
using REPOLib.Modules;
using UnityEngine;

namespace DeathHeadHopper.Patches
{
    [HarmonyPatch(typeof(SemiIconMaker))]
    public class SemiIconMakerPatch
    {
        [HarmonyPatch("CreateIconFromRenderTexture")]
        [HarmonyPrefix]
        public static void CreateIconFromRenderTexture_Prefix(SemiIconMaker __instance)
        {
            if (__instance.iconCamera.targetTexture == null)
            {
                __instance.iconCamera.targetTexture = __instance.renderTexture;
            }
        }
    }
}
