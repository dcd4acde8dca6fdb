/*
 * Harmony postfix on RenderAPIBase's CameraStuck getter that replaces its result with false on
 * every call.
 */
using HarmonyLib;
using Vintagestory.Client;

namespace CatchingLedge
{
    [HarmonyPatch(typeof(RenderAPIBase), "get_CameraStuck")]
    internal static class Patch_RenderAPI_CameraStuck_Getter
    {
        private static void Postfix(ref bool __result)
        {
            __result = false;
        }
    }
}
