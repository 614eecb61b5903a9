// Stand-in for UnityEngine.Resources (Unity engine): plain replacement. A TextAsset comes from the file
// Resources/<path>.* beside the build output (the build copies src/Resources there). Art (any type that
// is not a TextAsset, GameObject, ScriptableObject or Component) comes back as a blank placeholder of the
// asked type; an AudioClip whose path holds a .wav file takes its length from the file's header. A
// prefab, or anything that no file holds, is null. LoadAsync completes on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly List<ResourceRequest> s_Pending = new List<ResourceRequest>();

        static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        static string FindFile(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            string full = Path.Combine(Root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            string stem = Path.GetFileName(full);
            if (!Directory.Exists(dir))
                return null;
            foreach (var f in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                if (Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta", StringComparison.Ordinal))
                    return f;
            return null;
        }

        static bool IsArt(Type t)
        {
            return !t.IsAbstract && t != typeof(Object) && !typeof(TextAsset).IsAssignableFrom(t)
                   && !typeof(GameObject).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t)
                   && !typeof(Component).IsAssignableFrom(t) && typeof(Object).IsAssignableFrom(t);
        }

        static string LastSegment(string path)
        {
            int i = path.LastIndexOf('/');
            return i < 0 ? path : path.Substring(i + 1);
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
                return null;
            string key = systemTypeInstance.FullName + "|" + path;
            Object cached;
            if (s_Cache.TryGetValue(key, out cached) && cached)
                return cached;
            Object result = null;
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = FindFile(path);
                if (file != null)
                    result = new TextAsset(File.ReadAllBytes(file)) { name = LastSegment(path) };
            }
            else if (IsArt(systemTypeInstance))
            {
                try
                {
                    result = (Object)Activator.CreateInstance(systemTypeInstance, true);
                    result.name = LastSegment(path);
                    string file = result is AudioClip ? FindFile(path) : null;
                    if (file != null && file.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
                        ((AudioClip)result).ReadWavHeader(file);
                }
                catch (MissingMethodException)
                {
                    result = null;
                }
            }
            if (result != null)
                s_Cache[key] = result;
            return result;
        }

        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return LoadAll(path, typeof(T)).Cast<T>().ToArray();
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var result = new List<Object>();
            // A non-text type gives an empty array here. Unity returns every asset of that type
            // under the folder.
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
                return result.ToArray();
            string single = FindFile(path);
            if (single != null)
                result.Add(Load(path, typeof(TextAsset)));
            string dir = Path.Combine(Root, (path ?? string.Empty).Replace('\\', '/'));
            if (Directory.Exists(dir))
            {
                foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (f.EndsWith(".meta", StringComparison.Ordinal))
                        continue;
                    string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                    rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                    var a = Load(rel, typeof(TextAsset));
                    if (a != null)
                        result.Add(a);
                }
            }
            return result.ToArray();
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return LoadAsync(path, typeof(Object));
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return LoadAsync(path, typeof(T));
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var req = new ResourceRequest();
            req.m_Asset = Load(path, type);
            s_Pending.Add(req);
            return req;
        }

        // Called by EngineLoop at the start of each frame.
        internal static void ProcessPending()
        {
            if (s_Pending.Count == 0)
                return;
            var done = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var r in done)
                r.Complete();
        }

        internal static void Reset()
        {
            s_Cache.Clear();
            s_Pending.Clear();
        }

        /// <summary>
        /// This only forgets the cached entry, so a later Load makes a new object. Unity frees the
        /// asset's data and reloads it into the same object on next use.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            if (ReferenceEquals(assetToUnload, null))
                return;
            foreach (var k in s_Cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList())
                s_Cache.Remove(k);
        }

        /// <summary>
        /// This frees nothing and completes at once. Unity unloads the assets that are no longer
        /// referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
