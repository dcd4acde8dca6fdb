// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;

namespace Vintagestory.API.Common.Entities
{
    /// <summary>One stat category of an entity: its modifiers by source code.</summary>
    public class EntityFloatStats
    {
        public readonly Dictionary<string, float> ValuesByKey;
        public EntityFloatStats(Dictionary<string, float> valuesByKey) { ValuesByKey = valuesByKey; }
        public float GetBlended() => 1 + ValuesByKey.Values.Sum();
        public void Set(string code, float value) => ValuesByKey[code] = value;
        public void Remove(string code) => ValuesByKey.Remove(code);
    }
}
