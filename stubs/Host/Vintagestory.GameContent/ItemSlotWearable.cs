// Stand-in for the host game's API.
using System.Linq;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A character slot for outfit-storable clothes of the dress types in canHoldWearableCodes (the stack's "clothescategory" attribute).</summary>
    public class ItemSlotWearable : ItemSlot
    {
        public string[] canHoldWearableCodes;

        public ItemSlotWearable(InventoryBase inventory, string[] canHoldWearableCodes) : base(inventory)
        {
            this.canHoldWearableCodes = canHoldWearableCodes;
        }

        /// <summary>The storage kinds the slot takes: outfits.</summary>
        public EnumItemStorageFlags StorageType = EnumItemStorageFlags.Outfit;

        public override bool CanHold(ItemSlot itemstackFromSourceSlot)
        {
            var stack = itemstackFromSourceSlot?.Itemstack;
            return stack?.Collectible != null && (stack.Collectible.StorageFlags & StorageType) != 0
                && base.CanHold(itemstackFromSourceSlot) && IsDressType(stack, canHoldWearableCodes);
        }

        public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
            => IsDressType(sourceSlot?.Itemstack, canHoldWearableCodes) && base.CanTakeFrom(sourceSlot, priority);

        public bool IsDressType(ItemStack itemstack, string[] dressTypes)
        {
            var category = itemstack?.Collectible?.Attributes?["clothescategory"].AsString();
            return category != null && dressTypes != null && dressTypes.Contains(category);
        }
    }
}
