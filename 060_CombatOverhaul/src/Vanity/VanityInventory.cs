/*
 * Holds a player's vanity slots under their own class name, sized by ArmorInventory.SlotCount so
 * vanity index i lines up with character slot i; loading and saving go through the base slot
 * helpers.
 */
using System.Collections.Generic;
using System.Linq;
using CombatOverhaul.Armor;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace CombatOverhaul.Vanity
{
    /// <summary>A player's vanity inventory, one slot per armour slot.</summary>
    public class VanityInventory : InventoryBasePlayer
    {
        public const string InventoryClassName = "combatoverhaul:vanity";
        ItemSlot[] slots;

        public VanityInventory(string playerUID, ICoreAPI api) : base(InventoryClassName, playerUID, api)
        {
            // Every index, the clothing ones included, gets a VanitySlot, so Hide can be set at
            // each index.
            slots = Enumerable.Range(0, ArmorInventory.SlotCount).Select(_ => (ItemSlot)new VanitySlot(this)).ToArray();
        }

        public override int Count => slots.Length;
        /// <summary>
        /// Reads outside the range give null instead of throwing; writes are not range checked.
        /// </summary>
        public override ItemSlot this[int slotId] { get => slotId >= 0 && slotId < slots.Length ? slots[slotId] : null; set => slots[slotId] = value; }
        public override void FromTreeAttributes(ITreeAttribute tree) => slots = SlotsFromTreeAttributes(tree, slots);
        public override void ToTreeAttributes(ITreeAttribute tree) => SlotsToTreeAttributes(slots, tree);
        public override IEnumerator<ItemSlot> GetEnumerator() => ((IEnumerable<ItemSlot>)slots).GetEnumerator();
    }
}
