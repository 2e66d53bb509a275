// Plain stand-in for the Unity engine: GameObject, a named, tagged, layered holder of components
// (its Transform first) that can be active or not.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool asset;
        [NonSerialized] internal bool dontDestroyOnLoad;
        [NonSerialized] Transform _transform;
        bool _activeSelf = true;

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            asset = Engine.LoadingAssets;
            bool ui = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            _transform = ui ? new RectTransform() : new Transform();
            _transform._gameObject = this;
            this.components.Add(_transform);
            Engine.Track(this);
            if (components == null) return;
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
            }
        }

        public Transform transform { get { return _transform; } }
        /// <summary>
        /// The setter stores any string, even one that is not a defined tag, whereas Unity raises
        /// an error when a tag is not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored with no range check, whereas Unity accepts only layers 0 to 31 and
        /// logs an error for others.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t.parent)
                {
                    if (!t.gameObject._activeSelf) return false;
                }
                return true;
            }
        }

        /// <summary>A prefab made by a registered resource loader: no lifecycle, in no scene.</summary>
        internal bool IsAsset { get { return _transform.root.gameObject.asset; } }
        internal bool IsLive { get { return !destroyed && !IsAsset; } }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || destroyed) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (!value && was) Engine.Deactivate(this);
            if (value && activeInHierarchy) Engine.Activate(this);
        }

        internal void SetActiveSilently(bool value) { _activeSelf = value; }

        internal void ReplaceTransform(Transform t)
        {
            components[components.IndexOf(_transform)] = t;
            _transform = t;
        }

        // --- components ---

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform)) return RectTransform.Upgrade(this);
            if (componentType == typeof(Transform)) return _transform;
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("Cannot add component of type " + componentType.Name);
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null) AddComponent(t);
                }
            }
            Component c = Engine.NewComponent(componentType, this);
            if (IsLive && activeInHierarchy) Engine.Wake(this);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t) return t;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t) list.Add(t);
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            foreach (GameObject go in Engine.Tree(this))
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    if (c is T t) list.Add(t);
                }
            }
            return list.ToArray();
        }

        // --- messages: the named method on every component of this object ---

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (!destroyed && activeInHierarchy)
            {
                foreach (Component c in components.ToArray())
                {
                    if (!c.destroyed && Engine.CallByName(c, methodName, value, true)) received = true;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // --- finding live scene objects ---

        /// <summary>The active object of that name, or the one a "/" path from a root names.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int cut = path.IndexOf('/');
                string rootName = cut < 0 ? path : path.Substring(0, cut);
                foreach (GameObject go in Engine.LiveObjects())
                {
                    if (go.transform.parent != null || go.name != rootName) continue;
                    Transform t = cut < 0 ? go.transform : go.transform.Find(path.Substring(cut + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (go.name == name && go.activeInHierarchy) return go;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (go.tag == tag && go.activeInHierarchy) return go;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (go.tag == tag && go.activeInHierarchy) list.Add(go);
            }
            return list.ToArray();
        }
    }
}
