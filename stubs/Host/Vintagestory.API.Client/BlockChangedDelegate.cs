// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    public delegate void BlockChangedDelegate(BlockPos pos, Block oldBlock);
}
