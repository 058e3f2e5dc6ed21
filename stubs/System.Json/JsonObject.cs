// Stand-in for the old System.Json object model: a JSON object whose keys keep the order they were added in.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace System.Json
{
    /// <summary>
    /// Keys keep the order they were first added in; setting an existing key keeps its place.
    /// A JSON null is stored as a C# null.
    /// </summary>
    public sealed class JsonObject : JsonValue, IDictionary<string, JsonValue>
    {
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, JsonValue> map = new Dictionary<string, JsonValue>();

        public JsonObject() { }

        public JsonObject(params KeyValuePair<string, JsonValue>[] items) : this((IEnumerable<KeyValuePair<string, JsonValue>>)items) { }

        public JsonObject(IEnumerable<KeyValuePair<string, JsonValue>> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            foreach (var item in items)
            {
                Add(item.Key, item.Value);
            }
        }

        public override JsonType JsonType => JsonType.Object;

        public override int Count => keys.Count;

        public override JsonValue this[string key]
        {
            get => map[key];
            set
            {
                if (!map.ContainsKey(key ?? throw new ArgumentNullException(nameof(key))))
                {
                    keys.Add(key);
                }
                map[key] = value;
            }
        }

        public ICollection<string> Keys => keys.AsReadOnly();

        public ICollection<JsonValue> Values => keys.Select(k => map[k]).ToList().AsReadOnly();

        bool ICollection<KeyValuePair<string, JsonValue>>.IsReadOnly => false;

        public void Add(string key, JsonValue value)
        {
            map.Add(key, value);
            keys.Add(key);
        }

        public void Add(KeyValuePair<string, JsonValue> item) => Add(item.Key, item.Value);

        public override bool ContainsKey(string key) => map.ContainsKey(key);

        public bool TryGetValue(string key, out JsonValue value) => map.TryGetValue(key, out value);

        public bool Remove(string key) => map.Remove(key) && keys.Remove(key);

        public void Clear()
        {
            keys.Clear();
            map.Clear();
        }

        bool ICollection<KeyValuePair<string, JsonValue>>.Contains(KeyValuePair<string, JsonValue> item) =>
            map.TryGetValue(item.Key, out var value) && Equals(value, item.Value);

        bool ICollection<KeyValuePair<string, JsonValue>>.Remove(KeyValuePair<string, JsonValue> item) =>
            ((ICollection<KeyValuePair<string, JsonValue>>)this).Contains(item) && Remove(item.Key);

        public void CopyTo(KeyValuePair<string, JsonValue>[] array, int arrayIndex) => this.ToList().CopyTo(array, arrayIndex);

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator()
        {
            foreach (string key in keys)
            {
                yield return new KeyValuePair<string, JsonValue>(key, map[key]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void WriteTo(StringBuilder builder)
        {
            builder.Append('{');
            for (int i = 0; i < keys.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                WriteString(builder, keys[i]);
                builder.Append(':');
                Write(builder, map[keys[i]]);
            }
            builder.Append('}');
        }
    }
}
