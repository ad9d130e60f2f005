// Stand-in for UnityEngine.Application and SystemInfo: an Android device by default; the save folder and platform come from the environment.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static RuntimePlatform platform
        {
            get
            {
                string name = Environment.GetEnvironmentVariable("GAME_PLATFORM");
                if (!string.IsNullOrEmpty(name) && Enum.TryParse(name, true, out RuntimePlatform p))
                {
                    return p;
                }
                return RuntimePlatform.Android;
            }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static string version
        {
            get { return "1.0.0"; }
        }

        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Directory.GetCurrentDirectory(), "save");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            EngineHost.quitRequested = true;
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return Environment.GetEnvironmentVariable("GAME_DEVICE_ID") ?? "device-0001"; }
        }

        public static int systemMemorySize
        {
            get { return 4096; }
        }

        public static int graphicsMemorySize
        {
            get { return 1024; }
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }
}
