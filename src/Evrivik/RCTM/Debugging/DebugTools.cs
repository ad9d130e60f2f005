using UnityEngine;

namespace Evrivik.RCTM.Debugging
{
    /// <summary>
    /// Logging for errors found while the game runs.
    /// </summary>
    public static class DebugTools
    {
        public static void LogError(string message)
        {
            Debug.LogError(message);
        }
    }
}
