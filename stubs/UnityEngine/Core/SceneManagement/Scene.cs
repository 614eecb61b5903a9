// Stand-in for UnityEngine.SceneManagement.Scene (Unity engine): plain replacement, a handle onto a scene
// kept by the stand-in SceneManager.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public int handle
        {
            get { return m_Handle; }
        }

        SceneManager.SceneData Data
        {
            get { return SceneManager.GetData(m_Handle); }
        }

        public string name
        {
            get { var d = Data; return d == null ? null : d.Name; }
            set { var d = Data; if (d != null) d.Name = value; }
        }

        public string path
        {
            get { var d = Data; return d == null ? null : d.Path; }
        }

        public int buildIndex
        {
            get { var d = Data; return d == null ? -1 : d.BuildIndex; }
        }

        public bool isLoaded
        {
            get { var d = Data; return d != null && d.IsLoaded; }
        }

        /// <summary>
        /// Always false in this stub, unlike Unity, which reports whether the scene has unsaved
        /// changes in the editor.
        /// </summary>
        public bool isDirty
        {
            get { return false; }
        }

        public bool IsValid()
        {
            return Data != null;
        }

        public int rootCount
        {
            get { return Roots().Count(); }
        }

        IEnumerable<GameObject> Roots()
        {
            int h = m_Handle;
            if (Data == null)
                return Enumerable.Empty<GameObject>();
            return GameObject.s_All.Where(go => !go.m_Destroyed && go.m_SceneHandle == h && ReferenceEquals(go.m_Transform.m_Parent, null));
        }

        public GameObject[] GetRootGameObjects()
        {
            return Roots().ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(Roots());
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.m_Handle == b.m_Handle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.m_Handle != b.m_Handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && s.m_Handle == m_Handle;
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public enum UnloadSceneOptions
    {
        None = 0,
        UnloadAllEmbeddedSceneObjects = 1
    }
}
