// Stand-in for the Unity engine (UnityEngine): the serializer's part that Instantiate, the scene loader and JsonUtility
// rest on (public and [SerializeField] fields; [Serializable] plain objects copied deeply; references inside a copied tree
// pointed at the copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                                && IsSerializable(f.FieldType)));
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType && t.Namespace != "System";
        }

        static bool IsPlainClass(Type t) => t.IsClass && !t.IsArray && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
                                            && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

        // ---------- fill nulls like the engine's deserializer ----------

        internal static void Normalize(object obj, int depth = 0)
        {
            // Nested plain objects are filled only down to eight levels (depth 0 to 7) in this
            // stub, while Unity's serializer goes to a depth limit of ten.
            if (depth > 7) return;
            foreach (var f in Fields(obj.GetType()))
            {
                var t = f.FieldType;
                var value = f.GetValue(obj);
                if (value == null)
                {
                    if (t == typeof(string)) value = "";
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType) value = Activator.CreateInstance(t);
                    else if (IsPlainClass(t) && !t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                        value = Activator.CreateInstance(t, true);
                    else continue;
                    f.SetValue(obj, value);
                }
                if (IsPlainClass(value.GetType())) Normalize(value, depth + 1);
            }
        }

        // ---------- Instantiate ----------

        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return (T)(Object)copy;
            }
            var root = Engine.RootOf(original);
            var map = new Dictionary<Object, Object>();
            var newRoot = CloneTree(root, null, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            newRoot.name = root.name + "(Clone)";
            var record = parent != null ? parent.gameObject.record : Engine.CreationScene;
            foreach (var g in Engine.Tree(newRoot))
            {
                g.record = record;
                record?.objects.Add(g);
            }
            if (parent != null)
            {
                var t = newRoot.transform;
                t.m_parent = parent;
                parent.children.Add(t);
                if (worldPositionStays)
                {
                    t.position = root.transform.position;
                    t.rotation = root.transform.rotation;
                }
            }
            else
            {
                newRoot.transform.localPosition = root.transform.position;
                newRoot.transform.localRotation = root.transform.rotation;
            }
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, null) { layer = source.layer, tag = source.tag };
            go.SetActiveRaw(source.activeSelf);
            map[source] = go;
            var t = go.transform;
            map[source.transform] = t;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.children.Add(t);
            }
            foreach (var c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children) CloneTree(child.gameObject, t, map);
            return go;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(source.GetType())) f.SetValue(target, CopyValue(f.GetValue(source), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++) newArray.SetValue(CopyValue(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsValueType || !type.IsSerializable) return value;
            var copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return copy;
        }

        // ---------- JSON ----------

        internal static void WriteJson(Utf8JsonWriter w, object value)
        {
            switch (value)
            {
                case null: w.WriteNullValue(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case Enum e: w.WriteNumberValue(Convert.ToInt32(e)); return;
                case float f: w.WriteNumberValue(f); return;
                case double d: w.WriteNumberValue(d); return;
                case IConvertible c when value.GetType().IsPrimitive: w.WriteNumberValue(c.ToInt64(null)); return;
                case Object o: w.WriteStartObject(); w.WriteNumber("instanceID", o.GetInstanceID()); w.WriteEndObject(); return;
                case IList list:
                    w.WriteStartArray();
                    foreach (var item in list) WriteJson(w, item);
                    w.WriteEndArray();
                    return;
            }
            w.WriteStartObject();
            foreach (var f in Fields(value.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteJson(w, f.GetValue(value));
            }
            w.WriteEndObject();
        }

        internal static void ReadJson(JsonElement e, object target)
        {
            foreach (var f in Fields(target.GetType()))
                if (e.TryGetProperty(f.Name, out var v) && !typeof(Object).IsAssignableFrom(f.FieldType))
                    f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target)));
        }

        static object ReadValue(JsonElement v, Type t, object existing)
        {
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return v.GetString();
            if (t == typeof(bool)) return v.GetBoolean();
            if (t.IsEnum) return Enum.ToObject(t, v.GetInt32());
            if (t.IsPrimitive) return Convert.ChangeType(v.GetDouble(), t);
            if (t.IsArray)
            {
                var items = v.EnumerateArray().Select(i => ReadValue(i, t.GetElementType(), null)).ToArray();
                var array = Array.CreateInstance(t.GetElementType(), items.Length);
                for (var i = 0; i < items.Length; i++) array.SetValue(items[i], i);
                return array;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var i in v.EnumerateArray()) list.Add(ReadValue(i, t.GetGenericArguments()[0], null));
                return list;
            }
            var obj = existing ?? Activator.CreateInstance(t, true);
            ReadJson(v, obj);
            return obj;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            using var stream = new System.IO.MemoryStream();
            using (var w = new Utf8JsonWriter(stream)) Serializer.WriteJson(w, obj);
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            // Any T is built here through its constructor, a MonoBehaviour or ScriptableObject
            // too, whereas Unity's JsonUtility.FromJson throws for types derived from
            // UnityEngine.Object.
            var obj = (T)Activator.CreateInstance(typeof(T), true);
            using var doc = JsonDocument.Parse(json);
            Serializer.ReadJson(doc.RootElement, obj);
            return obj;
        }
    }
}
