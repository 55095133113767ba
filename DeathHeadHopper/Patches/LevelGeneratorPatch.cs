/*
 * Before the level generator sets up items, this adds the mod's shop items to the stats manager's
 * item dictionary in multiplayer and removes them in single player. As a result, the dictionary
 * holds these items only during multiplayer runs.
 */
using DeathHeadHopper.Managers;
using HarmonyLib;

namespace DeathHeadHopper.Patches
{
    [HarmonyPatch(typeof(LevelGenerator))]
    public class LevelGeneratorPatch
    {
        [HarmonyPatch("ItemSetup")]
        [HarmonyPrefix]
        public static void ItemSetup_Prefix()
        {
            if (SemiFunc.IsMultiplayer())
            {
                foreach (var item in DHHAssetManager.shopItems)
                {
                    // Keys that are already present are left unchanged rather than added again, so
                    // repeated setups do not throw on a duplicate Add.
                    if (!StatsManager.instance.itemDictionary.ContainsKey(item.Key))
                    {
                        StatsManager.instance.itemDictionary.Add(item.Key, item.Value);
                    }
                }
            }
            else
            {
                foreach (var key in DHHAssetManager.shopItems.Keys)
                {
                    if (StatsManager.instance.itemDictionary.ContainsKey(key))
                    {
                        StatsManager.instance.itemDictionary.Remove(key);
                    }
                }
            }
        }
    }
}
