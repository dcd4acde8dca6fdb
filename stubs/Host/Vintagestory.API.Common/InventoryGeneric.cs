// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common
{
    public class InventoryGeneric : InventoryBase
    {
        protected ItemSlot[] slots;

        public InventoryGeneric(int quantitySlots, string className, string instanceId, ICoreAPI api) : base(className, instanceId, api)
        {
            slots = Enumerable.Range(0, quantitySlots).Select(NewSlot).ToArray();
        }

        public InventoryGeneric(int quantitySlots, string invId, ICoreAPI api) : base(invId, api)
        {
            slots = Enumerable.Range(0, quantitySlots).Select(NewSlot).ToArray();
        }

        public override int Count => slots.Length;
        public override ItemSlot this[int slotId] { get => slotId >= 0 && slotId < slots.Length ? slots[slotId] : null; set => slots[slotId] = value; }
        public override void FromTreeAttributes(ITreeAttribute tree) => slots = SlotsFromTreeAttributes(tree, slots);
        public override void ToTreeAttributes(ITreeAttribute tree) => SlotsToTreeAttributes(slots, tree);
        public override IEnumerator<ItemSlot> GetEnumerator() => ((IEnumerable<ItemSlot>)slots).GetEnumerator();
    }
}
