using Vintagestory.API.Common;

namespace CombatOverhaul.DamageSystems
{
    /// <summary>Armour whose protection differs per layer and zone it is asked for.</summary>
    public interface IModularArmor
    {
        ArmorType ArmorType { get; }
        DamageResistData GetResists(ItemSlot slot, ArmorType armorType);
    }
}
