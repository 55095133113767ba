/*
 * Loads the add-on's asset bundle from the folder holding its own assembly and hands the contents
 * to the rest of the add-on. Some assets load from fixed paths: the phase material, shop shelves
 * prefab, ability UI prefab and charge effects prefab. It also scans every asset name for item and
 * ability assets and pairs each item with a prefab of the same path. Items are registered with
 * REPOLib, and abilities are appended to the ability manager's shared list. If the bundle fails to
 * load, nothing else runs and all these fields stay as they were.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DeathHeadHopper.Abilities;
using DeathHeadHopper.Abilities.Charge;
using REPOLib.Modules;
using UnityEngine;
using Logger = DeathHeadHopper.Logger;

namespace DeathHeadHopper.Managers;

public static class DHHAssetManager
{
    public static Material headPhaseMaterial = null;

    internal static readonly Dictionary<string, Item> shopItems = [];

    private const string _mainAssetBundle = "deathheadhopper";

    public static void LoadAssets()
    {
        Logger.LogInfo("Loading Assets...");
        AssetBundle assetBundle = LoadAssetBundle(_mainAssetBundle);
        if (assetBundle == null)
        {
            Logger.LogError("Failed to load asset bundle :(");
            return;
        }

        // main
        {
            headPhaseMaterial = assetBundle.LoadAsset<Material>("Assets/DeathHeadHopper/Materials/Head Phase.mat");
        }
        
        LoadItems(assetBundle);
        LoadAbilities(assetBundle);
        
        // These static fields are read later by the shop and UI managers, so they are empty until
        // this load has run.
        DHHShopManager.shopAtticShelvesPrefab = assetBundle.LoadAsset<GameObject>("Assets/DeathHeadHopper/Shop Attic Shelves.prefab");
        DHHUIManager.abilityUIPrefab = assetBundle.LoadAsset<GameObject>("Assets/DeathHeadHopper/Ability UI.prefab");
        
        LoadChargeAssets(assetBundle);
    }

    private static AssetBundle LoadAssetBundle(string name)
    {
        Logger.LogDebug($"DeathHeadHopper: Loading Asset Bundle: {name}");
        // The bundle file must sit beside the add-on's DLL, named exactly as the constant with no
        // extension.
        string assetPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), name);
        return AssetBundle.LoadFromFile(assetPath);
    }
    
    private static void LoadItems(AssetBundle assetBundle)
    {
        // Matches paths containing an /items/ folder that end in .asset. Contains is checked on a
        // lower-cased copy, but EndsWith is case-sensitive.
        IEnumerable<string> itemAssetPaths = assetBundle.GetAllAssetNames().Where(x => x.ToLower().Contains("/items/") && x.EndsWith(".asset"));
        foreach (string assetPath in itemAssetPaths)
        {
            Item item = assetBundle.LoadAsset<Item>(assetPath);
            if (item == null)
            {
                Logger.LogError($"Failed to load item; {assetPath} :(");
                continue;
            }

            // The prefab must share the asset's path with .prefab in place of .asset, so
            // .../items/x.asset pairs with .../items/x.prefab. An item without a prefab is skipped
            // and not registered.
            string prefabPath = assetPath.Replace(".asset", ".prefab");
            item.prefab = assetBundle.LoadAsset<GameObject>(prefabPath);
            if (item.prefab == null)
            {
                Logger.LogError($"Failed to load item prefab; {prefabPath} :(");
                continue;
            }

            Logger.LogDebug($"Loaded item: {item.itemName}");
            // Dictionary.Add throws on a duplicate itemAssetName, which ends the loop for any
            // remaining items.
            shopItems.Add(item.itemAssetName, item);
            REPOLib.Modules.Items.RegisterItem(item);
        }
    }

    private static void LoadAbilities(AssetBundle assetBundle)
    {
        IEnumerable<string> abilityAssetPaths = assetBundle.GetAllAssetNames().Where(x => x.ToLower().Contains("/abilities/") && x.EndsWith(".asset"));
        foreach (string assetPath in abilityAssetPaths)
        {
            AbilityBase ability = assetBundle.LoadAsset<AbilityBase>(assetPath);
            if (ability == null)
            {
                Logger.LogError($"Failed to load ability {assetPath} :(");
                continue;
            }

            Logger.LogDebug($"Loaded ability {assetPath}");
            // Abilities keep the bundle's name order, and the ChargeAbility lookup returns the
            // first matching entry.
            DHHAbilityManager.abilities.Add(ability);
        }
    }
    
    private static void LoadChargeAssets(AssetBundle assetBundle)
    {
        ChargeEffects.prefab = assetBundle.LoadAsset<GameObject>("Assets/DeathHeadHopper/Abilities/Charge/Charge Effects.prefab");
    }
}
