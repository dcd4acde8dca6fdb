/*
 * Harmony prefix on SettingsBase.GetIntSetting that answers both atlas width and height keys with
 * the configured MaxAtlasSize and skips the original method, while other keys pass through
 * unchanged.
 */
using HarmonyLib;
using Vintagestory.Common;

namespace AutoAtlas.Patches {
    [HarmonyPatch(typeof(SettingsBase), "GetIntSetting")]
    internal class AtlasSizePatch {
        [HarmonyPrefix]
        internal static bool OverrideAtlasSize(string key, ref int __result) {
            if (key == "maxTextureAtlasWidth" || key == "maxTextureAtlasHeight") {
                __result = AutoAtlasModSystem.Config.MaxAtlasSize;
                return false;
            }
            return true;
        }
    }
}
