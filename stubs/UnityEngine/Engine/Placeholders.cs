// Stand-in for what scenes and prefabs would give: blank placeholders for a script's unset serialized engine-object fields.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Placeholders
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engineAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>();

        internal static bool IsEngineType(Type t)
        {
            return t.Assembly == engineAssembly;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
        }

        // A type that can be made for t: t itself, or for an abstract type the first concrete subclass by name in its assembly.
        internal static Type ConcreteType(Type t)
        {
            if (!t.IsAbstract && !t.IsInterface)
            {
                return t;
            }
            if (concrete.TryGetValue(t, out Type found))
            {
                return found;
            }
            List<Type> candidates = new List<Type>();
            Type[] types;
            try
            {
                types = t.Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            foreach (Type c in types)
            {
                if (c != null && !c.IsAbstract && !c.IsGenericTypeDefinition && t.IsAssignableFrom(c))
                {
                    candidates.Add(c);
                }
            }
            candidates.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
            found = candidates.Count > 0 ? candidates[0] : null;
            concrete[t] = found;
            return found;
        }

        internal static void Fill(Component c, GameObject owner)
        {
            for (Type t = c.GetType(); t != null && !IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || !IsSerialized(f) || !typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(Object))
                    {
                        continue;
                    }
                    if (!(f.GetValue(c) is null))
                    {
                        continue;
                    }
                    Object value = Make(f.FieldType, f.Name, owner);
                    if (!(value is null))
                    {
                        f.SetValue(c, value);
                    }
                }
            }
        }

        static Object Make(Type type, string name, GameObject owner)
        {
            if (type == typeof(GameObject))
            {
                return NewChild(name, owner);
            }
            Type made = ConcreteType(type);
            if (made == null)
            {
                return null;
            }
            if (typeof(Component).IsAssignableFrom(made))
            {
                GameObject child = NewChild(name, owner);
                if (typeof(Transform).IsAssignableFrom(made))
                {
                    return child.m_transform;
                }
                return child.AddComponent(made);
            }
            return NewAsset(made, name);
        }

        internal static Object NewAsset(Type type, string name)
        {
            Object asset;
            try
            {
                asset = (Object)Activator.CreateInstance(type, true);
            }
            catch (Exception)
            {
                asset = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            }
            asset.name = name;
            return asset;
        }

        static GameObject NewChild(string name, GameObject owner)
        {
            GameObject go = new GameObject(name, owner.isAsset, true);
            go.isPlaceholder = true;
            go.fillDepth = owner.fillDepth + 1;
            go.m_transform.m_parent = owner.m_transform;
            owner.m_transform.children.Add(go.m_transform);
            return go;
        }
    }
}
