// Stand-in for UnityEngine.JsonUtility (Unity engine): hands the work on to Newtonsoft.Json with the
// engine's rules: public fields and [SerializeField] private fields, no properties, no [NonSerialized]
// fields, no dictionaries, no delegates; a reference to an engine object is written as its instance id
// and read back to the same live object, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class UnityRulesResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var seen = new HashSet<string>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject))
                        break;
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsInitOnly)
                            continue;
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                            continue;
                        Type ft = f.FieldType;
                        if (typeof(Delegate).IsAssignableFrom(ft) || typeof(IDictionary).IsAssignableFrom(ft))
                            continue;
                        if (f.Name.Contains("<") || !seen.Add(f.Name))
                            continue;
                        members.Add(f);
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                Type ft = p.PropertyType;
                Type element = ft.IsArray ? ft.GetElementType()
                    : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                if (typeof(Object).IsAssignableFrom(ft))
                    p.Converter = s_ObjectReferences;
                else if (element != null && typeof(Object).IsAssignableFrom(element))
                    p.ItemConverter = s_ObjectReferences;
                return p;
            }
        }

        // Engine objects travel as {"instanceID": n}; the ids written are remembered (weakly) to be read back.
        sealed class ObjectReferenceConverter : JsonConverter
        {
            static readonly Dictionary<int, WeakReference<Object>> s_Written = new Dictionary<int, WeakReference<Object>>();

            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var o = value as Object;
                int id = 0;
                if (o != null)
                {
                    id = o.GetInstanceID();
                    lock (s_Written)
                        s_Written[id] = new WeakReference<Object>(o);
                }
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(id);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;
                var token = Newtonsoft.Json.Linq.JToken.Load(reader);
                var idToken = token.Type == Newtonsoft.Json.Linq.JTokenType.Object ? token["instanceID"] : null;
                if (idToken == null)
                    return null;
                int id = idToken.ToObject<int>();
                Object o;
                lock (s_Written)
                {
                    WeakReference<Object> w;
                    if (id == 0 || !s_Written.TryGetValue(id, out w) || !w.TryGetTarget(out o))
                        return null;
                }
                return o != null && objectType.IsInstanceOfType(o) ? o : null;
            }
        }

        static readonly ObjectReferenceConverter s_ObjectReferences = new ObjectReferenceConverter();

        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityRulesResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            FloatFormatHandling = FloatFormatHandling.DefaultValue
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return string.Empty;
            // A top-level array, list or primitive is written by Newtonsoft as it is here, while
            // Unity's JsonUtility handles only objects at the top level.
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return JsonConvert.DeserializeObject(json, type, s_Settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null)
                return;
            JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
        }
    }
}
