// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A placed bucket: one slot of liquid.</summary>
    public class BlockEntityBucket : BlockEntityLiquidContainer
    {
        public BlockEntityBucket() { inventory = new InventoryGeneric(1, null, null); }
        public ItemStack GetContent() => inventory[0].Itemstack;
    }
}
