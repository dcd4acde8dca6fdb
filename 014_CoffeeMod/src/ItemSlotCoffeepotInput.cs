/*
 * Limits a coffeepot input slot to at most two coffee grounds or dried tea leaves, and refuses to
 * give its contents back while they are warmer than 20 degrees.
 */
using Vintagestory.API.Common;

namespace CoffeeMod
{
    internal class ItemSlotCoffeepotInput : ItemSlot
    {
        public static bool CanHold(AssetLocation code)
        {
            if (code == null || code.Domain != "coffeeandtea") return false;
            return code.Path == "coffee-grounds"
                || code.Path == "tea-leaves-dried";
        }

        /// <summary>
        /// Used for the temperature lookup in CanTake; while it is null, the cooling check is
        /// skipped.
        /// </summary>
        IWorldAccessor world;

        public ItemSlotCoffeepotInput(InventoryBase inventory, IWorldAccessor world) : base(inventory)
        {
            MaxSlotStackSize = 2;
            this.world = world;
        }

        public void Initialize(IWorldAccessor world)
        {
            this.world = world;
        }

        /// <summary>
        /// Checks the block code when the stack is a block and the item code otherwise; an empty
        /// source slot is refused.
        /// </summary>
        public override bool CanHold(ItemSlot sourceSlot)
        {
            var code = sourceSlot?.Itemstack?.Block?.Code;
            if (sourceSlot?.Itemstack?.Block != null) return CanHold(code);

            var itemCode = sourceSlot?.Itemstack?.Item?.Code;
            if (sourceSlot?.Itemstack?.Item != null) return CanHold(itemCode);

            return false;
        }

        public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
        {
            // An empty source defers to the base behavior.
            if (sourceSlot?.Itemstack == null) return base.CanTakeFrom(sourceSlot, priority);
            return CanHold(sourceSlot);
        }

        public override bool CanTake()
        {
            if (itemstack == null || world == null) return base.CanTake();

            float temp = itemstack.Collectible?.GetTemperature(world, itemstack) ?? 0f;
            // Grounds at 21 degrees stay locked in, while at 20 degrees they can be taken.
            return temp <= 20f;
        }
    }
}
