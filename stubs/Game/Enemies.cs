// Stand-in for the game's enemy, item, shop and UI classes (global namespace, as in the game): plain
// holders of the state the plugins read and write; patched methods have plain bodies.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public enum EnemyType { Light, Medium, Heavy, VeryHeavy }

public class HurtCollider : MonoBehaviour
{
    public enum BreakImpact { None, Light, Medium, Heavy }
}

public class EnemyStateStunned : MonoBehaviour
{
    public float stunTimer;
    public void Set(float time) => stunTimer = time;
}

public class EnemyHealth : MonoBehaviour
{
    public bool objectHurt = true;
    public float objectHurtDisableTimer;
    public float objectHurtMultiplier = 1f;
    public bool objectHurtStun = true;
    /// <summary>Stand-in only: damage taken.</summary>
    public int damageTaken;
    public void ObjectHurtDisable(float time) => objectHurtDisableTimer = time;
    /// <summary>Stand-in only: the disable timer runs out.</summary>
    protected void Update() => objectHurtDisableTimer -= Time.deltaTime;
    public void Hurt(int damage, Vector3 direction) => damageTaken += damage;
}

public class EnemyParent : MonoBehaviour
{
    public float valuableSpawnTimer;
}

public class Enemy : MonoBehaviourPun
{
    public EnemyType Type;
    public bool HasHealth => Health;
    public EnemyHealth Health;
    public bool HasStateStunned => StateStunned;
    public EnemyStateStunned StateStunned;
    public EnemyParent EnemyParent;
    public float freezeTimer;
    public void Freeze(float time) => freezeTimer = time;
}

public class EnemyRigidbody : MonoBehaviour
{
    public Enemy enemy;
    public PhysGrabObject physGrabObject;
    public Rigidbody rb;
    public void FreezeForces(Vector3 force, Vector3 torque) { }
}

public class ItemBattery : MonoBehaviour
{
    public bool batteryActive = true;
    public float batteryLife = 100f;
    public int batteryLifeInt = 6;
    public GameObject batteryVisualLogic;
    /// <summary>Stand-in only: how often the look-at routine ran.</summary>
    public int lookedAt;

    /// <summary>Stand-in only: an active battery looks at its holder, and an empty one switches off.</summary>
    public void Update()
    {
        if (batteryActive)
        {
            BatteryLookAt();
            if (batteryLifeInt <= 0)
            {
                batteryActive = false;
            }
        }
    }

    public void BatteryLookAt() => lookedAt++;
}

public class ItemVolume : MonoBehaviour { }

public class ShopManager : MonoBehaviour
{
    public static ShopManager instance;
    public List<ItemVolume> itemVolumes = new List<ItemVolume>();
    public List<Item> potentialItems = new List<Item>();
    protected void Awake() => instance = this;
    public void GetAllItemVolumesInScene() { itemVolumes.Clear(); itemVolumes.AddRange(FindObjectsOfType<ItemVolume>()); }
    public void GetAllItemsFromStatsManager() { potentialItems.Clear(); potentialItems.AddRange(StatsManager.instance.itemDictionary.Values); }
}

public class PunManager : MonoBehaviourPun
{
    public static PunManager instance;
    protected void Awake() => instance = this;
    public void ShopPopulateItemVolumes() { }
}

public class SemiIconMaker : MonoBehaviour
{
    public Camera iconCamera;
    public RenderTexture renderTexture;
    public Sprite CreateIconFromRenderTexture() => new Sprite();
}

public class SemiUI : MonoBehaviour
{
    public TMPro.TextMeshProUGUI uiText;
    /// <summary>Stand-in only: whether the panel was shown this frame.</summary>
    public bool shown;
    public virtual void Start() { }
    public virtual void Update() => shown = false;
    public void Hide() => shown = false;
    public void Show() => shown = true;
    public void SemiUISpringScale(float amount, float frequency, float time) { }
    public void SemiUIScoot(Vector2 offset) { }
}
