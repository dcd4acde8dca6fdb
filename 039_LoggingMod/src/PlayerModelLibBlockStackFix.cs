using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace LoggingMod;

/// <summary>
/// Compatibility patch for PlayerModelLib's <c>WearablesTesselatorBehavior.ProcessSlot</c>.
/// A prefix on the <c>(ItemSlot, IInventory, ref Shape, ref string[])</c>
/// overload skips the method for any <c>Block</c>-class stack, so PML's
/// wearables pipeline only runs on item stacks (or empty slots).
///
/// The PML type and method are resolved at runtime by name rather than by
/// compile-time reference, and the patch is only applied when PML is enabled.
/// </summary>
internal static class PlayerModelLibBlockStackFix
{
    private const string HarmonyId = "loggingmod.playermodellib.processslot-blockstack-fix";

    public static void TryApply(ICoreAPI api)
    {
        // Without PlayerModelLib enabled no lookup or patch is attempted.
        if (!api.ModLoader.IsModEnabled("playermodellib")) return;

        try
        {
            // Resolved by name so this mod has no compile-time dependency on PlayerModelLib; a
            // missing type only logs and returns.
            var patchedType = AccessTools.TypeByName("PlayerModelLib.WearablesTesselatorBehavior");
            if (patchedType == null)
            {
                api.Logger.Notification(
                    "[LoggingMod] PlayerModelLib.WearablesTesselatorBehavior not found — skipping ProcessSlot compat patch (PML may have renamed/removed it).");
                return;
            }

            // The exact parameter list, including the two by-ref types, picks this one overload
            // out of any others with the same name.
            var method = AccessTools.Method(
                patchedType,
                "ProcessSlot",
                new[]
                {
                    typeof(ItemSlot),
                    typeof(IInventory),
                    typeof(Shape).MakeByRefType(),
                    typeof(string[]).MakeByRefType()
                });

            if (method == null)
            {
                api.Logger.Notification(
                    "[LoggingMod] PlayerModelLib.WearablesTesselatorBehavior.ProcessSlot signature not found — skipping ProcessSlot compat patch (PML may have changed it).");
                return;
            }

            var prefix = AccessTools.Method(typeof(PlayerModelLibBlockStackFix), nameof(Prefix));

            new Harmony(HarmonyId).Patch(
                original: method,
                prefix: new HarmonyMethod(prefix));

            api.Logger.Notification(
                "[LoggingMod] Patched PlayerModelLib.WearablesTesselatorBehavior.ProcessSlot to skip Block-class stacks.");
        }
        catch (System.Exception ex)
        {
            api.Logger.Notification(
                "[LoggingMod] Could not apply PlayerModelLib ProcessSlot compat patch — proceeding without it: " + ex.Message);
        }
    }

    /// <summary>
    /// Returning false for block stacks skips ProcessSlot; empty slots and item stacks run it.
    /// </summary>
    public static bool Prefix(ItemSlot slot) => slot?.Itemstack?.Class != EnumItemClass.Block;
}
