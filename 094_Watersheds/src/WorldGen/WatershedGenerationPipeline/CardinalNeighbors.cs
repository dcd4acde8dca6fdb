/*
 * Groups the four compass neighbors of one chunk, any of which may be null when that neighbor is
 * absent, and reports how many of them are present.
 */
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline;

public readonly struct CardinalNeighbors<TCoord, TChunk>
    where TCoord : struct, IChunkCoordinate
    where TChunk : WatershedChunk
{
    public TChunk North { get; init; }
    public TChunk South { get; init; }
    public TChunk East { get; init; }
    public TChunk West { get; init; }
    
    public bool AllPresent => North != null && South != null && East != null && West != null;
    public bool AnyPresent => North != null || South != null || East != null || West != null;
    /// <summary>
    /// Adds one for each non-null side, so the result ranges from 0 to 4; for example, with only
    /// North and East set it gives 2.
    /// </summary>
    public int Count => (North != null ? 1 : 0) + (South != null ? 1 : 0) + 
                        (East != null ? 1 : 0) + (West != null ? 1 : 0);
}
