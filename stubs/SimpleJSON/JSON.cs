// Stand-in for the game's SimpleJSON plug-in (the object serializer flavour): JSON.Serialize(object) writes an object graph
// (public fields, [SerializeField] fields, public properties with a setter; lists, arrays, dictionaries, enums, nested classes and structs),
// JSON.Parse(string, Type) reads it back. A value whose runtime type differs from its declared type carries a "$type" hint.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace SimpleJSON
{
    public static class JSON
    {
        public const string TypeHintKey = "$type";

        private const int MaxDepth = 64;

        private static readonly Dictionary<Type, Member[]> s_members = new Dictionary<Type, Member[]>();
        private static readonly Dictionary<string, Type> s_typesByName = new Dictionary<string, Type>();

        public static string Serialize(object value)
        {
            var builder = new StringBuilder(256);
            WriteValue(builder, value, value != null ? value.GetType() : typeof(object), 0);
            return builder.ToString();
        }

        public static T Parse<T>(string json)
        {
            object result = Parse(json, typeof(T));
            return result is T ? (T)result : default(T);
        }

        // Returns null when the text is not JSON or does not fit the type: callers treat that as "nothing saved".
        public static object Parse(string json, Type type)
        {
            if (string.IsNullOrEmpty(json) || type == null)
            {
                return null;
            }

            try
            {
                var reader = new Reader(json);
                object node = reader.ReadDocument();
                return Convert(node, type, 0);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[SimpleJSON] Cannot read " + type.FullName + ": " + e.Message);
                return null;
            }
        }

        #region Writing

        private static void WriteValue(StringBuilder builder, object value, Type declaredType, int depth)
        {
            if (depth > MaxDepth)
            {
                throw new InvalidOperationException("JSON depth limit exceeded (cyclic reference?)");
            }

            if (value == null)
            {
                builder.Append("null");
                return;
            }

            Type type = value.GetType();

            if (value is string s)
            {
                WriteString(builder, s);
            }
            else if (value is bool b)
            {
                builder.Append(b ? "true" : "false");
            }
            else if (value is char c)
            {
                WriteString(builder, c.ToString());
            }
            else if (type.IsEnum)
            {
                WriteString(builder, value.ToString());
            }
            else if (value is float f)
            {
                WriteNumber(builder, f.ToString("R", CultureInfo.InvariantCulture), float.IsNaN(f) || float.IsInfinity(f));
            }
            else if (value is double d)
            {
                WriteNumber(builder, d.ToString("R", CultureInfo.InvariantCulture), double.IsNaN(d) || double.IsInfinity(d));
            }
            else if (type.IsPrimitive || value is decimal)
            {
                builder.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
            }
            else if (value is DateTime dateTime)
            {
                WriteString(builder, dateTime.ToString("o", CultureInfo.InvariantCulture));
            }
            else if (value is DateTimeOffset dateTimeOffset)
            {
                WriteString(builder, dateTimeOffset.ToString("o", CultureInfo.InvariantCulture));
            }
            else if (value is TimeSpan timeSpan)
            {
                WriteString(builder, timeSpan.ToString("c", CultureInfo.InvariantCulture));
            }
            else if (value is Guid guid)
            {
                WriteString(builder, guid.ToString());
            }
            else if (value is Type asType)
            {
                WriteString(builder, asType.FullName);
            }
            else if (value is IDictionary dictionary)
            {
                Type valueType = GetDictionaryTypes(type, out _);
                builder.Append('{');
                bool first = true;
                if (NeedsTypeHint(type, declaredType))
                {
                    WriteTypeHint(builder, type);
                    first = false;
                }
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    first = false;
                    WriteString(builder, KeyToString(entry.Key));
                    builder.Append(':');
                    WriteValue(builder, entry.Value, valueType, depth + 1);
                }
                builder.Append('}');
            }
            else if (value is IEnumerable enumerable)
            {
                Type elementType = GetElementType(type);
                builder.Append('[');
                bool first = true;
                foreach (object item in enumerable)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    first = false;
                    WriteValue(builder, item, elementType, depth + 1);
                }
                builder.Append(']');
            }
            else if (typeof(Delegate).IsAssignableFrom(type) || typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                builder.Append("null");
            }
            else
            {
                builder.Append('{');
                bool first = true;
                if (NeedsTypeHint(type, declaredType))
                {
                    WriteTypeHint(builder, type);
                    first = false;
                }
                foreach (Member member in GetMembers(type))
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    first = false;
                    WriteString(builder, member.name);
                    builder.Append(':');
                    WriteValue(builder, member.GetValue(value), member.type, depth + 1);
                }
                builder.Append('}');
            }
        }

        private static bool NeedsTypeHint(Type type, Type declaredType)
        {
            if (declaredType == null || type == declaredType)
            {
                return false;
            }
            Type underlying = Nullable.GetUnderlyingType(declaredType);
            return underlying != type;
        }

        private static void WriteTypeHint(StringBuilder builder, Type type)
        {
            WriteString(builder, TypeHintKey);
            builder.Append(':');
            WriteString(builder, type.FullName);
        }

        private static void WriteNumber(StringBuilder builder, string text, bool notFinite)
        {
            if (notFinite)
            {
                WriteString(builder, text);
            }
            else
            {
                builder.Append(text);
            }
        }

        private static void WriteString(StringBuilder builder, string s)
        {
            builder.Append('"');
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }

        private static string KeyToString(object key)
        {
            if (key is Type type)
            {
                return type.FullName;
            }
            if (key is IFormattable formattable && !key.GetType().IsEnum)
            {
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            }
            return key.ToString();
        }

        #endregion

        #region Reading into types

        private static object Convert(object node, Type type, int depth)
        {
            if (depth > MaxDepth)
            {
                throw new FormatException("JSON depth limit exceeded");
            }

            if (node == null)
            {
                if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
                {
                    return Activator.CreateInstance(type);
                }
                return null;
            }

            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                type = underlying;
            }

            var map = node as Dictionary<string, object>;
            if (map != null && map.TryGetValue(TypeHintKey, out object hint) && hint is string hintName)
            {
                Type hinted = FindType(hintName);
                if (hinted != null && type.IsAssignableFrom(hinted))
                {
                    type = hinted;
                }
            }

            if (type == typeof(object))
            {
                return ToPlainObject(node);
            }
            if (type == typeof(string))
            {
                return node is string ? node : System.Convert.ToString(node, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool))
            {
                return node is bool ? node : System.Convert.ToBoolean(node, CultureInfo.InvariantCulture);
            }
            if (type == typeof(char))
            {
                string text = node.ToString();
                return text.Length > 0 ? text[0] : '\0';
            }
            if (type.IsEnum)
            {
                if (node is string enumName)
                {
                    return Enum.Parse(type, enumName, true);
                }
                return Enum.ToObject(type, System.Convert.ToInt64(node, CultureInfo.InvariantCulture));
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return System.Convert.ChangeType(node, type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse((string)node, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(DateTimeOffset))
            {
                return DateTimeOffset.Parse((string)node, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.ParseExact((string)node, "c", CultureInfo.InvariantCulture);
            }
            if (type == typeof(Guid))
            {
                return Guid.Parse((string)node);
            }
            if (type == typeof(Type))
            {
                return FindType((string)node);
            }
            if (typeof(Delegate).IsAssignableFrom(type) || typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                return null;
            }

            if (typeof(IDictionary).IsAssignableFrom(type) || IsGenericDictionaryInterface(type))
            {
                return ToDictionary(RequireMap(node, type), type, depth);
            }
            if (type.IsArray)
            {
                List<object> items = RequireList(node, type);
                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(Convert(items[i], elementType, depth + 1), i);
                }
                return array;
            }
            if (typeof(IEnumerable).IsAssignableFrom(type))
            {
                return ToCollection(RequireList(node, type), type, depth);
            }

            return ToObject(RequireMap(node, type), type, depth);
        }

        private static object ToObject(Dictionary<string, object> map, Type type, int depth)
        {
            if (type.IsInterface || type.IsAbstract)
            {
                throw new FormatException("No type hint for abstract type " + type.FullName);
            }

            object instance = CreateInstance(type);
            foreach (Member member in GetMembers(type))
            {
                if (map.TryGetValue(member.name, out object memberNode))
                {
                    member.SetValue(instance, Convert(memberNode, member.type, depth + 1));
                }
            }
            return instance;
        }

        private static object ToDictionary(Dictionary<string, object> map, Type type, int depth)
        {
            Type concrete = type;
            if (type.IsInterface)
            {
                Type[] args = type.IsGenericType ? type.GetGenericArguments() : new[] { typeof(string), typeof(object) };
                concrete = typeof(Dictionary<,>).MakeGenericType(args);
            }

            Type valueType = GetDictionaryTypes(concrete, out Type keyType);
            var dictionary = (IDictionary)CreateInstance(concrete);
            foreach (KeyValuePair<string, object> pair in map)
            {
                if (pair.Key == TypeHintKey)
                {
                    continue;
                }
                object key = StringToKey(pair.Key, keyType);
                if (key == null)
                {
                    continue;
                }
                dictionary[key] = Convert(pair.Value, valueType, depth + 1);
            }
            return dictionary;
        }

        private static object ToCollection(List<object> items, Type type, int depth)
        {
            Type elementType = GetElementType(type);
            Type concrete = type;
            if (type.IsInterface)
            {
                concrete = typeof(List<>).MakeGenericType(elementType);
            }

            object collection = CreateInstance(concrete);
            if (collection is IList list)
            {
                foreach (object item in items)
                {
                    list.Add(Convert(item, elementType, depth + 1));
                }
                return collection;
            }

            MethodInfo add = concrete.GetMethod("Add", new[] { elementType })
                ?? concrete.GetMethod("Enqueue", new[] { elementType })
                ?? concrete.GetMethod("Push", new[] { elementType });
            if (add == null)
            {
                throw new FormatException("Cannot fill collection " + type.FullName);
            }

            if (add.Name == "Push")
            {
                // a stack is written top first
                items = new List<object>(items);
                items.Reverse();
            }
            foreach (object item in items)
            {
                add.Invoke(collection, new[] { Convert(item, elementType, depth + 1) });
            }
            return collection;
        }

        private static object StringToKey(string text, Type keyType)
        {
            if (keyType == typeof(string) || keyType == typeof(object))
            {
                return text;
            }
            if (keyType == typeof(Type))
            {
                return FindType(text);
            }
            if (keyType.IsEnum)
            {
                return Enum.Parse(keyType, text, true);
            }
            return Convert(ParseKeyScalar(text, keyType), keyType, 0);
        }

        private static object ParseKeyScalar(string text, Type keyType)
        {
            if (keyType.IsPrimitive || keyType == typeof(decimal))
            {
                return text;
            }
            return new Reader(text).ReadDocument();
        }

        private static object ToPlainObject(object node)
        {
            if (node is Dictionary<string, object> map)
            {
                if (map.TryGetValue(TypeHintKey, out object hint) && hint is string hintName)
                {
                    Type hinted = FindType(hintName);
                    if (hinted != null)
                    {
                        return Convert(node, hinted, 0);
                    }
                }
            }
            return node;
        }

        private static Dictionary<string, object> RequireMap(object node, Type type)
        {
            var map = node as Dictionary<string, object>;
            if (map == null)
            {
                throw new FormatException("Expected an object for " + type.FullName);
            }
            return map;
        }

        private static List<object> RequireList(object node, Type type)
        {
            var list = node as List<object>;
            if (list == null)
            {
                throw new FormatException("Expected an array for " + type.FullName);
            }
            return list;
        }

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (constructor != null)
            {
                return constructor.Invoke(null);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        #endregion

        #region Type inspection

        private static Member[] GetMembers(Type type)
        {
            lock (s_members)
            {
                Member[] cached;
                if (s_members.TryGetValue(type, out cached))
                {
                    return cached;
                }

                var result = new List<Member>();
                var names = new HashSet<string>();
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }

                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (Type t in chain)
                {
                    foreach (FieldInfo field in t.GetFields(flags))
                    {
                        if (IsSerialized(field) && names.Add(field.Name))
                        {
                            result.Add(new Member(field));
                        }
                    }
                    foreach (PropertyInfo property in t.GetProperties(flags))
                    {
                        if (IsSerialized(property) && names.Add(property.Name))
                        {
                            result.Add(new Member(property));
                        }
                    }
                }

                cached = result.ToArray();
                s_members[type] = cached;
                return cached;
            }
        }

        // public fields and [SerializeField] fields that are not [NonSerialized]
        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsLiteral || field.IsNotSerialized || field.Name.StartsWith("<", StringComparison.Ordinal))
            {
                return false;
            }
            if (typeof(Delegate).IsAssignableFrom(field.FieldType))
            {
                return false;
            }
            return field.IsPublic || field.IsDefined(typeof(UnityEngine.SerializeField), true);
        }

        // public properties that can be read and written back (the setter may be private)
        private static bool IsSerialized(PropertyInfo property)
        {
            if (property.GetIndexParameters().Length > 0 || typeof(Delegate).IsAssignableFrom(property.PropertyType))
            {
                return false;
            }
            MethodInfo getter = property.GetGetMethod(false);
            MethodInfo setter = property.GetSetMethod(true);
            return getter != null && setter != null && !getter.IsStatic;
        }

        private sealed class Member
        {
            private readonly FieldInfo m_field;
            private readonly PropertyInfo m_property;

            public Member(FieldInfo field)
            {
                m_field = field;
                name = field.Name;
                type = field.FieldType;
            }

            public Member(PropertyInfo property)
            {
                m_property = property;
                name = property.Name;
                type = property.PropertyType;
            }

            public string name { get; private set; }

            public Type type { get; private set; }

            public object GetValue(object instance)
            {
                return m_field != null ? m_field.GetValue(instance) : m_property.GetValue(instance, null);
            }

            public void SetValue(object instance, object value)
            {
                if (m_field != null)
                {
                    m_field.SetValue(instance, value);
                }
                else
                {
                    m_property.SetValue(instance, value, null);
                }
            }
        }

        private static bool IsGenericDictionaryInterface(Type type)
        {
            if (!type.IsInterface || !type.IsGenericType)
            {
                return false;
            }
            Type definition = type.GetGenericTypeDefinition();
            return definition == typeof(IDictionary<,>) || definition == typeof(IReadOnlyDictionary<,>);
        }

        private static Type GetDictionaryTypes(Type type, out Type keyType)
        {
            foreach (Type candidate in SelfAndInterfaces(type))
            {
                if (candidate.IsGenericType)
                {
                    Type definition = candidate.GetGenericTypeDefinition();
                    if (definition == typeof(IDictionary<,>) || definition == typeof(IReadOnlyDictionary<,>) || definition == typeof(Dictionary<,>))
                    {
                        Type[] args = candidate.GetGenericArguments();
                        keyType = args[0];
                        return args[1];
                    }
                }
            }
            keyType = typeof(string);
            return typeof(object);
        }

        private static Type GetElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            foreach (Type candidate in SelfAndInterfaces(type))
            {
                if (candidate.IsGenericType && candidate.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    return candidate.GetGenericArguments()[0];
                }
            }
            return typeof(object);
        }

        private static IEnumerable<Type> SelfAndInterfaces(Type type)
        {
            yield return type;
            foreach (Type i in type.GetInterfaces())
            {
                yield return i;
            }
        }

        private static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            lock (s_typesByName)
            {
                Type found;
                if (s_typesByName.TryGetValue(name, out found))
                {
                    return found;
                }

                found = Type.GetType(name, false);
                if (found == null)
                {
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        found = assembly.GetType(name, false);
                        if (found != null)
                        {
                            break;
                        }
                    }
                }

                if (found != null)
                {
                    s_typesByName[name] = found;
                }
                return found;
            }
        }

        #endregion

        #region Text reader

        // Reads JSON text into plain nodes: Dictionary<string, object>, List<object>, string, double/long, bool, null.
        private sealed class Reader
        {
            private readonly string m_text;
            private int m_pos;

            public Reader(string text)
            {
                m_text = text;
            }

            public object ReadDocument()
            {
                object value = ReadValue(0);
                SkipWhitespace();
                if (m_pos != m_text.Length)
                {
                    throw Error("Unexpected text after the value");
                }
                return value;
            }

            private object ReadValue(int depth)
            {
                if (depth > MaxDepth)
                {
                    throw Error("Too deep");
                }

                SkipWhitespace();
                if (m_pos >= m_text.Length)
                {
                    throw Error("Unexpected end");
                }

                char c = m_text[m_pos];
                switch (c)
                {
                    case '{': return ReadObject(depth);
                    case '[': return ReadArray(depth);
                    case '"': return ReadString();
                    case 't': Expect("true"); return true;
                    case 'f': Expect("false"); return false;
                    case 'n': Expect("null"); return null;
                    default:
                        if (c == '-' || (c >= '0' && c <= '9'))
                        {
                            return ReadNumber();
                        }
                        throw Error("Unexpected character '" + c + "'");
                }
            }

            private Dictionary<string, object> ReadObject(int depth)
            {
                var map = new Dictionary<string, object>();
                m_pos++;
                SkipWhitespace();
                if (Peek() == '}')
                {
                    m_pos++;
                    return map;
                }
                while (true)
                {
                    SkipWhitespace();
                    if (Peek() != '"')
                    {
                        throw Error("Expected a key");
                    }
                    string key = ReadString();
                    SkipWhitespace();
                    if (Peek() != ':')
                    {
                        throw Error("Expected ':'");
                    }
                    m_pos++;
                    map[key] = ReadValue(depth + 1);
                    SkipWhitespace();
                    char c = Peek();
                    m_pos++;
                    if (c == '}')
                    {
                        return map;
                    }
                    if (c != ',')
                    {
                        throw Error("Expected ',' or '}'");
                    }
                }
            }

            private List<object> ReadArray(int depth)
            {
                var list = new List<object>();
                m_pos++;
                SkipWhitespace();
                if (Peek() == ']')
                {
                    m_pos++;
                    return list;
                }
                while (true)
                {
                    list.Add(ReadValue(depth + 1));
                    SkipWhitespace();
                    char c = Peek();
                    m_pos++;
                    if (c == ']')
                    {
                        return list;
                    }
                    if (c != ',')
                    {
                        throw Error("Expected ',' or ']'");
                    }
                }
            }

            private string ReadString()
            {
                var builder = new StringBuilder();
                m_pos++;
                while (true)
                {
                    if (m_pos >= m_text.Length)
                    {
                        throw Error("Unterminated string");
                    }
                    char c = m_text[m_pos++];
                    if (c == '"')
                    {
                        return builder.ToString();
                    }
                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }
                    if (m_pos >= m_text.Length)
                    {
                        throw Error("Unterminated escape");
                    }
                    char e = m_text[m_pos++];
                    switch (e)
                    {
                        case '"': builder.Append('"'); break;
                        case '\\': builder.Append('\\'); break;
                        case '/': builder.Append('/'); break;
                        case 'b': builder.Append('\b'); break;
                        case 'f': builder.Append('\f'); break;
                        case 'n': builder.Append('\n'); break;
                        case 'r': builder.Append('\r'); break;
                        case 't': builder.Append('\t'); break;
                        case 'u':
                            if (m_pos + 4 > m_text.Length)
                            {
                                throw Error("Bad unicode escape");
                            }
                            builder.Append((char)int.Parse(m_text.Substring(m_pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            m_pos += 4;
                            break;
                        default:
                            throw Error("Bad escape '\\" + e + "'");
                    }
                }
            }

            private object ReadNumber()
            {
                int start = m_pos;
                bool isInteger = true;
                while (m_pos < m_text.Length)
                {
                    char c = m_text[m_pos];
                    if (c >= '0' && c <= '9' || c == '-' || c == '+')
                    {
                        m_pos++;
                    }
                    else if (c == '.' || c == 'e' || c == 'E')
                    {
                        isInteger = false;
                        m_pos++;
                    }
                    else
                    {
                        break;
                    }
                }

                string text = m_text.Substring(start, m_pos - start);
                if (isInteger && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long integer))
                {
                    return integer;
                }
                double number;
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    throw Error("Bad number '" + text + "'");
                }
                return number;
            }

            private void Expect(string word)
            {
                if (string.CompareOrdinal(m_text, m_pos, word, 0, word.Length) != 0)
                {
                    throw Error("Expected '" + word + "'");
                }
                m_pos += word.Length;
            }

            private char Peek()
            {
                if (m_pos >= m_text.Length)
                {
                    throw Error("Unexpected end");
                }
                return m_text[m_pos];
            }

            private void SkipWhitespace()
            {
                while (m_pos < m_text.Length && char.IsWhiteSpace(m_text[m_pos]))
                {
                    m_pos++;
                }
            }

            private FormatException Error(string message)
            {
                return new FormatException(message + " at " + m_pos);
            }
        }

        #endregion
    }
}
