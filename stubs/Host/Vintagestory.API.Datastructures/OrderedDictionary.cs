// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Datastructures
{
    /// <summary>A dictionary that keeps its keys in insertion order; a plain Dictionary converts to one in its enumeration order.</summary>
    public class OrderedDictionary<TKey, TValue> : System.Collections.Generic.OrderedDictionary<TKey, TValue>
    {
        public OrderedDictionary() { }
        public OrderedDictionary(IEnumerable<KeyValuePair<TKey, TValue>> pairs) : base(pairs) { }

        /// <summary>The value of the key, or defaultValue when the key is missing.</summary>
        public TValue Get(TKey key, TValue defaultValue = default) => key != null && TryGetValue(key, out var value) ? value : defaultValue;
        public TKey GetKeyAtIndex(int index) => GetAt(index).Key;
        public TValue GetValueAtIndex(int index) => GetAt(index).Value;

        public static implicit operator OrderedDictionary<TKey, TValue>(Dictionary<TKey, TValue> dict) => dict == null ? null : new OrderedDictionary<TKey, TValue>(dict);
    }
}
