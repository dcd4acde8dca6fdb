using System;
using System.Collections.Generic;
using System.Linq;
using CombatOverhaul.DamageSystems;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace CombatOverhaul.Armor
{
    /// <summary>
    /// A player's character inventory while the armour system is on (CombatOverhaulSystem registers it as the
    /// "character" inventory class): the host's clothing slots by dress type, then one ArmorSlot per layer (skin,
    /// middle, outer) and zone (head to feet).
    /// </summary>
    public class ArmorInventory : InventoryBasePlayer
    {
        public const string InventoryClassName = GlobalConstants.characterInvClassName;
        /// <summary>The host's character slots, one per dress type, before the armour slots.</summary>
        public const int ClothesSlotCount = 15;
        public static readonly ArmorLayers[] Layers = { ArmorLayers.Skin, ArmorLayers.Middle, ArmorLayers.Outer };
        public static readonly DamageZone[] Zones = { DamageZone.Head, DamageZone.Face, DamageZone.Neck, DamageZone.Torso, DamageZone.Arms, DamageZone.Hands, DamageZone.Legs, DamageZone.Feet };
        public const int SlotCount = ClothesSlotCount + 24;
        ItemSlot[] slots;

        /// <summary>The form the class registry creates, by inventory id ("character-" and the player's uid).</summary>
        public ArmorInventory(string inventoryID, ICoreAPI api) : base(inventoryID, api) { slots = CreateSlots(); }

        public ArmorInventory(string className, string playerUID, ICoreAPI api) : base(className, playerUID, api) { slots = CreateSlots(); }

        ItemSlot[] CreateSlots() => Enumerable.Range(0, ClothesSlotCount).Select(i => (ItemSlot)new ItemSlotCharacter((EnumCharacterDressType)i, this))
            .Concat(Layers.SelectMany(layer => Zones.Select(zone => new ArmorSlot(this, new ArmorType(layer, zone))))).ToArray();

        /// <summary>The slot index of one layer and one zone; -1 when either is not a single one.</summary>
        public static int IndexFromArmorType(ArmorLayers layer, DamageZone zone)
        {
            int layerIndex = Array.IndexOf(Layers, layer), zoneIndex = Array.IndexOf(Zones, zone);
            return layerIndex < 0 || zoneIndex < 0 ? -1 : ClothesSlotCount + layerIndex * Zones.Length + zoneIndex;
        }

        public override int Count => slots.Length;
        public override ItemSlot this[int slotId] { get => slotId >= 0 && slotId < slots.Length ? slots[slotId] : null; set => slots[slotId] = value; }
        public override void FromTreeAttributes(ITreeAttribute tree) => slots = SlotsFromTreeAttributes(tree, slots);
        public override void ToTreeAttributes(ITreeAttribute tree) => SlotsToTreeAttributes(slots, tree);
        public override IEnumerator<ItemSlot> GetEnumerator() => ((IEnumerable<ItemSlot>)slots).GetEnumerator();

        /// <summary>The worn pieces covering the zone, outer layer first.</summary>
        public IEnumerable<ItemSlot> GetNotEmptyZoneSlots(DamageZone zone)
        {
            return slots.OfType<ArmorSlot>().Where(slot => !slot.Empty && (slot.ArmorType.Slots & zone) != 0)
                .OrderByDescending(slot => slot.ArmorType.Layers)
                .Cast<ItemSlot>()
                .ToList();
        }

        /// <summary>Indices of the slots holding a piece that overlaps armorType.</summary>
        public IEnumerable<int> GetSlotBlockingSlotsIndices(ArmorType armorType)
        {
            for (int index = 0; index < slots.Length; index++)
            {
                ArmorType? worn = PieceType(slots[index].Itemstack);
                if (worn != null && worn.Value.Intersect(armorType)) yield return index;
            }
        }

        /// <summary>The first armour slot (inner layer first, head to feet) the armour type covers; -1 if none.</summary>
        public int GetFittingSlotIndex(ArmorType armorType)
        {
            return Array.FindIndex(slots, slot => slot is ArmorSlot armorSlot && armorSlot.ArmorType.Intersect(armorType));
        }

        static ArmorType? PieceType(ItemStack stack)
        {
            IArmor armor = stack?.Collectible as IArmor ?? stack?.Collectible?.GetCollectibleBehavior<ArmorBehavior>(true);
            if (armor != null) return armor.ArmorType;
            return (stack?.Collectible as IModularArmor)?.ArmorType;
        }
    }
}
