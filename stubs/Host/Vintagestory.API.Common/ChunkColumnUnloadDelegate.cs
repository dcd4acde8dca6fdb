// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public delegate void ChunkColumnUnloadDelegate(Vec3i chunkCoord);
}
