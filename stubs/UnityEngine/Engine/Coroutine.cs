// Stand-in for the UnityEngine yield instructions: Coroutine, WaitForSeconds, WaitForEndOfFrame, WaitUntil, WaitWhile, AsyncOperation.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly System.Collections.Generic.List<IEnumerator> stack = new System.Collections.Generic.List<IEnumerator>();
        internal object waitingOn;
        internal float resumeTime;
        internal bool finished;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float waitUntil;

        public WaitForSecondsRealtime(float time)
        {
            waitUntil = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < waitUntil; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        internal float m_progress;
        bool m_allowSceneActivation = true;

        public bool isDone
        {
            get { return m_isDone; }
        }

        public float progress
        {
            get { return m_progress; }
        }

        public bool allowSceneActivation
        {
            get { return m_allowSceneActivation; }
            // The flag is only stored here, so a load is not held back at 0.9 progress when it is
            // false, as Unity does; only Finish moves progress, straight to 1.
            set { m_allowSceneActivation = value; }
        }

        internal void Finish()
        {
            m_progress = 1f;
            m_isDone = true;
        }
    }
}
