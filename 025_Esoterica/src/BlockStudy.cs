/*
 * Handles placing and right-clicking the study block, and logs each step at debug level. On the
 * client a right-click returns true and does nothing else. On the server the click is passed to
 * the BlockEntityStudy at the clicked position, and its result is returned. If no such entity is
 * there, the base block behaviour handles the click instead.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Esoterica
{
    public class BlockStudy : Block
    {
        public override void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(world, blockPos, byItemStack);
            world.Logger.Debug("Study block placed at " + blockPos);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            world.Logger.Debug("Study right-clicked! Side: " + world.Side);
            
            // Only handle on server side - client just returns success
            if (world.Side == EnumAppSide.Client)
            {
                return true;
            }
            
            // The cast gives null when the position holds no block entity or one of another type,
            // and both cases fall through to the base call below.
            BlockEntityStudy be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityStudy;
            world.Logger.Debug("Block entity found: " + (be != null ? "YES" : "NO"));
            
            if (be != null)
            {
                world.Logger.Debug("Opening inventory...");
                return be.OnPlayerRightClick(byPlayer, blockSel);
            }
            
            world.Logger.Debug("No block entity, using base interaction");
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }
    }
}
