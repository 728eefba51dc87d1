// Stand-in for the Unity engine (UnityEngine): the object model (Object, GameObject, Component,
// Behaviour, MonoBehaviour) and the script attributes, written from the calls in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null and is false as
    /// a bool, as in Unity.
    /// </summary>
    public class Object
    {
        internal bool m_Destroyed;
        private string m_Name = "";

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return IsNull(this);
            }
            return other is Object obj && this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return $"{name} ({GetType().FullName})";
        }

        private static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.m_Destroyed;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Cloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Cloner.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Cloner.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Cloner.Clone(original, parent, true, position, rotation);
        }

        /// <summary>
        /// Destruction happens at the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Engine.ScheduleDestroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            Engine.ScheduleDestroy(obj, t);
        }

        /// <summary>
        /// Unity moves the object into a separate scene that survives scene loads. Here the call
        /// does nothing, and the object stays exactly where it is.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            // There is only one scene, so nothing is ever unloaded.
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T found in Engine.FindSceneComponents<T>())
            {
                return found;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return new List<T>(Engine.FindSceneComponents<T>()).ToArray();
        }
    }

    /// <summary>
    /// A node of the scene holding a Transform and components. A prefab is a GameObject kept outside
    /// the scene (see Engine.CreatePrefab): it is never found, updated or awakened until instantiated.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsPrefab;
        internal bool m_Building;
        internal bool m_WasActive;
        internal bool m_Instantiated;
        private readonly Transform m_Transform;
        private string m_Tag = "Untagged";
        private int m_Layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            m_WasActive = true;
            Engine.Register(this);
        }

        /// <summary>
        /// A copy made by Instantiate, so not part of the scene as built.
        /// </summary>
        internal GameObject(string name, bool building) : this(name)
        {
            m_Instantiated = true;
            m_Building = building;
            m_WasActive = false;
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || m_Building || m_Destroyed)
                {
                    return false;
                }
                Transform parent = m_Transform.parent;
                return parent == null ? !m_IsPrefab : parent.gameObject.activeInHierarchy;
            }
        }

        public string tag
        {
            get => m_Tag;
            set
            {
                if (!TagManager.IsTag(value))
                {
                    throw new UnityException($"Tag: {value} is not defined.");
                }
                m_Tag = value;
            }
        }

        public int layer
        {
            get => m_Layer;
            set => m_Layer = value;
        }

        public bool CompareTag(string tag)
        {
            return m_Tag == tag;
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            Engine.RefreshActivation(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (required.m_Type != null && GetComponent(required.m_Type) == null)
                {
                    AddComponent(required.m_Type);
                }
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (activeInHierarchy)
            {
                Engine.Awaken(component);
            }
            return component;
        }

        internal void Attach(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component component in m_Components)
            {
                if (!component.m_Destroyed && type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_Components)
            {
                if (!component.m_Destroyed && component is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in m_Components)
            {
                if (!component.m_Destroyed && component is T match)
                {
                    found.Add(match);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default;
        }

        /// <summary>
        /// This object first, then its active descendants in hierarchy order.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            CollectInChildren(this, found, true);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(GameObject gameObject, List<T> found, bool self)
        {
            if (!self && !gameObject.m_ActiveSelf)
            {
                return;
            }
            found.AddRange(gameObject.GetComponents<T>());
            foreach (Transform child in gameObject.transform.m_Children)
            {
                CollectInChildren(child.gameObject, found, false);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform current = m_Transform; current != null; current = current.parent)
            {
                // Unity's GetComponentInParent skips inactive GameObjects unless includeInactive
                // is true. This stub checks every ancestor, starting with this object, whether or
                // not it is active.
                T found = current.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public static GameObject FindWithTag(string tag)
        {
            GameObject[] found = FindGameObjectsWithTag(tag);
            return found.Length > 0 ? found[0] : null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            if (!TagManager.IsTag(tag))
            {
                throw new UnityException($"Tag: {tag} is not defined.");
            }
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject gameObject in Engine.SceneObjects())
            {
                if (gameObject.activeInHierarchy && gameObject.m_Tag == tag)
                {
                    found.Add(gameObject);
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// A primitive is an object with a Renderer; there is no 3D physics to give it a collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Unity's CreatePrimitive also adds a MeshFilter holding the shape's mesh. This stub
            // adds only a MeshRenderer, so looking for a mesh filter on the result finds none.
            GameObject primitive = new GameObject(type.ToString());
            primitive.AddComponent<MeshRenderer>();
            return primitive;
        }
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }

    /// <summary>
    /// A part of a GameObject. Its lookups all go through the GameObject it sits on.
    /// </summary>
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject.transform;

        public override string name
        {
            get => m_GameObject.name;
            set => m_GameObject.name = value;
        }

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public bool CompareTag(string tag)
        {
            return m_GameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public bool TryGetComponent<T>(out T component)
        {
            return m_GameObject.TryGetComponent(out component);
        }

        public T[] GetComponents<T>()
        {
            return m_GameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>();
        }

        public T GetComponentInParent<T>()
        {
            return m_GameObject.GetComponentInParent<T>();
        }
    }

    /// <summary>
    /// A component that can be enabled and disabled; a disabled one gets no frame callbacks.
    /// </summary>
    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        internal bool m_Awake;
        internal bool m_EnableCalled;
        internal bool m_Started;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                Engine.RefreshEnabled(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject.activeInHierarchy;
    }

    /// <summary>
    /// Base of the game's scripts. Their messages (Awake, Start, Update, ...) are found by name and
    /// called by the frame loop in Engine.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Engine.CancelInvoke(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.CancelInvoke(this, methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return Engine.IsInvoking(this, methodName);
        }
    }

    /// <summary>
    /// The error Unity raises for engine misuse, such as an undefined tag.
    /// </summary>
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Marks a private field as saved with the object, so Instantiate copies it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>
    /// Adding a component with this attribute first adds the named component if it is missing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type;

        /// <summary>
        /// Unity's RequireComponent also has constructors taking two or three types. This stub
        /// accepts only one, so an attribute naming several types will not compile against it.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            m_Type = requiredComponent;
        }
    }

    /// <summary>
    /// Inspector layout only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is discarded here, whereas Unity keeps it in the attribute's public
        /// header field. Tooltip and Range below likewise drop their tooltip, min and max arguments
        /// instead of storing them.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    /// <summary>
    /// Inspector layout only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    /// <summary>
    /// Inspector layout only: the engine does not clamp the field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    /// <summary>
    /// Editor menu placement only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    /// <summary>
    /// Copies objects for Instantiate: a fresh instance of every component, with its public and
    /// [SerializeField] fields copied, and references into the copied hierarchy pointed at the copies.
    /// </summary>
    internal static class Cloner
    {
        internal static T Clone<T>(T original, Transform parent, bool placed, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // Unity's Instantiate also copies other kinds of Object, such as a
                // ScriptableObject or a Material. This stub throws for anything that is neither a
                // GameObject nor a Component.
                throw new ArgumentException("Instantiate takes a GameObject or a Component", nameof(original));
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            copy.m_Building = true;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }

            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            if (placed)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation.Value;
            }
            copy.m_Building = false;
            Engine.RefreshActivation(copy);
            return (T)map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, true);
            map[source] = copy;
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            map[source.transform] = copy.transform;
            foreach (Component component in source.m_Components)
            {
                if (component is Transform || component.m_Destroyed)
                {
                    continue;
                }
                Component fresh = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(fresh);
                map[component] = fresh;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.m_Building = false;
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(field))
                    {
                        field.SetValue(to, CopyValue(field.GetValue(from), map));
                    }
                }
            }
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType))
            {
                return false;
            }
            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null field stays null in the copy. Unity's serializer instead gives a null
                // field of a [Serializable] class type a new default instance in the clone.
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case string _:
                    return value;
                case Array array:
                    Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    IList listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(CopyValue(item, map));
                    }
                    return listCopy;
            }
            Type type = value.GetType();
            if (!type.IsValueType && type.IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }
            // Any other reference type, such as a Dictionary, is returned as is, so the original
            // and the copy share one instance. Unity does not serialize such fields, so in Unity
            // the clone keeps whatever its field initializer or constructor set.
            return value;
        }
    }
}
