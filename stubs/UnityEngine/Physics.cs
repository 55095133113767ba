// Stand-in for the Unity engine's physics (Rigidbody, Collider, Collision, Physics, LayerMask, ForceMode):
// plain rigid bodies moved under gravity, forces and impulses each fixed step, resting on a flat floor at
// y = 0 (while Physics.floor is on), which Raycast down hits; touching the floor or another object's collider
// (spheres of their radius) sends OnCollisionEnter/Stay/Exit, and a body is kept out of what it touches.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Moves every non-kinematic body one fixed step at a time in Step and answers queries from the
    /// same shared object list.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public struct LayerMask
    {
        private static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI",
            "PhysGrabObject", "PhysGrabObjectHinge", "PhysGrabObjectCart", "Player", "Enemy" };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string name) => names.IndexOf(name);
        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(i => i >= 0).Aggregate(0, (m, i) => m | 1 << i);
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public float radius = 0.25f;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }
    public class SphereCollider : Collider { }
    public class BoxCollider : Collider { }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Vector3 relativeVelocity { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public float sleepThreshold = 0.005f;
        internal readonly HashSet<Collider> touching = new HashSet<Collider>();

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>Colliders of other bodies, within their radius, along the way from here.</summary>
        public RaycastHit[] SweepTestAll(Vector3 direction, float maxDistance, QueryTriggerInteraction query) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.attachedRigidbody != this && !c.transform.IsChildOf(transform))
                .Select(c => (c, along: Vector3.Dot(c.transform.position - position, direction.normalized)))
                .Where(x => x.along >= 0 && x.along <= maxDistance
                    && Vector3.Distance(position + direction.normalized * x.along, x.c.transform.position) <= x.c.radius + (GetComponent<Collider>()?.radius ?? 0))
                .Select(x => new RaycastHit { collider = x.c, distance = x.along, point = x.c.transform.position }).ToArray();

        /// <summary>
        /// Moves the transform at once, unlike Unity, which moves the body during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;

        /// <summary>
        /// Velocity changes at once here, unlike Unity, which applies accumulated forces in the
        /// next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            velocity += mode switch
            {
                ForceMode.Force => force * Time.fixedDeltaTime / mass,
                ForceMode.Acceleration => force * Time.fixedDeltaTime,
                ForceMode.Impulse => force / mass,
                _ => force,
            };
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            // Divides torque by mass here, unlike Unity, which uses the body's inertia tensor.
            angularVelocity += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? torque / mass : torque * Time.fixedDeltaTime / mass;
        }
    }

    public static partial class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        /// <summary>Stand-in only: whether the flat floor at y = 0 is there.</summary>
        public static bool floor = true;
        private static GameObject floorObject;
        private static Collider FloorCollider
        {
            get
            {
                if (!floorObject) floorObject = new GameObject("Floor");
                return floorObject.GetComponent<BoxCollider>() ?? floorObject.AddComponent<BoxCollider>();
            }
        }

        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
            {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                rb.velocity *= Mathf.Clamp01(1f - rb.drag * dt);
                rb.angularVelocity *= Mathf.Clamp01(1f - rb.angularDrag * dt);
                rb.transform.position += rb.velocity * dt;
                float angle = rb.angularVelocity.magnitude * dt * Mathf.Rad2Deg;
                if (angle > 0) rb.transform.rotation = Quaternion.AngleAxis(angle, rb.angularVelocity) * rb.transform.rotation;
                float radius = rb.GetComponent<Collider>()?.radius ?? 0f;
                var now = new HashSet<Collider>();
                if (floor && rb.transform.position.y - radius <= 0.001f)
                {
                    now.Add(FloorCollider);
                    Vector3 p = rb.transform.position;
                    rb.transform.position = new Vector3(p.x, radius, p.z);
                    if (rb.velocity.y < 0) rb.velocity = new Vector3(rb.velocity.x * 0.9f, 0, rb.velocity.z * 0.9f);
                }
                foreach (Collider other in Object.FindObjectsOfType<Collider>().Where(c => c.enabled && !c.isTrigger && c.attachedRigidbody != rb && c.gameObject != floorObject))
                {
                    Vector3 apart = rb.transform.position - other.transform.position;
                    if (apart.magnitude >= radius + other.radius) continue;
                    now.Add(other);
                    rb.transform.position = other.transform.position + apart.normalized * (radius + other.radius);
                    if (Vector3.Dot(rb.velocity, apart) < 0) rb.velocity = Vector3.ProjectOnPlane(rb.velocity, apart.normalized);
                }
                foreach (Collider c in now.Where(c => !rb.touching.Contains(c))) Send(rb, "OnCollisionEnter", c);
                foreach (Collider c in now) Send(rb, "OnCollisionStay", c);
                foreach (Collider c in rb.touching.Where(c => !now.Contains(c)).ToList()) Send(rb, "OnCollisionExit", c);
                rb.touching.Clear();
                rb.touching.UnionWith(now);
            }
        }

        private static void Send(Rigidbody rb, string message, Collider collider)
        {
            // Uses only this body's velocity, unlike Unity, where relativeVelocity is the
            // difference between the two bodies' velocities.
            var collision = new Collision { collider = collider, relativeVelocity = rb.velocity };
            // Reaches enabled scripts only, unlike Unity, which also sends collision messages to
            // disabled ones.
            foreach (MonoBehaviour b in rb.GetComponents<MonoBehaviour>().Where(b => b.enabled)) Stubs.Engine.Call(b, message, collision);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Object.FindObjectsOfType<Collider>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0
                && Vector3.Distance(c.transform.position, position) <= radius + c.radius).ToArray();

        /// <summary>
        /// Only the floor can be hit in this stub, unlike Unity, which hits any collider in the
        /// mask.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            direction = direction.normalized;
            if (!floor || (layerMask & 1) == 0 || direction.y >= 0 || origin.y < 0) return false;
            float distance = origin.y / -direction.y;
            if (distance > maxDistance) return false;
            hitInfo = new RaycastHit { point = origin + direction * distance, distance = distance, collider = FloorCollider };
            return true;
        }
    }
}
