/*
 * Forwards interaction, pick, help, sound and breaking calls from a multiblock part to the given
 * controller Block, changing only the target on the way. Most methods translate the selection with
 * SelectionTargetResolver.OffsetToController and the offset supplied. OnPickBlock adds the offset
 * to the position directly instead. All other arguments pass through unchanged, and each
 * controller result is returned as it is, so the controller's own handler runs as if it had been
 * targeted directly.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util;

internal static class MultiblockInteractionRouter
{
    public static bool OnBlockInteractStart(
        Block block,
        IWorldAccessor world,
        IPlayer player,
        BlockSelection blockSel,
        Vec3i offset)
    {
        // The controller's return value is passed back unchanged, so its choice to continue or
        // stop the interaction applies to the part too.
        return block.OnBlockInteractStart(world, player, SelectionTargetResolver.OffsetToController(blockSel, offset));
    }

    public static bool OnBlockInteractStep(
        Block block,
        float secondsUsed,
        IWorldAccessor world,
        IPlayer player,
        BlockSelection blockSel,
        Vec3i offset)
    {
        return block.OnBlockInteractStep(secondsUsed, world, player, SelectionTargetResolver.OffsetToController(blockSel, offset));
    }

    public static void OnBlockInteractStop(
        Block block,
        float secondsUsed,
        IWorldAccessor world,
        IPlayer player,
        BlockSelection blockSel,
        Vec3i offset)
    {
        // Stop has no result to pass back, so this only forwards the call.
        block.OnBlockInteractStop(secondsUsed, world, player, SelectionTargetResolver.OffsetToController(blockSel, offset));
    }

    public static bool OnBlockInteractCancel(
        Block block,
        float secondsUsed,
        IWorldAccessor world,
        IPlayer player,
        BlockSelection blockSel,
        EnumItemUseCancelReason cancelReason,
        Vec3i offset)
    {
        // cancelReason comes last here, matching the controller method's parameter order rather
        // than this wrapper's.
        return block.OnBlockInteractCancel(
            secondsUsed,
            world,
            player,
            SelectionTargetResolver.OffsetToController(blockSel, offset),
            cancelReason);
    }

    public static ItemStack? OnPickBlock(
        Block block,
        IWorldAccessor world,
        BlockPos pos,
        Vec3i offset)
    {
        // AddCopy leaves pos unchanged. For example, pos (10, 5, 10) with offset (-1, 0, 0) picks
        // from (9, 5, 10).
        return block.OnPickBlock(world, pos.AddCopy(offset));
    }

    public static WorldInteraction[] GetPlacedBlockInteractionHelp(
        Block block,
        IWorldAccessor world,
        BlockSelection blockSel,
        IPlayer player,
        Vec3i offset)
    {
        // Interaction help is built for the controller's selection, so hovering a part shows the
        // controller's help.
        return block.GetPlacedBlockInteractionHelp(world, SelectionTargetResolver.OffsetToController(blockSel, offset), player);
    }

    public static BlockSounds GetSounds(
        Block block,
        IBlockAccessor blockAccessor,
        BlockSelection blockSel,
        ItemStack? stack,
        Vec3i offset)
    {
        // Sounds are chosen for the controller's selection, so all parts sound the same as the
        // controller.
        return block.GetSounds(blockAccessor, SelectionTargetResolver.OffsetToController(blockSel, offset), stack);
    }

    public static float OnGettingBroken(
        Block block,
        IPlayer player,
        BlockSelection blockSel,
        ItemSlot itemslot,
        float remainingResistance,
        float dt,
        int counter,
        Vec3i offsetInv)
    {
        // offsetInv goes through the same OffsetToController call that the other methods use for
        // their offset.
        return block.OnGettingBroken(
            player,
            SelectionTargetResolver.OffsetToController(blockSel, offsetInv),
            itemslot,
            remainingResistance,
            dt,
            counter);
    }
}
