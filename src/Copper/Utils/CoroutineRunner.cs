/*
 * Runs coroutines for code with no MonoBehaviour of its own, on one hidden component that is made
 * on first use and kept across scene loads.
 */
using System.Collections;
using UnityEngine;

namespace Copper.Utils
{
    /// <summary>
    /// Runs coroutines for code that is not a MonoBehaviour, on a host object that survives scene
    /// changes.
    /// </summary>
    public static class CoroutineRunner
    {
        private class CoroutineHost : MonoBehaviour
        {
        }

        private static CoroutineHost host;

        private static CoroutineHost Host
        {
            get
            {
                // Unity's == also counts a destroyed object as null, so a host lost to destruction
                // is made again here.
                if (host == null)
                {
                    GameObject go = new GameObject("CoroutineRunner");
                    Object.DontDestroyOnLoad(go);
                    host = go.AddComponent<CoroutineHost>();
                }
                return host;
            }
        }

        public static Coroutine RunCoroutine(IEnumerator routine)
        {
            return Host.StartCoroutine(routine);
        }

        public static void StopCoroutine(IEnumerator routine)
        {
            // Stopping needs the same IEnumerator that was passed to RunCoroutine, and it never
            // creates a host.
            if (host != null && routine != null)
            {
                host.StopCoroutine(routine);
            }
        }
    }
}
