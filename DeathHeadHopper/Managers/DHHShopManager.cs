/*
 * Puts the add-on's items among the shop's items when ItemsAppearInShop is on, and hands the item volumes
 * of the attic shelves to the shop so those items have places to appear in.
 */
using System.Linq;
using UnityEngine;

namespace DeathHeadHopper.Managers;

public static class DHHShopManager
{
    internal static GameObject shopAtticShelvesPrefab;

    internal static GameObject shopAtticShelves;

    public static void LoadItems()
    {
        if (!DHHConfigManager.itemsAppearInShop.Value)
        { return; }

        foreach (Item item in DHHAssetManager.shopItems.Values.Where(x => !ShopManager.instance.potentialItems.Contains(x)))
        { ShopManager.instance.potentialItems.Add(item); }
    }

    public static void ShopPopulateItemVolumes(PunManager punManager)
    {
        if (!DHHConfigManager.itemsAppearInShop.Value || shopAtticShelves == null)
        { return; }

        foreach (ItemVolume volume in shopAtticShelves.GetComponentsInChildren<ItemVolume>().Where(x => !ShopManager.instance.itemVolumes.Contains(x)))
        { ShopManager.instance.itemVolumes.Add(volume); }
    }
}
