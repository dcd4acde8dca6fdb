/*
 * Converts a plank frame in place into one of two other blocks, depending on what the player
 * holds. Debarked logs whose code ends in "-ud" produce a standardsawhorseframe, and iron rods
 * produce a storagerackframe; both keep the frame's wood variant and facing. Only the server
 * consumes items and swaps blocks, while both sides play the hand animation and report the
 * interaction as handled. Each conversion needs the cell one step forward of the frame, from
 * SawhorseFrameHelpers.GetFillerPosForward, to be replaceable. Breaking the frame drops planks of
 * its wood.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace LoggingMod;

// Plank frame. Right-click with 2 debarkedlog-{wood}-ud to turn it into a
// standardsawhorseframe-{wood}-{dir}, or with 4 iron rods to turn it into a
// storagerackframe-{wood}-{dir} at this position.
public class BlockPlankFrame : Block
{
    /// <summary>
    /// Number of logs the held slot must have for the sawhorse conversion; this many are taken out,
    /// and the same number is put back if the conversion is refused.
    /// </summary>
    private const int RequiredDebarkedLogs = 2;
    /// <summary>
    /// Rod count that is checked and removed for the storage rack conversion; the help overlay
    /// shows the same amount as a literal 4.
    /// </summary>
    private const int RequiredRods = 4;

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        // The null-conditional chain yields null for an empty hand, so an empty hotbar slot ends
        // at the early return false.
        string activeCode = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.Collectible?.Code?.Path;
        if (string.IsNullOrEmpty(activeCode)) return false;

        Block frameBlock = world.BlockAccessor.GetBlock(blockSel.Position);
        // A missing "wood" variant falls back to "oak", so target codes such as
        // loggingmod:standardsawhorseframe-oak-north are still formed.
        string wood = world.BlockAccessor.GetBlock(blockSel.Position).Variant.ContainsKey("wood")
            ? world.BlockAccessor.GetBlock(blockSel.Position).Variant["wood"]
            : "oak";

        // Only the prefix and the suffix are tested, so "debarkedlog-pine-ud" matches on a frame
        // of any wood, not just on the frame's own wood.
        bool isDebarkedLogInput = activeCode.StartsWith("debarkedlog-") && activeCode.EndsWith("-ud");
        bool isRodInput = activeCode == "rod-iron";

        if (isDebarkedLogInput)
        {
            // Fewer than two logs, or a missing slot (counted as 0), refuses the interaction on
            // both sides.
            if ((byPlayer.InventoryManager.ActiveHotbarSlot?.StackSize ?? 0) < RequiredDebarkedLogs) return false;

            if (world.Side == EnumAppSide.Server)
            {
                Block sawhorseFrame = world.GetBlock(new AssetLocation("loggingmod:standardsawhorseframe-" + wood + "-north"));
                // The north variant is looked up first as an existence check; a null or id-0
                // result means no sawhorse frame exists for this wood, and nothing is consumed.
                if (sawhorseFrame == null || sawhorseFrame.Id == 0) return false;

                // The collectible is captured before TakeOut because taking the last two logs can
                // leave the slot's Itemstack null, and the refund below rebuilds the stack from
                // it.
                CollectibleObject logCollectible = byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible;
                byPlayer.InventoryManager.ActiveHotbarSlot.TakeOut(RequiredDebarkedLogs);
                byPlayer.InventoryManager.ActiveHotbarSlot.MarkDirty();

                // The frame is cleared to air before the space check; the refusal path restores it
                // from frameBlock.Id.
                world.BlockAccessor.SetBlock(0, blockSel.Position);
                var sawhorseFacing = GetFacing(frameBlock);
                // Uses the variant for the frame's facing and falls back to the north block if
                // that code is not registered.
                Block placedSawhorseFrame = world.GetBlock(new AssetLocation("loggingmod:standardsawhorseframe-" + wood + "-" + sawhorseFacing.Code)) ?? sawhorseFrame;
                var sawhorseFillerPos = SawhorseFrameHelpers.GetFillerPosForward(blockSel.Position, sawhorseFacing);
                // If the forward filler cell is occupied, the two logs go back into the slot
                // (added to what is left, or as a new stack if the slot emptied), the frame is put
                // back and the player gets an error.
                if (!world.BlockAccessor.GetBlock(sawhorseFillerPos).IsReplacableBy(placedSawhorseFrame))
                {
                    if (byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack != null)
                    {
                        byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack.StackSize += RequiredDebarkedLogs;
                    }
                    else
                    {
                        byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(logCollectible, RequiredDebarkedLogs);
                    }
                    world.BlockAccessor.SetBlock(frameBlock.Id, blockSel.Position);
                    (byPlayer as IServerPlayer)?.SendIngameError("", "Not enough space here");
                    return false;
                }
                // Placement goes through DoPlaceBlock with an UP face on a copied position, so
                // blockSel itself is left unchanged.
                BlockSelection sawhorseSelection = new BlockSelection { Position = blockSel.Position.Copy(), Face = BlockFacing.UP };
                placedSawhorseFrame.DoPlaceBlock(world, byPlayer, sawhorseSelection, null);
                world.PlaySoundAt(new AssetLocation("sounds/block/wood"), blockSel.Position, 0, byPlayer, true, 16, 1f);
            }

            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);

            // The client also returns true once it holds at least two logs, even though only the
            // server performs the swap.
            return true;
        }

        if (isRodInput)
        {
            if ((byPlayer.InventoryManager.ActiveHotbarSlot?.StackSize ?? 0) < RequiredRods) return false;

            if (world.Side == EnumAppSide.Server)
            {
                var storageFacing = GetFacing(frameBlock);
                // Unlike the sawhorse branch, the facing variant is tried first with north as the
                // fallback, and the space check comes before any change.
                Block storageFrame = world.GetBlock(new AssetLocation("loggingmod:storagerackframe-" + wood + "-" + storageFacing.Code))
                                   ?? world.GetBlock(new AssetLocation("loggingmod:storagerackframe-" + wood + "-north"));
                if (storageFrame == null || storageFrame.Id == 0) return false;

                // The forward filler position must be replaceable before anything is consumed;
                // otherwise the conversion is refused and nothing changes.
                var storageFillerPos = SawhorseFrameHelpers.GetFillerPosForward(blockSel.Position, storageFacing);
                if (!world.BlockAccessor.GetBlock(storageFillerPos).IsReplacableBy(storageFrame))
                {
                    (byPlayer as IServerPlayer)?.SendIngameError("", "Not enough space here");
                    return false;
                }

                byPlayer.InventoryManager.ActiveHotbarSlot.TakeOut(RequiredRods);
                byPlayer.InventoryManager.ActiveHotbarSlot.MarkDirty();

                // The filler cell, already known to be replaceable, is cleared first; then the
                // frame is removed and the rack is placed at the frame's position.
                world.BlockAccessor.SetBlock(0, storageFillerPos);

                world.BlockAccessor.SetBlock(0, blockSel.Position);
                BlockSelection storageSelection = new BlockSelection { Position = blockSel.Position.Copy(), Face = BlockFacing.UP };
                storageFrame.DoPlaceBlock(world, byPlayer, storageSelection, null);
                world.PlaySoundAt(new AssetLocation("sounds/block/metal"), blockSel.Position, 0, byPlayer, true, 16, 1f);
            }

            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads the "side" variant as a BlockFacing; a missing variant and an unrecognised code both
    /// give NORTH.
    /// </summary>
    private static BlockFacing GetFacing(Block block)
    {
        return block.Variant.ContainsKey("side")
            ? BlockFacing.FromCode(block.Variant["side"]) ?? BlockFacing.NORTH
            : BlockFacing.NORTH;
    }

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        string wood = world.BlockAccessor.GetBlock(pos).Variant.ContainsKey("wood")
            ? world.BlockAccessor.GetBlock(pos).Variant["wood"]
            : "oak";
        // Breaking yields a fixed 36 planks of the frame's wood from the game domain, e.g.
        // game:plank-birch; if that item is not registered, the frame drops nothing.
        Item plankItem = world.GetItem(new AssetLocation("game:plank-" + wood));
        if (plankItem == null) return Array.Empty<ItemStack>();
        return new[] { new ItemStack(plankItem, 36) };
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        var plankBlock = world.BlockAccessor.GetBlock(selection.Position);
        string wood = plankBlock.Variant.ContainsKey("wood") ? plankBlock.Variant["wood"] : "oak";
        // The entries are built on every call for this frame's wood; an unregistered log or rod
        // gives its entry an empty example list instead of a null stack.
        var debarkedLog = world.GetBlock(new AssetLocation("game:debarkedlog-" + wood + "-ud"));
        var rodIron = world.GetItem(new AssetLocation("game:rod-iron"));

        return new[]
        {
            new WorldInteraction
            {
                ActionLangCode = "loggingmod:wi-plankframe-log",
                MouseButton = EnumMouseButton.Right,
                Itemstacks = debarkedLog != null ? new[] { new ItemStack(debarkedLog, 2) } : Array.Empty<ItemStack>()
            },
            new WorldInteraction
            {
                ActionLangCode = "loggingmod:wi-plankframe-rod",
                MouseButton = EnumMouseButton.Right,
                Itemstacks = rodIron != null ? new[] { new ItemStack(rodIron, 4) } : Array.Empty<ItemStack>()
            }
        };
    }
}
