/*
 * Reuses the ShouldRenderGear transpiler from the base game's skinnable behavior patch on
 * PlayerModelLib's RemoveHiddenElements. It is applied by hand through Harmony when the compat
 * class calls Apply.
 */
namespace Vanity.Patch.PlayerModelLib;

using global::PlayerModelLib;
using HarmonyLib;
using Vanity.Patch.VintageStory;

internal static class PlayerSkinBehaviorPatch
{
    public static void Apply(Harmony harmony)
    {
        harmony.Patch(
            original: AccessTools.Method(typeof(PlayerSkinBehavior), "RemoveHiddenElements"),
            transpiler: new HarmonyMethod(typeof(EntityBehaviorExtraSkinnablePatch), nameof(EntityBehaviorExtraSkinnablePatch.InjectShouldRenderGear))
        );
    }
}
