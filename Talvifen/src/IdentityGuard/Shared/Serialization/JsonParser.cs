/*
 * Converts between object graphs and JSON text by reflection. Serialize walks a value recursively
 * through Write and WriteString and writes objects as their public read-write properties.
 * Deserialize and FromJson both run the nested Reader, a recursive-descent parser that builds an
 * untyped tree of dictionaries, List<object>, strings, longs, doubles, bools and nulls.
 * Deserialize then maps that tree onto the target type through ToType, and FromJson returns the
 * root only when it is an object. Every Reader method advances one shared cursor into the text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Talvifen.IdentityGuard.Shared.Serialization
{
    /// <summary>
    /// Reads and writes JSON. Objects map to their public read-write properties and byte arrays
    /// to base64 strings.
    /// </summary>
    public static class JsonParser
    {
        public static string Serialize<T>(T value)
        {
            // One builder is shared by the whole recursive write, so nested values append in
            // place.
            var builder = new StringBuilder();
            Write(builder, value);
            return builder.ToString();
        }

        /// <summary>
        /// Throws InvalidJsonException when the text does not parse.
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            // The whole text is parsed and checked before ToType builds any object.
            return (T)ToType(new Reader(json).Parse(), typeof(T));
        }

        /// <summary>
        /// Objects become dictionaries, arrays List&lt;object&gt;, integers long and other numbers
        /// double. Text that does not parse, or is not an object, gives null.
        /// </summary>
        public static IDictionary<string, object> FromJson(string json)
        {
            try
            {
                // The as-cast gives null for valid JSON whose root is an array, string, number,
                // bool or null, so those cases look the same as invalid text.
                return new Reader(json).Parse() as IDictionary<string, object>;
            }
            catch (InvalidJsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Serialize and ToType both use this filter. GetGetMethod and GetSetMethod without
        /// arguments return only public accessors, so get-only properties and properties with a
        /// private setter are skipped in both directions.
        /// </summary>
        private static IEnumerable<PropertyInfo> ReadWriteProperties(Type type)
        {
            foreach (PropertyInfo property in type.GetProperties())
            {
                if (property.GetGetMethod() != null && property.GetSetMethod() != null)
                {
                    yield return property;
                }
            }
        }

        private static void Write(StringBuilder builder, object value)
        {
            // The order of these tests matters: string and byte[] are both IEnumerable, so they
            // must be caught before the array branch, or a string would be written as an array of
            // bare characters and a byte array as numbers.
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string)
            {
                WriteString(builder, (string)value);
            }
            else if (value is bool)
            {
                // bool is primitive too, so it is tested first to get lowercase true and false
                // instead of Convert.ToString's True and False.
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is byte[])
            {
                WriteString(builder, Convert.ToBase64String((byte[])value));
            }
            else if (value.GetType().IsPrimitive)
            {
                // The invariant culture keeps '.' as the decimal separator, so 1.5 is written as
                // 1.5 under every locale.
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is IEnumerable)
            {
                builder.Append('[');
                // The separator is empty before the first item and a comma after that, so three
                // items give [1,2,3] with no trailing comma.
                string separator = "";
                foreach (object item in (IEnumerable)value)
                {
                    builder.Append(separator);
                    Write(builder, item);
                    separator = ",";
                }
                builder.Append(']');
            }
            else
            {
                // Any other value is written as an object of its read-write properties; for
                // example, properties A = 1 and B = "x" give {"A":1,"B":"x"}.
                builder.Append('{');
                string separator = "";
                foreach (PropertyInfo property in ReadWriteProperties(value.GetType()))
                {
                    builder.Append(separator);
                    WriteString(builder, property.Name);
                    builder.Append(':');
                    Write(builder, property.GetValue(value, null));
                    separator = ",";
                }
                builder.Append('}');
            }
        }

        private static void WriteString(StringBuilder builder, string value)
        {
            builder.Append('"');
            foreach (char c in value)
            {
                if (c == '"' || c == '\\')
                {
                    builder.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    builder.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    builder.Append(c);
                }
            }
            builder.Append('"');
        }

        /// <summary>
        /// Turns parsed JSON into the given type: strings, base64 byte arrays, primitives, generic
        /// lists and classes with a public constructor. Missing properties keep their defaults.
        /// </summary>
        private static object ToType(object value, Type type)
        {
            if (value == null)
            {
                return null;
            }
            if (type == typeof(byte[]))
            {
                // The JSON value is expected to be the base64 string that Serialize writes. This
                // test comes before the dictionary and list branches.
                return Convert.FromBase64String((string)value);
            }

            var dictionary = value as IDictionary<string, object>;
            if (dictionary != null)
            {
                // The type needs a public parameterless constructor. Keys are matched to property
                // names case-sensitively, and keys with no matching property are ignored.
                object result = Activator.CreateInstance(type);
                foreach (PropertyInfo property in ReadWriteProperties(type))
                {
                    object item;
                    if (dictionary.TryGetValue(property.Name, out item))
                    {
                        property.SetValue(result, ToType(item, property.PropertyType), null);
                    }
                }
                return result;
            }

            var array = value as List<object>;
            if (array != null)
            {
                // The target must be a constructible IList whose first generic argument is the
                // item type, such as List<T>. Each element is converted recursively.
                var result = (IList)Activator.CreateInstance(type);
                Type itemType = type.GetGenericArguments()[0];
                foreach (object item in array)
                {
                    result.Add(ToType(item, itemType));
                }
                return result;
            }

            // Remaining scalars are converted here; for example, the long 5 becomes an int 5 for
            // an int property. A long outside the target's range throws OverflowException.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads one JSON value from text, token by token.
        /// </summary>
        private class Reader
        {
            private readonly string _json;
            /// <summary>
            /// Every parse method leaves this cursor just past the text it consumed.
            /// </summary>
            private int _index;

            public Reader(string json)
            {
                // Null text reads as empty, so Parse fails with the usual InvalidJsonException at
                // position 0.
                _json = json ?? string.Empty;
            }

            /// <summary>
            /// The whole text must be one value, with nothing but white space after it.
            /// </summary>
            public object Parse()
            {
                object value = ParseValue();
                SkipWhiteSpace();
                // For example, "{} x" fails with position 3: the object ends at 2, and skipping
                // the space leaves the cursor on x.
                if (_index != _json.Length)
                {
                    throw Error();
                }
                return value;
            }

            private InvalidJsonException Error()
            {
                return new InvalidJsonException("Invalid JSON at position " + _index + ".");
            }

            private void SkipWhiteSpace()
            {
                while (_index < _json.Length && char.IsWhiteSpace(_json[_index]))
                {
                    _index++;
                }
            }

            private JsonToken LookAhead()
            {
                // The cursor is restored so the caller can branch on the next token without
                // consuming it. The skipped white space is skipped again by the later NextToken.
                int index = _index;
                JsonToken token = NextToken();
                _index = index;
                return token;
            }

            /// <summary>
            /// Moves past the next token. A string or number is only entered: its opening quote
            /// or first character is consumed.
            /// </summary>
            private JsonToken NextToken()
            {
                SkipWhiteSpace();
                if (_index == _json.Length)
                {
                    // Unknown at the end of the text makes every caller throw.
                    return JsonToken.Unknown;
                }

                char c = _json[_index++];
                switch (c)
                {
                    case '{': return JsonToken.LeftBrace;
                    case '}': return JsonToken.RightBrace;
                    case '[': return JsonToken.LeftBracket;
                    case ']': return JsonToken.RightBracket;
                    case ',': return JsonToken.Comma;
                    case ':': return JsonToken.Colon;
                    case '"': return JsonToken.String;
                }
                if (c == '-' || (c >= '0' && c <= '9'))
                {
                    return JsonToken.Number;
                }

                // Stepping back lets Match compare each keyword from its first letter.
                _index--;
                if (Match("true"))
                {
                    return JsonToken.True;
                }
                if (Match("false"))
                {
                    return JsonToken.False;
                }
                if (Match("null"))
                {
                    return JsonToken.Null;
                }
                return JsonToken.Unknown;
            }

            private bool Match(string word)
            {
                // Match is a prefix test: "truex" matches true, and the caller then rejects the
                // trailing x.
                if (string.CompareOrdinal(_json, _index, word, 0, word.Length) != 0)
                {
                    return false;
                }
                _index += word.Length;
                return true;
            }

            private void Expect(JsonToken expected)
            {
                if (NextToken() != expected)
                {
                    throw Error();
                }
            }

            private object ParseValue()
            {
                // LookAhead leaves each branch at the value's first token. The object, array and
                // string parsers then consume that token themselves.
                switch (LookAhead())
                {
                    case JsonToken.LeftBrace: return ParseObject();
                    case JsonToken.LeftBracket: return ParseArray();
                    case JsonToken.String: return ParseString();
                    case JsonToken.Number: return ParseNumber();
                    // Literals have no parse method of their own, so their token is consumed here.
                    case JsonToken.True: NextToken(); return true;
                    case JsonToken.False: NextToken(); return false;
                    case JsonToken.Null: NextToken(); return null;
                }
                throw Error();
            }

            private IDictionary<string, object> ParseObject()
            {
                var result = new Dictionary<string, object>();
                NextToken();
                if (LookAhead() == JsonToken.RightBrace)
                {
                    NextToken();
                    return result;
                }
                while (true)
                {
                    // Keys must be strings, so a trailing comma such as {"a":1,} fails here on the
                    // closing brace.
                    if (LookAhead() != JsonToken.String)
                    {
                        throw Error();
                    }
                    string name = ParseString();
                    Expect(JsonToken.Colon);
                    // A repeated key overwrites the earlier value: {"a":1,"a":2} gives a = 2.
                    result[name] = ParseValue();

                    JsonToken token = NextToken();
                    if (token == JsonToken.RightBrace)
                    {
                        return result;
                    }
                    if (token != JsonToken.Comma)
                    {
                        throw Error();
                    }
                }
            }

            private List<object> ParseArray()
            {
                var result = new List<object>();
                NextToken();
                // The empty array is handled first, so [1,] fails in ParseValue on the closing
                // bracket.
                if (LookAhead() == JsonToken.RightBracket)
                {
                    NextToken();
                    return result;
                }
                while (true)
                {
                    result.Add(ParseValue());

                    JsonToken token = NextToken();
                    if (token == JsonToken.RightBracket)
                    {
                        return result;
                    }
                    if (token != JsonToken.Comma)
                    {
                        throw Error();
                    }
                }
            }

            private string ParseString()
            {
                // Skips any white space and consumes the opening quote.
                NextToken();
                var builder = new StringBuilder();
                while (_index < _json.Length)
                {
                    char c = _json[_index++];
                    if (c == '"')
                    {
                        return builder.ToString();
                    }
                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }
                    // A backslash as the last character falls through to the unterminated-string
                    // error.
                    if (_index == _json.Length)
                    {
                        break;
                    }

                    c = _json[_index++];
                    switch (c)
                    {
                        case 'b': builder.Append('\b'); break;
                        case 'f': builder.Append('\f'); break;
                        case 'n': builder.Append('\n'); break;
                        case 'r': builder.Append('\r'); break;
                        case 't': builder.Append('\t'); break;
                        case 'u':
                            int code;
                            if (_index + 4 > _json.Length || !int.TryParse(_json.Substring(_index, 4),
                                NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            {
                                throw Error();
                            }
                            builder.Append((char)code);
                            _index += 4;
                            break;
                        // \", \\ and \/ append the character itself, and so does any other escaped
                        // letter, such as \x giving x.
                        default: builder.Append(c); break;
                    }
                }
                // Reached only when the text ends before the closing quote.
                throw Error();
            }

            private object ParseNumber()
            {
                // LookAhead left the cursor before the number, so this reaches its first
                // character.
                SkipWhiteSpace();
                int start = _index;
                // Collects a run of number characters without checking their order; the two parses
                // below decide whether the run is valid.
                while (_index < _json.Length && "0123456789+-.eE".IndexOf(_json[_index]) >= 0)
                {
                    _index++;
                }

                string text = _json.Substring(start, _index - start);
                long integer;
                // Integers are tried first: "42" gives long 42. "1.5" and "1e3" fail here and
                // become the doubles 1.5 and 1000, as does an integer too large for a long.
                if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integer))
                {
                    return integer;
                }
                double number;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    return number;
                }
                // Runs that neither parse accepts, such as "-" or "1-2", end here.
                throw Error();
            }
        }
    }
}
