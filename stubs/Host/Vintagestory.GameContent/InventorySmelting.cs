// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// A firepit's inventory: slot 0 fuel, 1 input, 2 output, 3-6 the cooking slots of a pot in the input
    /// (these are its ISlotProvider slots). Fuel goes only into the fuel slot, other stacks into the input.
    /// </summary>
    public class InventorySmelting : InventoryBase, ISlotProvider
    {
        ItemSlot[] slots;

        /// <summary>The firepit's position, for its room and climate.</summary>
        public BlockPos pos;
        /// <summary>How many litres each cooking slot of a cooking container holds.</summary>
        public float CookingSlotCapacityLitres = 6;
        /// <summary>The input slot holds a cooking container (a pot or a crucible), whose contents go in the cooking slots.</summary>
        public bool HaveCookingContainer => slots[1].Itemstack?.Collectible is BlockCookingContainer or BlockSmeltingContainer;

        public InventorySmelting(string inventoryID, ICoreAPI api) : base(inventoryID, api)
        {
            slots = GenEmptySlots(7);
        }

        public override int Count => slots.Length;
        public override ItemSlot this[int slotId] { get => slotId >= 0 && slotId < slots.Length ? slots[slotId] : null; set => slots[slotId] = value; }
        public ItemSlot[] Slots => slots.Skip(3).ToArray();
        /// <summary>The cooking slots (after fuel, input and output), none while no cooking container is in the input.</summary>
        public ItemSlot[] CookingSlots => HaveCookingContainer ? Slots : new ItemSlot[0];

        public override float GetSuitability(ItemSlot sourceSlot, ItemSlot targetSlot, bool isMerge)
        {
            bool isFuel = (sourceSlot.Itemstack?.Collectible?.CombustibleProps?.BurnTemperature ?? 0) > 0;
            if (targetSlot == slots[0]) return isFuel ? base.GetSuitability(sourceSlot, targetSlot, isMerge) + 1 : 0;
            if (targetSlot == slots[1]) return base.GetSuitability(sourceSlot, targetSlot, isMerge);
            return 0;
        }

        public override WeightedSlot GetBestSuitedSlot(ItemSlot sourceSlot, ItemStackMoveOperation op, List<ItemSlot> skipSlots = null)
        {
            var best = new WeightedSlot();
            foreach (var s in slots)
            {
                if (skipSlots?.Contains(s) == true || !s.CanTakeFrom(sourceSlot)) continue;
                bool merge = !s.Empty && s.Itemstack.Equals(Api?.World, sourceSlot.Itemstack);
                if ((!s.Empty && !merge) || s.GetRemainingSlotSpace(sourceSlot.Itemstack) <= 0) continue;
                float w = GetSuitability(sourceSlot, s, merge);
                if (w > best.weight) { best.slot = s; best.weight = w; }
            }
            return best;
        }

        /// <summary>What the input will smelt into, or null when it smelts into nothing.</summary>
        public string GetOutputText()
        {
            var input = slots[1].Itemstack;
            if (input == null || Api == null) return null;
            var coll = input.Collectible;
            if (!coll.CanSmelt(Api.World, this, input, slots[2].Itemstack)) return null;
            var product = coll.CombustibleProps.SmeltedStack.ResolvedItemstack;
            int portions = input.StackSize / System.Math.Max(1, coll.CombustibleProps.SmeltedStack.StackSize);
            return Lang.Get("Will create {0}x {1}", portions * product.StackSize, product.GetName());
        }

        public override void FromTreeAttributes(ITreeAttribute tree)
        {
            var loaded = SlotsFromTreeAttributes(tree);
            for (int i = 0; i < loaded.Length && i < slots.Length; i++) slots[i].Itemstack = loaded[i].Itemstack;
        }

        public override void ToTreeAttributes(ITreeAttribute tree) => SlotsToTreeAttributes(slots, tree);
    }
}
