// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
namespace Vintagestory.GameContent
{
    /// <summary>An inventory whose slots are made on demand and named by a string id.</summary>
    public class InventoryInfinite : InventoryBase
    {
        public Dictionary<string, ItemSlot> SlotsByslotId = new Dictionary<string, ItemSlot>();
        private readonly List<ItemSlot> slots = new List<ItemSlot>();

        public InventoryInfinite(string inventoryID, ICoreAPI api) : base(inventoryID, api) { }

        public override int Count => slots.Count;
        public override ItemSlot this[int slotId]
        {
            get => slotId >= 0 && slotId < slots.Count ? slots[slotId] : null;
            set { if (slotId >= 0 && slotId < slots.Count) slots[slotId] = value; }
        }

        /// <summary>The slot of that id, or null when none was made.</summary>
        public ItemSlot this[string slotId] => slotId != null && SlotsByslotId.TryGetValue(slotId, out var slot) ? slot : null;

        public ItemSlot GetOrCreateSlot(string slotId)
        {
            var slot = this[slotId];
            if (slot != null) return slot;
            slot = NewSlot(slots.Count);
            slots.Add(slot);
            SlotsByslotId[slotId] = slot;
            return slot;
        }

        public override void FromTreeAttributes(ITreeAttribute tree)
        {
            slots.Clear();
            SlotsByslotId.Clear();
            var items = tree?.GetTreeAttribute("slots");
            if (items == null) return;
            foreach (var entry in items)
            {
                var stack = items.GetItemstack(entry.Key);
                if (stack == null) continue;
                if (Api != null) stack.ResolveBlockOrItem(Api.World);
                GetOrCreateSlot(entry.Key).Itemstack = stack;
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            var items = new TreeAttribute();
            foreach (var entry in SlotsByslotId) if (entry.Value.Itemstack != null) items.SetItemstack(entry.Key, entry.Value.Itemstack.Clone());
            tree["slots"] = items;
        }
    }
}
