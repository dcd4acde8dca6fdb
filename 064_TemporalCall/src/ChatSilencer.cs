/*
 * Hides the temporal storm chat notices by setting the stability system's stormDayNotify to -1
 * just before each storm tick, using a Harmony prefix. The mod system loads the config on both
 * sides. It creates a Harmony instance only on an enabled client, and on dispose it unpatches
 * under that instance's id.
 */
using Vintagestory.API.Common;
using TemporalCall.Config;
using HarmonyLib;
using Vintagestory.GameContent;

namespace TemporalCall
{
    public class TemporalCallChatSilencer : ModSystem
    {
        private Harmony? harmony;

        public override void Start(ICoreAPI api)
        {
            TemporalCallConfig.LoadOrCreate(api);

            if (api.Side != EnumAppSide.Client || !TemporalCallConfig.ChatSilencerEnabled) return;

            harmony = new Harmony("lansatia.temporalcall.chatsilencer");
        }

        public override void Dispose()
        {
            harmony?.UnpatchAll(harmony.Id);
        }
    }

    [HarmonyPatch(typeof(SystemTemporalStability), "onTempStormTick")]
    internal static class Patch_StopStormChat
    {
        private static void Prefix(SystemTemporalStability __instance)
        {
            var data = __instance.StormData;

            // Only non-negative values are overwritten, so a value that is already suppressed
            // stays untouched.
            if (data.stormDayNotify >= 0)
            {
                data.stormDayNotify = -1;
            }
        }
    }
}
