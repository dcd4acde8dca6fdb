/*
 * Harmony prefix run before CollectibleObject.OnHeldInteractStart for every held item. When the
 * held stack is an accepted mushroom and the aimed block, or the control block of the multiblock
 * it belongs to, is a mushroom basket rack, the original method is skipped.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.MushroomBaskets.Patches;

/// <summary>
/// Skips the held-item use of accepted mushrooms aimed at a mushroom basket block, so the basket
/// interaction handles them instead.
/// </summary>
[HarmonyPatch(typeof(CollectibleObject), nameof(CollectibleObject.OnHeldInteractStart))]
public static class MushroomBasketsHeldMushroomPriorityPatch
{
    public static bool Prefix(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, ref EnumHandHandling handling)
    {
        if (!IsAcceptedMushroomOnBasket(slot, byEntity, blockSel))
        {
            return true;
        }

        // Reports the use as not handled by the item, and returning false stops the original
        // method from running.
        handling = EnumHandHandling.NotHandled;
        return false;
    }

    private static bool IsAcceptedMushroomOnBasket(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel)
    {
        if (blockSel == null || slot.Empty || slot.Itemstack == null || byEntity?.World == null)
        {
            return false;
        }

        if (!BlockEntityMushroomBaskets.IsAcceptedMushroom(slot.Itemstack))
        {
            return false;
        }

        BlockPos pos = blockSel.Position.Copy();
        Block block = byEntity.World.BlockAccessor.GetBlock(pos);
        // A click on any filler part of the rack is redirected to its control block, so every part
        // of the rack counts.
        if (block is BlockMultiblock multiblock)
        {
            pos = multiblock.GetControlBlockPos(pos);
            block = byEntity.World.BlockAccessor.GetBlock(pos);
        }

        return block is BlockMushroomBaskets;
    }
}
