using System.Collections.Generic;
using Vintagestory.API.Common;

namespace CombatOverhaul.DamageSystems
{
    /// <summary>What armour takes off a hit, as a fraction and as a flat amount per damage type.</summary>
    public class DamageResistData
    {
        public Dictionary<EnumDamageType, float> Resists { get; }
        public Dictionary<EnumDamageType, float> FlatDamageReduction { get; }
        /// <summary>No protection at all.</summary>
        public static readonly DamageResistData Empty = new();

        public DamageResistData() : this(new Dictionary<EnumDamageType, float>(), new Dictionary<EnumDamageType, float>()) { }

        public DamageResistData(Dictionary<EnumDamageType, float> resists, Dictionary<EnumDamageType, float> flatDamageReduction)
        {
            Resists = resists;
            FlatDamageReduction = flatDamageReduction;
        }
    }
}
