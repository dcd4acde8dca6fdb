/*
 * Logs placement and hands right-click interaction to the block entity on the server. On the
 * client the interaction is accepted at once. On the server the block entity at the clicked
 * position handles the click, and the base Block behavior is used when no matching entity is found
 * there.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Util;

namespace Esoterica
{
    public class BlockProporticant : Block
    {
        public override void OnBlockPlaced(IWorldAccessor world, Vintagestory.API.MathTools.BlockPos blockPos, ItemStack byItemStack)
        {
            base.OnBlockPlaced(world, blockPos, byItemStack);
            world.Logger.Debug("Proporticant block placed at " + blockPos);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            world.Logger.Debug("Proporticant right-clicked! Side: " + world.Side);

            if (world.Side == EnumAppSide.Client)
            {
                // Allow client to handle interaction - needed for inventory display
                return true;
            }

            // Check if block entity exists
            BlockEntityProporticant be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityProporticant;
            world.Logger.Debug("Block entity found: " + (be != null ? "YES" : "NO"));

            if (be != null)
            {
                world.Logger.Debug("Opening inventory...");
                // The block entity's OnPlayerRightClick decides the outcome, so whatever it
                // returns is what this interaction reports to the game.
                return be.OnPlayerRightClick(byPlayer, blockSel);
            }

            world.Logger.Debug("No block entity, using base interaction");
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }
    }
}
