/*
 * After the shop manager gathers its item volumes, the PUN manager loads the attic shelves. After
 * it reads items from the stats manager, DHHShopManager loads the mod's items. Both are postfixes,
 * so the game's own results are already in place when they run.
 */
using DeathHeadHopper.Managers;
using HarmonyLib;

namespace DeathHeadHopper.Patches
{
    [HarmonyPatch(typeof(ShopManager))]
    public static class ShopManagerPatch
    {
        [HarmonyPatch("GetAllItemVolumesInScene")]
        [HarmonyPostfix]
        public static void GetAllItemVolumesInScene_Postfix()
        {
            DHHPunManager.instance.LoadShopAtticShelves();
        }

        [HarmonyPatch("GetAllItemsFromStatsManager")]
        [HarmonyPostfix]
        public static void GetAllItemsFromStatsManager_Postfix()
        {
            DHHShopManager.LoadItems();
        }
    }
}
