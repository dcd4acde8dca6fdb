using Vintagestory.API.MathTools;

namespace Watersheds.WorldGen.Water
{
    /// <summary>
    /// This class is used to store information about a stream water block when not generated yet.
    /// This information is used to make flowing water around stream paths based in their curvature, giving natural flowing
    /// </summary>
    public record StreamWaterBlockInfo(BlockPos LocalPositionInChunk, int ChunkY, Vec3d PushVector, float WidthFactor)
    {
    }
}
