// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common
{
    public class InventoryGeneric : InventoryBase
    {
        protected ItemSlot[] slots;

        public InventoryGeneric(int quantitySlots, string className, string instanceId, ICoreAPI api, NewSlotDelegate onNewSlot = null) : base(className, instanceId, api)
        {
            slots = Enumerable.Range(0, quantitySlots).Select(i => onNewSlot?.Invoke(i, this) ?? NewSlot(i)).ToArray();
        }

        public InventoryGeneric(int quantitySlots, string invId, ICoreAPI api) : base(invId, api)
        {
            slots = Enumerable.Range(0, quantitySlots).Select(NewSlot).ToArray();
        }

        /// <summary>Slots without an id yet (LateInitialize gives it).</summary>
        public InventoryGeneric(int quantitySlots) : this(quantitySlots, null, null) { }

        /// <summary>Slots made by onNewSlot (e.g. a special slot type).</summary>
        public InventoryGeneric(int quantitySlots, string invId, ICoreAPI api, NewSlotDelegate onNewSlot) : base(invId, api)
        {
            slots = Enumerable.Range(0, quantitySlots).Select(i => onNewSlot?.Invoke(i, this) ?? NewSlot(i)).ToArray();
        }

        /// <summary>Spoil speed factors by the stack's food category.</summary>
        public Dictionary<EnumFoodCategory, float> PerishableFactorByFoodCategory;
        /// <summary>Speed factors by transition type.</summary>
        public Dictionary<EnumTransitionType, float> TransitionableSpeedMulByType;

        public override float GetTransitionSpeedMul(EnumTransitionType transType, ItemStack stack)
        {
            float mul = base.GetTransitionSpeedMul(transType, stack);
            if (TransitionableSpeedMulByType != null && TransitionableSpeedMulByType.TryGetValue(transType, out var byType)) mul *= byType;
            var cat = stack?.Collectible?.NutritionProps?.FoodCategory;
            if (transType == EnumTransitionType.Perish && cat != null && PerishableFactorByFoodCategory != null && PerishableFactorByFoodCategory.TryGetValue(cat.Value, out var byCat)) mul *= byCat;
            return mul;
        }

        /// <summary>How well a slot suits a stack (higher is better, 0 not at all); without it every free or matching slot weighs 1.</summary>
        public GetSuitabilityDelegate OnGetSuitability;

        public override WeightedSlot GetBestSuitedSlot(ItemSlot sourceSlot, ItemStackMoveOperation op, List<ItemSlot> skipSlots = null)
        {
            if (OnGetSuitability == null) return base.GetBestSuitedSlot(sourceSlot, op, skipSlots);
            var best = new WeightedSlot();
            foreach (var s in slots)
            {
                if (skipSlots?.Contains(s) == true || !s.CanTakeFrom(sourceSlot)) continue;
                bool merge = !s.Empty && s.Itemstack.Equals(Api?.World, sourceSlot.Itemstack);
                if ((!s.Empty && !merge) || s.GetRemainingSlotSpace(sourceSlot.Itemstack) <= 0) continue;
                float w = OnGetSuitability(sourceSlot, s, merge);
                if (w > best.weight) { best.slot = s; best.weight = w; }
            }
            return best;
        }

        public override int Count => slots.Length;
        public override ItemSlot this[int slotId] { get => slotId >= 0 && slotId < slots.Length ? slots[slotId] : null; set => slots[slotId] = value; }
        public override void FromTreeAttributes(ITreeAttribute tree) => slots = SlotsFromTreeAttributes(tree, slots);
        public override void ToTreeAttributes(ITreeAttribute tree) => SlotsToTreeAttributes(slots, tree);
        public override IEnumerator<ItemSlot> GetEnumerator() => ((IEnumerable<ItemSlot>)slots).GetEnumerator();
    }

    public delegate ItemSlot NewSlotDelegate(int slotId, InventoryGeneric self);
    public delegate float GetSuitabilityDelegate(ItemSlot sourceSlot, ItemSlot targetSlot, bool isMerge);
}
