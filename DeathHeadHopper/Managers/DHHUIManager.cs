/*
 * Finds the game's HUD and puts an instance of the Ability UI prefab on it.
 */
using UnityEngine;

namespace DeathHeadHopper.Managers;

public class DHHUIManager : MonoBehaviour
{
    public static DHHUIManager instance { get; private set; }

    internal static GameObject abilityUIPrefab;

    internal GameObject gameHUD;

    protected void Awake()
    {
        instance = this;
        gameHUD = GameObject.Find("Game Hud");
        if (gameHUD == null || abilityUIPrefab == null)
        {
            DeathHeadHopper.Logger.LogWarning("Could not add the ability UI to the game HUD");
            return;
        }
        Instantiate(abilityUIPrefab, gameHUD.transform);
    }
}
