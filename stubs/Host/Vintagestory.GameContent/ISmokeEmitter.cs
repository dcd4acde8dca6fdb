// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A block that tells whether it gives off smoke at a position.</summary>
    public interface ISmokeEmitter
    {
        bool EmitsSmoke(BlockPos pos);
    }
}
