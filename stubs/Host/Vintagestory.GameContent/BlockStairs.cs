// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>Stairs: placing one picks its "updown" variant from the face and hit height (the underside or a side's upper half gives "down", upside down)
    /// and its "horizontalorientation" from the direction the player looks.</summary>
    public class BlockStairs : Block
    {
        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            if (!CanPlaceBlock(world, byPlayer, blockSel, ref failureCode)) return false;
            bool down = blockSel.Face == BlockFacing.DOWN || blockSel.Face?.IsHorizontal == true && blockSel.HitPosition?.Y > 0.5;
            var facing = SuggestedHVOrientation(byPlayer, blockSel)[0];
            var block = world.GetBlock(CodeWithVariants(new[] { "updown", "horizontalorientation" }, new[] { down ? "down" : "up", facing.Code }));
            if (block == null) { failureCode = "nosuchvariant"; return false; }
            return block.DoPlaceBlock(world, byPlayer, blockSel, itemstack);
        }
    }
}
