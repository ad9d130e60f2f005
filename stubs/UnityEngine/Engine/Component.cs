// Stand-in for UnityEngine.Component: the part of a GameObject, with the GameObject's lookups forwarded.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;
        // Life cycle state, kept by SceneRuntime.
        internal bool awoken;
        internal bool started;
        internal bool enableCalled;
        internal bool startQueued;

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject?.m_transform; }
        }

        public override string name
        {
            // With no GameObject the name falls back to the Object's own name, while in Unity a
            // component always belongs to a GameObject and its name always comes from there.
            get { return m_gameObject is null ? base.name : m_gameObject.name; }
            set
            {
                if (m_gameObject is null)
                {
                    base.name = value;
                }
                else
                {
                    m_gameObject.name = value;
                }
            }
        }

        public string tag
        {
            get { return m_gameObject.tag; }
            set { m_gameObject.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_gameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return m_gameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return m_gameObject.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results)
        {
            m_gameObject.GetComponents(results);
        }

        public Component[] GetComponents(Type type)
        {
            return m_gameObject.GetComponents(type);
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public Component GetComponentInChildren(Type type)
        {
            return m_gameObject.GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return m_gameObject.GetComponentInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            m_gameObject.GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            m_gameObject.GetComponentsInChildren(includeInactive, results);
        }

        public T GetComponentInParent<T>()
        {
            return m_gameObject.GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentInParent<T>(includeInactive);
        }

        public Component GetComponentInParent(Type type)
        {
            return m_gameObject.GetComponentInParent(type, false);
        }

        public T[] GetComponentsInParent<T>()
        {
            return m_gameObject.GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentsInParent<T>(includeInactive);
        }

        // Copies this component's engine state from a component of the same type (Instantiate).
        internal virtual void CopyEngineState(Component source, Func<object, object> remap)
        {
            Cloner.CopyAllFields(source, this, GetType(), typeof(Component), remap);
        }
    }
}
