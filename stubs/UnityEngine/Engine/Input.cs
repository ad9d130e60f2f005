// Stand-in for UnityEngine.Input and Touch: touches and the back key come from the host, one queued frame at a time.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly Queue<Touch[]> queued = new Queue<Touch[]>();
        static Touch[] current = new Touch[0];
        static readonly Dictionary<int, Vector2> lastPositions = new Dictionary<int, Vector2>();
        static bool backQueued;
        static bool backThisFrame;

        internal static void Queue(Touch[] touches)
        {
            queued.Enqueue(touches);
        }

        internal static void QueueBack()
        {
            backQueued = true;
        }

        internal static void BeginFrame()
        {
            current = queued.Count > 0 ? queued.Dequeue() : new Touch[0];
            for (int i = 0; i < current.Length; i++)
            {
                Touch t = current[i];
                t.deltaPosition = lastPositions.TryGetValue(t.fingerId, out Vector2 last) && t.phase != TouchPhase.Began ? t.position - last : Vector2.zero;
                t.deltaTime = Time.unscaledDeltaTime;
                if (t.tapCount == 0)
                {
                    t.tapCount = 1;
                }
                current[i] = t;
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    lastPositions.Remove(t.fingerId);
                }
                else
                {
                    lastPositions[t.fingerId] = t.position;
                }
            }
            backThisFrame = backQueued;
            backQueued = false;
        }

        internal static void EndFrame()
        {
        }

        internal static void Reset()
        {
            queued.Clear();
            current = new Touch[0];
            lastPositions.Clear();
            backQueued = false;
            backThisFrame = false;
        }

        public static int touchCount
        {
            get { return current.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return current[index];
        }

        public static bool GetMouseButtonUp(int button)
        {
            // Only button 0 can report true here, read from the first touch ending or being
            // cancelled in this frame; Unity also reports buttons 1 and 2 from a mouse.
            return button == 0 && current.Length > 0 && (current[0].phase == TouchPhase.Ended || current[0].phase == TouchPhase.Canceled);
        }

        public static bool GetButton(string buttonName)
        {
            // A name other than Cancel gives false here, where Unity throws for a button that is
            // not set up in its input settings.
            return buttonName == "Cancel" && backThisFrame;
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }
}
