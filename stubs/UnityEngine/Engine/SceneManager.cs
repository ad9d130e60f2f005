// Stand-in for UnityEngine.SceneManagement: scenes are not written, so loading one clears the objects not kept with DontDestroyOnLoad.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string m_name;

        public string name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Every live root is returned, including objects kept with DontDestroyOnLoad, unlike
        /// Unity, which moves those objects into a scene of their own.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            return SceneRuntime.Roots().ToArray();
        }
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static class SceneManager
    {
        static Scene active = new Scene { m_name = "Main" };
        static readonly List<KeyValuePair<string, AsyncOperation>> pending = new List<KeyValuePair<string, AsyncOperation>>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return active;
        }

        // The engine loads a scene at the end of the frame; here the loading is done before the next frame's Start.
        public static void LoadScene(string sceneName)
        {
            pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, new AsyncOperation()));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            op.m_progress = 0.1f;
            pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }

        internal static void ProcessPending()
        {
            if (pending.Count == 0)
            {
                return;
            }
            foreach (KeyValuePair<string, AsyncOperation> item in pending.ToArray())
            {
                AsyncOperation op = item.Value;
                if (!op.allowSceneActivation)
                {
                    op.m_progress = 0.9f;
                    continue;
                }
                pending.Remove(item);
                Load(item.Key);
                op.Finish();
            }
        }

        /// <summary>
        /// Any name loads, unlike Unity, which logs an error and loads nothing for a scene that is
        /// not in the build.
        /// </summary>
        static void Load(string sceneName)
        {
            SceneRuntime.DestroyRoots(true);
            active = new Scene { m_name = sceneName };
            EngineHost.buildScene?.Invoke(sceneName);
            Debug.Log("SceneManager: loaded scene " + sceneName);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            pending.Clear();
            active = new Scene { m_name = "Main" };
            sceneLoaded = null;
        }
    }
}
