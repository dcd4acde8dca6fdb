/*
 * Scales a worn piece's protection by the multiplier kept on its stack; ArmorSlot.GetResists
 * passes every resist through here.
 */
using System.Linq;
using Vintagestory.API.Common;

namespace CombatOverhaul.DamageSystems
{
    /// <summary>Quenched armour protects better. The stack's "quenchProtectionMultiplier" scales its resists and flat reductions (1 = unchanged).</summary>
    public static class QuenchableStatUtil
    {
        public const string ProtectionMultiplierAttribute = "quenchProtectionMultiplier";

        public static DamageResistData ApplyArmorProtection(ItemStack stack, DamageResistData resists)
        {
            float multiplier = stack?.Attributes?.GetFloat(ProtectionMultiplierAttribute, 1) ?? 1;
            // At the default of 1, or for a null stack, the same object comes back; otherwise a
            // new copy is built, e.g. resist 0.5 with multiplier 1.2 becomes 0.6.
            if (multiplier == 1) return resists;
            return new DamageResistData(
                resists.Resists.ToDictionary(entry => entry.Key, entry => entry.Value * multiplier),
                resists.FlatDamageReduction.ToDictionary(entry => entry.Key, entry => entry.Value * multiplier));
        }
    }
}
