// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Util
{
    public static class DictExtensions
    {
        /// <summary>The value of the key, or defaultValue when the key is missing.</summary>
        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default)
            => key != null && dict.TryGetValue(key, out var value) ? value : defaultValue;
    }
}
