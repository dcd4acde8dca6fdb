// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>One beam held by a block: its ends relative to the block's position and the block it is made of.</summary>
    public class PlacedBeam
    {
        public Vec3d Start;
        public Vec3d End;
        public int BlockId;
    }
}
