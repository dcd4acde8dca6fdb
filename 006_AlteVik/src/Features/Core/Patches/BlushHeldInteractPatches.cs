/*
 * Harmony prefixes on CollectibleObject.OnHeldInteractStart and OnHeldUseStart give an "altevik"
 * block priority over the item in hand. They act when the player holds Shift or Ctrl and targets
 * such a block, either directly or as part of a multiblock whose control block is one. In that
 * case they set handling to NotHandled and return false, which skips the item's own handler. The
 * use patch applies only to HeldItemInteract and reuses the first class's check.
 */
namespace AlteVik.Features.Core.Patches;

using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

[HarmonyLib.HarmonyPatch(typeof(CollectibleObject), nameof(CollectibleObject.OnHeldInteractStart))]
public static class BlushBlockHeldInteractPriorityPatch {
    public static bool Prefix(EntityAgent byEntity, BlockSelection blockSel, ref EnumHandHandling handling) {
        if (!IsBlushPriorityTarget(byEntity, blockSel)) {
            return true;
        }

        handling = EnumHandHandling.NotHandled;
        return false;
    }

    internal static bool IsBlushPriorityTarget(EntityAgent byEntity, BlockSelection blockSel) {
        if (blockSel == null || byEntity?.World == null || !WantsBlockPriority(byEntity)) {
            return false;
        }

        // The lookups work on a copy, so blockSel.Position itself is never passed to GetBlock or
        // GetControlBlockPos.
        BlockPos position = blockSel.Position.Copy();
        Block? block = byEntity.World.BlockAccessor.GetBlock(position);
        if (IsBlushBlock(block)) {
            return true;
        }

        // A selected multiblock part is resolved to its control block, so a click on any part of a
        // multi-block altevik structure also counts.
        if (block is not BlockMultiblock multiblock) {
            return false;
        }

        BlockPos controlPos = multiblock.GetControlBlockPos(position);
        return IsBlushBlock(byEntity.World.BlockAccessor.GetBlock(controlPos));
    }

    private static bool WantsBlockPriority(EntityAgent byEntity) {
        return byEntity.Controls?.ShiftKey == true || byEntity.Controls?.CtrlKey == true;
    }

    private static bool IsBlushBlock(Block block) {
        return block?.Code?.Domain == "altevik";
    }
}

[HarmonyLib.HarmonyPatch(typeof(CollectibleObject), nameof(CollectibleObject.OnHeldUseStart))]
public static class BlushBlockHeldUsePriorityPatch {
    public static bool Prefix(EntityAgent byEntity, BlockSelection blockSel, EnumHandInteract useType, ref EnumHandHandling handling) {
        if (useType != EnumHandInteract.HeldItemInteract) {
            return true;
        }

        if (!BlushBlockHeldInteractPriorityPatch.IsBlushPriorityTarget(byEntity, blockSel)) {
            return true;
        }

        handling = EnumHandHandling.NotHandled;
        return false;
    }
}
