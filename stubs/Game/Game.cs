// Stand-in for the game's own classes (global namespace, as in the game): plain holders of the state the
// plugins read and write. A method the plugins patch exists with a plain body, so Harmony patches it for
// real; the host example fills in the state as the game would.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public enum InputKey { Jump = 1, JUMP = Jump, Crouch, CROUCH = Crouch, CROUCH_TOGGLE, Interact, INTERACT = Interact, Grab, INVENTORY1, INVENTORY2, INVENTORY3, Inventory1 = INVENTORY1 }

public static class SemiFunc
{
    /// <summary>Stand-in only: keys pressed this frame, held, and released, and the movement axes; set by a host.</summary>
    public static readonly HashSet<InputKey> down = new HashSet<InputKey>(), held = new HashSet<InputKey>(), up = new HashSet<InputKey>();
    public static float movementX, movementY;
    /// <summary>Stand-in only: which part of a run the game is in.</summary>
    public static string run = "Level";

    public static bool InputDown(InputKey key) => down.Contains(key);
    public static bool InputHold(InputKey key) => held.Contains(key);
    public static bool InputUp(InputKey key) => up.Contains(key);
    public static float InputMovementX() => movementX;
    public static float InputMovementY() => movementY;
    public static bool RunIsLevel() => run == "Level";
    public static bool RunIsShop() => run == "Shop";
    public static bool RunIsLobby() => run == "Lobby";
    public static bool IsMultiplayer() => GameManager.Multiplayer();
    public static bool IsMasterClient() => IsMultiplayer() && PhotonNetwork.IsMasterClient;
    public static bool IsMasterClientOrSingleplayer() => !IsMultiplayer() || PhotonNetwork.IsMasterClient;
    public static bool OnScreen(Vector3 position, float paddWidth, float paddHeight) => true;
    public static int LayerMaskGetShouldHits() => LayerMask.GetMask("Default", "PhysGrabObject", "PhysGrabObjectHinge", "PhysGrabObjectCart", "Enemy");
    public static int LayerMaskGetPhysGrabObject() => LayerMask.GetMask("PhysGrabObject", "PhysGrabObjectHinge", "PhysGrabObjectCart");
}

public class GameManager : MonoBehaviour
{
    public static bool Multiplayer() => PhotonNetwork.InRoom;
}

public class GameDirector : MonoBehaviour
{
    public enum gameState { Load, Start, Main, Outro, End }
    public static GameDirector instance;
    public gameState currentState;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();
    public CameraShake CameraShake = new CameraShake();
    public CameraShake CameraImpact = new CameraShake();
    protected void Awake() => instance = this;
    public void gameStateLoad() => currentState = gameState.Load;
    public void gameStateStart() => currentState = gameState.Main;
    public void Revive() { }
}

public class MenuManager : MonoBehaviour
{
    public enum MenuState { Open, Closed }
    public static MenuManager instance;
    public int currentMenuState = (int)MenuState.Closed;
    protected void Awake() => instance = this;
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;
    protected void Awake() => Instance = this;
    public void ItemSetup() { }
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();
    protected void Awake() => instance = this;
}

public class Item : ScriptableObject
{
    public string itemAssetName;
    public string itemName;
    public GameObject prefab;
}

public class TruckSafetySpawnPoint : MonoBehaviour
{
    public static TruckSafetySpawnPoint instance;
    protected void Awake() => instance = this;
}

public class ExtractionPoint : MonoBehaviour
{
    public enum State { Idle, Active, ActiveExtracting, PhaseTwoActiveExtracting, PhaseTwoComplete, Complete }
    public State currentState;
    public Transform safetySpawn;
}

public class RoundDirector : MonoBehaviour
{
    public static RoundDirector instance;
    public int extractionPoints;
    public int extractionPointsCompleted;
    public bool extractionPointActive;
    public ExtractionPoint extractionPointCurrent;
    public bool allExtractionPointsCompleted;
    protected void Awake() => instance = this;
}

public class Sound
{
    public AudioSource Source;
    public AudioClip[] Sounds = new AudioClip[0];
    public float Volume = 1f, VolumeRandom, Pitch = 1f, PitchRandom;
    /// <summary>Stand-in only: how often this sound was played, and whether its loop runs.</summary>
    public int timesPlayed;
    public bool looping;
    public AudioSource Play(Vector3 position) { timesPlayed++; return Source; }
    public void PlayLoop(bool loop, float fadeInSpeed, float fadeOutSpeed, float pitchMultiplier) { looping = loop; Pitch = pitchMultiplier; }
    public void Stop() => looping = false;
}

public class CameraShake
{
    /// <summary>Stand-in only: how often a shake was asked for.</summary>
    public int shakes;
    public void ShakeDistance(float strength, float distanceMin, float distanceMax, Vector3 position, float time) => shakes++;
}
