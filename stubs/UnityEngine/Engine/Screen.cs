// Stand-in for UnityEngine.Screen: a portrait phone screen (1080x1920) whose size the host may change.
namespace UnityEngine
{
    public static class Screen
    {
        internal static int s_width = 1080;
        internal static int s_height = 1920;

        public static int width
        {
            get { return s_width; }
        }

        public static int height
        {
            get { return s_height; }
        }

        public static float dpi
        {
            get { return 420f; }
        }
    }
}
