using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Watersheds.Config;

namespace Watersheds.Groundwater;

/// <summary>
/// Sits on porous blocks (soil, gravel, porous rock). When such a block is broken inside the
/// groundwater zone of its column, a wall beside it that is connected to enough porous blocks
/// starts seeping water into the hole.
/// </summary>
public class BlockBehaviorGroundwaterDetector : BlockBehavior
{
    public BlockBehaviorGroundwaterDetector(Block block) : base(block) { }

    public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier, ref EnumHandling handling)
    {
        if (world.Api is not ICoreServerAPI sapi || WatershedsConfigAccess.InstanceOrNull == null || !WatershedsConfigAccess.GROUNDWATER_ENABLED) return;
        if (!IsInGroundwaterZone(sapi, pos)) return;

        foreach (BlockFacing face in BlockFacing.HORIZONTALS)
        {
            BlockPos wallPos = pos.AddCopy(face);
            if (!IsPorous(world.BlockAccessor.GetBlock(wallPos))) continue;
            if (world.BlockAccessor.GetBlockEntity(wallPos) != null) continue;
            if (CountConnectedPorous(world.BlockAccessor, wallPos, WatershedsConfigAccess.GROUNDWATER_CONNECTIVITY_RADIUS, WatershedsConfigAccess.GROUNDWATER_CONNECTIVITY_THRESHOLD) < WatershedsConfigAccess.GROUNDWATER_CONNECTIVITY_THRESHOLD) continue;

            world.BlockAccessor.SpawnBlockEntity("BlockEntityGroundwater", wallPos);
            if (world.BlockAccessor.GetBlockEntity(wallPos) is BlockEntityGroundwater groundwater)
            {
                groundwater.TargetWaterPos = pos.Copy();
                return;
            }
        }
    }

    /// <summary>Reads the column's groundwater data from the chunk's mod data.</summary>
    public static bool IsInGroundwaterZone(ICoreServerAPI sapi, BlockPos pos)
    {
        IServerChunk chunk = sapi.WorldManager.GetChunk(pos.X / 32, 0, pos.Z / 32);
        byte[] bytes = chunk?.GetModdata("watershedGroundwater");
        if (bytes == null) return false;
        GroundwaterColumnData data = SerializerUtil.Deserialize<GroundwaterColumnData>(bytes);
        return data.IsInZone(pos.X % 32, pos.Z % 32, pos.Y);
    }

    public static bool IsPorous(Block block)
    {
        if (block?.Code == null) return false;
        foreach (var behavior in block.BlockBehaviors)
        {
            if (behavior is BlockBehaviorGroundwaterDetector) return true;
        }
        return false;
    }

    /// <summary>Counts porous blocks reachable on the same level within a taxicab radius, stopping at the threshold.</summary>
    public static int CountConnectedPorous(IBlockAccessor blockAccessor, BlockPos start, int radius, int threshold)
    {
        var visited = new HashSet<(int, int)> { (start.X, start.Z) };
        var queue = new Queue<BlockPos>();
        queue.Enqueue(start);
        int count = 0;
        while (queue.Count > 0 && count < threshold)
        {
            BlockPos p = queue.Dequeue();
            count++;
            foreach (BlockFacing face in BlockFacing.HORIZONTALS)
            {
                BlockPos n = p.AddCopy(face);
                if (Math.Abs(n.X - start.X) + Math.Abs(n.Z - start.Z) > radius || !visited.Add((n.X, n.Z))) continue;
                if (IsPorous(blockAccessor.GetBlock(n))) queue.Enqueue(n);
            }
        }
        return count;
    }
}
