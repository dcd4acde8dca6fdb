using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace SyreraBehaviors.Patches;

/// <summary>
/// Server-only: once every IntervalGameHours an active rift ward samples 50
/// random columns within 64 blocks. A devgrowth plant found on top of a
/// column is cleared back to air; devastated soil with free space above is
/// turned back into normal soil. Per-instance clock kept on the ward via a
/// ConditionalWeakTable.
/// </summary>
[HarmonyPatch(typeof(BlockEntityRiftWard))]
public static class Patch_BlockEntityRiftWard
{
    /// <summary>
    /// 0.02 game hours between runs; the check compares calendar time, so how often it runs depends
    /// on the game's time speed, not on tick rate.
    /// </summary>
    private const double IntervalGameHours = 0.02;
    private const int    ScanRadius        = 64;   // blocks horizontal around spire
    private const int AttemptsPerInterval = 50;

    private class WardState { public double LastRunHours; }
    /// <summary>
    /// A weak table keeps a separate run clock for each ward without holding the ward alive after
    /// it is unloaded.
    /// </summary>
    private static readonly ConditionalWeakTable<BlockEntityRiftWard, WardState> wardStates = new();

    // === AfterOnServerTick ===
    // No-op on client or when the ward is off; otherwise samples
    // 50 random columns within 64 blocks each interval.
    [HarmonyPostfix]
    [HarmonyPatch("OnServerTick")]
    public static void After_OnServerTick(BlockEntityRiftWard __instance, float dt)
    {
        if (!__instance.On) return;

        if (__instance.Api?.Side != EnumAppSide.Server) return;
        var world   = __instance.Api.World;
        var accessor  = world.BlockAccessor;
        var rand    = world.Rand;
        var state     = wardStates.GetOrCreateValue(__instance);
        var now       = world.Calendar.TotalHours;
        // LastRunHours starts at 0, so a ward's first tick after load always runs a scan.
        if (now - state.LastRunHours < IntervalGameHours) return;
        state.LastRunHours = now;
        var center = __instance.Pos.ToVec3d().Add(0.5, 0.5, 0.5);
        for (int attempt = 0; attempt < AttemptsPerInterval; attempt++)
        {
            double angle = rand.NextDouble() * GameMath.TWOPI;
            // The square root spreads samples evenly over the disc's area; without it, columns
            // would cluster near the ward.
            double dist = Math.Sqrt(rand.NextDouble()) * ScanRadius;
            int x = (int)(center.X + Math.Cos(angle) * dist);
            int z = (int)(center.Z + Math.Sin(angle) * dist);
            // Start 64 blocks above the ward
            int y = (int)(center.Y + ScanRadius);
            BlockPos pos = new BlockPos(x, y, z);
            BlockPos devastated = null;
            BlockPos growth     = null;
            // Goes down at most 128 blocks from 64 above the ward, so only surfaces within 64
            // blocks above or below the ward are reached.
            for (int i = 0; i < 128; i++)
            {
                if (!accessor.IsValidPos(pos)) break;
                Block here = accessor.GetBlock(pos);
                if (here == null || here.Id == 0) { pos.Y--; continue; }
                string p = here.Code?.Path ?? "";
                if (p.StartsWith("devgrowth-"))   { growth     = pos.Copy(); break; }
                if (p.Contains("devastatedsoil")) { devastated = pos.Copy(); break; }
                // Only the first non-air block counts; a column topped by anything else, such as
                // leaves or stone, is left untouched.
                break; // surface is neither soil nor growth, skip column
            }
            if (growth != null)
            {
                // Growth plant: clear it back to air.
                accessor.SetBlock(0, growth);
                accessor.MarkBlockDirty(growth);
            }
            else if (devastated != null)
            {
                var above = devastated.UpCopy(1);
                var aboveBlk = accessor.GetBlock(above);
                // Soil is restored only when the block above is air or highly replaceable, so a
                // block sitting on the soil is never buried under normal soil.
                if (aboveBlk == null || aboveBlk.Id == 0 || aboveBlk.Replaceable > 6000)
                {
                    // If this block code does not resolve, the devastated soil is silently left as
                    // it is.
                    var grassBlock = world.GetBlock(new AssetLocation("game:soil-low-normal"));
                    if (grassBlock != null) { accessor.SetBlock(grassBlock.BlockId, devastated); accessor.MarkBlockDirty(devastated); }
                }
            }
        }
    }
}
