// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Vintagestory.API.Datastructures
{
    public interface ITreeAttribute : IAttribute, IEnumerable<KeyValuePair<string, IAttribute>>
    {
        IAttribute this[string key] { get; set; }
        /// <summary>A copy with the attributes in key order (sub-trees sorted too when recursive).</summary>
        ITreeAttribute SortedCopy(bool recursive = false)
        {
            var copy = new TreeAttribute();
            foreach (var kv in System.Linq.Enumerable.OrderBy(this, kv => kv.Key, System.StringComparer.Ordinal))
                copy[kv.Key] = recursive && kv.Value is ITreeAttribute sub ? sub.SortedCopy(true) : kv.Value.Clone();
            return copy;
        }
        int Count { get; }
        int GetHashCode(string[] ignoredAttributes);
        IAttribute[] Values { get; }
        string[] Keys { get; }
        bool HasAttribute(string key);
        bool TryGetAttribute(string key, out IAttribute value);
        void RemoveAttribute(string key);
        void SetAttribute(string key, IAttribute value);
        void MergeTree(ITreeAttribute sourceTree);
        new ITreeAttribute Clone();
        void SetInt(string key, int value);
        void SetLong(string key, long value);
        void SetDouble(string key, double value);
        void SetFloat(string key, float value);
        void SetString(string key, string value);
        void SetBool(string key, bool value);
        void SetBytes(string key, byte[] value);
        void SetItemstack(string key, ItemStack itemstack);
        int GetInt(string key, int defaultValue = 0);
        int? TryGetInt(string key);
        long GetLong(string key, long defaultValue = 0);
        long? TryGetLong(string key);
        double GetDouble(string key, double defaultValue = 0);
        double? TryGetDouble(string key);
        float GetFloat(string key, float defaultValue = 0);
        float? TryGetFloat(string key);
        string GetString(string key, string defaultValue = null);
        bool GetBool(string key, bool defaultValue = false);
        bool? TryGetBool(string key);
        byte[] GetBytes(string key, byte[] defaultValue = null);
        ItemStack GetItemstack(string key, ItemStack defaultValue = null);
        ITreeAttribute GetTreeAttribute(string key);
        ITreeAttribute GetOrAddTreeAttribute(string key);
        IAttribute GetAttribute(string key);
        int GetAsInt(string key, int defaultValue = 0);
        double GetDecimal(string key, double defaultValue = 0);
        bool GetAsBool(string key, bool defaultValue = false);
        string GetAsString(string key, string defaultValue = null);
    }
}
