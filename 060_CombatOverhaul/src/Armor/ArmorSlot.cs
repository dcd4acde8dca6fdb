using CombatOverhaul.DamageSystems;
using Vintagestory.API.Common;

namespace CombatOverhaul.Armor
{
    /// <summary>A slot of the armour inventory, for the body zone (and layers) its armour covers.</summary>
    public class ArmorSlot : ItemSlot
    {
        public DamageZone DamageZone { get; }

        public ArmorSlot(InventoryBase inventory, DamageZone damageZone) : base(inventory)
        {
            DamageZone = damageZone;
        }

        /// <summary>The layers and zones the slot takes (Empty when made for a zone only).</summary>
        public ArmorType ArmorType { get; } = ArmorType.Empty;

        public ArmorSlot(InventoryBase inventory, ArmorType armorType) : this(inventory, armorType.Slots)
        {
            ArmorType = armorType;
        }

        /// <summary>The worn piece's protection for the zone (modular armour asked for this slot's layers), quench included.</summary>
        public DamageResistData GetResists(DamageZone zone)
        {
            if (Itemstack?.Collectible is IModularArmor modular)
                return QuenchableStatUtil.ApplyArmorProtection(Itemstack, modular.GetResists(this, new ArmorType(ArmorType.Layers, zone)));

            IArmor armor = Itemstack?.Collectible as IArmor ?? Itemstack?.Collectible?.GetCollectibleBehavior<ArmorBehavior>(true);
            return armor == null ? DamageResistData.Empty : QuenchableStatUtil.ApplyArmorProtection(Itemstack, armor.Resists);
        }
    }
}
