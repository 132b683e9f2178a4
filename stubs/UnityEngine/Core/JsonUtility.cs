// Stand-in for Unity's UnityEngine.JsonUtility: Newtonsoft.Json with Unity's rule (public and [SerializeField] fields, no
// properties, no dictionaries); UnityEngine.Object references are written as {"instanceID":n} and not read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Culture = System.Globalization.CultureInfo.InvariantCulture,
            FloatParseHandling = FloatParseHandling.Double,
        };

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                Serializer.Serialize(w, obj);
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            try
            {
                var obj = Cloner.NewInstance(type);
                using (var r = new JsonTextReader(new StringReader(json)))
                    Serializer.Populate(r, obj);
                return obj;
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            try
            {
                using (var r = new JsonTextReader(new StringReader(json)))
                    Serializer.Populate(r, objectToOverwrite);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }

    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        static readonly ObjectReferenceConverter _refConverter = new ObjectReferenceConverter();

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var list = new List<MemberInfo>();
            var chain = new List<Type>();
            for (var t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Cloner.IsSerializableType(f.FieldType))
                        list.Add(f);
            return list;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var c = base.CreateObjectContract(objectType);
            if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                c.DefaultCreator = () => Cloner.NewInstance(objectType);
            return c;
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            if (objectType.IsPrimitive || objectType == typeof(string) || objectType.IsEnum || objectType.IsArray
                || objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(List<>))
                return base.CreateContract(objectType);
            return CreateObjectContract(objectType);
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            var f = (FieldInfo)member;
            p.PropertyName = f.Name;
            p.Ignored = false;
            p.Readable = true;
            p.Writable = true;
            p.DefaultValueHandling = DefaultValueHandling.Include;
            p.NullValueHandling = NullValueHandling.Include;
            var ft = f.FieldType;
            if (typeof(Object).IsAssignableFrom(ft)) p.Converter = _refConverter;
            else
            {
                var et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType ? ft.GetGenericArguments()[0] : null;
                if (et != null && typeof(Object).IsAssignableFrom(et)) p.ItemConverter = _refConverter;
            }
            return p;
        }
    }

    internal sealed class ObjectReferenceConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("instanceID");
            writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            reader.Skip();
            return existingValue;
        }
    }
}
