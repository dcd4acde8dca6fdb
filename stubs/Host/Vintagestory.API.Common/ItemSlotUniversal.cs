// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A slot that holds anything.</summary>
    public class ItemSlotUniversal : ItemSlot
    {
        public ItemSlotUniversal(InventoryBase inventory) : base(inventory) { }
    }
}
