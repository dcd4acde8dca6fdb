/*
 * Lets freshwater fish spawn on stream water that the game's own spawn check rejected. The postfix
 * only turns a false result into true, never the reverse. It does so only when the config is
 * loaded, stream fish spawning is enabled, the runtime multiplier is above 0 and
 * StreamWaterSpawnHelper accepts the block.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Watersheds.Config;

namespace Watersheds.Patches;

[HarmonyPatch(typeof(Block), nameof(Block.CanCreatureSpawnOn))]
public static class BlockCanCreatureSpawnOnPatch
{
    public static void Postfix(Block __instance, IBlockAccessor blockAccessor, BlockPos pos, EntityProperties type, BaseSpawnConditions sc, ref bool __result)
    {
        if (__result)
        {
            return;
        }

        if (!IsFishEntity(type))
        {
            return;
        }

        if (WatershedsConfigAccess.InstanceOrNull == null)
        {
            return;
        }

        if (!WatershedsConfigAccess.STREAM_FISH_SPAWN_ENABLED)
        {
            return;
        }

        if (WatershedsConfigAccess.STREAM_FISH_RUNTIME_SPAWN_MULTIPLIER <= 0)
        {
            return;
        }

        if (!IsStreamWaterBlock(blockAccessor, pos))
        {
            return;
        }

        __result = true;
    }

    static bool IsFishEntity(EntityProperties type)
    {
        // Any entity whose code path starts with this prefix counts as a freshwater fish.
        return type.Code.Path.StartsWith("fish-freshwater-");
    }

    static bool IsStreamWaterBlock(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return StreamWaterSpawnHelper.IsStreamWaterBlock(blockAccessor, pos);
    }
}
