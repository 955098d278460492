/*
 * Deserializes JSON text. Untyped targets (object, Dictionary<string, object>, List<object>,
 * string and primitives) go through a small recursive-descent Parser, which builds dictionaries,
 * lists, strings, bools, nulls, longs and doubles. Every other type goes to Unity's JsonUtility.
 * Null or empty input and any exception from either path give default(T), and exceptions are also
 * logged as warnings. Each Parser walks a single string with one shared cursor. Every parse method
 * starts at its value's first character and leaves the cursor just past the value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class JSONUtils
{
    public static T Deserialize<T>(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return default(T);
        }
        try
        {
            Type type = typeof(T);
            // This type check alone decides which parser is used. For example, int is primitive
            // and takes the custom parser, while a user class goes to JsonUtility.
            if (type == typeof(object) || type == typeof(Dictionary<string, object>) || type == typeof(List<object>)
                || type == typeof(string) || type.IsPrimitive)
            {
                object value = new Parser(json).ParseRoot();
                // A value already of type T is returned as is. A JSON null, or a string read for a
                // non-string target, ends as default.
                if (value is T)
                {
                    return (T)value;
                }
                if (value != null && type.IsPrimitive)
                {
                    // Numbers parse as long or double, so a primitive T needs conversion: for
                    // T=int, JSON 42 arrives as a long and is converted to int 42. Failed or
                    // overflowing conversions are caught below.
                    return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
                return default(T);
            }
            return JsonUtility.FromJson<T>(json);
        }
        catch (Exception e)
        {
            Debug.LogWarningFormat("[JSONUtils] Can't deserialize {0}: {1}", typeof(T).Name, e.Message);
            return default(T);
        }
    }

    private class Parser
    {
        private readonly string m_json;
        private int m_position;

        public Parser(string json)
        {
            m_json = json;
        }

        public object ParseRoot()
        {
            object value = ParseValue();
            SkipWhitespace();
            // Anything other than whitespace after the root value is an error, for example "1 2".
            if (m_position < m_json.Length)
            {
                throw new FormatException("Unexpected data after JSON value at " + m_position);
            }
            return value;
        }

        private object ParseValue()
        {
            SkipWhitespace();
            if (m_position >= m_json.Length)
            {
                throw new FormatException("Unexpected end of JSON");
            }
            char c = m_json[m_position];
            // The first character picks the kind of value. Anything unrecognised falls to
            // ParseNumber, which rejects it when no number can be read.
            switch (c)
            {
                case '{':
                    return ParseObject();
                case '[':
                    return ParseArray();
                case '"':
                    return ParseString();
                case 't':
                    // Truncated or misspelled literals such as "tru" fail inside Expect.
                    Expect("true");
                    return true;
                case 'f':
                    Expect("false");
                    return false;
                case 'n':
                    Expect("null");
                    return null;
                default:
                    return ParseNumber();
            }
        }

        private Dictionary<string, object> ParseObject()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            // Skips the opening brace. The cursor is known to be on it because ParseValue
            // dispatched here.
            m_position++;
            SkipWhitespace();
            if (Peek() == '}')
            {
                m_position++;
                return result;
            }
            while (true)
            {
                SkipWhitespace();
                // A trailing comma, as in {"a":1,}, fails here because a key is required after
                // every comma.
                if (Peek() != '"')
                {
                    throw new FormatException("Expected a key at " + m_position);
                }
                string key = ParseString();
                SkipWhitespace();
                if (Peek() != ':')
                {
                    throw new FormatException("Expected ':' at " + m_position);
                }
                m_position++;
                // A duplicate key overwrites the earlier one, so the last value wins.
                result[key] = ParseValue();
                SkipWhitespace();
                // Peek returns '\0' past the end, so truncated input reports a missing separator
                // instead of indexing out of range.
                char c = Peek();
                m_position++;
                if (c == '}')
                {
                    return result;
                }
                if (c != ',')
                {
                    throw new FormatException("Expected ',' or '}' at " + (m_position - 1));
                }
            }
        }

        private List<object> ParseArray()
        {
            List<object> result = new List<object>();
            m_position++;
            SkipWhitespace();
            if (Peek() == ']')
            {
                m_position++;
                return result;
            }
            while (true)
            {
                // A trailing comma, as in [1,], fails because ParseValue passes ']' to
                // ParseNumber, which reads nothing and throws.
                result.Add(ParseValue());
                SkipWhitespace();
                char c = Peek();
                m_position++;
                if (c == ']')
                {
                    return result;
                }
                if (c != ',')
                {
                    throw new FormatException("Expected ',' or ']' at " + (m_position - 1));
                }
            }
        }

        private string ParseString()
        {
            StringBuilder sb = new StringBuilder();
            // Skips the opening quote. The loop consumes everything up to and including the
            // closing quote.
            m_position++;
            while (m_position < m_json.Length)
            {
                char c = m_json[m_position++];
                if (c == '"')
                {
                    return sb.ToString();
                }
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (m_position >= m_json.Length)
                {
                    // A backslash as the last character falls through to the unterminated-string
                    // error.
                    break;
                }
                char escaped = m_json[m_position++];
                switch (escaped)
                {
                    case 'b':
                        sb.Append('\b');
                        break;
                    case 'f':
                        sb.Append('\f');
                        break;
                    case 'n':
                        sb.Append('\n');
                        break;
                    case 'r':
                        sb.Append('\r');
                        break;
                    case 't':
                        sb.Append('\t');
                        break;
                    case 'u':
                        // Takes the next four characters as hex. Fewer than four remaining makes
                        // Substring throw, which Deserialize catches. A surrogate pair comes out
                        // as two separate chars.
                        sb.Append((char)int.Parse(m_json.Substring(m_position, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        m_position += 4;
                        break;
                    default:
                        // Other escapes, such as \" \\ and \/, append the escaped character
                        // itself.
                        sb.Append(escaped);
                        break;
                }
            }
            throw new FormatException("Unterminated string");
        }

        private object ParseNumber()
        {
            int start = m_position;
            // Collects any run of sign, digit, dot and exponent characters without checking their
            // order, and leaves validity to the parse calls.
            while (m_position < m_json.Length && "+-0123456789.eE".IndexOf(m_json[m_position]) >= 0)
            {
                m_position++;
            }
            string number = m_json.Substring(start, m_position - start);
            long longValue;
            // Text without '.', 'e' or 'E' that fits a long becomes a long. Anything else is tried
            // as a double: 1e3 becomes 1000.0, and an integer too big for long also becomes a
            // double.
            if (number.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out longValue))
            {
                return longValue;
            }
            double doubleValue;
            if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
            {
                return doubleValue;
            }
            throw new FormatException("Invalid JSON value at " + start);
        }

        private void Expect(string word)
        {
            // Comparing past the end of the string gives a mismatch, so truncated input throws
            // instead of reading out of range.
            if (string.CompareOrdinal(m_json, m_position, word, 0, word.Length) != 0)
            {
                throw new FormatException("Invalid JSON value at " + m_position);
            }
            m_position += word.Length;
        }

        private char Peek()
        {
            return m_position < m_json.Length ? m_json[m_position] : '\0';
        }

        private void SkipWhitespace()
        {
            while (m_position < m_json.Length && char.IsWhiteSpace(m_json[m_position]))
            {
                m_position++;
            }
        }
    }
}
