// Stand-in for UnityEngine.Resources: text assets read from the Resources folder beside the program; art and prefabs are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly List<ResourceRequest> pending = new List<ResourceRequest>();

        static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        // The file at path (no extension, any extension; names compared without regard to case, like the device's asset lookup).
        static string FindFile(string path)
        {
            string[] parts = path.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return null;
            }
            string dir = Root;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!Directory.Exists(dir))
                {
                    return null;
                }
                string next = null;
                foreach (string d in Directory.GetDirectories(dir))
                {
                    string n = Path.GetFileName(d);
                    if (n == parts[i])
                    {
                        next = d;
                        break;
                    }
                    if (next == null && string.Equals(n, parts[i], StringComparison.OrdinalIgnoreCase))
                    {
                        next = d;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                dir = next;
            }
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string stem = parts[parts.Length - 1];
            string found = null;
            foreach (string f in Directory.GetFiles(dir))
            {
                if (f.EndsWith(".meta", StringComparison.Ordinal))
                {
                    continue;
                }
                string n = Path.GetFileNameWithoutExtension(f);
                if (n == stem)
                {
                    return f;
                }
                if (found == null && string.Equals(n, stem, StringComparison.OrdinalIgnoreCase))
                {
                    found = f;
                }
            }
            return found;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = systemTypeInstance.FullName + ":" + path;
            if (cache.TryGetValue(key, out Object cached) && cached != null)
            {
                return cached;
            }
            Object asset = Make(path, systemTypeInstance);
            if (!(asset is null))
            {
                cache[key] = asset;
            }
            return asset;
        }

        static Object Make(string path, Type type)
        {
            string name = Path.GetFileName(path);
            string file = FindFile(path);
            // A plain Object load that finds a file always gives a TextAsset of its bytes,
            // whatever the file holds, unlike Unity, which gives the asset's own type, such as a
            // texture.
            if (type == typeof(TextAsset) || (type == typeof(Object) && file != null))
            {
                if (file == null)
                {
                    return null;
                }
                TextAsset text = new TextAsset(File.ReadAllBytes(file));
                text.name = name;
                return text;
            }
            // A GameObject or Object load with no file behind the path still gives a blank
            // placeholder prefab, unlike Unity, which returns null when nothing is found at the
            // path.
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                GameObject prefab = new GameObject(name, true, true);
                prefab.isPlaceholder = true;
                return prefab;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = new GameObject(name, true, true);
                prefab.isPlaceholder = true;
                return prefab.GetComponent(type);
            }
            Type concrete = Placeholders.ConcreteType(type);
            if (concrete == null)
            {
                return null;
            }
            return Placeholders.NewAsset(concrete, name);
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return LoadAsync(path, typeof(T));
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return LoadAsync(path, typeof(Object));
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest();
            request.m_asset = Load(path, type);
            request.m_progress = 0.5f;
            pending.Add(request);
            return request;
        }

        /// <summary>
        /// No cached asset is dropped here, unlike Unity, which unloads assets that nothing refers
        /// to.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Finish();
            return op;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> item in new List<KeyValuePair<string, Object>>(cache))
            {
                if (ReferenceEquals(item.Value, assetToUnload))
                {
                    cache.Remove(item.Key);
                }
            }
        }

        internal static void ProcessPending()
        {
            foreach (ResourceRequest r in pending.ToArray())
            {
                r.Finish();
            }
            pending.Clear();
        }

        internal static void Reset()
        {
            cache.Clear();
            pending.Clear();
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;

        public Object asset
        {
            get { return m_asset; }
        }
    }
}
