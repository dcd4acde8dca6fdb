/*
 * Spreads generated stream water sideways through the fluid layer during world generation,
 * including across chunk borders. SpreadSurfaceWaterInChunk finds full surface water in a chunk
 * and spreads it through a stack, one level lower per step. Any step that leaves the chunk is
 * queued in a shared concurrent map under the target chunk column. When that chunk is generated,
 * ProcessPendingSpreads takes its queued entries, places them and spreads from them the same way,
 * which can queue further entries for its own neighbours. Both paths write water only through
 * TryPlaceWaterAt.
 */
using System.Collections.Concurrent;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Watersheds.WorldGen.Water;

public class CrossChunkWaterSpreadingSystem
{
    /// <summary>
    /// Queued spreads for each target chunk column (x, z). Generation threads fill it, and
    /// ProcessPendingSpreads drains each chunk's entry once. Duplicate positions are kept and
    /// resolved when they are processed.
    /// </summary>
    private readonly ConcurrentDictionary<Vec2i, List<WaterSpreadPosition>> pendingCrossChunkSpreads;
    /// <summary>
    /// Used only to resolve water block codes into blocks in TryPlaceWaterAt.
    /// </summary>
    private readonly ICoreServerAPI api;

    public CrossChunkWaterSpreadingSystem(ICoreServerAPI api)
    {
        pendingCrossChunkSpreads = new ConcurrentDictionary<Vec2i, List<WaterSpreadPosition>>();
        this.api = api;
    }

    /// <summary>
    /// Queues one position for a chunk that may not be generated yet, without placing anything. The
    /// entry waits until ProcessPendingSpreads is called with the same chunk coordinates.
    /// </summary>
    public void AddPendingSpread(int targetChunkX, int targetChunkZ, WaterSpreadPosition spreadPosition)
    {
        Vec2i chunkKey = new Vec2i(targetChunkX, targetChunkZ);
        // A new key starts with a one-element list. An existing list is copied together with the
        // new entry, so a list that has been stored is never changed by other generation threads.
        pendingCrossChunkSpreads.AddOrUpdate(chunkKey, [spreadPosition], (key, list) =>
        {
            return new List<WaterSpreadPosition>(list) { spreadPosition };
        });
    }

    public void ProcessPendingSpreads(int chunkX, int chunkZ, IWorldGenBlockAccessor blockAccessor)
    {
        Vec2i chunkKey = new Vec2i(chunkX, chunkZ);
        // TryRemove takes the whole list atomically. Entries queued after this point, including
        // any that this run queues for neighbouring chunks, go into a new list for a later call. A
        // chunk with nothing queued returns at once.
        if (!pendingCrossChunkSpreads.TryRemove(chunkKey, out List<WaterSpreadPosition>? pendingPositions)) return;

        // First pass: place source blocks
        Stack<WaterSpreadPosition> spreadStack = [];
        // Shared with TrySpreadToNeighbors for the rest of this call, so each position is normally
        // handled only once.
        HashSet<BlockPos> processedPositions = [];

        foreach (WaterSpreadPosition spreadPos in pendingPositions)
        {
            // A processed position is taken again only to raise water that an earlier, lower entry
            // placed there.
            if (processedPositions.Contains(spreadPos.Position) &&
                !(blockAccessor.GetBlock(spreadPos.Position, BlockLayersAccess.Fluid) is Block existingFluid &&
                  existingFluid.IsLiquid() && existingFluid.LiquidLevel < spreadPos.WaterLevel))
                continue;

            processedPositions.Add(spreadPos.Position.Copy());
            // A pending entry's position on the chunk edge decides which way the placed water
            // flows.
            string flowDirection = DetermineFlowDirection(spreadPos.Position, chunkX, chunkZ);
            // Only entries that actually received water become spread sources, so a failed
            // placement ends that branch.
            if (TryPlaceWaterAt(
                    spreadPos.Position,
                    spreadPos.WaterLevel,
                    flowDirection,
                    spreadPos.IsRapids,
                    blockAccessor))
                spreadStack.Push(spreadPos);
        }

        // Second pass: spread to neighbors via stack
        while (spreadStack.Count > 0)
        {
            // Popping gives depth-first order. A long path can reach a cell before a shorter one
            // does, which is why a processed cell may later be raised.
            WaterSpreadPosition sourcePos = spreadStack.Pop();
            TrySpreadToNeighbors(sourcePos, spreadStack, processedPositions, blockAccessor, chunkX, chunkZ);
        }
    }

