// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A slot that holds a worn bag.</summary>
    public class ItemSlotBackpack : ItemSlot
    {
        public ItemSlotBackpack(InventoryBase inventory) : base(inventory) { }
    }
}
