/*
 * Harmony prefix that skips the display behavior's OnBlockPlaced whenever it is called without an
 * item stack.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace AlteVik.Util
{
    [HarmonyPatch(typeof(BEBehaviorDisplay), "OnBlockPlaced")]
    public static class PatchDisplayBehaviorOnBlockPlacedNullGuard
    {
        public static bool Prefix(ItemStack? byItemStack)
        {
            return byItemStack != null;
        }
    }
}
