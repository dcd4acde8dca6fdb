// Stand-in for the host game's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vintagestory.API.Common;

namespace Vintagestory.API.Datastructures
{
    /// <summary>A tree of named attributes; serialises to bytes and back.</summary>
    public class TreeAttribute : ITreeAttribute
    {
        protected Dictionary<string, IAttribute> attributes = new Dictionary<string, IAttribute>();

        static readonly Dictionary<int, Func<IAttribute>> Factories = new Dictionary<int, Func<IAttribute>>
        {
            [1] = () => new IntAttribute(), [2] = () => new LongAttribute(), [3] = () => new DoubleAttribute(),
            [4] = () => new FloatAttribute(), [5] = () => new StringAttribute(), [6] = () => new TreeAttribute(),
            [7] = () => new ItemstackAttribute(), [8] = () => new ByteArrayAttribute(), [9] = () => new BoolAttribute(), [12] = () => new FloatArrayAttribute(), [11] = () => new StringArrayAttribute(), [13] = () => new IntArrayAttribute(), [14] = () => new LongArrayAttribute(), [15] = () => new TreeArrayAttribute(),
        };

        public static void RegisterAttribute(int id, Func<IAttribute> factory) => Factories[id] = factory;

        public IAttribute this[string key] { get => GetAttribute(key); set => attributes[key] = value; }
        public int Count => attributes.Count;
        public IAttribute[] Values => attributes.Values.ToArray();
        public string[] Keys => attributes.Keys.ToArray();

        public int GetAttributeId() => 6;
        public object GetValue() => this;
        public bool HasAttribute(string key) => attributes.ContainsKey(key);
        public bool TryGetAttribute(string key, out IAttribute value) { value = GetAttribute(key); return value != null; }
        public void RemoveAttribute(string key) => attributes.Remove(key);
        public void SetAttribute(string key, IAttribute value) => attributes[key] = value;
        public IAttribute GetAttribute(string key) => key != null && attributes.TryGetValue(key, out var a) ? a : null;

        public void MergeTree(ITreeAttribute sourceTree)
        {
            foreach (var kv in sourceTree)
            {
                if (kv.Value is ITreeAttribute sub && GetAttribute(kv.Key) is ITreeAttribute own) own.MergeTree(sub);
                else attributes[kv.Key] = kv.Value.Clone();
            }
        }

        public ITreeAttribute Clone()
        {
            var t = new TreeAttribute();
            foreach (var kv in attributes) t.attributes[kv.Key] = kv.Value.Clone();
            return t;
        }
        IAttribute IAttribute.Clone() => Clone();

        public void SetInt(string key, int value) => attributes[key] = new IntAttribute(value);
        public void SetLong(string key, long value) => attributes[key] = new LongAttribute(value);
        public void SetDouble(string key, double value) => attributes[key] = new DoubleAttribute(value);
        public void SetFloat(string key, float value) => attributes[key] = new FloatAttribute(value);
        public void SetString(string key, string value) => attributes[key] = new StringAttribute(value);
        public void SetBool(string key, bool value) => attributes[key] = new BoolAttribute(value);
        public void SetBytes(string key, byte[] value) => attributes[key] = new ByteArrayAttribute(value);
        public void SetItemstack(string key, ItemStack itemstack) => attributes[key] = new ItemstackAttribute(itemstack);

        public int GetInt(string key, int defaultValue = 0) => TryGetInt(key) ?? defaultValue;
        public int? TryGetInt(string key) => GetAttribute(key) is IntAttribute a ? a.value : null;
        public long GetLong(string key, long defaultValue = 0) => TryGetLong(key) ?? defaultValue;
        public long? TryGetLong(string key) => GetAttribute(key) is LongAttribute a ? a.value : null;
        public double GetDouble(string key, double defaultValue = 0) => TryGetDouble(key) ?? defaultValue;
        public double? TryGetDouble(string key) => GetAttribute(key) is DoubleAttribute a ? a.value : null;
        public float GetFloat(string key, float defaultValue = 0) => TryGetFloat(key) ?? defaultValue;
        public float? TryGetFloat(string key) => GetAttribute(key) is FloatAttribute a ? a.value : null;
        public string GetString(string key, string defaultValue = null) => GetAttribute(key) is StringAttribute a ? a.value : defaultValue;
        public bool GetBool(string key, bool defaultValue = false) => TryGetBool(key) ?? defaultValue;
        public bool? TryGetBool(string key) => GetAttribute(key) is BoolAttribute a ? a.value : null;
        public byte[] GetBytes(string key, byte[] defaultValue = null) => GetAttribute(key) is ByteArrayAttribute a ? a.value : defaultValue;
        public ItemStack GetItemstack(string key, ItemStack defaultValue = null) => GetAttribute(key) is ItemstackAttribute a ? a.value : defaultValue;
        public ITreeAttribute GetTreeAttribute(string key) => GetAttribute(key) as ITreeAttribute;
        public string[] GetStringArray(string key, string[] defaultValue = null) => GetAttribute(key) is StringArrayAttribute a ? a.value : defaultValue;
        public void SetStringArray(string key, string[] value) => attributes[key] = new StringArrayAttribute(value);

