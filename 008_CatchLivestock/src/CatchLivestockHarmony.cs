/*
 * Applies every Harmony patch in this assembly under the id "catchlivestock". The patched flag
 * makes repeated Init calls do nothing. Dispose removes only patches with that id and clears the
 * flag, so a later Init patches again.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace CatchLivestock
{
    internal static class CatchLivestockHarmony
    {
        private const string HarmonyId = "catchlivestock";

        private static Harmony? harmony;
        private static bool patched;

        public static void Init(ICoreAPI api)
        {
            if (patched) return;

            harmony = new Harmony(HarmonyId);
            harmony.PatchAll();
            patched = true;
        }

        public static void Dispose()
        {
            if (!patched) return;
            harmony?.UnpatchAll(HarmonyId);
            harmony = null;
            patched = false;
        }
    }
}
