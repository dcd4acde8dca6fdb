using CombatOverhaul.DamageSystems;

namespace CombatOverhaul.Armor
{
    /// <summary>An armour item, the layers and zones it covers and what it resists.</summary>
    public interface IArmor
    {
        ArmorType ArmorType { get; }
        DamageResistData Resists { get; }
    }
}
