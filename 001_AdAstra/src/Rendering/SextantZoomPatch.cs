/*
 * A Harmony prefix on the client's ClientMain.Set3DProjection that scales the fov argument by
 * ZoomRatio before the projection is built. The sextant item writes ZoomRatio and CurrentZoomMin.
 * Clear resets both values to 1 and drops the stored API.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Client;

namespace AdAstra.Rendering;

public static class SextantZoomPatch
{
    private const string TargetTypeName = "Vintagestory.Client.NoObf.ClientMain";

    private static ICoreClientAPI capi;
    private static bool loggedPatch;
    private static bool loggedMissing;
    private static int patchFireCount;

    public static float ZoomRatio = 1f;
    public static float CurrentZoomMin = 1f;

    public static void TryPatch(ICoreClientAPI clientApi, Harmony harmony)
    {
        capi = clientApi;

        Type targetType = AccessTools.TypeByName(TargetTypeName);
        // The target is found by name and parameter types through reflection. If the type, method
        // or prefix is missing, zoom is skipped and the warning is logged at most once.
        MethodInfo original = AccessTools.Method(targetType, "Set3DProjection", new[] { typeof(float), typeof(float) });
        MethodInfo prefix = AccessTools.Method(typeof(SextantZoomPatch), "BeforeSet3DProjection");

        if (targetType == null || original == null || prefix == null)
        {
            if (!loggedMissing)
            {
                loggedMissing = true;
                clientApi.Logger.Warning("[AdAstra] Could not patch ClientMain.Set3DProjection; sextant zoom disabled.");
            }
            return;
        }

        harmony.Patch(original, new HarmonyMethod(prefix));

        if (!loggedPatch)
        {
            loggedPatch = true;
            clientApi.Logger.Notification("[AdAstra] Patched ClientMain.Set3DProjection for sextant zoom.");
        }
    }

    public static void Clear()
    {
        capi = null;
        ZoomRatio = 1f;
        CurrentZoomMin = 1f;
    }

    private static void BeforeSet3DProjection(float zfar, ref float fov)
    {
        // The first three calls are logged to show the prefix is firing; Clear does not reset this
        // counter.
        if (patchFireCount < 3)
        {
            patchFireCount++;
            capi?.Logger.Notification("[AdAstra] Set3DProjection fired: zfar={0} fov={1} ZoomRatio={2}", zfar, fov, ZoomRatio);
        }

        // A ratio of 1 or more leaves the fov unchanged; otherwise, for example, 0.5 turns a fov
        // of 70 into 35.
        if (ZoomRatio >= 1f)
        {
            return;
        }

        capi?.Logger.Notification("[AdAstra] Applying zoom: fov {0} -> {1}", fov, fov * ZoomRatio);
        fov *= ZoomRatio;
    }
}
