// Stand-in for UnityEngine.Debug: each log call prints one line to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild
        {
            // Fixed at true in this stub, while Unity reports false in non-development player
            // builds.
            get { return true; }
        }

        public static void Log(object message)
        {
            Write("", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
            EngineHost.errors.Add(message?.ToString() ?? "Null");
        }


        public static void LogException(Exception exception)
        {
            Write("Exception: ", exception);
            EngineHost.errors.Add(exception.ToString());
        }

        static void Write(string prefix, object message)
        {
            Console.Out.WriteLine(prefix + (message?.ToString() ?? "Null"));
        }
    }
}
