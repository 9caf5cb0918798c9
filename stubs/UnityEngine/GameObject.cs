// Stand-in for the Unity engine (UnityEngine): GameObject, a node of the scene holding components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool isPrefab;
        internal bool dontDestroyOnLoad;
        internal bool beingDestroyed;
        bool selfActive = true;
        Transform ownTransform;
        string objectTag = "Untagged";

        public GameObject() : this("New Game Object", false)
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool prefab)
        {
            isPrefab = prefab;
            this.name = name;
            ownTransform = new Transform();
            ownTransform.owner = this;
            this.components.Add(ownTransform);
            if (!prefab)
            {
                EngineHost.Register(this);
            }
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored here, while Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return objectTag; }
            // Any string is accepted here, and null becomes Untagged, whereas Unity throws when
            // the tag is not defined in its tag settings.
            set { objectTag = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag)
        {
            return objectTag == tag;
        }

        public bool activeSelf
        {
            get { return selfActive; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed)
                {
                    return false;
                }
                for (Transform t = ownTransform; !ReferenceEquals(t, null); t = t.parentTransform)
                {
                    if (!t.owner.selfActive)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value)
            {
                return;
            }
            selfActive = value;
            EngineHost.RefreshTree(this);
        }

        internal void SetActiveQuietly(bool value)
        {
            selfActive = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the attribute's first type is added, whereas Unity also adds the second and
                // third types a RequireComponent can name.
                Type needed = required.m_Type0;
                if (needed != null && !needed.IsAbstract && needed != typeof(Transform) && Object.IsNull(GetComponent(needed)))
                {
                    AddComponent(needed);
                }
            }
            Component c = EngineHost.CreateComponent(componentType);
            EngineHost.Attach(this, c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed)
                {
                    found.Add((T)(object)c);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            List<T> found = new List<T>();
            Collect(this, typeof(T), false, found, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public Component GetComponentInChildren(Type type)
        {
            List<Component> found = new List<Component>();
            Collect(this, type, false, found, true);
            return found.Count > 0 ? found[0] : null;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = ownTransform; !ReferenceEquals(t, null); t = t.parentTransform)
            {
                if (t.owner.activeInHierarchy)
                {
                    T c = t.owner.GetComponent<T>();
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(this, typeof(T), includeInactive, found, false);
            return found.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            Collect(this, typeof(T), false, results, false);
        }

        static void Collect<T>(GameObject go, Type type, bool includeInactive, List<T> found, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    found.Add((T)(object)c);
                    if (firstOnly)
                    {
                        return;
                    }
                }
            }
            foreach (Transform child in go.ownTransform.children.ToArray())
            {
                Collect(child.owner, type, includeInactive, found, firstOnly);
                if (firstOnly && found.Count > 0)
                {
                    return;
                }
            }
        }

        public void SendMessage(string methodName)
        {
            EngineHost.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            EngineHost.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            EngineHost.SendMessage(this, methodName, value, true, options);
        }

        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject go in EngineHost.SceneObjects())
            {
                if (go.name != path[path.Length - 1] || !go.activeInHierarchy)
                {
                    continue;
                }
                Transform t = go.ownTransform;
                bool match = true;
                for (int i = path.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parentTransform;
                    match = !ReferenceEquals(t, null) && t.owner.name == path[i];
                }
                if (match && (!name.StartsWith("/") || ReferenceEquals(t.parentTransform, null)))
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined just gives an empty array here, whereas Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in EngineHost.SceneObjects())
            {
                if (go.objectTag == tag && go.activeInHierarchy)
                {
                    found.Add(go);
                }
            }
            return found.ToArray();
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
    }
}
