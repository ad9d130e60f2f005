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
            return !f.IsStatic && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
        }

        // A plain class or struct the engine serializes by value: marked [Serializable], not an engine object or a collection.
        internal static bool IsSerializableClass(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsPrimitive && !t.IsEnum && t != typeof(string)
                && !typeof(Object).IsAssignableFrom(t) && !typeof(System.Collections.IEnumerable).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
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

        // Whether the blank fields of a component of this type on go are filled: to a bounded depth, and not again
        // inside a placeholder made for the same type, so that types holding one another stop.
        internal static bool ShouldFill(GameObject go, Type type)
        {
            if (IsEngineType(type) || go.fillDepth >= 6)
            {
                return false;
            }
            for (Transform t = go.m_transform.m_parent; !(t is null) && t.m_gameObject.fillDepth > 0; t = t.m_parent)
            {
                foreach (Component c in t.m_gameObject.components)
                {
                    if (c.GetType() == type)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        internal static void Fill(Component c, GameObject owner)
        {
            for (Type t = c.GetType(); t != null && !IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!f.IsInitOnly && IsSerialized(f) && f.GetValue(c) is Object[] slots && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        // An array the script sizes itself (e.g. Train.wagons): each empty slot is a field of its own.
                        for (int i = 0; i < slots.Length; i++)
                        {
                            slots[i] = slots[i] is null ? Make(f.FieldType.GetElementType(), f.Name + i, owner) : slots[i];
                        }
                        continue;
                    }
                    if (f.IsInitOnly || !IsSerialized(f) || !(f.GetValue(c) is null))
                    {
                        continue;
                    }
                    if (f.FieldType.IsArray || f.FieldType == typeof(string) || (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                    {
                        // The engine's serializer never leaves a string, array or list field empty: arrays and lists stay empty.
                        f.SetValue(c, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : f.FieldType == typeof(string) ? "" : Activator.CreateInstance(f.FieldType));
                        continue;
                    }
                    if (!f.FieldType.IsValueType && IsSerializableClass(f.FieldType) && !IsEngineType(f.FieldType))
                    {
                        // The engine's serializer never leaves a [Serializable] class field empty.
                        f.SetValue(c, NewSerializable(f.FieldType));
                        continue;
                    }
                    if (!typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(Object))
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
                return NewChild(name, Containers(name, owner));
            }
            Type made = ConcreteType(type);
            if (made == null)
            {
                return null;
            }
            if (typeof(Component).IsAssignableFrom(made))
            {
                // Objects of a prefab that refer to one another: a field of a type that the placeholder, one of its
                // placeholder parents or the prefab's root (the first parent that is no placeholder) already carries
                // points there.
                bool pastRoot = false;
                for (Transform t = owner.m_transform; !(t is null) && !pastRoot; t = t.m_parent)
                {
                    pastRoot = !t.m_gameObject.isPlaceholder;
                    foreach (Component c in t.m_gameObject.components)
                    {
                        if (type.IsInstanceOfType(c) && !typeof(Transform).IsAssignableFrom(made))
                        {
                            return c;
                        }
                    }
                }
                GameObject child = NewChild(name, Containers(name, owner));
                if (typeof(Transform).IsAssignableFrom(made))
                {
                    return child.m_transform;
                }
                return child.AddComponent(made);
            }
            return NewAsset(made, name);
        }

        static object NewSerializable(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (Exception)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        internal static Object NewAsset(Type type, string name)
        {
            if (type == typeof(Sprite))
            {
                Texture2D texture = new Texture2D(1, 1);
                texture.name = name;
                Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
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

        // What a field points to stands inside blank containers of its own, as in a prefab, so that code hiding or
        // moving the parent of a field's object does not reach the owner.
        static GameObject Containers(string name, GameObject owner)
        {
            GameObject outer = NewChild(name + "Group", owner);
            GameObject inner = NewChild(name + "Parent", outer);
            inner.fillDepth = outer.fillDepth = owner.fillDepth;
            return inner;
        }

        internal static GameObject NewChild(string name, GameObject owner)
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
