// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A block or block entity that gives heat to its neighbours (e.g. a pot or a pie above it).</summary>
    public interface IHeatSource
    {
        float GetHeatStrength(IWorldAccessor world, BlockPos heatSourcePos, BlockPos heatReceiverPos);
    }
}
