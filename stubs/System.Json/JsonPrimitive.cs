// Stand-in for the old System.Json object model: a string, number or boolean value.
using System.Globalization;
using System.Text;

namespace System.Json
{
    /// <summary>
    /// A string, number or boolean. Guid, char, DateTime, DateTimeOffset, TimeSpan and Uri
    /// values are JSON strings; DateTime and DateTimeOffset are written in the round-trip
    /// ("o") format.
    /// </summary>
    public sealed class JsonPrimitive : JsonValue
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public JsonPrimitive(bool value) : this((object)value) { }
        public JsonPrimitive(byte value) : this((object)value) { }
        public JsonPrimitive(sbyte value) : this((object)value) { }
        public JsonPrimitive(char value) : this((object)value) { }
        public JsonPrimitive(short value) : this((object)value) { }
        public JsonPrimitive(ushort value) : this((object)value) { }
        public JsonPrimitive(int value) : this((object)value) { }
        public JsonPrimitive(uint value) : this((object)value) { }
        public JsonPrimitive(long value) : this((object)value) { }
        public JsonPrimitive(ulong value) : this((object)value) { }
        public JsonPrimitive(float value) : this((object)value) { }
        public JsonPrimitive(double value) : this((object)value) { }
        public JsonPrimitive(decimal value) : this((object)value) { }
        public JsonPrimitive(Guid value) : this((object)value) { }
        public JsonPrimitive(DateTime value) : this((object)value) { }
        public JsonPrimitive(DateTimeOffset value) : this((object)value) { }
        public JsonPrimitive(TimeSpan value) : this((object)value) { }
        public JsonPrimitive(string value) : this((object)(value ?? throw new ArgumentNullException(nameof(value)))) { }
        public JsonPrimitive(Uri value) : this((object)(value ?? throw new ArgumentNullException(nameof(value)))) { }

        /// <summary>Any value Newtonsoft.Json reads, such as a BigInteger for a very long integer.</summary>
        internal JsonPrimitive(object value)
        {
            Value = value;
            switch (value)
            {
                case bool _:
                    JsonType = JsonType.Boolean;
                    break;
                case string _:
                case char _:
                case Guid _:
                case DateTime _:
                case DateTimeOffset _:
                case TimeSpan _:
                case Uri _:
                    JsonType = JsonType.String;
                    break;
                default:
                    JsonType = JsonType.Number;
                    break;
            }
        }

        /// <summary>The CLR value held.</summary>
        public object Value { get; }

        public override JsonType JsonType { get; }

        /// <summary>The value as text, without JSON quotes or escapes.</summary>
        private string Text
        {
            get
            {
                switch (Value)
                {
                    case string s: return s;
                    case bool b: return b ? "true" : "false";
                    case double d: return d.ToString("R", Invariant);
                    case float f: return f.ToString("R", Invariant);
                    case DateTime t: return t.ToString("o", Invariant);
                    case DateTimeOffset t: return t.ToString("o", Invariant);
                    case TimeSpan t: return t.ToString("c", Invariant);
                    case Uri u: return u.OriginalString;
                    case IFormattable f: return f.ToString(null, Invariant);
                    default: return Value.ToString();
                }
            }
        }

        public override object ReadAs(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (type.IsInstanceOfType(this))
            {
                return this;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                return Text;
            }
            if (target.IsInstanceOfType(Value))
            {
                return Value;
            }
            if (target.IsEnum)
            {
                return Value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, Convert.ToInt64(Value, Invariant));
            }
            if (target == typeof(Guid))
            {
                return Guid.Parse(Text);
            }
            if (target == typeof(DateTime))
            {
                return DateTime.Parse(Text, Invariant, DateTimeStyles.RoundtripKind);
            }
            if (target == typeof(DateTimeOffset))
            {
                return DateTimeOffset.Parse(Text, Invariant, DateTimeStyles.RoundtripKind);
            }
            if (target == typeof(TimeSpan))
            {
                return TimeSpan.Parse(Text, Invariant);
            }
            if (target == typeof(Uri))
            {
                return new Uri(Text, UriKind.RelativeOrAbsolute);
            }
            if (target.IsPrimitive || target == typeof(decimal))
            {
                return Convert.ChangeType(Value, target, Invariant);
            }
            throw new NotSupportedException($"A {JsonType} value cannot be read as {type}.");
        }

        internal override void WriteTo(StringBuilder builder)
        {
            bool finite = !(Value is double d && (double.IsNaN(d) || double.IsInfinity(d)))
                && !(Value is float f && (float.IsNaN(f) || float.IsInfinity(f)));
            if (JsonType == JsonType.String || !finite)
            {
                WriteString(builder, Text);
            }
            else
            {
                builder.Append(Text);
            }
        }
    }
}
