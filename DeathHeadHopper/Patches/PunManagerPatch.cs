/*
 * Hands the PUN manager to DHHShopManager before the game fills the shop's item volumes. It runs
 * ahead of the original on every call.
 */
using DeathHeadHopper.Managers;
using HarmonyLib;

namespace DeathHeadHopper.Patches
{
    [HarmonyPatch(typeof(PunManager))]
    public class PunManagerPatch
    {
        [HarmonyPatch("ShopPopulateItemVolumes")]
        [HarmonyPrefix]
        public static void ShopPopulateItemVolumes_Prefix(PunManager __instance)
        {
            DHHShopManager.ShopPopulateItemVolumes(__instance);
        }
    }
}
