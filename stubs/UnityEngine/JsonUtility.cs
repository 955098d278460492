// Stand-in for Unity's UnityEngine.JsonUtility, with Unity's rules: public and [SerializeField] fields, nested
// [Serializable] types, arrays and List<T>, enums as numbers; no properties, no dictionaries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // A ScriptableObject type is created and filled here, while Unity's FromJson throws
            // for types derived from UnityEngine.Object and leaves them to FromJsonOverwrite.
            object obj = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type, true);
            return ReadObject(JsonNode.Parse(json) as JsonObject, obj);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            ReadObject(JsonNode.Parse(json) as JsonObject, objectToOverwrite);
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object)
                && t != typeof(ScriptableObject) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSupported(f.FieldType))
                        yield return f;
        }

        private static bool IsSupported(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSupported(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSupported(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
            return t.IsSerializable && t != typeof(decimal) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        private static void WriteObject(StringBuilder sb, object obj, bool pretty, int indent)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                if (pretty) sb.Append('\n').Append(' ', (indent + 1) * 4);
                sb.Append(JsonSerializer.Serialize(f.Name)).Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, indent + 1);
            }
            if (pretty && !first) sb.Append('\n').Append(' ', indent * 4);
            sb.Append('}');
        }

        private static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int indent)
        {
            if (type == typeof(string)) { sb.Append(JsonSerializer.Serialize((string)value ?? "")); return; }
            if (type == typeof(bool)) { sb.Append((bool)value ? "true" : "false"); return; }
            if (type.IsEnum) { sb.Append(Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture)); return; }
            if (type == typeof(float)) { sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (type == typeof(double)) { sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (type == typeof(char)) { sb.Append((int)(char)value); return; }
            if (type.IsPrimitive) { sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
            if (typeof(Object).IsAssignableFrom(type))
            {
                sb.Append("{\"instanceID\":").Append(value is Object o && o ? o.GetInstanceID() : 0).Append('}');
                return;
            }
            if (type.IsArray || type.IsGenericType)
            {
                Type elem = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                sb.Append('[');
                bool first = true;
                if (value != null)
                    foreach (object item in (IEnumerable)value)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteValue(sb, item, elem, pretty, indent);
                    }
                sb.Append(']');
                return;
            }
            // This stub has no depth limit on nesting. A class holding a field of its own type
            // recurses without end here, because a null value is written as a fresh default
            // instance. Unity stops serializing such nesting at a fixed depth and warns.
            WriteObject(sb, value ?? Activator.CreateInstance(type, true), pretty, indent);
        }

        private static object ReadObject(JsonObject json, object target)
        {
            if (json == null) return target;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (!json.TryGetPropertyValue(f.Name, out JsonNode node)) continue;
                if (typeof(Object).IsAssignableFrom(f.FieldType))
                {
                    // a ScriptableObject written in place (its asset's fields) instead of a reference
                    if (typeof(ScriptableObject).IsAssignableFrom(f.FieldType) && node is JsonObject inner && !inner.ContainsKey("instanceID"))
                        f.SetValue(target, ReadObject(inner, ScriptableObject.CreateInstance(f.FieldType)));
                    continue;
                }
                f.SetValue(target, ReadValue(node, f.FieldType, f.GetValue(target)));
            }
            return target;
        }

        private static object ReadValue(JsonNode node, Type type, object existing)
        {
            if (type == typeof(string)) return node == null ? "" : node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
            if (type == typeof(bool)) return node != null && node.GetValueKind() == JsonValueKind.True;
            if (type.IsEnum) return Enum.ToObject(type, node == null ? 0L : node.GetValue<long>());
            if (type.IsPrimitive)
            {
                if (node == null) return Activator.CreateInstance(type);
                double d = node.GetValueKind() == JsonValueKind.String ? double.Parse(node.GetValue<string>(), CultureInfo.InvariantCulture) : node.GetValue<double>();
                return Convert.ChangeType(type == typeof(char) ? (object)(int)d : d, type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray || type.IsGenericType)
            {
                Type elem = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                if (node is JsonArray arr) foreach (JsonNode n in arr) items.Add(ReadValue(n, elem, null));
                if (type.IsArray)
                {
                    Array a = Array.CreateInstance(elem, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items) list.Add(item);
                return list;
            }
            object obj = existing ?? Activator.CreateInstance(type, true);
            return ReadObject(node as JsonObject, obj);
        }
    }
}
