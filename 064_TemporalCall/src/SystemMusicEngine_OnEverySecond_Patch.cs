/*
 * Harmony prefix that returns false to skip the client music engine's per-second update whenever
 * TemporalCallRuntime.BlockMusic is true.
 */
using HarmonyLib;
using Vintagestory.API.Client;

namespace TemporalCall
{
    [HarmonyPatch(typeof(Vintagestory.Client.NoObf.SystemMusicEngine), "OnEverySecond")]
    internal static class SystemMusicEngine_OnEverySecond_Patch
    {
        [HarmonyPrefix]
        private static bool Prefix(float dt)
        {
            return !TemporalCallRuntime.BlockMusic;
        }
    }
}
