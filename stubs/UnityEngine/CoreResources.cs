// Stand-in for UnityEngine (Unity): Resources.Load from the Assets/Resources folder beside the program, TextAsset,
// and the stand-in's plain prefab form (a text file naming one component type a line). Not Unity's code; written for this project's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Resources.Load caches by type and path and reads text, PNG and the plain prefab form from
    /// disk; this TextAsset holds only text, without Unity's bytes.
    /// </summary>
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static void Clear() { cache.Clear(); }

        public static T Load<T>(string path) where T : Object
        {
            string key = typeof(T).Name + ":" + path;
            if (cache.TryGetValue(key, out Object hit) && hit != null) return (T)hit;
            string file = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", path);
            Object loaded = null;
            if (typeof(T) == typeof(TextAsset))
            {
                // Only .json and .txt load as a TextAsset here; Unity also takes .bytes, .csv,
                // .xml and other text extensions.
                string f = File.Exists(file + ".json") ? file + ".json" : file + ".txt";
                if (File.Exists(f)) loaded = new TextAsset(File.ReadAllText(f));
            }
            else if (typeof(T) == typeof(Texture2D)) loaded = Texture2D.FromPngFile(file + ".png");
            else if (typeof(T) == typeof(GameObject) && File.Exists(file + ".prefab")) loaded = LoadPrefab(file + ".prefab");
            if (loaded == null) return null;
            loaded.name = Path.GetFileName(path);
            cache[key] = loaded;
            return (T)loaded;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            string key = "builtin:" + typeof(T).Name + ":" + path;
            if (!cache.TryGetValue(key, out Object hit) || hit == null)
            {
                // Any path gives a fresh, empty instance here, while Unity returns only its real
                // built-in assets.
                hit = (Object)Activator.CreateInstance(typeof(T), true);
                hit.name = Path.GetFileNameWithoutExtension(path);
                cache[key] = hit;
            }
            return (T)hit;
        }

        // The template lies outside the scene: no messages, not found by FindObjectsByType; Instantiate copies it in.
        static GameObject LoadPrefab(string file)
        {
            var go = new GameObject(Path.GetFileNameWithoutExtension(file), true, false);
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Type t = FindType(line);
                if (t == null || !typeof(Component).IsAssignableFrom(t)) Debug.LogError("Prefab " + file + ": no component type '" + line + "'");
                else go.AddComponent(t);
            }
            return go;
        }

        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type found)) return found;
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in assemblies)
                if ((found = a.GetType(name)) != null) break;
            if (found == null)
                foreach (Assembly a in assemblies)
                {
                    Type[] all;
                    try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types; }
                    foreach (Type t in all) if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t)) { found = t; break; }
                    if (found != null) break;
                }
            if (found != null) types[name] = found;
            return found;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    // Only imported by the game; nothing in it is used.
    internal static class SceneManagementNamespace { }
}
