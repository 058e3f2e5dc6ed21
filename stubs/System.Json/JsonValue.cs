// Stand-in for the old System.Json object model; parsing is handed to Newtonsoft.Json.
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Json
{
    public enum JsonType
    {
        String,
        Number,
        Object,
        Array,
        Boolean,
        Default
    }

    /// <summary>
    /// Base of the object model. A JSON null is a C# null, never a JsonValue. Values convert
    /// implicitly into a JsonValue and explicitly out of one.
    /// </summary>
    public abstract class JsonValue
    {
        public abstract JsonType JsonType { get; }

        public virtual int Count => throw new InvalidOperationException($"A {JsonType} value has no items.");

        public virtual JsonValue this[string key]
        {
            get => throw new InvalidOperationException($"A {JsonType} value has no keys.");
            set => throw new InvalidOperationException($"A {JsonType} value has no keys.");
        }

        public virtual JsonValue this[int index]
        {
            get => throw new InvalidOperationException($"A {JsonType} value has no indexed items.");
            set => throw new InvalidOperationException($"A {JsonType} value has no indexed items.");
        }

        public virtual bool ContainsKey(string key) =>
            throw new InvalidOperationException($"A {JsonType} value has no keys.");

        /// <summary>Parses one JSON text; a top-level null gives null.</summary>
        public static JsonValue Parse(string jsonString)
        {
            if (jsonString == null)
            {
                throw new ArgumentNullException(nameof(jsonString));
            }
            try
            {
                // Newtonsoft's reader, with its default settings, also accepts text that is not
                // strict JSON, such as single-quoted strings and unquoted property names, which
                // System.Json's own parser rejects; comments after the value are also accepted,
                // since the loop below skips them.
                using (var reader = new JsonTextReader(new StringReader(jsonString)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    JToken token = JToken.ReadFrom(reader);
                    while (reader.Read())
                    {
                        if (reader.TokenType != JsonToken.Comment)
                        {
                            throw new FormatException("Text follows the JSON value.");
                        }
                    }
                    return FromToken(token);
                }
            }
            catch (JsonException e)
            {
                throw new FormatException(e.Message, e);
            }
        }

        private static JsonValue FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = new JsonObject();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        obj[property.Name] = FromToken(property.Value);
                    }
                    return obj;
                case JTokenType.Array:
                    var array = new JsonArray();
                    foreach (JToken item in (JArray)token)
                    {
                        array.Add(FromToken(item));
                    }
                    return array;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.String:
                    return new JsonPrimitive((string)((JValue)token).Value);
                default:
                    return new JsonPrimitive(((JValue)token).Value);
            }
        }

        /// <summary>
        /// Reads the value as the given type: a JsonValue type gives the value itself, and a
        /// primitive converts to string, bool, the numeric types, Guid, DateTime and the like.
        /// </summary>
        public virtual object ReadAs(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (type.IsInstanceOfType(this))
            {
                return this;
            }
            throw new NotSupportedException($"A {JsonType} value cannot be read as {type}.");
        }

        public T ReadAs<T>() => (T)ReadAs(typeof(T));

        /// <summary>Compact JSON text.</summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            WriteTo(builder);
            return builder.ToString();
        }

        internal abstract void WriteTo(StringBuilder builder);

        internal static void Write(StringBuilder builder, JsonValue value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else
            {
                value.WriteTo(builder);
            }
        }

        internal static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ' || c == '\u2028' || c == '\u2029')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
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

        private static T Read<T>(JsonValue value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value), $"A JSON null cannot be read as {typeof(T)}.");
            }
            return (T)value.ReadAs(typeof(T));
        }

        public static implicit operator JsonValue(bool value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(byte value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(sbyte value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(char value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(short value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(ushort value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(int value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(uint value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(long value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(ulong value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(float value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(double value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(decimal value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(Guid value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(DateTime value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(DateTimeOffset value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(TimeSpan value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(string value) => value == null ? null : new JsonPrimitive(value);
        public static implicit operator JsonValue(Uri value) => value == null ? null : new JsonPrimitive(value);

        public static explicit operator bool(JsonValue value) => Read<bool>(value);
        public static explicit operator byte(JsonValue value) => Read<byte>(value);
        public static explicit operator sbyte(JsonValue value) => Read<sbyte>(value);
        public static explicit operator char(JsonValue value) => Read<char>(value);
        public static explicit operator short(JsonValue value) => Read<short>(value);
        public static explicit operator ushort(JsonValue value) => Read<ushort>(value);
        public static explicit operator int(JsonValue value) => Read<int>(value);
        public static explicit operator uint(JsonValue value) => Read<uint>(value);
        public static explicit operator long(JsonValue value) => Read<long>(value);
        public static explicit operator ulong(JsonValue value) => Read<ulong>(value);
        public static explicit operator float(JsonValue value) => Read<float>(value);
        public static explicit operator double(JsonValue value) => Read<double>(value);
        public static explicit operator decimal(JsonValue value) => Read<decimal>(value);
        public static explicit operator Guid(JsonValue value) => Read<Guid>(value);
        public static explicit operator DateTime(JsonValue value) => Read<DateTime>(value);
        public static explicit operator DateTimeOffset(JsonValue value) => Read<DateTimeOffset>(value);
        public static explicit operator TimeSpan(JsonValue value) => Read<TimeSpan>(value);
        public static explicit operator string(JsonValue value) => value == null ? null : (string)value.ReadAs(typeof(string));
        public static explicit operator Uri(JsonValue value) => value == null ? null : (Uri)value.ReadAs(typeof(Uri));
    }
}
