// Replaces the outside combat plug-in Combat Overhaul: a player's armour inventory, one slot per body zone and layer.
using System.Collections.Generic;
using System.Linq;
using CombatOverhaul.DamageSystems;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace CombatOverhaul.Armor
{
    public class ArmorInventory : InventoryBasePlayer
    {
        /// <summary>It takes the place of the player's character inventory.</summary>
        public const string InventoryClassName = "character";
        /// <summary>The zones of the slots, three layers each (skin, middle, outer).</summary>
        public static readonly DamageZone[] Zones = { DamageZone.Head, DamageZone.Face, DamageZone.Neck, DamageZone.Torso, DamageZone.Arms, DamageZone.Hands, DamageZone.Legs, DamageZone.Feet };
        public const int SlotCount = 24;
        ItemSlot[] slots;

        public ArmorInventory(string playerUID, ICoreAPI api) : base(InventoryClassName, playerUID, api)
        {
            slots = Enumerable.Range(0, SlotCount).Select(i => (ItemSlot)new ArmorSlot(this, Zones[i / 3])).ToArray();
        }

        public override int Count => slots.Length;
        public override ItemSlot this[int slotId] { get => slotId >= 0 && slotId < slots.Length ? slots[slotId] : null; set => slots[slotId] = value; }
        public override void FromTreeAttributes(ITreeAttribute tree) => slots = SlotsFromTreeAttributes(tree, slots);
        public override void ToTreeAttributes(ITreeAttribute tree) => SlotsToTreeAttributes(slots, tree);
        public override IEnumerator<ItemSlot> GetEnumerator() => ((IEnumerable<ItemSlot>)slots).GetEnumerator();
    }
}
