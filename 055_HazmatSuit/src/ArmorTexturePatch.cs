/*
 * Harmony postfix on the ShapeTextureSource indexer getter. When a "rustyglow" lookup returns a
 * position, and the shape uses any texture from the hazmatsuit domain, the result is replaced with
 * its Clone() as long as a config is loaded.
 */
using HazmatSuit.Config;
using Vintagestory.API.Client;

namespace HazmatSuit
{
    [HarmonyLib.HarmonyPatch(typeof(ShapeTextureSource), "get_Item")]
    public static class ArmorTexturePatch
    {
        [HarmonyLib.HarmonyPostfix]
        public static void Postfix(string textureCode, ref TextureAtlasPosition __result,
            ShapeTextureSource __instance)
        {
            if (textureCode != "rustyglow" || __result == null) return;

            if (__instance != null)
            {
                bool isShapeHazmat = false;
                // The first base texture from the hazmatsuit domain ends the scan, and null
                // textures or bases are skipped.
                foreach (CompositeTexture texture in __instance.textures.Values)
                {
                    if (texture?.Base != null && texture.Base.Domain == "hazmatsuit")
                    {
                        isShapeHazmat = true;
                        break;
                    }
                }

                if (!isShapeHazmat) return;

                HazmatSuitConfig cfg = HazmatSuitConfig.Current;
                if (cfg == null) return;

                // Because __result is a ref parameter, the caller receives this clone instead of
                // the original position.
                var retex = __result.Clone();
                __result = retex;
            }
        }
    }
}
