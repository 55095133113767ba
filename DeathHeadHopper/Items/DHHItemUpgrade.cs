/*
 * A head upgrade item: using it raises the head charge level (headCharge) or else the head power level of
 * the player who uses it by one, through DHHPunManager so that every client holds the same level.
 */
using DeathHeadHopper.Managers;
using UnityEngine;

namespace DeathHeadHopper.Items;

public class DHHItemUpgrade : MonoBehaviour
{
    public bool headCharge;

    public void Upgrade(PlayerAvatar player)
    {
        DHHPunManager.instance.UpgradeHead(player.steamID, headCharge);
    }
}
