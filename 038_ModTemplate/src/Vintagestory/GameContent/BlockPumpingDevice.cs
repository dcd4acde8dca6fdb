using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// A liquid container block whose held-attack start does nothing, whose liquid insertion defers
    /// entirely to the base class, and whose pick-block result is a plain single stack of itself.
    /// </summary>
    public class BlockPumpingDevice : BlockLiquidContainerBase
    {
        /// <summary>
        /// An empty override, so starting an attack with this held runs none of the base class
        /// handling.
        /// </summary>
        public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
        {
            
        }

        public override int TryPutLiquid(BlockPos pos, ItemStack liquidStack, float desiredLitres)
        {
            return base.TryPutLiquid(pos, liquidStack, desiredLitres);
        }

        public override int TryPutLiquid(ItemStack containerStack, ItemStack liquidStack, float desiredLitres)
        {
            return base.TryPutLiquid(containerStack, liquidStack, desiredLitres);
        }

        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            // A fresh stack of one carries no attributes from the placed block, so picking never
            // copies its contents.
            return new ItemStack(this, 1);
        }


    }
}
