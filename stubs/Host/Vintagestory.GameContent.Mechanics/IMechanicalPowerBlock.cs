// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent.Mechanics
{
    /// <summary>A block that takes part in mechanical power: it says where it has connectors and hears when something connects.</summary>
    public interface IMechanicalPowerBlock
    {
        bool HasMechPowerConnectorAt(IWorldAccessor world, BlockPos pos, BlockFacing face, BlockMPBase forBlock);
        void DidConnectAt(IWorldAccessor world, BlockPos pos, BlockFacing face);
    }
}
