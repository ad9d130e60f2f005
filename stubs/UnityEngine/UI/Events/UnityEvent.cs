// Stand-in for UnityEngine.Events.UnityEvent: a list of runtime listeners called in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        protected void Add(Delegate call)
        {
            if (call == null)
            {
                throw new ArgumentNullException(nameof(call));
            }
            listeners.Add(call);
        }

        protected void Remove(Delegate call)
        {
            // Removes every registration of the same target and method, as the engine does.
            listeners.RemoveAll(d => d.Target == call.Target && d.Method == call.Method);
        }

        // A listener added or removed while the event runs takes effect from the next Invoke.
        protected Delegate[] Snapshot()
        {
            return listeners.ToArray();
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            Remove(call);
        }

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