    /// <summary>
    /// Picks the flow code from the chunk edge a position lies on. For example, if pos.X equals
    /// chunkX * ChunkSize, the local X is 0 and the result is "e". X edges are tested before Z
    /// edges, so the corner at local (0, 0) also gives "e". Any interior position gives "still".
    /// </summary>
    private static string DetermineFlowDirection(BlockPos pos, int chunkX, int chunkZ)
    {
        int localX = pos.X - chunkX * GlobalConstants.ChunkSize;
        int localZ = pos.Z - chunkZ * GlobalConstants.ChunkSize;

        if (localX == 0) return "e";
        if (localX == GlobalConstants.ChunkSize - 1) return "w";
        if (localZ == 0) return "s";
        if (localZ == GlobalConstants.ChunkSize - 1) return "n";

        return "still";
    }

    private void TrySpreadToNeighbors(WaterSpreadPosition source, Stack<WaterSpreadPosition> spreadStack,
        HashSet<BlockPos> processedPositions, IWorldGenBlockAccessor blockAccessor, int currentChunkX,
        int currentChunkZ)
    {
        // Each step lowers the level by one. A level 7 source therefore reaches at most 6 blocks
        // away, and a level 1 source does not spread at all.
        int nextLevel = source.WaterLevel - 1;
        if (nextLevel < 1) return;

        // The neighbour order matches flowDirections below: Z-1 is "n", X+1 is "e", Z+1 is "s" and
        // X-1 is "w".
        BlockPos[] neighbors =
        [
            new BlockPos(source.Position.X, source.Position.Y, source.Position.Z - 1),
            new BlockPos(source.Position.X + 1, source.Position.Y, source.Position.Z),
            new BlockPos(source.Position.X, source.Position.Y, source.Position.Z + 1),
            new BlockPos(source.Position.X - 1, source.Position.Y, source.Position.Z)
        ];

        string[] flowDirections = ["n", "e", "s", "w"];

        for (int i = 0; i < 4; i++)
        {
            BlockPos neighborPos = neighbors[i];

            // A processed position is taken again only to raise water that a longer path left lower.
            if (processedPositions.Contains(neighborPos) &&
                !(blockAccessor.GetBlock(neighborPos, BlockLayersAccess.Fluid) is Block existingFluid &&
                  existingFluid.IsLiquid() && existingFluid.LiquidLevel < nextLevel))
                continue;

            string flowDirection = flowDirections[i];
            // An arithmetic shift right by 5 divides by 32 and rounds down, so negative
            // coordinates fall into the chunk below zero instead of rounding toward zero.
            int neighborChunkX = neighborPos.X >> 5;
            int neighborChunkZ = neighborPos.Z >> 5;

            // Positions outside the current chunk are neither placed nor marked processed here.
            // They wait in the pending map until that chunk is processed.
            if (neighborChunkX != currentChunkX || neighborChunkZ != currentChunkZ)
            {
                // Cross-chunk: schedule for later generation
                int neighborChunkY = neighborPos.Y >> 5;
                WaterSpreadPosition crossChunkSpread = new WaterSpreadPosition(
                    neighborPos.Copy(),
                    nextLevel,
                    neighborChunkY
                )
                {
                    IsRapids = source.IsRapids
                };
                // The queued entry carries the lowered level and the rapids flag, so spreading
                // resumes in the other chunk from this point.
                AddPendingSpread(neighborChunkX, neighborChunkZ, crossChunkSpread);
            }
            else
            {
                // Same chunk: place immediately
                processedPositions.Add(neighborPos.Copy());
                // The position was already marked processed even if this placement fails, so a
                // cell that rejected water is not tried again from another side.
                if (TryPlaceWaterAt(neighborPos, nextLevel, flowDirection, source.IsRapids, blockAccessor))
                {
                    int neighborChunkY = neighborPos.Y >> 5;
                    spreadStack.Push(new WaterSpreadPosition(neighborPos.Copy(), nextLevel, neighborChunkY)
                    {
                        IsRapids = source.IsRapids
                    });
                }
            }
        }
    }

