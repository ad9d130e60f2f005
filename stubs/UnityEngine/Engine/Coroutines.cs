// Stand-in for the engine's coroutine scheduler: runs each coroutine to its next yield and resumes it when its wait is over.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Coroutines
    {
        enum Wait
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            Routine,
            Operation
        }

        sealed class State
        {
            public Wait wait;
            public int frame;
        }

        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly Dictionary<Coroutine, State> states = new Dictionary<Coroutine, State>(ReferenceEqualityComparer.Instance);

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (owner.isDestroyed || owner.m_gameObject is null || !owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.owner = owner;
            co.root = routine;
            co.methodName = methodName;
            co.stack.Add(routine);
            running.Add(co);
            states[co] = new State();
            Step(co);
            return co;
        }

        static void Finish(Coroutine co)
        {
            co.finished = true;
            co.stack.Clear();
            running.Remove(co);
            states.Remove(co);
        }

        static void Step(Coroutine co)
        {
            State st = states[co];
            st.frame = Time.frameCount;
            while (!co.finished)
            {
                IEnumerator top = co.stack[co.stack.Count - 1];
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.finished)
                {
                    return;
                }
                if (!moved)
                {
                    co.stack.RemoveAt(co.stack.Count - 1);
                    if (co.stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                switch (current)
                {
                    case null:
                        st.wait = Wait.NextFrame;
                        return;
                    case WaitForSeconds w:
                        st.wait = Wait.Seconds;
                        co.resumeTime = Time.time + w.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        st.wait = Wait.EndOfFrame;
                        return;
                    case Coroutine other:
                        if (other.finished)
                        {
                            continue;
                        }
                        st.wait = Wait.Routine;
                        co.waitingOn = other;
                        return;
                    case AsyncOperation op:
                        st.wait = Wait.Operation;
                        co.waitingOn = op;
                        return;
                    case IEnumerator nested:
                        co.stack.Add(nested);
                        continue;
                    default:
                        st.wait = Wait.NextFrame;
                        return;
                }
            }
        }

        static bool Ready(Coroutine co, State st, bool endOfFrame)
        {
            if (endOfFrame)
            {
                return st.wait == Wait.EndOfFrame;
            }
            switch (st.wait)
            {
                case Wait.NextFrame:
                    return st.frame != Time.frameCount;
                case Wait.Seconds:
                    return Time.time >= co.resumeTime && st.frame != Time.frameCount;
                case Wait.Routine:
                    return co.waitingOn is Coroutine c && c.finished;
                case Wait.Operation:
                    return co.waitingOn is AsyncOperation op && op.isDone;
                default:
                    return false;
            }
        }

        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.finished)
                {
                    continue;
                }
                MonoBehaviour owner = co.owner;
                if (owner.isDestroyed || owner.m_gameObject is null || !owner.m_gameObject.activeInHierarchy)
                {
                    Finish(co);
                    continue;
                }
                if (Ready(co, states[co], endOfFrame))
                {
                    co.waitingOn = null;
                    Step(co);
                }
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (ReferenceEquals(co.owner, owner) && ReferenceEquals(co.root, routine))
                {
                    Finish(co);
                }
            }
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, owner) && !routine.finished)
            {
                Finish(routine);
            }
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (ReferenceEquals(co.owner, owner) && co.methodName == methodName)
                {
                    Finish(co);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (ReferenceEquals(co.owner, owner))
                {
                    Finish(co);
                }
            }
        }

        internal static void Reset()
        {
            running.Clear();
            states.Clear();
        }
    }
}
