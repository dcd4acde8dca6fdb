// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A filler cell of a multi-block structure: Offset leads from the main block to this cell.</summary>
    public class BlockMultiblock : Block
    {
        public Vec3i Offset;
    }
}
