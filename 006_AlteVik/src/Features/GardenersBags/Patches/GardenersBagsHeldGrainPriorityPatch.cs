/*
 * Harmony prefix on CollectibleObject.OnHeldInteractStart. It checks whether the held stack is
 * grain accepted by the gardener's bag rules and whether the aimed block, after a multiblock
 * filler is resolved to its controller, is the gardener's bags block. The original method is
 * skipped only when both are true.
 */
using AlteVik.Shared.Util;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.GardenersBags.Patches
{
    // Held grain aimed at a bag slot skips the generic held-interaction path,
    // so the bag's own slot interaction handles it.
    [HarmonyPatch(typeof(CollectibleObject), "OnHeldInteractStart")]
    public static class GardenersBagsHeldGrainPriorityPatch
    {
        public static bool Prefix(
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            ref EnumHandHandling handling)
        {
            // Returning true lets the original held interaction run unchanged in every other case.
            if (!IsGrainOnBag(slot, byEntity, blockSel))
            {
                return true;
            }

            // Marks the hand as not handled and returns false, which stops Harmony from running
            // the original method.
            handling = EnumHandHandling.NotHandled;
            return false;
        }

        private static bool IsGrainOnBag(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel)
        {
            if (blockSel == null || slot.Empty || slot.Itemstack == null || byEntity?.World == null)
            {
                return false;
            }

            if (!GardenersBagStorageRules.TryGetAcceptedKind(byEntity.World, slot.Itemstack, out GardenersBagContentKind kind))
            {
                return false;
            }

            // Other accepted kinds keep the normal held path; only grain is diverted.
            if (kind != GardenersBagContentKind.Grain)
            {
                return false;
            }

            BlockPos controllerPos = blockSel.Position.Copy();
            Block targetBlock = byEntity.World.BlockAccessor.GetBlock(controllerPos);
            // A filler block is replaced by its controller block, so aiming at any part of the
            // bags counts.
            if (targetBlock is BlockMultiblock multiblock)
            {
                controllerPos = multiblock.GetControlBlockPos(controllerPos);
                targetBlock = byEntity.World.BlockAccessor.GetBlock(controllerPos);
            }

            return targetBlock is BlockGardenersBags;
        }
    }
}