        public ITreeAttribute GetOrAddTreeAttribute(string key)
        {
            if (GetAttribute(key) is ITreeAttribute t) return t;
            var n = new TreeAttribute();
            attributes[key] = n;
            return n;
        }

        public int GetAsInt(string key, int defaultValue = 0)
        {
            var v = GetAttribute(key)?.GetValue();
            return v switch { int i => i, long l => (int)l, float f => (int)f, double d => (int)d, string s when int.TryParse(s, out var p) => p, _ => defaultValue };
        }

        public double GetDecimal(string key, double defaultValue = 0)
        {
            var v = GetAttribute(key)?.GetValue();
            return v switch { int i => i, long l => l, float f => f, double d => d, string s when double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var p) => p, _ => defaultValue };
        }

        public bool GetAsBool(string key, bool defaultValue = false)
        {
            var v = GetAttribute(key)?.GetValue();
            return v switch { bool b => b, int i => i != 0, string s => s == "true" || s == "1", _ => defaultValue };
        }

        public string GetAsString(string key, string defaultValue = null) => GetAttribute(key)?.GetValue()?.ToString() ?? defaultValue;

        /// <summary>
        /// This stub writes a count first and int ids, so its bytes differ from the game's, which
        /// writes byte ids and ends with a zero byte.
        /// </summary>
        public void ToBytes(BinaryWriter stream)
        {
            stream.Write(attributes.Count);
            foreach (var kv in attributes)
            {
                stream.Write(kv.Value.GetAttributeId());
                stream.Write(kv.Key);
                kv.Value.ToBytes(stream);
            }
        }

        /// <summary>
        /// Reads only the count-prefixed form this stub's ToBytes writes, not bytes written by the
        /// game.
        /// </summary>
        public void FromBytes(BinaryReader stream)
        {
            attributes.Clear();
            int count = stream.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int id = stream.ReadInt32();
                string key = stream.ReadString();
                var attr = Factories[id]();
                attr.FromBytes(stream);
                attributes[key] = attr;
            }
        }

        public byte[] ToBytes()
        {
            using var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms)) ToBytes(w);
            return ms.ToArray();
        }

        /// <summary>Reads the tree from the bytes ToBytes() wrote.</summary>
        public void FromBytes(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            using (var r = new BinaryReader(ms)) FromBytes(r);
        }

        public static TreeAttribute CreateFromBytes(byte[] data)
        {
            var t = new TreeAttribute();
            if (data == null) return t;
            using var ms = new MemoryStream(data);
            using var r = new BinaryReader(ms);
            t.FromBytes(r);
            return t;
        }

        public string ToJsonToken() => "{" + string.Join(", ", attributes.Select(kv => "\"" + kv.Key + "\": " + kv.Value.ToJsonToken())) + "}";
        public override string ToString() => ToJsonToken();

        /// <summary>A hash of the keys and values (FNV-1a over their text), the named attributes left out.</summary>
        public int GetHashCode(string[] ignoredAttributes)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (var kv in attributes.Where(kv => ignoredAttributes == null || !ignoredAttributes.Contains(kv.Key)).OrderBy(kv => kv.Key, StringComparer.Ordinal))
                    foreach (var c in kv.Key + "=" + kv.Value.ToJsonToken() + ";") hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        public IEnumerator<KeyValuePair<string, IAttribute>> GetEnumerator() => attributes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => attributes.GetEnumerator();
    }
}
