// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>Rock that caves in when nothing holds it: air below and no solid block above or beside it.</summary>
    public class BlockBehaviorUnstableRock : BlockBehavior
    {
        public BlockBehaviorUnstableRock(Block block) : base(block) { }

        /// <summary>Collapses the rock at pos into a falling block when it is unsupported; true when it did.</summary>
        public bool CheckCollapsible(IWorldAccessor world, BlockPos pos)
        {
            var ba = world.BlockAccessor;
            if (ba.GetBlockId(pos.DownCopy()) != 0) return false;
            foreach (var face in BlockFacing.ALLFACES)
                if (face != BlockFacing.DOWN && ba.GetBlockId(pos.AddCopy(face)) != 0) return false;
            world.SpawnEntity(new EntityBlockFalling(ba.GetBlock(pos), ba.GetBlockEntity(pos), pos, null, 1, true, 1));
            return true;
        }
    }
}
