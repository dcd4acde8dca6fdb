/*
 * Places the block as the variant whose facing matches the horizontal direction suggested from the
 * player's position and aim, and falls back to default placement when that variant can't be
 * resolved.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace IndustrialStory
{
    public class ApparatusCondenser : Block
    {
        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            BlockFacing facing = Block.SuggestedHVOrientation(byPlayer, blockSel)[0];
            Block block = world.BlockAccessor.GetBlock(CodeWithVariant("facing", facing.Code));
            
            // A null result or id 0 means no facing variant resolved, so the base placement
            // handles it instead.
            if (block != null && block.Id != 0) 
            {
                world.BlockAccessor.SetBlock(block.Id, blockSel.Position);
                return true;
            }

            return base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);
        }
    }
}
