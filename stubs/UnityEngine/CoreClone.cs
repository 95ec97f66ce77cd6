// Stand-in for the Unity engine's object cloning (UnityEngine.Object.Instantiate), headless: a GameObject
// is copied with its children and components; component fields are copied the way Unity serializes
// them (public or [SerializeField] fields of serializable types, arrays and lists deep-copied), and
// references into the copied hierarchy are pointed at the copies. Stand-in types (this assembly) keep
// all their data fields, as Unity keeps its native components' state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Assembly _stubs = typeof(Object).Assembly;
        private static readonly HashSet<Type> _core = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject),
            typeof(Transform), typeof(RectTransform), typeof(GameObject)
        };
        private static readonly Dictionary<Type, List<FieldInfo>> _fields = new Dictionary<Type, List<FieldInfo>>();

        internal static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (src == null)
            {
                Object copy;
                if (original is ScriptableObject)
                {
                    copy = (Object)New(original.GetType());
                    CopyFields(original, copy, new Dictionary<Object, Object>());
                }
                else copy = original.CloneRaw();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = Build(src, map);
            root.name = src.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> kv in map)
                if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map);
            Transform t = root._transform;
            if (parent != null) { t._parent = parent; parent._children.Add(t); }
            else if (src._transform._parent != null) { t.position = src._transform.position; t.rotation = src._transform.rotation; }
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            root.RefreshActive();
            return original is GameObject ? root : map[original];
        }

        private static GameObject Build(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(src.name, src._transform is RectTransform);
            g._activeSelf = src._activeSelf; g.layer = src.layer; g.tag = src.tag; g.hideFlags = src.hideFlags;
            g._transform.CopyFrom(src._transform);
            EngineHost._objects.Add(g);
            map[src] = g;
            map[src._transform] = g._transform;
            foreach (Component c in src._components)
            {
                if (c is Transform) continue;
                Component n = (Component)New(c.GetType());
                g.Attach(n);
                map[c] = n;
            }
            foreach (Transform child in src._transform._children)
            {
                Transform ct = Build(child._go, map)._transform;
                ct._parent = g._transform;
                g._transform._children.Add(ct);
            }
            return g;
        }

        private static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map, 0));
            if (src is Behaviour) ((Behaviour)dst)._enabled = ((Behaviour)src)._enabled;
        }

        private static List<FieldInfo> Fields(Type t)
        {
            List<FieldInfo> list;
            if (_fields.TryGetValue(t, out list)) return list;
            list = new List<FieldInfo>();
            for (Type k = t; k != null && k != typeof(object) && !_core.Contains(k); k = k.BaseType)
            {
                bool all = k.Assembly == _stubs;
                foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsNotSerialized || !Serializable(f.FieldType)) continue;
                    if (!all && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))) continue;
                    list.Add(f);
                }
            }
            _fields[t] = list;
            return list;
        }

        private static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t)) return true;
            // Unity's serializer does not handle nested collections such as arrays of arrays or
            // lists of lists, but this check accepts them, so clones here deep-copy fields that
            // Unity would drop.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer || t.IsGenericParameter) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.Assembly == _stubs || t.IsSerializable;
        }

        private static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null field of a plain serializable class stays null here; Unity's serializer does
            // not keep null for such classes and gives the clone a new default instance.
            if (v == null) return null;
            Object o = v as Object;
            if ((object)o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || (t.IsValueType && t.Assembly == _stubs)) return v;
            // Past ten nested levels the value becomes null with no message; Unity also stops at a
            // serialization depth of ten but logs a warning.
            if (depth > 10) return null;
            Array a = v as Array;
            if (a != null)
            {
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList r = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) r.Add(Copy(e, map, depth + 1));
                return r;
            }
            object n = t.IsValueType ? Activator.CreateInstance(t) : New(t);
            foreach (FieldInfo f in Fields(t)) f.SetValue(n, Copy(f.GetValue(v), map, depth + 1));
            return n;
        }
    }
}
