// Replaces the outside combat plug-in Combat Overhaul: armour whose protection differs per layer and zone it is asked for.
using Vintagestory.API.Common;

namespace CombatOverhaul.DamageSystems
{
    public interface IModularArmor
    {
        ArmorType ArmorType { get; }
        DamageResistData GetResists(ItemSlot slot, ArmorType armorType);
    }
}
