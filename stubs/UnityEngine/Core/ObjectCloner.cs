// Part of the stand-in for UnityEngine.Object.Instantiate (Unity engine): copies an object tree.
// Fields are copied by reflection; lists, arrays and [Serializable] classes get their own copies;
// [NonSerialized] fields, delegates and values the engine would not serialize (dictionaries, sets,
// objects of classes that are not [Serializable]) keep the copy's own initial value. Every reference
// to an object inside the copied tree is pointed at its copy; so is an event's listener (an event's
// listeners come along, as the engine copies its persistent ones).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class ObjectCloner
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject srcRoot = original as GameObject;
            if (ReferenceEquals(srcRoot, null) && original is Component comp)
                srcRoot = comp.m_GameObject;

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

            if (ReferenceEquals(srcRoot, null))
            {
                // A plain object (ScriptableObject, material, ...): a field copy.
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.m_Name = original.name + "(Clone)";
                copy.hideFlags = original.hideFlags;
                if (copy is ScriptableObject so)
                    ScriptableObject.Register(so);
                return copy;
            }

            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CreateTree(srcRoot, null, map, pairs);
            foreach (var p in pairs)
            {
                if (p.Key is Transform st)
                    ((Transform)p.Value).CopyFrom(st);
                else
                    CopyFields(p.Key, p.Value, map);
            }
            root.m_Name = srcRoot.m_Name + "(Clone)";

            Transform rt = root.m_Transform;
            if (!ReferenceEquals(parent, null))
            {
                if (position.HasValue)
                {
                    rt.SetParentSilently(parent);
                    rt.position = position.Value;
                    rt.rotation = rotation.Value;
                }
                else
                {
                    Vector3 wp = srcRoot.m_Transform.position;
                    Quaternion wr = srcRoot.m_Transform.rotation;
                    rt.SetParentSilently(parent);
                    if (worldPositionStays)
                    {
                        rt.position = wp;
                        rt.rotation = wr;
                    }
                }
            }
            else if (position.HasValue)
            {
                rt.m_LocalPosition = position.Value;
                rt.m_LocalRotation = rotation.Value;
            }

            foreach (var p in pairs)
                if (p.Value is MonoBehaviour mb)
                    EngineLoop.RegisterClone(mb);
            EngineLoop.ActivateTree(root);
            return (Object)map[original];
        }

        static GameObject CreateTree(GameObject src, Transform parentCopy, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.m_Name, src.m_Transform is RectTransform, src.m_Active);
            go.tag = src.tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            pairs.Add(new KeyValuePair<Component, Component>(src.m_Transform, go.m_Transform));
            if (!ReferenceEquals(parentCopy, null))
            {
                go.m_Transform.m_Parent = parentCopy;
                parentCopy.m_Children.Add(go.m_Transform);
                go.m_SceneHandle = parentCopy.m_GameObject.m_SceneHandle;
            }
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                    continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(nc);
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform child in src.m_Transform.m_Children)
                CreateTree(child.m_GameObject, go.m_Transform, map, pairs);
            return go;
        }

        static FieldInfo[] FieldsOf(Type type)
        {
            FieldInfo[] fields;
            if (s_Fields.TryGetValue(type, out fields))
                return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(GameObject) || t == typeof(Transform))
                    continue;
                // Every instance field is copied here, private and readonly ones too. Unity's
                // Instantiate copies only serialized fields: public or [SerializeField], and not
                // readonly, const or static. Its copy's other fields keep their initial values.
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsNotSerialized)
                        continue;
                    list.Add(f);
                }
            }
            fields = list.ToArray();
            s_Fields[type] = fields;
            return fields;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in FieldsOf(src.GetType()))
            {
                object v = f.GetValue(src);
                if (KeepsOwnValue(v))
                    continue;
                f.SetValue(dst, CopyValue(v, map));
            }
            if (src is Object so && dst is Object d)
                d.hideFlags = so.hideFlags;
        }

        // A value the engine would not serialize (a dictionary, a set, an object of a class that is not
        // [Serializable]): the copy keeps what its own constructor gave it, as a fresh instance would.
        static bool KeepsOwnValue(object v)
        {
            if (v == null || v is Object || v is string)
                return false;
            Type t = v.GetType();
            return !t.IsValueType && !IsDeepCopied(t);
        }

        static bool IsDeepCopied(Type t)
        {
            if (t.IsArray)
                return true;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return true;
            // [Serializable] classes of the game and the stand-ins (not the framework's own collections).
            string ns = t.Namespace ?? string.Empty;
            return !typeof(Object).IsAssignableFrom(t) && t.IsClass && t.IsSerializable && t != typeof(string)
                   && !typeof(Delegate).IsAssignableFrom(t) && !ns.StartsWith("System", StringComparison.Ordinal);
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            // A null field stays null here. Unity's copy holds a new, empty instance where the
            // field's type is a serialized list, array or [Serializable] class.
            if (value == null)
                return null;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string)
                return value;
            object mapped;
            if (map.TryGetValue(value, out mapped))
                return mapped;
            if (value is Object)
                return value;
            if (t.IsValueType)
            {
                if (t.IsSerializable && !t.IsPrimitive && HasReferenceFields(t))
                {
                    object boxed = RuntimeHelpers.GetUninitializedObject(t);
                    foreach (var f in FieldsOf(t))
                        f.SetValue(boxed, CopyValue(f.GetValue(value), map));
                    return boxed;
                }
                return value;
            }
            if (!IsDeepCopied(t))
                return value;
            if (t.IsArray)
            {
                var a = (Array)value;
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[value] = na;
                for (int i = 0; i < a.Length; i++)
                    na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (value is IList list)
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[value] = nl;
                foreach (var e in list)
                    nl.Add(CopyValue(e, map));
                return nl;
            }
            object copy;
            try
            {
                copy = Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                copy = RuntimeHelpers.GetUninitializedObject(t);
            }
            // Recording the copy keeps shared references shared, so two fields pointing at one
            // object point at one copy. Unity, without [SerializeReference], gives each such field
            // a copy of its own.
            map[value] = copy;
            foreach (var f in FieldsOf(t))
                f.SetValue(copy, CopyValue(f.GetValue(value), map));
            if (value is Events.UnityEventBase events)
                ((Events.UnityEventBase)copy).CopyListeners(events, o => map.TryGetValue(o, out object c) ? c : o);
            return copy;
        }

        static readonly Dictionary<Type, bool> s_HasRefs = new Dictionary<Type, bool>();

        static bool HasReferenceFields(Type t)
        {
            bool r;
            if (s_HasRefs.TryGetValue(t, out r))
                return r;
            s_HasRefs[t] = false;
            foreach (var f in FieldsOf(t))
            {
                Type ft = f.FieldType;
                if (!ft.IsValueType && ft != typeof(string))
                    r = true;
                else if (ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum && HasReferenceFields(ft))
                    r = true;
                if (r)
                    break;
            }
            s_HasRefs[t] = r;
            return r;
        }
    }
}
