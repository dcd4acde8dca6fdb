/*
 * Immutable value for one water-spreading step: the block position, the water level there, the
 * chunk Y index, and whether the step counts as rapids.
 */
using System.Collections.Concurrent;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Watersheds.WorldGen.WatershedChunks;
using WaterSpreadFlagsQueue = System.Collections.Concurrent.ConcurrentQueue<(uint flags, int chunkArrayIndex, bool isRapids)>;

namespace Watersheds.WorldGen.Water;

public readonly struct WaterSpreadPosition
{
    public WaterSpreadPosition(BlockPos position, int waterLevel, int chunkY)
    {
        Position = position;
        WaterLevel = waterLevel;
        ChunkY = chunkY;
        // This constructor always leaves rapids false; the properties are init-only, so only an
        // object initializer or a with expression can produce a copy marked as rapids.
        IsRapids = false;
    }

    public BlockPos Position { get; init; }
    public int WaterLevel { get; init; }
    public int ChunkY { get; init; }
    public bool IsRapids { get; init; }
}
