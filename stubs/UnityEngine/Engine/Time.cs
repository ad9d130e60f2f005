// Stand-in for UnityEngine.Time: clocks that advance by the host's frames.
namespace UnityEngine
{
    public static class Time
    {
        static float s_time;
        static float s_deltaTime;
        static float s_unscaledTime;
        static float s_unscaledDeltaTime;
        static float s_timeScale = 1f;
        static int s_frameCount;

        public static float time
        {
            get { return s_time; }
        }

        public static float deltaTime
        {
            get { return s_deltaTime; }
        }

        public static float unscaledTime
        {
            get { return s_unscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_unscaledDeltaTime; }
        }

        /// <summary>
        /// This only moves when the host advances a frame, and it equals unscaledTime, unlike
        /// Unity, where it reads the real clock and changes within a frame.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return s_unscaledTime; }
        }

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        public static int frameCount
        {
            get { return s_frameCount; }
        }

        internal static void Advance(float unscaledDelta)
        {
            s_frameCount++;
            s_unscaledDeltaTime = unscaledDelta;
            s_unscaledTime += unscaledDelta;
            s_deltaTime = unscaledDelta * s_timeScale;
            s_time += s_deltaTime;
        }

        internal static void Reset()
        {
            s_time = 0f;
            s_deltaTime = 0f;
            s_unscaledTime = 0f;
            s_unscaledDeltaTime = 0f;
            s_timeScale = 1f;
            s_frameCount = 0;
        }
    }
}
