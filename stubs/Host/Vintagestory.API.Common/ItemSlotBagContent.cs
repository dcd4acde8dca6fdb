// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A backpack slot that lies inside an equipped bag.</summary>
    public class ItemSlotBagContent : ItemSlot
    {
        public int BagIndex;
        public int SlotIndex;

        public ItemSlotBagContent(InventoryBase inventory, int bagIndex, int slotIndex) : base(inventory)
        {
            BagIndex = bagIndex;
            SlotIndex = slotIndex;
        }
    }
}
