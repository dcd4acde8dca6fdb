// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Common
{
    public class ItemSlot
    {
        protected ItemStack itemstack;
        protected InventoryBase inventory;

        public ItemSlot(InventoryBase inventory) { this.inventory = inventory; }

        public InventoryBase Inventory => inventory;
        public virtual ItemStack Itemstack { get => itemstack; set => itemstack = value; }
        public bool Empty => itemstack == null;
        public int StackSize => itemstack?.StackSize ?? 0;
        public virtual int MaxSlotStackSize { get; set; } = 999999;
        public virtual string BackgroundIcon { get; set; }
        public string HexBackgroundColor;
        public virtual EnumItemStorageFlags StorageType { get; set; } = EnumItemStorageFlags.General;
        public bool DrawUnavailable;

        /// <summary>
        /// CanTake and CanHold answer true for any slot in this stub, so CanTakeFrom does too. The
        /// game's slot checks the inventory's take and put locks, and for CanHold also checks that
        /// the stack's storage flags match StorageType.
        /// </summary>
        public virtual bool CanTake() => true;
        public virtual bool CanHold(ItemSlot sourceSlot) => true;
        public virtual bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge) => CanHold(sourceSlot);
        public virtual int GetRemainingSlotSpace(ItemStack forItemstack)
            => Math.Max(0, Math.Min(MaxSlotStackSize, forItemstack?.Collectible?.MaxStackSize ?? 64) - StackSize);

        public virtual ItemStack TakeOutWhole()
        {
            var s = itemstack;
            itemstack = null;
            OnItemSlotModified(s);
            return s;
        }

        public virtual ItemStack TakeOut(int quantity)
        {
            if (itemstack == null) return null;
            if (quantity >= itemstack.StackSize) return TakeOutWhole();
            var split = itemstack.Clone();
            split.StackSize = quantity;
            itemstack.StackSize -= quantity;
            OnItemSlotModified(split);
            return split;
        }

        /// <summary>The name of the stack in the slot.</summary>
        public virtual string GetStackName() => itemstack?.GetName();

        /// <summary>Swaps the stacks of the two slots when each may hold the other's; true when swapped.</summary>
        public virtual bool TryFlipWith(ItemSlot itemSlot)
        {
            if (itemSlot == null || !CanHold(itemSlot) || !itemSlot.CanHold(this) || !CanTake() || !itemSlot.CanTake()) return false;
            var stack = itemSlot.Itemstack;
            itemSlot.Itemstack = Itemstack;
            Itemstack = stack;
            return true;
        }

        public virtual int TryPutInto(IWorldAccessor world, ItemSlot sinkSlot, int quantity = 1)
        {
            if (itemstack == null || !sinkSlot.CanTakeFrom(this)) return 0;
            int moved;
            if (sinkSlot.itemstack == null)
            {
                moved = Math.Min(quantity, Math.Min(itemstack.StackSize, sinkSlot.GetRemainingSlotSpace(itemstack)));
                if (moved <= 0) return 0;
                sinkSlot.itemstack = TakeOut(moved);
            }
            else
            {
                if (!sinkSlot.itemstack.Equals(world, itemstack) || sinkSlot.itemstack.Collectible?.GetMergableQuantity(sinkSlot.itemstack, itemstack, EnumMergePriority.AutoMerge) == 0) return 0;
                moved = Math.Min(quantity, Math.Min(itemstack.StackSize, sinkSlot.GetRemainingSlotSpace(itemstack)));
                if (moved <= 0) return 0;
                sinkSlot.itemstack.StackSize += moved;
                TakeOut(moved);
            }
            sinkSlot.OnItemSlotModified(sinkSlot.itemstack);
            return moved;
        }

        /// <summary>Raised when the slot is marked dirty, before its inventory hears of it.</summary>
        public event ActionConsumable MarkedDirty;
        public virtual void MarkDirty() { MarkedDirty?.Invoke(); inventory?.DidModifyItemSlot(this); }
        public virtual void OnItemSlotModified(ItemStack sinkStack) => inventory?.DidModifyItemSlot(this, sinkStack);
    }

    public enum EnumMergePriority { AutoMerge, DirectMerge, ConfirmedMerge }
}
