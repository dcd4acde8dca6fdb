// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>Makes a block a door.</summary>
    public class BlockBehaviorDoor : BlockBehavior
    {
        public BlockBehaviorDoor(Block block) : base(block) { }

        /// <summary>Places the door's other cells; the stand-in's doors are one cell, so there are none.</summary>
        public void placeMultiblockParts(IWorldAccessor world, BlockPos pos) { }
    }
}
