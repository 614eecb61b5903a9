// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): plain replacement that keeps the
// list of loaded scenes. Scenes are not written here: loading a scene makes an empty scene on the next
// frame and raises sceneLoaded and the operation's completion; Single mode first destroys every object
// that is not under DontDestroyOnLoad. The first scene ("Main", build index 0) is loaded at start.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle;
            public string Name;
            public string Path;
            public int BuildIndex;
            public bool IsLoaded;
        }

        sealed class PendingOp
        {
            public bool Unload;
            public string Name;
            public int BuildIndex;
            public LoadSceneMode Mode;
            public int Handle;
            public AsyncOperation Op;
        }

        const string FirstSceneName = "Main";

        static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly List<string> s_BuildScenes = new List<string> { FirstSceneName };
        static readonly List<PendingOp> s_Pending = new List<PendingOp>();
        static int s_NextHandle;
        static int s_ActiveHandle;
        static int s_DdolHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            Init();
        }

        static void Init()
        {
            s_Scenes.Clear();
            s_Loaded.Clear();
            s_Pending.Clear();
            s_NextHandle = 1;
            var ddol = NewScene("DontDestroyOnLoad", -1);
            ddol.IsLoaded = true;
            s_DdolHandle = ddol.Handle;
            var first = NewScene(FirstSceneName, 0);
            first.IsLoaded = true;
            s_Loaded.Add(first);
            s_ActiveHandle = first.Handle;
        }

        internal static void Reset()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
            Init();
        }

        internal static int ActiveHandle
        {
            get { return s_ActiveHandle; }
        }

        internal static int DontDestroyOnLoadHandle
        {
            get { return s_DdolHandle; }
        }

        internal static SceneData GetData(int handle)
        {
            SceneData d;
            return s_Scenes.TryGetValue(handle, out d) ? d : null;
        }

        static SceneData NewScene(string name, int buildIndex)
        {
            var d = new SceneData { Handle = s_NextHandle++, Name = name, BuildIndex = buildIndex, Path = "Assets/" + name + ".unity" };
            s_Scenes[d.Handle] = d;
            return d;
        }

        public static int sceneCount
        {
            get { return s_Loaded.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(s_ActiveHandle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            var d = GetData(scene.handle);
            if (d == null || !d.IsLoaded || d.Handle == s_DdolHandle)
                return false;
            if (d.Handle == s_ActiveHandle)
                return true;
            var old = new Scene(s_ActiveHandle);
            s_ActiveHandle = d.Handle;
            Raise(() => activeSceneChanged?.Invoke(old, scene));
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Loaded.Count)
                throw new ArgumentException("The scene index is out of range");
            return new Scene(s_Loaded[index].Handle);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var d in s_Loaded)
                if (d.Name == name || d.Path == name)
                    return new Scene(d.Handle);
            return new Scene(0);
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (var d in s_Loaded)
                if (d.BuildIndex == buildIndex)
                    return new Scene(d.Handle);
            return new Scene(0);
        }

        // ---- loading ----

        static string NameOf(int buildIndex)
        {
            if (buildIndex < 0 || buildIndex >= s_BuildScenes.Count)
                return null;
            return s_BuildScenes[buildIndex];
        }

        static int IndexOf(string name)
        {
            return s_BuildScenes.IndexOf(name);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // A name that is not in the build list is still queued here, with build index -1, and
            // loads as an empty scene; Unity logs an error and loads nothing.
            Queue(sceneName, IndexOf(sceneName), mode, null);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            string name = NameOf(sceneBuildIndex);
            if (name == null)
            {
                Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex);
                return;
            }
            Queue(name, sceneBuildIndex, mode, null);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            // For a name not in the build list this stub still returns an operation that
            // completes, where Unity returns null.
            Queue(sceneName, IndexOf(sceneName), mode, op);
            return op;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            string name = NameOf(sceneBuildIndex);
            if (name == null)
            {
                Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex);
                return null;
            }
            var op = new AsyncOperation();
            Queue(name, sceneBuildIndex, mode, op);
            return op;
        }

        static void Queue(string name, int buildIndex, LoadSceneMode mode, AsyncOperation op)
        {
            s_Pending.Add(new PendingOp { Name = name, BuildIndex = buildIndex, Mode = mode, Op = op });
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            return UnloadSceneAsync(scene, UnloadSceneOptions.None);
        }

        /// <summary>
        /// options is ignored in this stub; Unity also unloads embedded scene objects when
        /// UnloadAllEmbeddedSceneObjects is given.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            var d = GetData(scene.handle);
            if (d == null || !d.IsLoaded || d.Handle == s_DdolHandle)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            if (s_Loaded.Count <= 1)
            {
                Debug.LogError("Unloading the last loaded scene " + d.Name + " is not supported");
                return null;
            }
            foreach (var p in s_Pending)
                if (p.Unload && p.Handle == d.Handle)
                    return p.Op;
            var op = new AsyncOperation();
            s_Pending.Add(new PendingOp { Unload = true, Handle = d.Handle, Op = op });
            return op;
        }

        // Called by EngineLoop at the start of a frame: carries out the requested loads and unloads.
        internal static void ProcessPending()
        {
            if (s_Pending.Count == 0)
                return;
            var ops = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var p in ops)
            {
                if (!p.Unload && p.Op != null && !p.Op.allowSceneActivation)
                {
                    p.Op.progress = 0.9f;
                    s_Pending.Add(p);
                    continue;
                }
                if (p.Unload)
                    DoUnload(p.Handle);
                else
                    DoLoad(p.Name, p.BuildIndex, p.Mode);
                if (p.Op != null)
                    p.Op.Complete();
            }
        }

        static void DoUnload(int handle)
        {
            var d = GetData(handle);
            if (d == null || !d.IsLoaded)
                return;
            foreach (var go in GameObject.s_All.ToArray())
                if (!go.m_Destroyed && go.m_SceneHandle == handle && ReferenceEquals(go.m_Transform.m_Parent, null))
                    EngineLoop.DestroyNow(go);
            d.IsLoaded = false;
            s_Loaded.Remove(d);
            if (s_ActiveHandle == handle && s_Loaded.Count > 0)
            {
                s_ActiveHandle = s_Loaded[0].Handle;
                var now = new Scene(s_ActiveHandle);
                Raise(() => activeSceneChanged?.Invoke(new Scene(handle), now));
            }
            var scene = new Scene(handle);
            Raise(() => sceneUnloaded?.Invoke(scene));
        }

        static void DoLoad(string name, int buildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var d in s_Loaded.ToArray())
                {
                    foreach (var go in GameObject.s_All.ToArray())
                        if (!go.m_Destroyed && go.m_SceneHandle == d.Handle && ReferenceEquals(go.m_Transform.m_Parent, null))
                            EngineLoop.DestroyNow(go);
                    d.IsLoaded = false;
                    s_Loaded.Remove(d);
                    var gone = new Scene(d.Handle);
                    Raise(() => sceneUnloaded?.Invoke(gone));
                }
            }
            var nd = NewScene(name, buildIndex);
            nd.IsLoaded = true;
            s_Loaded.Add(nd);
            var scene = new Scene(nd.Handle);
            if (mode == LoadSceneMode.Single)
            {
                var old = new Scene(s_ActiveHandle);
                s_ActiveHandle = nd.Handle;
                Time.s_LevelLoadTime = Time.s_Time;
                Raise(() => activeSceneChanged?.Invoke(old, scene));
            }
            Raise(() => sceneLoaded?.Invoke(scene, mode));
        }

        static void Raise(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
