/*
 * Vessel slot holding one stack of size one, limited to cooking, cooked and smelting containers
 * and to firepit renderer suppliers.
 */
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace ObteLix
{
    public class ItemSlotCookingVessel : ItemSlot
    {
        public ItemSlotCookingVessel(InventoryBase inventory) : base(inventory)
        {
            MaxSlotStackSize = 1;
        }

        public override bool CanHold(ItemSlot sourceSlot)
        {
            CollectibleObject coll = sourceSlot?.Itemstack?.Collectible;
            return coll is BlockCookingContainer
               || coll is BlockCookedContainer
               || coll is BlockSmeltingContainer
               || coll is IInFirepitRendererSupplier;
        }

        /// <summary>
        /// Applying the same filter here keeps merges and shift-clicks from getting past CanHold.
        /// </summary>
        public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority)
        {
            return CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
        }
    }
}
