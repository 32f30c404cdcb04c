// Stand-in for Unity's UnityEngine.Resources: what the host registered, else a text file under Resources/ beside the program, else a blank placeholder named after the path.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> _placeholders = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            Object asset = Host.Asset(path);
            if (asset != null)
                return Fit(asset, type);
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            if ((type == typeof(Object) || type == typeof(TextAsset)) && File.Exists(file))
                return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
            // A missing asset gives a blank object, cached by type and path, where Unity returns
            // null.
            string key = type.FullName + ":" + path;
            if (!_placeholders.TryGetValue(key, out asset) || asset == null)
            {
                asset = Placeholder(Path.GetFileName(path), type);
                _placeholders[key] = asset;
            }
            return asset;
        }

        static Object Fit(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset))
                return asset;
            GameObject go = asset as GameObject ?? (asset is Component ? ((Component)asset).gameObject : null);
            return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        static Object Placeholder(string name, Type type)
        {
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = Host.NewPrefab(name);
                if (type == typeof(Object) || type == typeof(GameObject))
                    return go;
                return type == typeof(Transform) ? go.transform : go.AddComponent(type);
            }
            Object o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded, and the operation is finished at once, whereas Unity frees
            // assets that nothing references.
            return new AsyncOperation { isDone = true };
        }
    }
}
