// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>What a piece of armour protects against: its tier, flat and relative damage reduction, and their loss per tier above it.</summary>
    public class ProtectionModifiers
    {
        public int ProtectionTier;
        public float FlatDamageReduction;
        public float RelativeProtection;
        public float[] PerTierRelativeProtectionLoss;
        public float[] PerTierFlatDamageReductionLoss;
        public bool HighDamageTierResistant;
    }
}
