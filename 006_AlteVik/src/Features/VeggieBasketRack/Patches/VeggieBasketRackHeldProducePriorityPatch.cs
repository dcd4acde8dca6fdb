using AlteVik.Shared.Util;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace AlteVik.Features.VeggieBasketRack.Patches;

/// <summary>
/// Skips the held item's own interaction when it is loose produce that fits a rack basket
/// and is aimed at a veggie basket rack, so the rack handles it instead.
/// </summary>
[HarmonyPatch(typeof(CollectibleObject), nameof(CollectibleObject.OnHeldInteractStart))]
public static class VeggieBasketRackHeldProducePriorityPatch
{
    public static bool Prefix(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, ref EnumHandHandling handling)
    {
        if (!IsAcceptedProduceOnRack(slot, byEntity, blockSel))
        {
            return true;
        }

        // Returning false skips the original OnHeldInteractStart for every collectible, so
        // handling is reset to Default to let the block's own interaction take the click.
        handling = EnumHandHandling.Default;
        return false;
    }

    private static bool IsAcceptedProduceOnRack(ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel)
    {
        // Any missing input keeps the normal item behaviour.
        if (blockSel == null || slot.Empty || slot.Itemstack == null || byEntity?.World == null)
        {
            return false;
        }

        if (!ProduceStorageRules.FitsProduceRackBasket(byEntity.World, slot.Itemstack))
        {
            return false;
        }

        var pos = blockSel.Position.Copy();
        var block = byEntity.World.BlockAccessor.GetBlock(pos);
        // A click on a filler part of the rack resolves to the multiblock, so the control block's
        // position is looked up to find the rack itself.
        if (block is BlockMultiblock multiblock)
        {
            pos = multiblock.GetControlBlockPos(pos);
            block = byEntity.World.BlockAccessor.GetBlock(pos);
        }

        return block is BlockVeggieBasketRack;
    }
}
