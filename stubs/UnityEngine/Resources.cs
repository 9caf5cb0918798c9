// Stand-in for the Unity engine (UnityEngine): Resources (files under EngineHost.ResourcesPath) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(byte[] data)
        {
            this.data = data;
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }
    }

    public static class Resources
    {
        // Prefabs stand in as blank objects kept out of the scene, one per path.
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        internal static void Forget()
        {
            foreach (GameObject prefab in prefabs.Values)
            {
                foreach (Component c in prefab.components)
                {
                    c.destroyed = true;
                }
                prefab.destroyed = true;
            }
            prefabs.Clear();
        }

        public static T Load<T>(string path) where T : Object
        {
            Type type = typeof(T);
            if (type == typeof(TextAsset))
            {
                foreach (string file in new[] { path + ".bytes", path + ".txt", path })
                {
                    string full = Path.Combine(EngineHost.ResourcesPath, file);
                    if (File.Exists(full))
                    {
                        TextAsset asset = new TextAsset(File.ReadAllBytes(full));
                        asset.name = Path.GetFileNameWithoutExtension(file);
                        return (T)(Object)asset;
                    }
                }
                return null;
            }
            string name = Path.GetFileName(path);
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
            {
                GameObject prefab;
                if (!prefabs.TryGetValue(path, out prefab) || prefab.destroyed)
                {
                    prefab = new GameObject(name, true);
                    prefabs[path] = prefab;
                }
                if (type == typeof(GameObject))
                {
                    return (T)(Object)prefab;
                }
                Component c = prefab.GetComponent(type);
                if (Object.IsNull(c))
                {
                    c = prefab.AddComponent(type);
                }
                return (T)(Object)c;
            }
            // Any other type comes back as a new blank instance named after the path's last part,
            // even when no such asset exists, where Unity returns null for a missing asset.
            T blank = (T)Activator.CreateInstance(type, true);
            blank.name = name;
            return blank;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Finished at once, where Unity runs the unload over later frames.
            AsyncOperation done = new AsyncOperation();
            done.isDone = true;
            return done;
        }
    }
}
