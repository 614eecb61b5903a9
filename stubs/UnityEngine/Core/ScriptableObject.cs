// Stand-in for UnityEngine.ScriptableObject (Unity engine): plain replacement. CreateInstance makes the
// object and sends Awake and OnEnable, as the engine does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_All = new List<ScriptableObject>();

        public ScriptableObject()
        {
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.m_Name = string.Empty;
            Register(so);
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        internal static void Register(ScriptableObject so)
        {
            s_All.Add(so);
            EngineLoop.CallMessage(so, "Awake");
            EngineLoop.CallMessage(so, "OnEnable");
        }
    }
}
