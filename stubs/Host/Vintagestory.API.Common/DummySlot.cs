// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A slot that belongs to no inventory, holding one stack.</summary>
    public class DummySlot : ItemSlot
    {
        public DummySlot(ItemStack stack = null) : base(null) { itemstack = stack; }
        public DummySlot(ItemStack stack, InventoryBase inventory) : base(inventory) { itemstack = stack; }
    }
}
