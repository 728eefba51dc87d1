// Stand-in for the Unity engine (UnityEngine): 2D physics (bodies, circle and box colliders,
// triggers, queries) and layers, written from the calls in src/. Bodies move at the fixed step;
// there is no collision response, only trigger messages.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public enum RigidbodyInterpolation2D
    {
        None,
        Interpolate,
        Extrapolate
    }

    public enum CollisionDetectionMode2D
    {
        Discrete,
        Continuous
    }

    /// <summary>
    /// A body of unit mass moved by the physics step: forces and gravity change its velocity, drag
    /// slows it, and its velocity moves its transform.
    /// </summary>
    public class Rigidbody2D : Component
    {
        [SerializeField] private Vector2 m_Velocity;
        [SerializeField] private float m_GravityScale = 1f;
        [SerializeField] private float m_Drag;
        /// <summary>
        /// angularDrag, freezeRotation, interpolation and collisionDetectionMode are only stored
        /// and Step never reads them, unlike Unity, where they change how the body moves and turns.
        /// </summary>
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private bool m_FreezeRotation;
        [SerializeField] private RigidbodyInterpolation2D m_Interpolation;
        [SerializeField] private CollisionDetectionMode2D m_CollisionDetectionMode;
        private Vector2 m_Force;
        private Vector2? m_MovePosition;
        private float? m_MoveRotation;

        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        public float gravityScale { get => m_GravityScale; set => m_GravityScale = value; }
        public float drag { get => m_Drag; set => m_Drag = value; }
        public float angularDrag { get => m_AngularDrag; set => m_AngularDrag = value; }
        public bool freezeRotation { get => m_FreezeRotation; set => m_FreezeRotation = value; }
        public RigidbodyInterpolation2D interpolation { get => m_Interpolation; set => m_Interpolation = value; }
        public CollisionDetectionMode2D collisionDetectionMode { get => m_CollisionDetectionMode; set => m_CollisionDetectionMode = value; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void AddForce(Vector2 force)
        {
            AddForce(force, ForceMode2D.Force);
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (mode == ForceMode2D.Impulse)
            {
                m_Velocity += force;
            }
            else
            {
                m_Force += force;
            }
        }

        /// <summary>
        /// The body is moved there at the next physics step.
        /// </summary>
        public void MovePosition(Vector2 position)
        {
            m_MovePosition = position;
        }

        public void MoveRotation(float angle)
        {
            m_MoveRotation = angle;
        }

        public void MoveRotation(Quaternion rotation)
        {
            m_MoveRotation = rotation.eulerAngles.z;
        }

        internal void Step(float dt)
        {
            m_Velocity += (m_Force + Physics2D.gravity * m_GravityScale) * dt;
            m_Force = Vector2.zero;
            m_Velocity *= 1f / (1f + dt * m_Drag);
            position = m_MovePosition ?? position + m_Velocity * dt;
            if (m_MoveRotation.HasValue)
            {
                transform.rotation = Quaternion.Euler(0f, 0f, m_MoveRotation.Value);
            }
            m_MovePosition = null;
            m_MoveRotation = null;
        }
    }

    /// <summary>
    /// A 3D body; only its scripted moves are used, applied at once.
    /// </summary>
    public class Rigidbody : Component
    {
        /// <summary>
        /// The transform is set at once in this stub, unlike Unity, which moves the body during the
        /// next physics step.
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rotation)
        {
            transform.rotation = rotation;
        }
    }

    /// <summary>
    /// A 2D shape on an object, scaled by its transform. It belongs to the nearest Rigidbody2D on its
    /// object or a parent.
    /// </summary>
    public abstract class Collider2D : Behaviour
    {
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private Vector2 m_Offset;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        internal Vector2 Center => transform.TransformPoint(m_Offset);

        internal abstract bool Overlaps(Collider2D other);

        internal abstract bool OverlapsCircle(Vector2 center, float radius);

        /// <summary>
        /// Distance along a unit direction at which the ray enters this shape, or null.
        /// </summary>
        internal abstract float? Raycast(Vector2 origin, Vector2 direction);
    }

    /// <summary>
    /// A circle; its radius grows with the larger of the transform's x and y scale.
    /// </summary>
    public class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius { get => m_Radius; set => m_Radius = value; }

        internal float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return m_Radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            }
        }

        internal override bool Overlaps(Collider2D other)
        {
            return other.OverlapsCircle(Center, WorldRadius);
        }

        internal override bool OverlapsCircle(Vector2 center, float radius)
        {
            return Vector2.Distance(Center, center) <= WorldRadius + radius;
        }

        internal override float? Raycast(Vector2 origin, Vector2 direction)
        {
            Vector2 toOrigin = origin - Center;
            float r = WorldRadius;
            float b = Vector2.Dot(toOrigin, direction);
            float c = toOrigin.sqrMagnitude - r * r;
            if (c <= 0f)
            {
                return 0f;
            }
            float discriminant = b * b - c;
            if (discriminant < 0f || b > 0f)
            {
                return null;
            }
            return -b - Mathf.Sqrt(discriminant);
        }
    }

    /// <summary>
    /// A box, taken as axis-aligned in the world and scaled by the transform.
    /// </summary>
    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;

        public Vector2 size { get => m_Size; set => m_Size = value; }

        /// <summary>
        /// The transform's rotation is left out of these extents, unlike Unity, where a
        /// BoxCollider2D turns with its object.
        /// </summary>
        internal Vector2 HalfExtents
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Vector2(Mathf.Abs(m_Size.x * scale.x), Mathf.Abs(m_Size.y * scale.y)) / 2f;
            }
        }

        internal override bool Overlaps(Collider2D other)
        {
            if (other is BoxCollider2D box)
            {
                Vector2 distance = Center - box.Center;
                Vector2 reach = HalfExtents + box.HalfExtents;
                return Mathf.Abs(distance.x) <= reach.x && Mathf.Abs(distance.y) <= reach.y;
            }
            return other.Overlaps(this);
        }

        internal override bool OverlapsCircle(Vector2 center, float radius)
        {
            Vector2 min = Center - HalfExtents;
            Vector2 max = Center + HalfExtents;
            Vector2 closest = new Vector2(Mathf.Clamp(center.x, min.x, max.x), Mathf.Clamp(center.y, min.y, max.y));
            return Vector2.Distance(closest, center) <= radius;
        }

        internal override float? Raycast(Vector2 origin, Vector2 direction)
        {
            Vector2 min = Center - HalfExtents;
            Vector2 max = Center + HalfExtents;
            float enter = 0f;
            float exit = float.MaxValue;
            if (!Slab(origin.x, direction.x, min.x, max.x, ref enter, ref exit) || !Slab(origin.y, direction.y, min.y, max.y, ref enter, ref exit))
            {
                return null;
            }
            return enter;
        }

        private static bool Slab(float origin, float direction, float min, float max, ref float enter, ref float exit)
        {
            if (Mathf.Abs(direction) < 1e-8f)
            {
                return origin >= min && origin <= max;
            }
            float t1 = (min - origin) / direction;
            float t2 = (max - origin) / direction;
            enter = Mathf.Max(enter, Mathf.Min(t1, t2));
            exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            return enter <= exit;
        }
    }

    /// <summary>
    /// The result of a raycast; collider is null when nothing was hit.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    /// <summary>
    /// The physics step and the scene queries. A trigger message goes to both objects when an overlap
    /// begins between two colliders, at least one a trigger and at least one on a body.
    /// </summary>
    public static class Physics2D
    {
        public const int AllLayers = ~0;

        private static readonly HashSet<(Collider2D, Collider2D)> s_Ignored = new HashSet<(Collider2D, Collider2D)>();
        private static HashSet<(Collider2D, Collider2D)> s_Touching = new HashSet<(Collider2D, Collider2D)>();

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            IgnoreCollision(collider1, collider2, true);
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            if (ignore)
            {
                s_Ignored.Add((collider1, collider2));
                s_Ignored.Add((collider2, collider1));
            }
            else
            {
                s_Ignored.Remove((collider1, collider2));
                s_Ignored.Remove((collider2, collider1));
            }
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            return OverlapCircleAll(point, radius, AllLayers);
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            List<Collider2D> hits = new List<Collider2D>();
            foreach (Collider2D collider in ActiveColliders())
            {
                if (InMask(collider, layerMask) && collider.OverlapsCircle(point, radius))
                {
                    hits.Add(collider);
                }
            }
            return hits.ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 unit = direction.normalized;
            RaycastHit2D nearest = new RaycastHit2D();
            float best = float.MaxValue;
            foreach (Collider2D collider in ActiveColliders())
            {
                if (!InMask(collider, layerMask))
                {
                    continue;
                }
                float? hit = collider.Raycast(origin, unit);
                if (hit.HasValue && hit.Value <= distance && hit.Value < best)
                {
                    best = hit.Value;
                    nearest = new RaycastHit2D { collider = collider, distance = hit.Value, point = origin + unit * hit.Value };
                }
            }
            return nearest;
        }

        private static bool InMask(Collider2D collider, int layerMask)
        {
            return (layerMask & (1 << collider.gameObject.layer)) != 0;
        }

        private static List<Collider2D> ActiveColliders()
        {
            List<Collider2D> colliders = new List<Collider2D>();
            foreach (Collider2D collider in Engine.FindSceneComponents<Collider2D>())
            {
                if (collider.enabled)
                {
                    colliders.Add(collider);
                }
            }
            return colliders;
        }

        /// <summary>
        /// Only trigger entries are reported here. Pairs with no trigger are skipped, and a pair
        /// that stops overlapping sends nothing. Unity, by contrast, also sends OnTriggerStay2D,
        /// OnTriggerExit2D and collision messages, and pushes solid colliders apart.
        /// </summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody2D body in Engine.FindSceneComponents<Rigidbody2D>())
            {
                body.Step(dt);
            }

            List<Collider2D> colliders = ActiveColliders();
            HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
            List<(Collider2D, Collider2D)> entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i];
                    Collider2D b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger)
                    {
                        continue;
                    }
                    Rigidbody2D bodyA = a.attachedRigidbody;
                    Rigidbody2D bodyB = b.attachedRigidbody;
                    if ((bodyA == null && bodyB == null) || bodyA == bodyB || s_Ignored.Contains((a, b)) || !a.Overlaps(b))
                    {
                        continue;
                    }
                    touching.Add((a, b));
                    if (!s_Touching.Contains((a, b)))
                    {
                        entered.Add((a, b));
                    }
                }
            }
            s_Touching = touching;

            foreach ((Collider2D a, Collider2D b) in entered)
            {
                SendTrigger(a, b);
                SendTrigger(b, a);
            }
        }

        private static void SendTrigger(Collider2D receiver, Collider2D other)
        {
            if (receiver.m_Destroyed || other.m_Destroyed)
            {
                return;
            }
            SendToScripts(receiver.gameObject, other);
            Rigidbody2D body = receiver.attachedRigidbody;
            if (body != null && body.gameObject != receiver.gameObject)
            {
                SendToScripts(body.gameObject, other);
            }
        }

        private static void SendToScripts(GameObject gameObject, Collider2D other)
        {
            foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>())
            {
                Engine.Send(script, "OnTriggerEnter2D", other);
            }
        }

        internal static void Reset()
        {
            s_Ignored.Clear();
            s_Touching.Clear();
            gravity = new Vector2(0f, -9.81f);
        }
    }

    /// <summary>
    /// A set of layers as a bit mask.
    /// </summary>
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int mask)
        {
            return new LayerMask { m_Mask = mask };
        }

        public static int NameToLayer(string layerName)
        {
            return TagManager.Layer(layerName);
        }

        public static string LayerToName(int layer)
        {
            return TagManager.LayerName(layer);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }

    /// <summary>
    /// The project's tags and layers, read from ProjectSettings/TagManager.asset beside the program.
    /// </summary>
    internal static class TagManager
    {
        private static readonly string[] s_BuiltinTags = { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };
        private static List<string> s_Tags;
        private static string[] s_Layers;

        internal static bool IsTag(string tag)
        {
            Load();
            return s_Tags.Contains(tag);
        }

        internal static int Layer(string name)
        {
            Load();
            return string.IsNullOrEmpty(name) ? -1 : Array.IndexOf(s_Layers, name);
        }

        internal static string LayerName(int layer)
        {
            Load();
            return layer >= 0 && layer < s_Layers.Length ? s_Layers[layer] : "";
        }

        /// <summary>
        /// Reads the "tags:" list and the 32 entries of the "layers:" list, each a "- name" line.
        /// </summary>
        private static void Load()
        {
            if (s_Tags != null)
            {
                return;
            }
            List<string> tags = new List<string>(s_BuiltinTags);
            string[] layers = new string[32];
            List<string> section = null;
            List<string> layerList = new List<string>();
            string path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset");
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line == "tags:")
                {
                    section = tags;
                }
                else if (line == "layers:")
                {
                    section = layerList;
                }
                else if (line.StartsWith("-") && section != null)
                {
                    section.Add(line.Substring(1).Trim());
                }
                else if (line.EndsWith(":"))
                {
                    section = null;
                }
            }
            for (int i = 0; i < layers.Length; i++)
            {
                layers[i] = i < layerList.Count ? layerList[i] : "";
            }
            s_Layers = layers;
            s_Tags = tags;
        }
    }
}
