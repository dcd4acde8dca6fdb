/*
 * Stops the hotbar gear from drawing by patching HudHotbar.renderGear(float) with a Harmony
 * prefix, once per process and only when the HideHotbarGear setting is on at the time Init runs.
 */
using System.Reflection;
using HarmonyLib;
using TemporalCall.Config;
using Vintagestory.API.Client;
using Vintagestory.Client.NoObf;

namespace TemporalCall
{
    internal static class HotbarTemporalGearHider
    {
        private const string HarmonyId = "temporalcall.hidehotbargear";
        private static bool patched;

        public static void Init(ICoreClientAPI api)
        {
            if (patched) return;
            // Set before any check, so later calls do nothing even if this one returned early or
            // the patch threw.
            patched = true;

            try
            {
                // A config load failure is swallowed and the settings are read as they stand.
                TemporalCallConfig.LoadOrCreate(api);
            }
            catch
            {
            }

            if (!TemporalCallConfig.HideHotbarGear)
            {
                //skip gear...
                return;
            }

            try
            {
                var harmony = new Harmony(HarmonyId);

                //Target the method
                MethodInfo original = AccessTools.Method(
                    typeof(HudHotbar),
                    "renderGear",
                    new[] { typeof(float) }
                );

                if (original == null) return;

                //Skip the method
                var prefix = new HarmonyMethod(typeof(HotbarTemporalGearHider), nameof(RenderGearPrefix));

                harmony.Patch(original, prefix: prefix);
            }
            catch
            {
            }
        }

        // Returning False means "skip this method entirely" in harmony terms...
        private static bool RenderGearPrefix()
        {
            // Read on every call, so turning the setting off after patching lets renderGear draw
            // again.
            return !TemporalCallConfig.HideHotbarGear;
        }
    }
}
