// Stand-in for the game's player, head, camera and grabbable-object classes (global namespace, as in the
// game): plain holders of the state the plugins read; patched methods have plain bodies.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public PlayerDeathHead playerDeathHead;
    public Transform spectatePoint;
    public string steamID;
    public bool isDisabled;
    public bool isLocal;
    public bool finalHeal;
    public Vector3 localCameraPosition;
    public PlayerTumble tumble;
    public PlayerAvatarVisuals playerAvatarVisuals;
    public Sound tumbleBreakFreeSound = new Sound();
}

public class PlayerTumble : MonoBehaviour
{
    public Sound tumbleMoveSound = new Sound();
}

public class PlayerAvatarVisuals : MonoBehaviour
{
    public ParticleSystem[] tumbleBreakFreeEffect = new ParticleSystem[0];
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public PlayerAvatar playerAvatarScript;
    protected void Awake() => instance = this;
}

public class PlayerDeathHead : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public PhysGrabObject physGrabObject;
    public RoomVolumeCheck roomVolumeCheck;
    public bool triggered;
    public float inTruckReviveTimer;
    public float outsideLevelTimer;
    public bool eyeFlash;
    public float eyeFlashLerp;
    public Light eyeFlashLight;
    public Color eyeFlashNegativeColor = new Color(1f, 0.2f, 0.2f);
    public Sound eyeFlashNegativeSound = new Sound();
    public Material eyeMaterial;
    public int eyeMaterialAmount = 1;
    public int eyeMaterialColor = 2;
    public AnimationCurve eyeFlashCurve = new AnimationCurve();
    public MeshRenderer headRenderer;
}

public class RoomVolumeCheck : MonoBehaviour
{
    public bool inTruck;
    public bool inExtractionPoint;
}

public class SpectateCamera : MonoBehaviour
{
    public enum State { Normal, Head }
    public static SpectateCamera instance;
    public PlayerAvatar player;
    public State currentState;
    protected void Awake() => instance = this;
    public bool CheckState(State state) => currentState == state;
    public void LateUpdate() { }
    /// <summary>Stand-in only: keeps the camera above the floor, and the jump key switches to another player.</summary>
    public void StateNormal()
    {
        if (transform.position.y < 0f)
        {
            transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
        }
        if (SemiFunc.InputDown(InputKey.Jump))
        {
            PlayerSwitch();
        }
    }

    /// <summary>Stand-in only: spectates the next (or previous) player who is not disabled.</summary>
    public void PlayerSwitch(bool _next = true)
    {
        List<PlayerAvatar> players = GameDirector.instance.PlayerList;
        int index = players.IndexOf(player);
        for (int i = 0; i < players.Count; i++)
        {
            index = (index + (_next ? 1 : players.Count - 1)) % players.Count;
            PlayerAvatar candidate = players[index];
            if (!candidate.isDisabled)
            {
                player = candidate;
                return;
            }
        }
    }
}

public class PhysGrabber : MonoBehaviourPun
{
    public Transform physGrabBeam;
    /// <summary>Stand-in only: whether this grabber let go.</summary>
    public bool released;
    [PunRPC]
    public void ReleaseObjectRPC(bool physGrabEnded, float disableTimer) => released = true;
}

public class PhysGrabObject : MonoBehaviourPun
{
    public bool grabbed;
    public List<PhysGrabber> playerGrabbing = new List<PhysGrabber>();
    public Vector3 centerPoint => transform.position;
    public bool frozen;
    public Vector3 frozenVelocity;
    public bool lightBreakImpulse, mediumBreakImpulse, heavyBreakImpulse;
    public void Teleport(Vector3 position, Quaternion rotation) => transform.SetPositionAndRotation(position, rotation);
    private float frozenUntil;
    /// <summary>Stand-in only: frozen for the duration given, then thawed.</summary>
    public void FreezeForces(float duration, Vector3 force, Vector3 torque)
    {
        frozen = true;
        frozenUntil = Time.time + duration;
        Stubs.Engine.Later(duration, () => frozen = Time.time < frozenUntil);
    }
}

public class PhysGrabCart : MonoBehaviourPun
{
    public PhysGrabObject physGrabObject;
    public Transform cartGrabPoint;
    public bool isSmallCart;
}

public class PhysGrabObjectImpactDetector : MonoBehaviourPun
{
    public PhysGrabObject physGrabObject;
    public Rigidbody rb;
    public PhysGrabCart currentCart;
    public bool playerHurtDisable;
    public Vector3 contactPoint;
    public float enemyInteractionTimer;
    public Vector3 previousPreviousVelocityRaw;
    private Vector3 previousVelocityRaw;
    protected void Awake()
    {
        physGrabObject = GetComponent<PhysGrabObject>();
        rb = GetComponent<Rigidbody>();
    }
    /// <summary>Stand-in only: keeps the velocity of two steps ago and where the object last touched something.</summary>
    protected void FixedUpdate()
    {
        previousPreviousVelocityRaw = previousVelocityRaw;
        previousVelocityRaw = rb.velocity;
    }
    protected void OnCollisionStay(Collision collision) => contactPoint = transform.position;
    [PunRPC]
    public void ImpactEffectRPC(Vector3 position) { }
}

public class NotValuableObject : MonoBehaviour
{
    public PhysAudio audioPreset;
}

public class PhysAudio : ScriptableObject
{
    public Sound impactMedium = new Sound();
}

public class Materials : MonoBehaviour
{
    public enum Type { Rug, Wood, Metal }
    public static Materials Instance;
    public List<MaterialPreset> MaterialList = new List<MaterialPreset>();
    protected void Awake() => Instance = this;
}

public class MaterialPreset : ScriptableObject
{
    public Materials.Type Type;
    public Sound SlideOneShot = new Sound();
}

public class AssetManager : MonoBehaviour
{
    public static AssetManager instance;
    public Sound batteryChargeSound = new Sound();
    public AnimationCurve animationCurveInOut = new AnimationCurve();
    protected void Awake() => instance = this;
}

public class TrapTV : MonoBehaviour
{
    public Sound mouseTalkSound1 = new Sound();
    public Sound mouseTalkSound2 = new Sound();
}

public class ValuableDiscoverGraphic : MonoBehaviour
{
    public enum State { Normal, Reminder, Bad, Discover }
}

public class ValuableDiscover : MonoBehaviour
{
    public static ValuableDiscover instance;
    /// <summary>Stand-in only: how many discover graphics were made.</summary>
    public int created;
    protected void Awake() => instance = this;
    public void New(PhysGrabObject target, ValuableDiscoverGraphic.State state) => created++;
}
