using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Watersheds.Patches;

/// <summary>Sea and underwater creatures may not spawn in stream water; freshwater fish may.</summary>
public static class PreventNonFishStreamSpawnPatch
{
    public static bool OnTrySpawnEntity(IBlockAccessor blockAccessor, ref EntityProperties properties, Vec3d spawnPosition, long herdId)
    {
        if (properties == null || spawnPosition == null || !StreamWaterSpawnHelper.ShouldPreventStreamSpawn(properties)) return true;
        return !StreamWaterSpawnHelper.IsStreamWaterBlock(blockAccessor, spawnPosition.AsBlockPos);
    }
}
