// Stand-in for the JsonFx.Json library (JsonReader, JsonWriter and the member attributes): maps JSON
// text to and from the game's classes through Newtonsoft.Json. Written members: public instance fields and
// public get/set properties, less those marked JsonIgnore, named by JsonName. A class marked
// JsonSerializationMode(FieldOptIn) uses only its fields marked JsonSerialize; Manual uses only
// fields and properties marked JsonSerialize. Enums go by name (numbers accepted when read),
// DateTime as ISO 8601 round-trip text, TimeSpan as "c" text, floating-point numbers as round-trip
// text, dictionaries as objects, other collections as arrays.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
    public enum JsonSerializationModes
    {
        FieldOptIn,
        Manual
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class JsonSerializationModeAttribute : Attribute
    {
        internal readonly JsonSerializationModes _mode;
        public JsonSerializationModeAttribute(JsonSerializationModes mode) { _mode = mode; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonSerializeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonIgnoreAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonNameAttribute : Attribute
    {
        internal readonly string _name;
        public JsonNameAttribute(string name) { _name = name; }
    }

    public static class JsonWriter
    {
        public static string Serialize(object value) { return JsonConvert.SerializeObject(value, JsonFxMembers.Settings); }
    }

    public static class JsonReader
    {
        /// <summary>Null or blank text gives default(T); malformed text throws.</summary>
        public static T Deserialize<T>(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? default(T) : JsonConvert.DeserializeObject<T>(value, JsonFxMembers.Settings);
        }
    }

    /// <summary>JsonFx's choice and naming of members, and its text for numbers and dates.</summary>
    internal sealed class JsonFxMembers : DefaultContractResolver
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new JsonFxMembers(),
            Converters = { new EnumNames(), new RoundTripNumbers() },
            DateFormatString = "o",
            DateParseHandling = DateParseHandling.None,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
        };

        protected override IList<JsonProperty> CreateProperties(Type t, MemberSerialization memberSerialization)
        {
            var mode = t.GetCustomAttribute<JsonSerializationModeAttribute>(true);
            IEnumerable<MemberInfo> members = t.GetFields(BindingFlags.Public | BindingFlags.Instance);
            if (mode == null || mode._mode == JsonSerializationModes.Manual)
                members = members.Concat(t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null));
            var list = new List<JsonProperty>();
            foreach (MemberInfo m in members)
            {
                // As for MemberSerialization.Fields: read and written, readonly fields too.
                JsonProperty p = CreateProperty(m, MemberSerialization.Fields);
                if (typeof(Delegate).IsAssignableFrom(p.PropertyType) || Attribute.IsDefined(m, typeof(JsonIgnoreAttribute), true)) continue;
                if (mode != null && !Attribute.IsDefined(m, typeof(JsonSerializeAttribute), true)) continue;
                var named = (JsonNameAttribute)Attribute.GetCustomAttribute(m, typeof(JsonNameAttribute), true);
                p.PropertyName = named != null ? named._name : m.Name;
                p.Ignored = false; // NonSerialized does not count
                if (!list.Exists(x => x.PropertyName == p.PropertyName)) list.Add(p);
            }
            return list;
        }

        /// <summary>Enums by ToString: "None" for None = 0, NONE = None (Newtonsoft would write "NONE").</summary>
        sealed class EnumNames : StringEnumConverter
        {
            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer) { writer.WriteValue(value.ToString()); }
        }

        /// <summary>Doubles and floats as their round-trip text ("5", not Newtonsoft's "5.0"); NaN and infinities as strings.</summary>
        sealed class RoundTripNumbers : JsonConverter
        {
            public override bool CanRead { get { return false; } }

            public override bool CanConvert(Type t)
            {
                t = Nullable.GetUnderlyingType(t) ?? t;
                return t == typeof(double) || t == typeof(float);
            }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
            {
                string text = ((IFormattable)value).ToString("R", CultureInfo.InvariantCulture);
                if (double.IsFinite(Convert.ToDouble(value))) writer.WriteRawValue(text);
                else writer.WriteValue(text);
            }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type t, object existing, JsonSerializer serializer) { throw new NotSupportedException(); }
        }
    }
}
