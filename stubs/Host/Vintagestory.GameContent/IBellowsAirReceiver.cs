// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A block entity that a bellows blows air into.</summary>
    public interface IBellowsAirReceiver
    {
        void BlowAirInto(IWorldAccessor world, BlockPos pos, float amount, BlockFacing direction);
    }
}
