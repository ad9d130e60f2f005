// Stand-in for UnityEngine.GameObject: components, tag, layer, active state, Find by name, path and tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool dontDestroyOnLoad;
        // Set on field placeholders and Resources prefabs: GetComponent<T>() adds a blank T when none is there.
        internal bool isPlaceholder;
        // Not part of the scene (a prefab from Resources, or a clone under construction).
        internal bool isAsset;
        // How deep in a chain of field placeholders this object is; fields are filled while it is below 2.
        internal int fillDepth;
        string m_tag = "Untagged";

        /// <summary>
        /// A plain field that keeps any int, while Unity accepts only layers 0 to 31 and reports an
        /// error for others.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool asset, bool rect)
        {
            this.name = name;
            isAsset = asset;
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            components.Add(m_transform);
            if (!asset)
            {
                SceneRuntime.Register(this);
            }
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag
        {
            get { return m_tag; }
            // Any string is accepted as a tag and null becomes "Untagged", while Unity rejects
            // tags that are not defined in the project.
            set { m_tag = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag)
        {
            // A plain string comparison, so an undefined tag just gives false, where Unity reports
            // an error for it.
            return m_tag == tag;
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf || isAsset || isDestroyed)
                {
                    return false;
                }
                Transform p = m_transform.m_parent;
                return p is null || p.m_gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || isDestroyed)
            {
                return;
            }
            bool before = activeInHierarchy;
            m_activeSelf = value;
            bool after = activeInHierarchy;
            if (before != after)
            {
                SceneRuntime.PropagateActive(this, after);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return SceneRuntime.AddComponent(this, componentType);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            // On a placeholder object a missing component is created and added on the spot, which
            // Unity's GetComponent never does; it only returns null.
            if (isPlaceholder && !isDestroyed && typeof(Component).IsAssignableFrom(type))
            {
                Type concrete = Placeholders.ConcreteType(type);
                if (concrete != null)
                {
                    return AddComponent(concrete);
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in components)
            {
                if (!c.isDestroyed && c is T t)
                {
                    results.Add(t);
                }
            }
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c))
                {
                    list.Add(c);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (Component c in SceneRuntime.ComponentsInChildren(this, type, includeInactive))
            {
                return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (Component c in SceneRuntime.ComponentsInChildren(this, typeof(T), includeInactive))
            {
                results.Add((T)(object)c);
            }
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInParent(typeof(T), includeInactive);
        }

        public Component GetComponentInParent(Type type)
        {
            return GetComponentInParent(type, false);
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            foreach (Component c in SceneRuntime.ComponentsInParent(this, type, includeInactive))
            {
                return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>()
        {
            return GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            foreach (Component c in SceneRuntime.ComponentsInParent(this, typeof(T), includeInactive))
            {
                list.Add((T)(object)c);
            }
            return list.ToArray();
        }

        public static GameObject Find(string name)
        {
            return SceneRuntime.Find(name);
        }


        /// <summary>
        /// An undefined tag simply finds nothing here and gives null, while Unity throws for a tag
        /// that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in SceneRuntime.AllObjects())
            {
                if (go.activeInHierarchy && go.m_tag == tag)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in SceneRuntime.AllObjects())
            {
                if (go.activeInHierarchy && go.m_tag == tag)
                {
                    list.Add(go);
                }
            }
            return list.ToArray();
        }
    }
}
