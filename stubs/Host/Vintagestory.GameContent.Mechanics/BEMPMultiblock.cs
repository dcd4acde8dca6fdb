// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent.Mechanics
{
    /// <summary>The block entity of a filler cell of a mechanical multiblock: where its main block is.</summary>
    public class BEMPMultiblock : BlockEntity
    {
        public BlockPos Principal { get; set; }
    }
}
