using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.ProduceStalls.Patches;

/// <summary>
/// Route produce carried in hand toward the stall before the held item's own interaction can claim it.
/// When the held stack is produce the stall accepts and the targeted block (or its multiblock control block)
/// is a <see cref="BlockProduceStall"/>, the held interaction is skipped and left unhandled.
/// </summary>
[HarmonyPatch(typeof(CollectibleObject), nameof(CollectibleObject.OnHeldInteractStart))]
public static class ProduceStallHeldProducePriorityPatch
{
    public static bool Prefix(
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        ref EnumHandHandling handling)
    {
        // Any other stack or target runs the original handler unchanged.
        if (!IsAcceptedProduceOnStall(slot, byEntity, blockSel)) return true;

        handling = EnumHandHandling.NotHandled;
        // Returning false skips the original OnHeldInteractStart, and NotHandled lets the
        // interaction fall through to the targeted block, so the stall can place the produce.
        return false;
    }

    private static bool IsAcceptedProduceOnStall(
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel)
    {
        if (blockSel == null || slot.Empty || slot.Itemstack == null || byEntity?.World == null) return false;

        ItemStack? stack = slot.Itemstack;
        if (!BlockProduceStall.FitsProduceForStall(byEntity.World, stack)) return false;

        // Copied so rewriting pos to the control block never alters blockSel.Position.
        BlockPos pos = blockSel.Position.Copy();
        Block block = byEntity.World.BlockAccessor.GetBlock(pos);
        // A multiblock filler cell stands in for its control block, so a stall spanning several
        // cells is found from whichever cell was targeted.
        if (block is BlockMultiblock mb)
        {
            pos = mb.GetControlBlockPos(pos);
            block = byEntity.World.BlockAccessor.GetBlock(pos);
        }

        return block is BlockProduceStall;
    }
}
