// Stand-in for the JsonFx.Json library (JsonReader, JsonWriter and the member attributes): maps JSON
// text to and from the game's classes by reflection. Written members: public instance fields and
// public get/set properties, less those marked JsonIgnore, named by JsonName. A class marked
// JsonSerializationMode(FieldOptIn) uses only its fields marked JsonSerialize; Manual uses only
// fields and properties marked JsonSerialize. Enums go by name (numbers accepted when read),
// DateTime as ISO 8601 round-trip text, TimeSpan as "c" text, dictionaries as objects, other
// collections as arrays.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using StubJson;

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
        public static string Serialize(object value)
        {
            var sb = new StringBuilder();
            Write(sb, value);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object v)
        {
            if (v is Delegate) v = null;
            if (JsonText.WriteScalar(sb, v)) return;
            bool first = true;
            if (v is IDictionary d)
            {
                sb.Append('{');
                foreach (DictionaryEntry e in d)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    var f = e.Key as IFormattable;
                    JsonText.WriteString(sb, f != null ? f.ToString(null, CultureInfo.InvariantCulture) : e.Key.ToString());
                    sb.Append(':');
                    Write(sb, e.Value);
                }
                sb.Append('}');
            }
            else if (v is IEnumerable list)
            {
                sb.Append('[');
                foreach (object x in list)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Write(sb, x);
                }
                sb.Append(']');
            }
            else
            {
                sb.Append('{');
                foreach (JsonMember m in JsonMember.Of(v.GetType()))
                {
                    if (!first) sb.Append(',');
                    first = false;
                    JsonText.WriteString(sb, m._name);
                    sb.Append(':');
                    Write(sb, m.Get(v));
                }
                sb.Append('}');
            }
        }
    }

    public static class JsonReader
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Null or blank text gives default(T); malformed text throws FormatException. A target of
        /// type object gets Dictionary&lt;string, object&gt;, object[], string, int/long/double, bool or null.
        /// </summary>
        public static T Deserialize<T>(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return default(T);
            return (T)Read(JsonText.Parse(value, t => new JsonNumber(t)), typeof(T));
        }

        static object Read(object node, Type t)
        {
            Type u = Nullable.GetUnderlyingType(t);
            if (node == null) return t.IsValueType && u == null ? Activator.CreateInstance(t) : null;
            if (u != null) t = u;
            if (t == typeof(object)) return Plain(node);
            if (node is Dictionary<string, object> obj) return ReadObject(obj, t);
            if (node is List<object> arr) return ReadArray(arr, t);
            if (node is bool b) return t == typeof(string) ? (b ? "true" : "false") : Convert.ChangeType(b, t, Inv);
            var n = node as JsonNumber;
            return FromText(n != null ? n.Text : (string)node, t);
        }

        static object Plain(object node)
        {
            switch (node)
            {
                case Dictionary<string, object> d:
                    var r = new Dictionary<string, object>();
                    foreach (var e in d) r[e.Key] = Plain(e.Value);
                    return r;
                case List<object> l:
                    return l.ConvertAll(Plain).ToArray();
                case JsonNumber n:
                    return JsonText.PlainNumber(n.Text, true);
                default:
                    return node;
            }
        }

        static object FromText(string s, Type t)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s);
            if (t == typeof(DateTime)) return DateTime.Parse(s, Inv, DateTimeStyles.RoundtripKind);
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
            if (t == typeof(bool)) return bool.Parse(s);
            if (t == typeof(char)) return s[0];
            if (t == typeof(double)) return double.Parse(s, NumberStyles.Float, Inv);
            if (t == typeof(float)) return float.Parse(s, NumberStyles.Float, Inv);
            return Convert.ChangeType(decimal.Parse(s, NumberStyles.Float, Inv), t, Inv);
        }

        static object ReadObject(Dictionary<string, object> obj, Type t)
        {
            Type[] kv = GenericArgs(t, typeof(IDictionary<,>));
            object target = New(t.IsInterface && kv != null ? typeof(Dictionary<,>).MakeGenericType(kv) : t);
            if (kv != null)
            {
                var d = (IDictionary)target;
                foreach (var e in obj) d[FromText(e.Key, kv[0])] = Read(e.Value, kv[1]);
                return target;
            }
            foreach (JsonMember m in JsonMember.Of(t))
            {
                object v;
                if (obj.TryGetValue(m._name, out v)) m.Set(target, Read(v, m._type));
            }
            return target;
        }

        static object ReadArray(List<object> arr, Type t)
        {
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                Array a = Array.CreateInstance(et, arr.Count);
                for (int i = 0; i < arr.Count; i++) a.SetValue(Read(arr[i], et), i);
                return a;
            }
            Type[] e = GenericArgs(t, typeof(IEnumerable<>));
            if (e == null) throw new FormatException("JSON: an array cannot be read as " + t);
            object c = New(t.IsInterface ? typeof(List<>).MakeGenericType(e) : t);
            MethodInfo add = c.GetType().GetMethod("Add", e);
            foreach (object x in arr) add.Invoke(c, new[] { Read(x, e[0]) });
            return c;
        }

        static Type[] GenericArgs(Type t, Type definition)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition() == definition) return t.GetGenericArguments();
            foreach (Type i in t.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == definition) return i.GetGenericArguments();
            return null;
        }

        /// <summary>Runs the parameterless constructor (public or not); a class without one is made uninitialised.</summary>
        static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }
    }

    internal sealed class JsonMember
    {
        static readonly ConcurrentDictionary<Type, JsonMember[]> Cache = new ConcurrentDictionary<Type, JsonMember[]>();

        internal string _name;
        internal Type _type;
        FieldInfo _field;
        PropertyInfo _property;

        internal object Get(object o) { return _field != null ? _field.GetValue(o) : _property.GetValue(o); }

        internal void Set(object o, object v)
        {
            if (_field != null) _field.SetValue(o, v);
            else _property.SetValue(o, v);
        }

        internal static JsonMember[] Of(Type t) { return Cache.GetOrAdd(t, Build); }

        static JsonMember[] Build(Type t)
        {
            var mode = t.GetCustomAttribute<JsonSerializationModeAttribute>(true);
            var list = new List<JsonMember>();
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
                Add(list, f, f.FieldType, mode != null, f, null);
            if (mode == null || mode._mode == JsonSerializationModes.Manual)
                foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null)
                        Add(list, p, p.PropertyType, mode != null, null, p);
            return list.ToArray();
        }

        static void Add(List<JsonMember> list, MemberInfo m, Type type, bool optIn, FieldInfo f, PropertyInfo p)
        {
            if (typeof(Delegate).IsAssignableFrom(type) || Attribute.IsDefined(m, typeof(JsonIgnoreAttribute), true)) return;
            if (optIn && !Attribute.IsDefined(m, typeof(JsonSerializeAttribute), true)) return;
            var named = (JsonNameAttribute)Attribute.GetCustomAttribute(m, typeof(JsonNameAttribute), true);
            string name = named != null ? named._name : m.Name;
            if (list.Exists(x => x._name == name)) return;
            list.Add(new JsonMember { _name = name, _type = type, _field = f, _property = p });
        }
    }
}
