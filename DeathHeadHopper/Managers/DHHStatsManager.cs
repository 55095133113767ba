/*
 * Keeps each player's head power and head charge upgrade levels by Steam ID; a player with none is at
 * level 0. Levels change through DHHPunManager so every client holds the same, and a change to the local
 * player's levels raises m_LocalPlayerUpgrade.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace DeathHeadHopper.Managers;

public class DHHStatsManager : MonoBehaviour
{
    public static DHHStatsManager instance { get; private set; }

    public UnityEvent m_LocalPlayerUpgrade = new UnityEvent();

    internal readonly Dictionary<string, int> headPowerUpgrades = new Dictionary<string, int>();
    internal readonly Dictionary<string, int> headChargeUpgrades = new Dictionary<string, int>();

    protected void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static int GetHeadPowerUpgrade(string steamID) => GetLevel(instance?.headPowerUpgrades, steamID);

    public static int GetHeadChargeUpgrade(string steamID) => GetLevel(instance?.headChargeUpgrades, steamID);

    private static int GetLevel(Dictionary<string, int> levels, string steamID) =>
        steamID != null && levels != null && levels.TryGetValue(steamID, out int level) ? level : 0;

    internal void SetUpgrade(Dictionary<string, int> levels, string steamID, int level)
    {
        levels[steamID] = level;
        if (PlayerAvatar.instance != null && PlayerAvatar.instance.steamID == steamID)
            m_LocalPlayerUpgrade.Invoke();
    }
}
