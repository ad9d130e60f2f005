using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// Delivers game events (enum values) to the observers registered for the event's enum type.
    /// An event dispatched while an observer is handling another one is queued and delivered once
    /// the current one has reached every observer, so handlers never run inside each other.
    /// </summary>
    public static class EventSystem
    {
        private struct PendingEvent
        {
            public Type type;
            public IComparable gameEvent;
            public object data;
        }

        private static readonly Dictionary<Type, List<IEventObserver>> observers = new Dictionary<Type, List<IEventObserver>>();
        private static readonly Queue<PendingEvent> pending = new Queue<PendingEvent>();
        private static bool delivering;

        public static void Register(IEventObserver observer, params Type[] eventTypes)
        {
            if (observer == null || eventTypes == null)
            {
                return;
            }
            foreach (Type type in eventTypes)
            {
                List<IEventObserver> list;
                if (!observers.TryGetValue(type, out list))
                {
                    list = new List<IEventObserver>();
                    observers[type] = list;
                }
                if (!list.Contains(observer))
                {
                    list.Add(observer);
                }
            }
        }

        public static void Unregister(IEventObserver observer, params Type[] eventTypes)
        {
            if (observer == null || eventTypes == null)
            {
                return;
            }
            foreach (Type type in eventTypes)
            {
                List<IEventObserver> list;
                if (observers.TryGetValue(type, out list))
                {
                    list.Remove(observer);
                }
            }
        }

        /// <summary>
        /// Dispatches an event. The observers receive no data for none, the value itself for one,
        /// and the object[] for two or more.
        /// </summary>
        public static void Dispatch<T>(T gameEvent, params object[] data) where T : IComparable
        {
            object payload = null;
            if (data != null && data.Length == 1)
            {
                payload = data[0];
            }
            else if (data != null && data.Length > 1)
            {
                payload = data;
            }

            pending.Enqueue(new PendingEvent { type = gameEvent.GetType(), gameEvent = gameEvent, data = payload });
            if (delivering)
            {
                return;
            }

            delivering = true;
            try
            {
                while (pending.Count > 0)
                {
                    Deliver(pending.Dequeue());
                }
            }
            finally
            {
                delivering = false;
            }
        }

        private static void Deliver(PendingEvent e)
        {
            List<IEventObserver> list;
            if (!observers.TryGetValue(e.type, out list))
            {
                return;
            }
            // A copy, so observers may register or unregister while handling. One that has been
            // unregistered by an earlier observer of the same event is skipped.
            foreach (IEventObserver observer in list.ToArray())
            {
                if (!list.Contains(observer))
                {
                    continue;
                }
                // A failing observer is reported and the others still receive the event, as the
                // engine reports a failing script and keeps running the others.
                try
                {
                    observer.HandleEvent(e.gameEvent, e.data);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }
    }
}
