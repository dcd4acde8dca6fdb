// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent.Mechanics
{
    /// <summary>A mechanical power block; once placed its block entity's power behaviour joins the network of the block it connected to.</summary>
    public abstract class BlockMPBase : Block, IMechanicalPowerBlock
    {
        public abstract bool HasMechPowerConnectorAt(IWorldAccessor world, BlockPos pos, BlockFacing face, BlockMPBase forBlock);
        public abstract void DidConnectAt(IWorldAccessor world, BlockPos pos, BlockFacing face);

        public virtual void WasPlaced(IWorldAccessor world, BlockPos ownPos, BlockFacing connectedOnFacing)
        {
            if (connectedOnFacing == null) return;
            var own = world.BlockAccessor.GetBlockEntity(ownPos)?.GetBehavior<BEBehaviorMPBase>();
            var network = world.BlockAccessor.GetBlockEntity(ownPos.AddCopy(connectedOnFacing))?.GetBehavior<BEBehaviorMPBase>()?.Network;
            if (own != null && network != null) own.JoinNetwork(network);
        }
    }
}
