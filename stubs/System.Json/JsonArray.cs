// Stand-in for the old System.Json object model: a JSON array.
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace System.Json
{
    /// <summary>An ordered list of values; a JSON null is stored as a C# null.</summary>
    public sealed class JsonArray : JsonValue, IList<JsonValue>
    {
        private readonly List<JsonValue> items = new List<JsonValue>();

        public JsonArray() { }

        public JsonArray(params JsonValue[] items) : this((IEnumerable<JsonValue>)items) { }

        public JsonArray(IEnumerable<JsonValue> items) => AddRange(items);

        public override JsonType JsonType => JsonType.Array;

        public override int Count => items.Count;

        public override JsonValue this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        bool ICollection<JsonValue>.IsReadOnly => false;

        public void Add(JsonValue item) => items.Add(item);

        public void AddRange(IEnumerable<JsonValue> items) =>
            this.items.AddRange(items ?? throw new ArgumentNullException(nameof(items)));

        public void AddRange(params JsonValue[] items) => AddRange((IEnumerable<JsonValue>)items);

        public void Insert(int index, JsonValue item) => items.Insert(index, item);

        public bool Remove(JsonValue item) => items.Remove(item);

        public void RemoveAt(int index) => items.RemoveAt(index);

        public void Clear() => items.Clear();

        public bool Contains(JsonValue item) => items.Contains(item);

        public int IndexOf(JsonValue item) => items.IndexOf(item);

        public void CopyTo(JsonValue[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);

        public IEnumerator<JsonValue> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void WriteTo(StringBuilder builder)
        {
            builder.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                Write(builder, items[i]);
            }
            builder.Append(']');
        }
    }
}
