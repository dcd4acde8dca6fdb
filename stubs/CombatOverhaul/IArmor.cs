// Replaces the outside combat plug-in Combat Overhaul: an armour item, the layers and zones it covers and what it resists.
using CombatOverhaul.DamageSystems;

namespace CombatOverhaul.Armor
{
    public interface IArmor
    {
        ArmorType ArmorType { get; }
        DamageResistData Resists { get; }
    }
}
