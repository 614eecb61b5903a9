// Stand-in for UnityEngine.GameObject (Unity engine): plain replacement with real behaviour: a list of
// components (always a Transform first), active state with OnEnable/OnDisable down the tree, tag, layer,
// the GetComponent family, Find/FindWithTag and SendMessage/BroadcastMessage by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every live GameObject, in creation order.
        internal static readonly List<GameObject> s_All = new List<GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_Active = true;
        internal int m_SceneHandle;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            m_Name = name;
            m_SceneHandle = SceneManager.ActiveHandle;
            var t = new Transform();
            t.m_GameObject = this;
            m_Transform = t;
            m_Components.Add(t);
            s_All.Add(this);
            if (components != null)
                foreach (var type in components)
                    AddComponent(type);
        }

        // Used by Instantiate: an empty object with only its Transform (of the same kind as the original's).
        internal GameObject(string name, bool rectTransform, bool active)
        {
            m_Name = name;
            m_Active = active;
            m_SceneHandle = SceneManager.ActiveHandle;
            Transform t = rectTransform ? new RectTransform() : new Transform();
            t.m_GameObject = this;
            m_Transform = t;
            m_Components.Add(t);
            s_All.Add(this);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored as the layer here, while Unity accepts only layers 0 to 31 and logs an
        /// error for others.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return m_Tag; }
            // Any tag string is accepted here, while Unity throws UnityException for a tag not
            // defined in its tag list.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public Scene scene
        {
            get { return new Scene(m_SceneHandle); }
        }

        public bool activeSelf
        {
            get { return m_Active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_Active)
                    return false;
                Transform p = m_Transform.m_Parent;
                return ReferenceEquals(p, null) || p.m_GameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_Active == value)
                return;
            EngineLoop.SetActive(this, value);
        }

        public bool CompareTag(string tag)
        {
            return m_Tag == tag;
        }

        internal void MoveToScene(int handle)
        {
            m_SceneHandle = handle;
            foreach (Transform child in m_Transform.m_Children)
                child.m_GameObject.MoveToScene(handle);
        }

        // ---- AddComponent ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed)
                throw new InvalidOperationException("AddComponent on a destroyed GameObject");
            // Asking for a Transform returns the existing one here, while Unity logs an error and
            // returns null. Asking for a RectTransform swaps it in, as in Unity.
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (typeof(RectTransform).IsAssignableFrom(componentType) && !(m_Transform is RectTransform))
                    ReplaceTransform(new RectTransform());
                return m_Transform;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null && !rt.IsAbstract)
                        AddComponent(rt);
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            EngineLoop.OnComponentAdded(c);
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        internal void ReplaceTransform(Transform nt)
        {
            Transform old = m_Transform;
            nt.m_GameObject = this;
            nt.CopyFrom(old);
            Transform parent = old.m_Parent;
            if (!ReferenceEquals(parent, null))
            {
                int idx = parent.m_Children.IndexOf(old);
                parent.m_Children[idx] = nt;
                nt.m_Parent = parent;
            }
            foreach (Transform ch in old.m_Children)
            {
                ch.m_Parent = nt;
                nt.m_Children.Add(ch);
            }
            old.m_Children.Clear();
            old.m_Parent = null;
            m_Components[0] = nt;
            m_Transform = nt;
            old.m_Destroyed = true;
        }

        // ---- GetComponent family ----

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && c is T t)
                    return t;
            return default(T);
        }

        public Component[] GetComponents(Type type)
        {
            return m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public T[] GetComponents<T>()
        {
            return m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        // Depth-first over this object and its children; inactive objects are skipped unless asked.
        IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                yield break;
            yield return this;
            foreach (Transform child in m_Transform.m_Children.ToArray())
                foreach (var go in child.m_GameObject.SelfAndDescendants(includeInactive))
                    yield return go;
        }

        IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (Transform t = m_Transform; !ReferenceEquals(t, null); t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                    yield return t.m_GameObject;
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (var go in SelfAndDescendants(includeInactive))
            {
                var c = go.GetComponent(type);
                if (c != null)
                    return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var go in SelfAndDescendants(includeInactive))
            {
                T c = go.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default(T);
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return GetComponentsInChildren(type, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return SelfAndDescendants(includeInactive).SelectMany(go => go.GetComponents(type)).ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return SelfAndDescendants(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component GetComponentInParent(Type type)
        {
            return GetComponentInParent(type, false);
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            foreach (var go in SelfAndAncestors(includeInactive))
            {
                var c = go.GetComponent(type);
                if (c != null)
                    return c;
            }
            return null;
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            foreach (var go in SelfAndAncestors(includeInactive))
            {
                T c = go.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default(T);
        }

        public Component[] GetComponentsInParent(Type type)
        {
            return GetComponentsInParent(type, false);
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            return SelfAndAncestors(includeInactive).SelectMany(go => go.GetComponents(type)).ToArray();
        }

        public T[] GetComponentsInParent<T>()
        {
            return GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            return SelfAndAncestors(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
        }

        // ---- Messages ----

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Deliver(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (var go in SelfAndDescendants(false).ToArray())
                received |= go.Deliver(methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        bool Deliver(string methodName, object value)
        {
            bool received = false;
            foreach (var c in m_Components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (ReferenceEquals(mb, null) || mb.m_Destroyed)
                    continue;
                if (EngineLoop.InvokeMessage(mb, methodName, value))
                    received = true;
            }
            return received;
        }

        // ---- Find ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            if (name.IndexOf('/') < 0)
            {
                for (int i = 0; i < s_All.Count; i++)
                {
                    var go = s_All[i];
                    if (!go.m_Destroyed && go.m_Name == name && go.activeInHierarchy)
                        return go;
                }
                return null;
            }
            bool rooted = name[0] == '/';
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            for (int i = 0; i < s_All.Count; i++)
            {
                var go = s_All[i];
                if (go.m_Destroyed || go.m_Name != first || !go.activeInHierarchy)
                    continue;
                if (rooted && !ReferenceEquals(go.m_Transform.m_Parent, null))
                    continue;
                if (rest == null)
                    return go;
                Transform t = go.m_Transform.Find(rest);
                if (t != null && t.m_GameObject.activeInHierarchy)
                    return t.m_GameObject;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        /// <summary>
        /// A tag that is not defined just finds nothing and gives null here, while Unity throws
        /// UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            for (int i = 0; i < s_All.Count; i++)
            {
                var go = s_All[i];
                if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy)
                    return go;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return s_All.Where(go => !go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy).ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            // A Cylinder gets a MeshCollider here through the default case, while Unity gives its
            // cylinder primitive a CapsuleCollider.
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }
    }
}