    /// <summary>
    /// Writes water into the fluid layer only where the solid layer is air. Existing water is
    /// replaced only by a higher level, and an empty cell is filled only on top of full water. For
    /// example, level 5 over existing level 3 is placed, but level 3 over existing level 5 is
    /// refused.
    /// </summary>
    private bool TryPlaceWaterAt(BlockPos targetPos, int waterLevel, string flowDirection, bool isRapids,
        IWorldGenBlockAccessor blockAccessor)
    {
        Block? blockBeingReplaced = blockAccessor.GetBlock(targetPos);

        // A null block counts as not air, so nothing is placed.
        if (blockBeingReplaced == null || blockBeingReplaced.BlockMaterial != EnumBlockMaterial.Air) return false;

        // Check if water already exists at this level
        Block? existingWater = blockAccessor.GetBlock(targetPos, BlockLayersAccess.Fluid);
        if (existingWater != null && existingWater.IsLiquid())
        {
            if (existingWater.LiquidLevel >= waterLevel) return false;
        }
        // Only place above water if there's full water below
        else if (!HasFullWaterBelow(targetPos, blockAccessor))
            return false;

        string waterType = isRapids ? "rapidwater" : "water";
        // Builds codes such as "water-n-6" or "rapidwater-still-7". If no block has that code,
        // nothing is placed and false is returned.
        AssetLocation blockCode = new AssetLocation($"{waterType}-{flowDirection}-{waterLevel}");
        Block? waterBlock = api.World.GetBlock(blockCode);

        if (waterBlock != null)
        {
            blockAccessor.SetBlock(waterBlock.BlockId, targetPos, BlockLayersAccess.Fluid);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true only when the fluid-layer block directly below is water or rapidwater at level
    /// 7. Any other liquid, or a lower level, gives false.
    /// </summary>
    private static bool HasFullWaterBelow(BlockPos targetPos, IWorldGenBlockAccessor blockAccessor)
    {
        BlockPos belowPos = new BlockPos(targetPos.X, targetPos.Y - 1, targetPos.Z);
        Block? belowBlock = blockAccessor.GetBlock(belowPos, BlockLayersAccess.Fluid);
        if (belowBlock != null &&
            belowBlock.IsLiquid() &&
            (belowBlock.Code.Path.StartsWith("water") || belowBlock.Code.Path.StartsWith("rapidwater")))
            return belowBlock.LiquidLevel == 7;
        return false;
    }

    /// <summary>
    /// Seeds spreading from the full surface water found in each given column. The seeds are not
    /// placed again; they are only marked processed and pushed at level 7. They then spread as in
    /// ProcessPendingSpreads, and steps that leave the chunk are queued for the neighbour.
    /// </summary>
    public void SpreadSurfaceWaterInChunk(
        int chunkX,
        int chunkZ,
        IEnumerable<BlockPos> streamSurfacePositions,
        IWorldGenBlockAccessor blockAccessor)
    {
        Stack<WaterSpreadPosition> spreadStack = [];
        HashSet<BlockPos> processedPositions = [];

        foreach (BlockPos alphaPos in streamSurfacePositions)
        {
            BlockPos? sourcePos = FindTopmostLevel7Water(alphaPos.X, alphaPos.Z, blockAccessor);

            // Skips a column that has no surface water, and one whose topmost water another column
            // already seeded.
            if (sourcePos == null || processedPositions.Contains(sourcePos)) continue;

            processedPositions.Add(sourcePos.Copy());
            spreadStack.Push(new WaterSpreadPosition(sourcePos.Copy(), 7, sourcePos.Y >> 5));
        }

        while (spreadStack.Count > 0)
        {
            WaterSpreadPosition sourcePos = spreadStack.Pop();
            TrySpreadToNeighbors(sourcePos, spreadStack, processedPositions, blockAccessor, chunkX, chunkZ);
        }
    }

    /// <summary>
    /// Scans downward from SeaLevel + 50 to SeaLevel - 30 inclusive, which is 81 heights. It
    /// returns the first level 7 water or rapidwater block with no liquid above it and with air or
    /// null in the solid layer above. Because the scan runs top-down, the highest match wins.
    /// </summary>
    private static BlockPos? FindTopmostLevel7Water(int worldX, int worldZ, IWorldGenBlockAccessor blockAccessor)
    {
        int maxScanHeight = WatershedsMod.SeaLevel + 50;
        int minScanHeight = WatershedsMod.SeaLevel - 30;

        for (int y = maxScanHeight; y >= minScanHeight; y--)
        {
            BlockPos scanPos = new BlockPos(worldX, y, worldZ);
            Block? block = blockAccessor.GetBlock(scanPos, BlockLayersAccess.Fluid);
            if (block == null ||
                !block.IsLiquid() ||
                !block.Code.Path.StartsWith("water") && !block.Code.Path.StartsWith("rapidwater"))
                continue;

            // Lower levels are skipped and the scan continues downward.
            if (block.LiquidLevel != 7) continue;

            // Check if this is surface water (air above)
            BlockPos abovePos = new BlockPos(worldX, y + 1, worldZ);
            Block? aboveBlock = blockAccessor.GetBlock(abovePos, BlockLayersAccess.Fluid);
            Block? airBlock = blockAccessor.GetBlock(abovePos);

            // Both layers above are checked. The fluid layer must hold no liquid, and the solid
            // layer must be air or null, so water capped by a solid block does not count.
            if ((aboveBlock == null ||
                    !aboveBlock.IsLiquid()) &&
                (airBlock == null ||
                    airBlock.BlockMaterial == EnumBlockMaterial.Air))
                return scanPos;
        }

        return null;
    }

    /// <summary>
    /// Drops every queued spread, so chunks generated afterwards receive none of them.
    /// </summary>
    public void Clear()
    {
        pendingCrossChunkSpreads.Clear();
    }
}
