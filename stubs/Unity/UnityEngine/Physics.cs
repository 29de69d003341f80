// Stand-in for Unity's physics (Collider, BoxCollider, CharacterController, Rigidbody, Physics,
// LayerMask): not Unity. The world is a flat ground at y = 0 on layer 0 plus the world bounds
// (axis-aligned boxes) of the enabled colliders; nothing pushes anything apart. Each physics step
// (right after the FixedUpdate scripts, as in Unity) moves the non-kinematic rigidbodies, stops
// them at the ground, and then sends OnTriggerEnter/Stay/Exit(Collider) and OnCollisionEnter(Collision).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }

        /// <summary>The world-space box around the collider.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>The Rigidbody on this object or on the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (t.gameObject.GetComponent<Rigidbody>() is Rigidbody body) return body;
                return null;
            }
        }

        internal bool Live => m_Enabled && !destroyed && gameObject.Live;
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        public override Bounds bounds
        {
            get
            {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    Vector3 p = transform.TransformPoint(m_Center + Vector3.Scale(corner, m_Size));
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    /// <summary>
    /// An upright capsule that Move carries over the flat ground: it never sinks below y = 0 and is
    /// grounded when a Move ends with its bottom on the ground.
    /// </summary>
    public class CharacterController : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                float r = m_Radius * MathF.Max(MathF.Abs(scale.x), MathF.Abs(scale.z));
                float h = MathF.Max(m_Height * MathF.Abs(scale.y), 2f * r);
                return new Bounds(transform.TransformPoint(m_Center), new Vector3(2f * r, h, 2f * r));
            }
        }

        /// <summary>
        /// Returns nothing, whereas Unity's Move returns CollisionFlags; other colliders never
        /// block it, and only the ground at y = 0 stops it.
        /// </summary>
        public void Move(Vector3 motion)
        {
            if (!enabled) return;
            Vector3 start = transform.position;
            transform.position = start + motion;
            float bottom = bounds.min.y;
            if (bottom < 0f) transform.position += new Vector3(0f, -bottom, 0f);
            // Only the ground plane grounds the controller: standing on top of a collider box
            // leaves isGrounded false, unlike Unity, where any surface below the capsule does.
            isGrounded = bounds.min.y <= 1e-3f;
            velocity = (transform.position - start) / Time.deltaTime;
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private bool m_UseGravity = true;
        /// <summary>
        /// Kept but never read by Step, which moves each body by one discrete step of velocity
        /// times dt, unlike Unity's continuous modes.
        /// </summary>
        [SerializeField] private CollisionDetectionMode m_CollisionDetection;

        public Vector3 linearVelocity { get; set; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public CollisionDetectionMode collisionDetectionMode { get => m_CollisionDetection; set => m_CollisionDetection = value; }
    }

    /// <summary>What OnCollisionEnter receives: the other side of the contact.</summary>
    public class Collision
    {
        /// <summary>
        /// Holds only the other collider: unlike Unity's Collision, there are no contact points,
        /// impulse or relativeVelocity.
        /// </summary>
        internal Collision(Collider other) => collider = other;

        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        /// <summary>Null when the ground was hit.</summary>
        public Collider collider { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public static class Physics
    {
        private const int DefaultRaycastLayers = ~(1 << 2);
        /// <summary>
        /// Fixed and private here, whereas Unity's Physics.gravity has this same default but can be
        /// set.
        /// </summary>
        private static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        private static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        private static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add((collider1, collider2));
                ignored.Add((collider2, collider1));
            }
            else
            {
                ignored.Remove((collider1, collider2));
                ignored.Remove((collider2, collider1));
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) =>
            Cast(origin, 0f, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(ray.origin, 0f, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// Tests against each collider's world box rather than its shape, so a rotated box or the
        /// corners around a capsule count as overlapping where Unity's shape test would not.
        /// </summary>
        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            ((layerMask & 1) != 0 && position.y - radius <= 0f)
            || Colliders(layerMask, queryTriggerInteraction).Any(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius);

        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction query) =>
            Engine.objects.Where(g => g.Live && (layerMask & (1 << g.layer)) != 0).SelectMany(g => g.components.OfType<Collider>())
                .Where(c => c.Live && !(c.isTrigger && query == QueryTriggerInteraction.Ignore)).ToList();

        /// <summary>
        /// Sweeps a sphere (a ray when radius is 0) against the ground and the collider boxes grown by
        /// the radius; as in Unity, what the sweep starts inside of is not hit.
        /// </summary>
        private static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            Vector3 dir = direction.normalized;
            hitInfo = default;
            float nearest = maxDistance;
            bool found = false;
            if ((layerMask & 1) != 0 && dir.y < 0f && origin.y - radius >= 0f && (origin.y - radius) / -dir.y <= nearest)
            {
                nearest = (origin.y - radius) / -dir.y;
                hitInfo = new RaycastHit { point = origin + dir * nearest + Vector3.down * radius, normal = Vector3.up, distance = nearest };
                found = true;
            }
            foreach (var c in Colliders(layerMask, query))
            {
                Bounds box = c.bounds;
                // Growing the box by the radius gives it square edges and corners, so a sphere
                // sweep can hit near a box corner sooner than Unity's rounded test would, or where
                // Unity's sphere would pass by.
                box.size += Vector3.one * (2f * radius);
                if (!RayBox(origin, dir, box, out float t, out Vector3 normal) || t > nearest) continue;
                nearest = t;
                Vector3 center = origin + dir * t;
                hitInfo = new RaycastHit { point = radius > 0f ? c.bounds.ClosestPoint(center) : center, normal = normal, distance = t, collider = c };
                found = true;
            }
            return found;
        }

        private static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        /// <summary>Where a ray from outside enters the box (slab test), with the normal of the face it enters.</summary>
        private static bool RayBox(Vector3 origin, Vector3 dir, Bounds box, out float enter, out Vector3 normal)
        {
            float exit = float.PositiveInfinity;
            enter = float.NegativeInfinity;
            normal = default;
            for (int i = 0; i < 3; i++)
            {
                float o = Axis(origin, i), d = Axis(dir, i), lo = Axis(box.min, i), hi = Axis(box.max, i);
                if (MathF.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float near = ((d > 0f ? lo : hi) - o) / d, far = ((d > 0f ? hi : lo) - o) / d;
                if (near > enter)
                {
                    enter = near;
                    normal = new Vector3(i == 0 ? -MathF.Sign(d) : 0f, i == 1 ? -MathF.Sign(d) : 0f, i == 2 ? -MathF.Sign(d) : 0f);
                }
                exit = MathF.Min(exit, far);
            }
            return enter >= 0f && enter <= exit;
        }

        /// <summary>One physics step: move the rigidbodies, then send the contact messages.</summary>
        internal static void Step(float dt)
        {
            var live = Engine.objects.Where(g => g.Live).ToList();
            foreach (var body in live.SelectMany(g => g.components.OfType<Rigidbody>()).Where(b => !b.isKinematic).ToList())
            {
                if (body.useGravity) body.linearVelocity += gravity * dt;
                body.transform.position += body.linearVelocity * dt;
                var own = body.gameObject.components.OfType<Collider>().Where(c => c.Live).ToList();
                float bottom = own.Count > 0 ? own.Min(c => c.bounds.min.y) : body.transform.position.y;
                if (bottom >= 0f) continue;
                body.transform.position += new Vector3(0f, -bottom, 0f);
                // The whole velocity, horizontal included, is zeroed on landing, whereas in Unity
                // the body would keep sliding subject to friction and bounciness.
                body.linearVelocity = Vector3.zero;
            }

            var colliders = live.SelectMany(g => g.components.OfType<Collider>()).Where(c => c.Live)
                .Select(c => (collider: c, body: c.attachedRigidbody, box: c.bounds, controlled: c.gameObject.GetComponent<CharacterController>() != null)).ToList();
            var now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var (a, ra, boxA, controlledA) = colliders[i];
                    var (b, rb, boxB, controlledB) = colliders[j];
                    if (a.gameObject == b.gameObject || (ra != null && ra == rb) || ignored.Contains((a, b))) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool pairs = trigger
                        ? ra != null || rb != null || controlledA || controlledB
                        : (ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic);
                    if (pairs && boxA.Intersects(boxB)) now[(a, b)] = trigger;
                }

            var before = touching;
            touching = now;
            foreach (var pair in now)
            {
                (Collider a, Collider b) = pair.Key;
                bool entered = !before.ContainsKey(pair.Key);
                if (pair.Value)
                {
                    Deliver(a, entered ? "OnTriggerEnter" : "OnTriggerStay", b);
                    Deliver(b, entered ? "OnTriggerEnter" : "OnTriggerStay", a);
                }
                else if (entered)
                {
                    Deliver(a, "OnCollisionEnter", new Collision(b));
                    Deliver(b, "OnCollisionEnter", new Collision(a));
                }
            }
            foreach (var pair in before.Where(p => p.Value && !now.ContainsKey(p.Key)))
            {
                Deliver(pair.Key.Item1, "OnTriggerExit", pair.Key.Item2);
                Deliver(pair.Key.Item2, "OnTriggerExit", pair.Key.Item1);
            }
        }

        /// <summary>To every script on the collider's object and, if it is another object, on its rigidbody's.</summary>
        private static void Deliver(Collider to, string message, object arg)
        {
            if (to.destroyed || !to.gameObject.Live) return;
            var targets = new List<GameObject> { to.gameObject };
            var body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject) targets.Add(body.gameObject);
            foreach (var b in targets.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList()) Engine.Send(b, message, arg);
        }

        internal static void Reset()
        {
            ignored.Clear();
            touching.Clear();
        }
    }
}
