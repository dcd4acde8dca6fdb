/*
 * Hooks SystemRenderSunMoon.OnRenderFrame3D with a Harmony prefix and postfix, so the mod system
 * can draw its explicit celestial objects in two layers: one just before the sun/moon pass and one
 * just after. Both hooks pass the frame delta and the renderer instance to AdAstraModSystem along
 * with a phase value. They do nothing once Clear has dropped the stored API and mod system.
 * TryPatch returns whether the hooks were installed.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Client;

namespace AdAstra.Rendering;

public static class SunMoonRenderPatch
{
    private const string TargetTypeName = "Vintagestory.Client.NoObf.SystemRenderSunMoon";

    private static ICoreClientAPI capi;
    private static AdAstraModSystem modSystem;
    private static bool loggedPrePatchSuccess;
    private static bool loggedPostPatchSuccess;
    private static bool loggedPatchMissingTarget;
    private static Type targetType;

    public static bool TryPatch(ICoreClientAPI clientApi, AdAstraModSystem system, Harmony harmony)
    {
        capi = clientApi;
        modSystem = system;
        targetType = AccessTools.TypeByName(TargetTypeName);

        MethodInfo original = AccessTools.Method(targetType, "OnRenderFrame3D");
        MethodInfo prefix = AccessTools.Method(typeof(SunMoonRenderPatch), "BeforeRenderFrame3D");
        MethodInfo postfix = AccessTools.Method(typeof(SunMoonRenderPatch), "AfterRenderFrame3D");

        // Any missing piece stops the patch. Clear does not reset the warning flag, so the warning
        // is logged at most once.
        if (targetType == null || original == null || prefix == null || postfix == null)
        {
            if (!loggedPatchMissingTarget)
            {
                loggedPatchMissingTarget = true;
                clientApi.Logger.Warning("[AdAstra] Could not find SystemRenderSunMoon.OnRenderFrame3D; explicit celestial objects will use fallback paths only.");
            }
            return false;
        }

        harmony.Patch(original, new HarmonyMethod(prefix), new HarmonyMethod(postfix));
        clientApi.Logger.Notification("[AdAstra] Patched SystemRenderSunMoon.OnRenderFrame3D for layered explicit celestial objects.");
        return true;
    }

    public static void Clear()
    {
        capi = null;
        modSystem = null;
        // The success flags are reset so the next patch session logs its first pre- and
        // post-render again.
        loggedPrePatchSuccess = false;
        loggedPostPatchSuccess = false;
    }

    /// <summary>
    /// Harmony supplies __instance as the renderer object and dt from the original method's
    /// parameter of the same name.
    /// </summary>
    private static void BeforeRenderFrame3D(float dt, object __instance)
    {
        if (capi == null || modSystem == null)
        {
            return;
        }

        modSystem.RenderExplicitCelestialObjectsInSunMoonPass(dt, __instance, CelestialRenderPhase.BeforeSunMoon);

        if (!loggedPrePatchSuccess)
        {
            loggedPrePatchSuccess = true;
            capi.Logger.Notification("[AdAstra] Rendering stellar and planetary explicit celestial objects before the sun/moon pass.");
        }
    }

    private static void AfterRenderFrame3D(float dt, object __instance)
    {
        if (capi == null || modSystem == null)
        {
            return;
        }

        modSystem.RenderExplicitCelestialObjectsInSunMoonPass(dt, __instance, CelestialRenderPhase.AfterSunMoon);

        if (!loggedPostPatchSuccess)
        {
            loggedPostPatchSuccess = true;
            capi.Logger.Notification("[AdAstra] Rendering near explicit celestial objects after the sun/moon pass.");
        }
    }
}
