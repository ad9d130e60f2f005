// Stand-in for the engine's scene loop: the live objects, component life cycle (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) and end-of-frame destruction.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class SceneRuntime
    {
        // Every live scene object, in creation order; destroyed ones are dropped at the end of the frame.
        static readonly List<GameObject> objects = new List<GameObject>();
        static bool objectsDirty;
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static List<GameObject> AllObjects()
        {
            return objects;
        }

        internal static List<GameObject> Roots()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in objects)
            {
                if (!go.isDestroyed && go.m_transform.m_parent is null)
                {
                    roots.Add(go);
                }
            }
            return roots;
        }

        internal static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            bool rooted = name.StartsWith("/");
            string[] parts = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return null;
            }
            foreach (GameObject go in objects)
            {
                if (go.isDestroyed || !go.activeInHierarchy || go.name != parts[parts.Length - 1])
                {
                    continue;
                }
                Transform t = go.m_transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0; i--)
                {
                    t = t.m_parent;
                    if (t is null || t.m_gameObject.name != parts[i])
                    {
                        match = false;
                        break;
                    }
                }
                if (match && (!rooted || t.m_parent is null))
                {
                    return go;
                }
            }
            return null;
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.isDestroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.isDestroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static IEnumerable<Component> ComponentsInChildren(GameObject go, Type type, bool includeInactive)
        {
            // The object itself is searched whatever its active state; its children only while active.
            if (go.isDestroyed)
            {
                yield break;
            }
            bool found = false;
            Stack<Transform> stack = new Stack<Transform>();
            stack.Push(go.m_transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                GameObject g = t.m_gameObject;
                if (g.isDestroyed || (!includeInactive && !g.m_activeSelf && g != go))
                {
                    continue;
                }
                foreach (Component c in g.components.ToArray())
                {
                    if (!c.isDestroyed && type.IsInstanceOfType(c))
                    {
                        found = true;
                        yield return c;
                    }
                }
                for (int i = t.children.Count - 1; i >= 0; i--)
                {
                    stack.Push(t.children[i]);
                }
            }
            // On a placeholder with no match, the result of GetComponent is yielded, unlike Unity,
            // which returns no component in that case.
            if (!found && go.isPlaceholder)
            {
                Component added = go.GetComponent(type);
                if (added != null)
                {
                    yield return added;
                }
            }
        }

        internal static IEnumerable<Component> ComponentsInParent(GameObject go, Type type, bool includeInactive)
        {
            for (Transform t = go.m_transform; !(t is null); t = t.m_parent)
            {
                GameObject g = t.m_gameObject;
                if (!includeInactive && !(g.isAsset ? g.m_activeSelf : g.activeInHierarchy))
                {
                    continue;
                }
                foreach (Component c in g.components.ToArray())
                {
                    if (!c.isDestroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go.isDestroyed || type == null)
            {
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.m_transform is RectTransform))
                {
                    MakeRect(go);
                }
                return go.m_transform;
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("Cannot add component of type " + type.Name);
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && !needed.IsAbstract && HasComponent(go, needed) == null)
                    {
                        AddComponent(go, needed);
                    }
                }
            }
            Component c = Cloner.NewComponent(type);
            c.m_gameObject = go;
            go.components.Add(c);
            // Unset serialized fields are filled with placeholder objects, unlike Unity, where
            // engine-object reference fields of a component added at run time stay null.
            if (Placeholders.ShouldFill(go, type))
            {
                Placeholders.Fill(c, go);
            }
            if (go.activeInHierarchy)
            {
                Awaken(c);
            }
            return c;
        }

        static Component HasComponent(GameObject go, Type type)
        {
            foreach (Component c in go.components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        // Replaces a GameObject's Transform with a RectTransform that keeps its place in the hierarchy.
        static void MakeRect(GameObject go)
        {
            Transform old = go.m_transform;
            RectTransform rt = new RectTransform();
            rt.m_gameObject = go;
            rt.m_localPosition = old.m_localPosition;
            rt.m_localRotation = old.m_localRotation;
            rt.m_localScale = old.m_localScale;
            rt.m_parent = old.m_parent;
            if (!(old.m_parent is null))
            {
                List<Transform> siblings = old.m_parent.children;
                siblings[siblings.IndexOf(old)] = rt;
            }
            foreach (Transform c in old.children)
            {
                c.m_parent = rt;
                rt.children.Add(c);
            }
            old.children.Clear();
            old.isDestroyed = true;
            go.components[0] = rt;
            go.m_transform = rt;
        }

        static void Awaken(Component c)
        {
            if (c.awoken)
            {
                return;
            }
            c.awoken = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb is null)
            {
                return;
            }
            behaviours.Add(mb);
            Messages.Call(mb, "Awake");
            if (!mb.isDestroyed && mb.m_enabled && mb.m_gameObject.activeInHierarchy)
            {
                Enable(mb);
            }
        }

        static void Enable(MonoBehaviour mb)
        {
            if (mb.enableCalled)
            {
                return;
            }
            mb.enableCalled = true;
            Messages.Call(mb, "OnEnable");
            if (!mb.started && !mb.startQueued)
            {
                mb.startQueued = true;
                pendingStart.Add(mb);
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.enableCalled)
            {
                return;
            }
            mb.enableCalled = false;
            Messages.Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb is null || !mb.awoken || mb.m_gameObject is null || !mb.m_gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.m_enabled)
            {
                Enable(mb);
            }
            else
            {
                Disable(mb);
            }
        }

        // The objects whose active state follows go's: go and the descendants that are active themselves.
        static List<GameObject> ActiveSubtree(GameObject go)
        {
            List<GameObject> list = new List<GameObject>();
            Stack<Transform> stack = new Stack<Transform>();
            stack.Push(go.m_transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!ReferenceEquals(t, go.m_transform) && !t.m_gameObject.m_activeSelf)
                {
                    continue;
                }
                list.Add(t.m_gameObject);
                for (int i = t.children.Count - 1; i >= 0; i--)
                {
                    stack.Push(t.children[i]);
                }
            }
            return list;
        }

        internal static void PropagateActive(GameObject go, bool nowActive)
        {
            foreach (GameObject g in ActiveSubtree(go))
            {
                if (g.isDestroyed)
                {
                    continue;
                }
                foreach (Component c in g.components.ToArray())
                {
                    if (c.isDestroyed)
                    {
                        continue;
                    }
                    if (nowActive)
                    {
                        if (!g.activeInHierarchy)
                        {
                            break;
                        }
                        if (!c.awoken)
                        {
                            Awaken(c);
                        }
                        else if (c is MonoBehaviour mb && mb.m_enabled)
                        {
                            Enable(mb);
                        }
                    }
                    else if (c is MonoBehaviour mb)
                    {
                        Disable(mb);
                        Coroutines.StopAll(mb);
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            obj.destroyPending = true;
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.isDestroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
            }
            else
            {
                obj.isDestroyed = true;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            Stack<Transform> stack = new Stack<Transform>();
            stack.Push(go.m_transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                all.Add(t.m_gameObject);
                for (int i = t.children.Count - 1; i >= 0; i--)
                {
                    stack.Push(t.children[i]);
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        Disable(mb);
                    }
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.awoken && !mb.isDestroyed)
                    {
                        Coroutines.StopAll(mb);
                        Messages.Call(mb, "OnDestroy");
                    }
                }
            }
            Transform parent = go.m_transform.m_parent;
            if (!(parent is null))
            {
                parent.children.Remove(go.m_transform);
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components)
                {
                    c.isDestroyed = true;
                }
                g.isDestroyed = true;
            }
            objectsDirty = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                Coroutines.StopAll(mb);
                if (mb.awoken)
                {
                    Messages.Call(mb, "OnDestroy");
                }
            }
            c.isDestroyed = true;
            c.m_gameObject?.components.Remove(c);
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                MonoBehaviour[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.startQueued = false;
                    if (mb.started || mb.isDestroyed)
                    {
                        continue;
                    }
                    if (!mb.isActiveAndEnabled)
                    {
                        continue;
                    }
                    mb.started = true;
                    Messages.Call(mb, "Start");
                }
            }
        }

        internal static void RunFrame(float deltaSeconds)
        {
            Time.Advance(deltaSeconds);
            Input.BeginFrame();
            UnityEngine.SceneManagement.SceneManager.ProcessPending();
            Resources.ProcessPending();
            RunStarts();
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && !mb.isDestroyed && mb.isActiveAndEnabled)
                {
                    Messages.Update(mb);
                }
            }
            Coroutines.Tick(false);
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && !mb.isDestroyed && mb.isActiveAndEnabled)
                {
                    Messages.LateUpdate(mb);
                }
            }
            Coroutines.Tick(true);
            ProcessDestroyQueue();
            if (objectsDirty)
            {
                objects.RemoveAll(o => o.isDestroyed);
                objectsDirty = false;
            }
            behaviours.RemoveAll(b =>
            {
                if (b.isDestroyed)
                {
                    Messages.Forget(b);
                    return true;
                }
                return false;
            });
            Input.EndFrame();
        }

        static void ProcessDestroyQueue()
        {
            if (destroyQueue.Count == 0)
            {
                return;
            }
            List<KeyValuePair<Object, float>> due = new List<KeyValuePair<Object, float>>();
            for (int i = destroyQueue.Count - 1; i >= 0; i--)
            {
                if (destroyQueue[i].Value <= Time.time || destroyQueue[i].Key.isDestroyed)
                {
                    due.Insert(0, destroyQueue[i]);
                    destroyQueue.RemoveAt(i);
                }
            }
            foreach (KeyValuePair<Object, float> item in due)
            {
                DestroyNow(item.Key);
            }
        }

        internal static void Broadcast(string message, object arg)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.isDestroyed && mb.isActiveAndEnabled)
                {
                    Messages.Call(mb, message, arg);
                }
            }
        }

        internal static void DestroyRoots(bool keepDontDestroy)
        {
            foreach (GameObject go in Roots())
            {
                if (!(keepDontDestroy && go.dontDestroyOnLoad))
                {
                    DestroyNow(go);
                }
            }
        }

        internal static void Reset()
        {
            // OnDestroy handlers may make new objects; those go too, within a few passes.
            for (int pass = 0; pass < 3 && Roots().Count > 0; pass++)
            {
                DestroyRoots(false);
            }
            objects.Clear();
            objectsDirty = false;
            behaviours.Clear();
            pendingStart.Clear();
            destroyQueue.Clear();
        }
    }
}
