// Stand-in for the engine's Instantiate: copies an object tree with its components' serialized field values, references inside the tree pointing to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Component NewComponent(Type type)
        {
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return (Component)RuntimeHelpers.GetUninitializedObject(type);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return (Component)RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source is null && original is Component comp)
            {
                source = comp.m_gameObject;
            }
            if (source is null)
            {
                return original.CloneAsset();
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            List<GameObject> made = new List<GameObject>();
            GameObject root = CloneTree(source, null, map, pairs, made);
            root.name = source.name + "(Clone)";
            Func<object, object> remap = o => o != null && map.TryGetValue(o, out object c) ? c : o;
            foreach (KeyValuePair<Component, Component> p in pairs)
            {
                p.Value.CopyEngineState(p.Key, remap);
                if (p.Key is Behaviour b)
                {
                    ((Behaviour)p.Value).m_enabled = b.m_enabled;
                }
                GameObject owner = p.Value.m_gameObject;
                if (owner.isPlaceholder && Placeholders.ShouldFill(owner, p.Value.GetType()))
                {
                    // Fields that the placeholder it was copied from left blank are filled from the copy's own depth.
                    Placeholders.Fill(p.Value, owner);
                }
            }
            Transform rt = root.m_transform;
            Transform st = source.m_transform;
            if (parent is null || worldPositionStays)
            {
                rt.m_localPosition = st.position;
                rt.m_localRotation = st.rotation;
                rt.m_localScale = st.lossyScale;
            }
            if (!(parent is null))
            {
                rt.SetParent(parent, worldPositionStays);
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
            }
            if (rotation.HasValue)
            {
                rt.rotation = rotation.Value;
            }
            foreach (GameObject go in made)
            {
                go.isAsset = false;
                SceneRuntime.Register(go);
            }
            if (root.activeInHierarchy)
            {
                SceneRuntime.PropagateActive(root, true);
            }
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, GameObject parentClone, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs, List<GameObject> made)
        {
            GameObject go = new GameObject(src.name, true, src.m_transform is RectTransform);
            made.Add(go);
            go.tag = src.tag;
            go.layer = src.layer;
            go.m_activeSelf = src.m_activeSelf;
            go.isPlaceholder = src.isPlaceholder;
            // A copy of a placeholder is a fresh instance: its blank fields are filled again from its own depth.
            go.fillDepth = parentClone is null ? 0 : parentClone.fillDepth + 1;
            map[src] = go;
            map[src.m_transform] = go.m_transform;
            pairs.Add(new KeyValuePair<Component, Component>(src.m_transform, go.m_transform));
            if (!(parentClone is null))
            {
                go.m_transform.m_parent = parentClone.m_transform;
                parentClone.m_transform.children.Add(go.m_transform);
            }
            foreach (Component c in src.components.ToArray())
            {
                if (c is Transform || c.isDestroyed)
                {
                    continue;
                }
                Component copy = NewComponent(c.GetType());
                copy.m_gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.m_transform.children.ToArray())
            {
                CloneTree(child.m_gameObject, go, map, pairs, made);
            }
            return go;
        }

        // Copies the fields declared between type and stop (exclusive): engine types copy all their state,
        // script types copy what the engine serializes (public or [SerializeField], not [NonSerialized]).
        internal static void CopyAllFields(object src, object dst, Type type, Type stop, Func<object, object> remap)
        {
            for (Type t = type; t != null && t != stop && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool engine = Placeholders.IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsStatic || f.IsLiteral || (f.IsInitOnly && !engine))
                    {
                        continue;
                    }
                    if (!engine && !Placeholders.IsSerialized(f))
                    {
                        continue;
                    }
                    object value = f.GetValue(src);
                    if (CopyValue(value, f.FieldType, engine, remap, 0, out object copy))
                    {
                        f.SetValue(dst, copy);
                    }
                }
            }
        }

        static bool CopyValue(object value, Type declared, bool engine, Func<object, object> remap, int depth, out object copy)
        {
            copy = null;
            if (value == null)
            {
                return true;
            }
            Type vt = value.GetType();
            if (value is Object o)
            {
                copy = remap(o);
                return true;
            }
            if (vt.IsValueType || value is string)
            {
                copy = value;
                return true;
            }
            if (value is Delegate || depth > 7)
            {
                return false;
            }
            if (value is Array arr)
            {
                Type et = vt.GetElementType();
                Array a = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    if (CopyValue(arr.GetValue(i), et, engine, remap, depth + 1, out object e))
                    {
                        a.SetValue(e, i);
                    }
                }
                copy = a;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = vt.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)value)
                {
                    CopyValue(item, et, engine, remap, depth + 1, out object e);
                    list.Add(e);
                }
                copy = list;
                return true;
            }
            // A new instance keeps none of the source's fields here, while Unity copies an engine
            // object's serialized state, such as an event's persistent listeners.
            if (engine || Placeholders.IsEngineType(vt))
            {
                // Engine-side helper objects (events and the like) start fresh: runtime listeners are not copied.
                try
                {
                    copy = Activator.CreateInstance(vt, true);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            if (!Placeholders.IsSerializableClass(vt))
            {
                return false;
            }
            object inst;
            try
            {
                inst = Activator.CreateInstance(vt, true);
            }
            catch (Exception)
            {
                inst = RuntimeHelpers.GetUninitializedObject(vt);
            }
            for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsStatic || f.IsLiteral || f.IsInitOnly || !Placeholders.IsSerialized(f))
                    {
                        continue;
                    }
                    if (CopyValue(f.GetValue(value), f.FieldType, false, remap, depth + 1, out object fc))
                    {
                        f.SetValue(inst, fc);
                    }
                }
            }
            copy = inst;
            return true;
        }
    }
}
