// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;

namespace Vintagestory.API.Common.Entities
{
    /// <summary>Named stats of an entity: each a set of modifiers by source code; the blended value is 1 plus their sum.</summary>
    public class EntityStats : IEnumerable<KeyValuePair<string, EntityFloatStats>>
    {
        public EntityStats() { }
        /// <summary>The stats of the given entity (kept by the caller).</summary>
        public EntityStats(Entity entity) { }
        public readonly Dictionary<string, Dictionary<string, float>> Values = new Dictionary<string, Dictionary<string, float>>();

        public EntityStats Set(string category, string code, float value, bool persistent = false)
        {
            if (!Values.TryGetValue(category, out var stat)) Values[category] = stat = new Dictionary<string, float>();
            stat[code] = value;
            return this;
        }

        /// <summary>Adds the stat with no modifiers (its blended value 1) unless it is there.</summary>
        public EntityStats Register(string category, EnumStatBlendType blendType = EnumStatBlendType.FlatSum)
        {
            if (!Values.ContainsKey(category)) Values[category] = new Dictionary<string, float>();
            return this;
        }

        public EntityStats Remove(string category, string code)
        {
            if (Values.TryGetValue(category, out var stat)) stat.Remove(code);
            return this;
        }

        /// <summary>Each category with its modifiers (a snapshot of the categories, so modifiers may be removed while walking).</summary>
        public IEnumerator<KeyValuePair<string, EntityFloatStats>> GetEnumerator()
            => Values.Select(kv => new KeyValuePair<string, EntityFloatStats>(kv.Key, new EntityFloatStats(kv.Value))).ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public float GetBlended(string category) => 1 + (Values.TryGetValue(category, out var stat) ? stat.Values.Sum() : 0);

        /// <summary>Reads the modifiers saved under "stats" (category, then source code, then value) in the given tree.</summary>
        public void FromTreeAttributes(Vintagestory.API.Datastructures.ITreeAttribute tree)
        {
            var stats = tree?.GetTreeAttribute("stats");
            if (stats == null) return;
            foreach (var category in stats)
            {
                if (category.Value is not Vintagestory.API.Datastructures.ITreeAttribute codes) continue;
                foreach (var code in codes)
                    if (code.Value is Vintagestory.API.Datastructures.FloatAttribute f) Set(category.Key, code.Key, f.value);
            }
        }
    }
}
