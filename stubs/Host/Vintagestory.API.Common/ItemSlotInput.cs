// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>An input slot of a furnace; it does not take what the output slot holds.</summary>
    public class ItemSlotInput : ItemSlot
    {
        public int outputSlotId;
        public ItemSlotInput(InventoryBase inventory, int outputSlotId) : base(inventory) { this.outputSlotId = outputSlotId; }
    }
}
