/*
 * Classifies chunk types: DRAIN and RIVER_DRAIN both count as drains, but only plain DRAIN counts
 * as blocking.
 */
namespace Watersheds.WorldGen.WatershedChunks;

public static class ChunkTypeExtensions
{
    public static bool IsDrainType(this ChunkType type)
    {
        return type == ChunkType.DRAIN || type == ChunkType.RIVER_DRAIN;
    }

    public static bool IsBlockingType(this ChunkType type)
    {
        return type == ChunkType.DRAIN;
    }
}
