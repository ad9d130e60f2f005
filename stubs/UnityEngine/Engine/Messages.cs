// Stand-in for the engine's message dispatch: finds a script's Awake, Start, Update... by name (private or public) and calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<MonoBehaviour, (Action update, Action late)> frameHooks = new Dictionary<MonoBehaviour, (Action, Action)>(ReferenceEqualityComparer.Instance);

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (cache.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            cache[key] = found;
            return found;
        }

        static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        // Calls a message with no argument; a Start that is a coroutine is started as one.
        internal static bool Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = Find(mb.GetType(), name, 0);
            if (m == null)
            {
                return false;
            }
            object result = Invoke(mb, m, null);
            if (result is IEnumerator routine && !mb.isDestroyed)
            {
                mb.StartCoroutine(routine);
            }
            return true;
        }

        // Calls a message that takes one argument (or none, as the engine allows).
        internal static bool Call(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = Find(mb.GetType(), name, 1);
            if (m != null)
            {
                object result = Invoke(mb, m, new[] { arg });
                if (result is IEnumerator routine && !mb.isDestroyed)
                {
                    mb.StartCoroutine(routine);
                }
                return true;
            }
            return Call(mb, name);
        }

        internal static bool Send(MonoBehaviour mb, string name, object value)
        {
            return value == null ? Call(mb, name) || Call(mb, name, null) : Call(mb, name, value);
        }

        internal static IEnumerator CallForEnumerator(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = value == null ? Find(mb.GetType(), name, 0) : null;
            object[] args = null;
            if (m == null)
            {
                m = Find(mb.GetType(), name, 1);
                args = new[] { value };
            }
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                return null;
            }
            return Invoke(mb, m, args) as IEnumerator;
        }

        static (Action update, Action late) Hooks(MonoBehaviour mb)
        {
            if (!frameHooks.TryGetValue(mb, out var hooks))
            {
                MethodInfo u = Find(mb.GetType(), "Update", 0);
                MethodInfo l = Find(mb.GetType(), "LateUpdate", 0);
                // An Update or LateUpdate that returns a value, such as a coroutine, is silently
                // never called here; Unity logs an error for an Update that is a coroutine.
                hooks = (u != null && u.ReturnType == typeof(void) ? u.CreateDelegate<Action>(mb) : null,
                         l != null && l.ReturnType == typeof(void) ? l.CreateDelegate<Action>(mb) : null);
                frameHooks[mb] = hooks;
            }
            return hooks;
        }

        internal static void Update(MonoBehaviour mb)
        {
            Run(Hooks(mb).update);
        }

        internal static void LateUpdate(MonoBehaviour mb)
        {
            Run(Hooks(mb).late);
        }

        static void Run(Action a)
        {
            if (a == null)
            {
                return;
            }
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void Forget(MonoBehaviour mb)
        {
            frameHooks.Remove(mb);
        }

        internal static void Reset()
        {
            frameHooks.Clear();
        }
    }
}
