/*
 * Stops GearRenderer.OnRenderFrame(float, EnumRenderStage) from running by patching it with a
 * Harmony prefix, once per process and only when the HideMachineGearRenderer setting is on at the
 * time Init runs.
 */
using System.Reflection;
using HarmonyLib;
using TemporalCall.Config;
using Vintagestory.API.Client;
using Vintagestory.GameContent;

namespace TemporalCall
{
    internal static class MachineGearRendererHider
    {
        private const string HarmonyId = "temporalcall.hidegearrenderer";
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

            if (!TemporalCallConfig.HideMachineGearRenderer)
            {
                return;
            }

            try
            {
                var harmony = new Harmony(HarmonyId);

                //Target the outer class method
                MethodInfo original = AccessTools.Method(
                    typeof(GearRenderer),
                    "OnRenderFrame",
                    new[] { typeof(float), typeof(EnumRenderStage) }
                );

                // A method that cannot be found leaves the renderer unpatched, and the flag still
                // blocks retries.
                if (original == null) return;

                //Skip the method
                var prefix = new HarmonyMethod(typeof(MachineGearRendererHider), nameof(OnRenderFramePrefix));

                harmony.Patch(original, prefix: prefix);
            }
            catch
            {
            }
        }

        // Returning false skips the original render.
        private static bool OnRenderFramePrefix()
        {
            // Read on every frame, so turning the setting off after patching lets the renderer
            // draw again.
            return !TemporalCallConfig.HideMachineGearRenderer;
        }
    }
}
