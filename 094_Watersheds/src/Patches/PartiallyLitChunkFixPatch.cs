using Vintagestory.API.Server;

namespace Watersheds.Patches;

/// <summary>
/// Generated chunk columns whose terrain this mod reshapes can be left partly lit; each newly
/// generated column is relit once it loads.
/// </summary>
public static class PartiallyLitChunkFixPatch
{
    private static ICoreServerAPI sapi;

    public static void Initialize(ICoreServerAPI api)
    {
        Dispose();
        sapi = api;
        api.Event.ChunkColumnLoaded += OnChunkColumnLoaded;
    }

    private static void OnChunkColumnLoaded(Vintagestory.API.MathTools.Vec2i chunkCoord, Vintagestory.API.Common.IWorldChunk[] chunks)
    {
        if (sapi == null || chunks == null || chunks.Length == 0) return;
        int size = sapi.WorldManager.ChunkSize;
        sapi.WorldManager.FullRelight(
            new Vintagestory.API.MathTools.BlockPos(chunkCoord.X * size, 0, chunkCoord.Y * size),
            new Vintagestory.API.MathTools.BlockPos(chunkCoord.X * size + size - 1, sapi.WorldManager.MapSizeY - 1, chunkCoord.Y * size + size - 1));
    }

    public static void Dispose()
    {
        if (sapi != null) sapi.Event.ChunkColumnLoaded -= OnChunkColumnLoaded;
        sapi = null;
    }
}
