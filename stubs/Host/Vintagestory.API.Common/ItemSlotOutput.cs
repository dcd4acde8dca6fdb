// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A slot items are only taken from: nothing can be put in.</summary>
    public class ItemSlotOutput : ItemSlot
    {
        public ItemSlotOutput(InventoryBase inventory) : base(inventory) { }
        public override bool CanHold(ItemSlot sourceSlot) => false;
    }
}
