// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Datastructures
{
    /// <summary>A dictionary whose indexer gives the default value (null) for a missing key instead of throwing.</summary>
    public class RelaxedReadOnlyDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public RelaxedReadOnlyDictionary() { }
        public RelaxedReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }

        public new TValue this[TKey key]
        {
            get => key != null && TryGetValue(key, out var value) ? value : default;
            set => base[key] = value;
        }
    }
}
