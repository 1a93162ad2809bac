// Stand-in for part of the Unity engine: objects, game objects, components and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal readonly int id;
        internal bool destroyed;
        private string objectName = "";

        public Object()
        {
            id = Host.Register(this);
        }

        public virtual string name { get => objectName; set => objectName = value; }

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = Alive(a), bAlive = Alive(b);
            if (!aAlive || !bAlive) return aAlive == bAlive;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => (other == null || other is Object) && this == (Object)other;

        public override int GetHashCode() => id;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Instantiate((Object)original, position, rotation);

        /// <summary>
        /// Unity also instantiates a component, by cloning its GameObject, and other Object types,
        /// but this stub casts to GameObject, so any other argument throws InvalidCastException.
        /// </summary>
        public static Object Instantiate(Object original) => Serialized.Clone((GameObject)original);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = Serialized.Clone((GameObject)original, go =>
            {
                go.transform.position = position;
                go.transform.rotation = rotation;
            });
            return clone;
        }

        public static void Destroy(Object obj)
        {
            if (Alive(obj)) Host.pendingDestroy.Add(obj);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset;
        private bool active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Host.roots.Add(this);
            bool rect = components.Contains(typeof(RectTransform));
            Attach(rect ? new RectTransform() : new Transform());
            foreach (Type type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public Transform transform { get; private set; }

        /// <summary>
        /// Unity throws when a tag that is not defined in the project is assigned, but this stub
        /// stores any string.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal bool InScene
        {
            get
            {
                Transform root = transform;
                while (root.parent != null) root = root.parent;
                return !root.gameObject.asset && Alive(this);
            }
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            if (component is Transform t) transform = t;
            components.Add(component);
            Host.components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = Attach((Component)Activator.CreateInstance(type, true));
            if (component is MonoBehaviour script && Host.started && InScene && activeInHierarchy) Host.Enable(script);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// By default, Unity returns a component only from an active GameObject, but this stub
        /// searches the object and all its children whether or not they are active.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool live = Host.started && InScene;
            if (!value && live) Host.Disable(this);
            active = value;
            if (value && live && activeInHierarchy) Host.Activate(this);
            if (!value) Host.StopInactiveRoutines();
        }

        public static GameObject Find(string name) => Host.Find(name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour script && Host.started && gameObject.InScene && gameObject.activeInHierarchy)
                {
                    if (value) Host.Enable(script); else Host.Disable(script);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnableSent, startSent;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartRoutine(this, routine);

        public void StopAllCoroutines() => Host.StopRoutines(this);
    }

    public class Transform : Component, IEnumerable
    {
        [SerializeField] private Vector3 m_LocalPosition;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_LocalScale = new Vector3(1, 1, 1);
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = LossyScale;
            if (parentTransform != null) parentTransform.children.Remove(this);
            else Host.roots.Remove(gameObject);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            else Host.roots.Add(gameObject);
            position = worldPosition;
            rotation = worldRotation;
            Vector3 parentScale = newParent != null ? newParent.LossyScale : new Vector3(1, 1, 1);
            m_LocalScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
        }

        internal void SetParentRaw(Transform newParent)
        {
            parentTransform = newParent;
            newParent.children.Add(this);
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        internal Vector3 LossyScale
        {
            get
            {
                Vector3 s = parent != null ? parent.LossyScale : new Vector3(1, 1, 1);
                return new Vector3(s.x * m_LocalScale.x, s.y * m_LocalScale.y, s.z * m_LocalScale.z);
            }
        }

        public Vector3 position
        {
            get => parent == null ? m_LocalPosition : parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? m_LocalRotation : parent.rotation * m_LocalRotation;
            set
            {
                Quaternion q = value.OrIdentity();
                m_LocalRotation = parent == null ? q : Quaternion.Inverse(parent.rotation) * q;
            }
        }

        internal Vector3 TransformPoint(Vector3 local)
        {
            Vector3 scaled = new Vector3(local.x * m_LocalScale.x, local.y * m_LocalScale.y, local.z * m_LocalScale.z);
            Vector3 inParent = m_LocalPosition + m_LocalRotation * scaled;
            return parent == null ? inParent : parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 inParent = parent == null ? world : parent.InverseTransformPoint(world);
            Vector3 unrotated = Quaternion.Inverse(m_LocalRotation) * (inParent - m_LocalPosition);
            return new Vector3(unrotated.x / m_LocalScale.x, unrotated.y / m_LocalScale.y, unrotated.z / m_LocalScale.z);
        }

        public void Translate(Vector3 translation)
        {
            position = position + rotation * translation;
        }
    }
}
