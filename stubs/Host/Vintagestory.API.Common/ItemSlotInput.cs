// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>An input slot of a furnace; it does not take what the output slot holds.</summary>
    public class ItemSlotInput : ItemSlot
    {
        public int outputSlotId;
        public ItemSlotInput(InventoryBase inventory, int outputSlotId) : base(inventory) { this.outputSlotId = outputSlotId; }

        /// <summary>The source's stack is empty, or the output slot is empty or holds the same item.</summary>
        public bool CanBeStackedWithOutputSlotItem(ItemSlot sourceSlot, bool notifySlot = true)
        {
            var output = inventory?[outputSlotId];
            return sourceSlot?.Itemstack == null || output == null || output.Empty || output.Itemstack.Equals(inventory.Api?.World, sourceSlot.Itemstack, Vintagestory.API.Config.GlobalConstants.IgnoredStackAttributes);
        }
    }
}
