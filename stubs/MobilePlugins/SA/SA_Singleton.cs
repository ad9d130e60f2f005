// Stand-in for Stan's Assets SA_Singleton<T>: a lazily made MonoBehaviour singleton that lives on its own object across scenes.
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            // A destroyed instance compares equal to null, so a new one is made in its place.
            if (instance == null)
            {
                GameObject host = new GameObject(typeof(T).Name);
                Object.DontDestroyOnLoad(host);
                instance = host.AddComponent<T>();
            }

            return instance;
        }
    }
}
