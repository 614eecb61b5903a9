// Stand-in for the Unity engine's player loop (no Unity type of this name): runs the frame loop of the
// stand-in engine. Per frame: pending scene loads, Start, OnFrame, FixedUpdate, Update, Invoke,
// coroutines, LateUpdate, end-of-frame coroutines, then pending Destroys. Awake/OnEnable run at once
// when a component is added to an active object or its object becomes active, as in the engine.
// Messages are found by reflection (public or private, inherited) and cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // ---- state ----
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<PendingDestroy> s_PendingDestroys = new List<PendingDestroy>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_MethodCache = new Dictionary<(Type, string, int), MethodInfo>();
        static int s_FixedStepCount;
        static bool s_InStep;
        static bool s_InEndOfFrame;
        static bool s_QuitRequested;
        static bool s_HasQuit;

        /// <summary>Raised once per frame, after Start and before FixedUpdate/Update.</summary>
        public static event Action OnFrame;

        /// <summary>Raised by Reset() after every object is destroyed, so stand-ins can drop their own state.</summary>
        public static event Action OnReset;

        /// <summary>True once Application.Quit() has been handled (OnApplicationQuit sent); Run stops.</summary>
        public static bool HasQuit
        {
            get { return s_HasQuit; }
        }

        sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Name;
            public MethodInfo Method;
            public float Due;
            public float Rate;
            public bool Cancelled;
        }

        struct PendingDestroy
        {
            public Object Target;
            public float Due;
        }

        // ---- running ----

        /// <summary>Runs up to `frames` frames; stops early after Application.Quit(). Returns frames run.</summary>
        public static int Run(int frames)
        {
            int n = 0;
            while (n < frames && !s_HasQuit)
            {
                Step();
                n++;
            }
            return n;
        }

        /// <summary>Runs frames until `condition` is true (checked before each frame), quit, or maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int n = 0; n < maxFrames; n++)
            {
                if (condition())
                    return true;
                if (s_HasQuit)
                    return false;
                Step();
            }
            return condition();
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            if (s_InStep)
                throw new InvalidOperationException("EngineLoop.Step called from inside a frame");
            s_InStep = true;
            try
            {
                // Each frame adds the fixed FrameDuration, scaled by timeScale, so the first frame
                // leaves time unchanged. Unity measures the real time that has passed instead.
                if (Time.s_FrameCount > 0)
                {
                    Time.s_Time += (double)Time.FrameDuration * Time.timeScale;
                    Time.s_UnscaledTime += Time.FrameDuration;
                }
                Time.s_FrameCount++;

                SceneManager.ProcessPending();
                Resources.ProcessPending();
                RunStarts();

                var onFrame = OnFrame;
                if (onFrame != null)
                {
                    foreach (Action a in onFrame.GetInvocationList())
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

                RunFixedSteps();
                RunStarts();
                CallOnAll("Update");
                RunInvokes();
                RunCoroutines(false);
                CallOnAll("LateUpdate");
                s_InEndOfFrame = true;
                RunCoroutines(true);
                s_InEndOfFrame = false;
                RunPendingDestroys();
                Compact();
            }
            finally
            {
                s_InStep = false;
                s_InEndOfFrame = false;
            }
            if (s_QuitRequested && !s_HasQuit)
                DoQuit();
        }

        /// <summary>
        /// Destroys every object (OnDisable/OnDestroy are sent) and clears coroutines, invokes, pending
        /// destroys, scenes, time, loaded resources, the PlayerPrefs held in memory and the quit flag,
        /// then raises OnReset. Subscribers of OnFrame and OnReset are kept.
        /// </summary>
        public static void Reset()
        {
            s_InStep = false;
            s_InEndOfFrame = false;
            // Scripts may create objects in OnDisable/OnDestroy: repeat until nothing is left.
            for (int pass = 0; pass < 5; pass++)
            {
                var roots = GameObject.s_All.Where(go => !go.m_Destroyed && ReferenceEquals(go.m_Transform.m_Parent, null)).ToArray();
                var assets = ScriptableObject.s_All.Where(so => !so.m_Destroyed).ToArray();
                if (roots.Length == 0 && assets.Length == 0)
                    break;
                foreach (Object o in roots.Cast<Object>().Concat(assets))
                {
                    try
                    {
                        DestroyNow(o);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            foreach (var go in GameObject.s_All)
            {
                go.m_Destroyed = true;
                foreach (var c in go.m_Components)
                    c.m_Destroyed = true;
            }
            GameObject.s_All.Clear();
            ScriptableObject.s_All.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingDestroys.Clear();
            s_FixedStepCount = 0;
            s_QuitRequested = false;
            s_HasQuit = false;
            Time.Reset();
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.ResetCache();
            var onReset = OnReset;
            if (onReset != null)
            {
                try
                {
                    onReset();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // ---- quit ----

        internal static void RequestQuit()
        {
            if (s_HasQuit)
                return;
            s_QuitRequested = true;
            if (!s_InStep)
                DoQuit();
        }

        static void DoQuit()
        {
            s_HasQuit = true;
            foreach (var mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed)
                    CallMessage(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
            PlayerPrefs.Save();
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            MethodInfo m;
            if (s_MethodCache.TryGetValue(key, out m))
                return m;
            for (Type t = type; t != null && t != typeof(object) && m == null; t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length == argCount)
                    {
                        m = mi;
                        break;
                    }
                }
            }
            s_MethodCache[key] = m;
            return m;
        }

        static object Call(object target, MethodInfo m, object[] args)
        {
            return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        // Calls a parameterless message if the script has it; exceptions are logged. Returns true if called.
        internal static bool CallMessage(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 0);
            if (m == null)
                return false;
            try
            {
                object r = Call(target, m, null);
                var mb = target as MonoBehaviour;
                if (r is IEnumerator routine && !ReferenceEquals(mb, null))
                    StartCoroutine(mb, routine, name);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        // Calls a message with one argument (or none if the method takes none). Returns true if found.
        internal static bool CallMessage(object target, string name, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 1) ?? FindMethod(target.GetType(), name, 0);
            if (m == null)
                return false;
            try
            {
                Call(target, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        // SendMessage: a method with that name taking one argument that fits the value, or none.
        internal static bool InvokeMessage(MonoBehaviour mb, string name, object value)
        {
            Type type = mb.GetType();
            MethodInfo m = FindMethod(type, name, 1);
            object[] args = null;
            if (m != null)
            {
                Type pt = m.GetParameters()[0].ParameterType;
                if (value == null ? !pt.IsValueType : pt.IsInstanceOfType(value))
                    args = new[] { value };
                else
                    m = null;
            }
            if (m == null)
                m = FindMethod(type, name, 0);
            if (m == null)
                return false;
            try
            {
                object r = Call(mb, m, args);
                if (r is IEnumerator routine)
                    StartCoroutine(mb, routine, name);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        /// <summary>Sends a message with one argument (e.g. OnApplicationFocus(true)) to every live script.</summary>
        public static void Broadcast(string message, object arg)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
                    CallMessage(mb, message, arg);
        }

        static void CallOnAll(string name)
        {
            var list = s_Behaviours.ToArray();
            foreach (var mb in list)
            {
                if (mb.m_Destroyed || !mb.m_Started || !mb.m_Enabled || !mb.m_GameObject.activeInHierarchy)
                    continue;
                CallMessage(mb, name);
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (var mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started || mb.m_Destroyed || !mb.m_Awoken || !mb.m_Enabled || !mb.m_GameObject.activeInHierarchy)
                        continue;
                    mb.m_Started = true;
                    any = true;
                    CallMessage(mb, "Start");
                }
                if (!any)
                    break;
            }
        }

        static void RunFixedSteps()
        {
            double fdt = Time.fixedDeltaTime;
            int max = Math.Max(1, (int)Math.Ceiling(Time.MaximumDeltaTime / fdt));
            int steps = 0;
            while (Time.s_FixedTime + fdt <= Time.s_Time + 1e-9)
            {
                if (steps++ >= max)
                {
                    Time.s_FixedTime = Time.s_Time;
                    break;
                }
                Time.s_FixedTime += fdt;
                Time.s_InFixedStep = true;
                try
                {
                    CallOnAll("FixedUpdate");
                }
                finally
                {
                    Time.s_InFixedStep = false;
                }
                s_FixedStepCount++;
                foreach (var co in s_Coroutines.ToArray())
                    if (!co.Done && co.Waiting is WaitForFixedUpdate && co.ResumeFixedStep <= s_FixedStepCount)
                        Advance(co);
            }
        }

        // ---- lifecycle ----

        internal static void OnComponentAdded(Component c)
        {
            var mb = c as MonoBehaviour;
            if (ReferenceEquals(mb, null))
                return;
            s_Behaviours.Add(mb);
            var go = mb.m_GameObject;
            if (!go.activeInHierarchy)
                return;
            DoAwake(mb);
            if (mb.m_Enabled && !mb.m_Destroyed && go.activeInHierarchy && !mb.m_EnableCalled)
                DoEnable(mb);
        }

        internal static void RegisterClone(MonoBehaviour mb)
        {
            s_Behaviours.Add(mb);
        }

        static void DoAwake(MonoBehaviour mb)
        {
            if (mb.m_Awoken)
                return;
            mb.m_Awoken = true;
            CallMessage(mb, "Awake");
        }

        static void DoEnable(MonoBehaviour mb)
        {
            mb.m_EnableCalled = true;
            CallMessage(mb, "OnEnable");
        }

        static void DoDisable(MonoBehaviour mb)
        {
            if (!mb.m_EnableCalled)
                return;
            mb.m_EnableCalled = false;
            CallMessage(mb, "OnDisable");
        }

        internal static void OnBehaviourEnabledChanged(Behaviour b)
        {
            var mb = b as MonoBehaviour;
            if (ReferenceEquals(mb, null) || mb.m_Destroyed || ReferenceEquals(mb.m_GameObject, null))
                return;
            if (!mb.m_GameObject.activeInHierarchy || !mb.m_Awoken)
                return;
            if (mb.m_Enabled && !mb.m_EnableCalled)
                DoEnable(mb);
            else if (!mb.m_Enabled && mb.m_EnableCalled)
                DoDisable(mb);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            bool was = go.activeInHierarchy;
            go.m_Active = value;
            OnHierarchyActiveChanged(go, was);
        }

        // Called after a change that may have changed go.activeInHierarchy (SetActive, SetParent).
        internal static void OnHierarchyActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive)
                return;
            if (now)
                ActivateTree(go);
            else
                DeactivateTree(go);
        }

        // Awake/OnEnable on every script of the now-active objects of a tree, depth first.
        internal static void ActivateTree(GameObject go)
        {
            if (go.m_Destroyed || !go.activeInHierarchy)
                return;
            foreach (var c in go.m_Components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (ReferenceEquals(mb, null) || mb.m_Destroyed)
                    continue;
                if (!go.activeInHierarchy)
                    return;
                DoAwake(mb);
                if (mb.m_Enabled && !mb.m_Destroyed && !mb.m_EnableCalled && go.activeInHierarchy)
                    DoEnable(mb);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                ActivateTree(child.m_GameObject);
        }

        static void DeactivateTree(GameObject go)
        {
            if (go.m_Destroyed)
                return;
            foreach (var c in go.m_Components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (ReferenceEquals(mb, null) || mb.m_Destroyed)
                    continue;
                DoDisable(mb);
                StopCoroutines(mb, co => true);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_Active)
                    DeactivateTree(child.m_GameObject);
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            foreach (var p in s_PendingDestroys)
                if (ReferenceEquals(p.Target, obj) && p.Due <= Time.time + t)
                    return;
            s_PendingDestroys.Add(new PendingDestroy { Target = obj, Due = Time.time + Math.Max(0f, t) });
        }

        static void RunPendingDestroys()
        {
            for (int pass = 0; pass < 100 && s_PendingDestroys.Count > 0; pass++)
            {
                var due = s_PendingDestroys.Where(p => p.Due <= Time.time + 1e-6f).ToList();
                if (due.Count == 0)
                    break;
                s_PendingDestroys.RemoveAll(p => p.Due <= Time.time + 1e-6f);
                foreach (var p in due)
                {
                    if (p.Target.m_Destroyed)
                        continue;
                    try
                    {
                        DestroyNow(p.Target);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed || obj.m_BeingDestroyed)
                return;
            obj.m_BeingDestroyed = true;
            var go = obj as GameObject;
            if (!ReferenceEquals(go, null))
            {
                var all = new List<GameObject>();
                Collect(go, all);
                foreach (var g in all)
                    foreach (var c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && !mb.m_Destroyed)
                            DoDisable(mb);
                foreach (var g in all)
                    foreach (var c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && !mb.m_Destroyed)
                            FinishBehaviour(mb);
                Transform parent = go.m_Transform.m_Parent;
                if (!ReferenceEquals(parent, null))
                    parent.m_Children.Remove(go.m_Transform);
                go.m_Transform.m_Parent = null;
                foreach (var g in all)
                {
                    foreach (var c in g.m_Components)
                        c.m_Destroyed = true;
                    g.m_Destroyed = true;
                }
                return;
            }
            var comp = obj as Component;
            if (!ReferenceEquals(comp, null))
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the Transform component of a GameObject is not permitted; destroy the GameObject instead.");
                    return;
                }
                if (comp is MonoBehaviour mb)
                {
                    DoDisable(mb);
                    FinishBehaviour(mb);
                }
                comp.m_Destroyed = true;
                if (!ReferenceEquals(comp.m_GameObject, null))
                    comp.m_GameObject.m_Components.Remove(comp);
                return;
            }
            var so = obj as ScriptableObject;
            if (!ReferenceEquals(so, null))
            {
                CallMessage(so, "OnDisable");
                CallMessage(so, "OnDestroy");
                so.m_Destroyed = true;
                ScriptableObject.s_All.Remove(so);
                return;
            }
            obj.m_Destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform c in go.m_Transform.m_Children.ToArray())
                Collect(c.m_GameObject, into);
        }

        static void FinishBehaviour(MonoBehaviour mb)
        {
            StopCoroutines(mb, co => true);
            CancelInvoke(mb, null);
            if (mb.m_Awoken)
                CallMessage(mb, "OnDestroy");
            mb.m_Destroyed = true;
        }

        static void Compact()
        {
            s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
            s_Coroutines.RemoveAll(co => co.Done);
            s_Invokes.RemoveAll(i => i.Cancelled);
            GameObject.s_All.RemoveAll(go => go.m_Destroyed);
        }

        // ---- coroutines ----

        internal static IEnumerator CallCoroutineMethod(MonoBehaviour mb, string methodName, object value)
        {
            MethodInfo m = value == null ? (FindMethod(mb.GetType(), methodName, 0) ?? FindMethod(mb.GetType(), methodName, 1))
                                         : FindMethod(mb.GetType(), methodName, 1);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
            return Call(mb, m, args) as IEnumerator;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (mb.m_Destroyed || ReferenceEquals(mb.m_GameObject, null) || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = mb, Routine = routine, MethodName = methodName };
            co.Stack.Add(routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> match)
        {
            foreach (var co in s_Coroutines)
                if (!co.Done && ReferenceEquals(co.Owner, mb) && match(co))
                    co.Done = true;
        }

        // Runs a coroutine until it yields something to wait for, or ends.
        static void Advance(Coroutine co)
        {
            while (!co.Done)
            {
                IEnumerator top = co.Stack[co.Stack.Count - 1];
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Done = true;
                    return;
                }
                if (co.Done)
                    return;
                if (!more)
                {
                    co.Stack.RemoveAt(co.Stack.Count - 1);
                    if (co.Stack.Count == 0)
                    {
                        co.Done = true;
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.Stack.Add(nested);
                    continue;
                }
                co.Waiting = y;
                if (y is WaitForSeconds wfs)
                    co.ResumeTime = Time.time + wfs.m_Seconds;
                else if (y is WaitForFixedUpdate)
                    co.ResumeFixedStep = s_FixedStepCount + 1;
                co.ResumeFrame = (y is WaitForEndOfFrame && s_InStep && !s_InEndOfFrame) ? Time.frameCount : Time.frameCount + 1;
                return;
            }
        }

        static bool IsReady(Coroutine co, bool endOfFrame)
        {
            object w = co.Waiting;
            if (w is WaitForEndOfFrame)
                return endOfFrame && co.ResumeFrame <= Time.frameCount;
            if (endOfFrame)
                return false;
            if (w is WaitForFixedUpdate)
                return false;
            if (w is WaitForSeconds)
                return co.ResumeFrame <= Time.frameCount && Time.time + 1e-5f >= co.ResumeTime;
            if (w is Coroutine other)
                return other.Done;
            if (w is AsyncOperation op)
                return op.isDone;
            return co.ResumeFrame <= Time.frameCount;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.Done)
                    continue;
                if (co.Owner.m_Destroyed)
                {
                    co.Done = true;
                    continue;
                }
                if (IsReady(co, endOfFrame))
                    Advance(co);
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            s_Invokes.Add(new InvokeEntry { Owner = mb, Name = name, Method = m, Due = Time.time + Math.Max(0f, time), Rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (var i in s_Invokes)
                if (ReferenceEquals(i.Owner, mb) && (name == null || i.Name == name))
                    i.Cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour mb, string name)
        {
            foreach (var i in s_Invokes)
                if (!i.Cancelled && ReferenceEquals(i.Owner, mb) && (name == null || i.Name == name))
                    return true;
            return false;
        }

        static void RunInvokes()
        {
            foreach (var i in s_Invokes.ToArray())
            {
                if (i.Cancelled)
                    continue;
                if (i.Owner.m_Destroyed)
                {
                    i.Cancelled = true;
                    continue;
                }
                if (i.Due > Time.time + 1e-6f)
                    continue;
                if (i.Rate > 0f)
                    i.Due += i.Rate;
                else
                    i.Cancelled = true;
                try
                {
                    Call(i.Owner, i.Method, null);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
