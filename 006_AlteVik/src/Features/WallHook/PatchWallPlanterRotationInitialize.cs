using System;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace AlteVik.Features.WallHook;

// Patch to apply mesh rotation after block is initialized to fix wall planter rotation issue
[HarmonyPatch(typeof(BlockEntityPlantContainer), "Initialize")]
public static class PatchWallPlanterRotationInitialize
{
    /// <summary>
    /// Runs after the original Initialize, so the angle it set from saved data is corrected here.
    /// </summary>
    public static void Postfix(BlockEntityPlantContainer __instance, ICoreAPI api)
    {
        if (__instance.Block is not BlockWallPlanter wallPlanter) return;

        float targetAngle = wallPlanter.GetMeshAngleRad();
        // Skips the write and redraw when the angle already matches within a small tolerance.
        if (Math.Abs(__instance.MeshAngle - targetAngle) < 0.0001f) return;

        __instance.MeshAngle = targetAngle;
        // Only the client needs a mesh redraw; the server just resyncs.
        __instance.MarkDirty(redrawOnClient: api.Side == EnumAppSide.Client);
    }
}
