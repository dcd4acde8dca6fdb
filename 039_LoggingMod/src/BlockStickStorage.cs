/*
 * Lets players store sticks in a block and take them back out, with the count held in a
 * BEStickStorage block entity. A plain right-click adds or takes one stick; holding sneak adds the
 * whole held stack or takes everything stored. Only the server changes the count, the hotbar slot
 * and the world, while both sides return true so the interaction is accepted. When the block is
 * removed, the stored count is spawned as game:stick item entities, split into stacks no larger
 * than the item's max stack size. The help overlay lists the four right-click actions.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace LoggingMod
{
    /// <summary>
    /// Stick storage block. Right-click with stick(s) to add, right-click with empty hand to take out.
    /// Shift for bulk.
    /// </summary>
    public class BlockStickStorage : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // Without a BEStickStorage at the clicked position there is nothing to add to or take
            // from, so the click is refused.
            var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BEStickStorage;
            if (be == null) return false;

            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            var stack = slot?.Itemstack;
            // Sneak selects bulk mode for both adding and taking.
            bool sneak = byPlayer.Entity.Controls.ShiftKey;

            // Add sticks
            if (stack != null && stack.Collectible?.Code?.Path == "stick")
            {
                if (be.IsFull) return false;

                if (world.Side == EnumAppSide.Server)
                {
                    // The request can be larger than the free space, for example a whole stack
                    // when sneaking.
                    int wantAdd = sneak ? stack.StackSize : 1;
                    int added = be.AddSticks(wantAdd);
                    if (added > 0)
                    {
                        // Only the number AddSticks reports as added is taken from the hand, so
                        // any sticks it does not accept stay in the slot.
                        slot.TakeOut(added);
                        slot.MarkDirty();
                        PlayMoveSound(world, byPlayer, blockSel.Position);
                    }
                }

                (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                // Returns true on both sides even though only the server changed anything, so the
                // client still plays the hand animation.
                return true;
            }

            // Take out sticks (empty hand)
            if (stack == null)
            {
                if (be.IsEmpty) return false;

                if (world.Side == EnumAppSide.Server)
                {
                    int wantTake = sneak ? be.StickCount : 1;
                    int taken = be.RemoveSticks(wantTake);
                    if (taken > 0)
                    {
                        // Sticks always come back as game:stick, whichever "stick" item was
                        // stored.
                        var stickItem = world.GetItem(new AssetLocation("game:stick"));
                        if (stickItem != null)
                        {
                            // Falls back to 64 when the item reports a max stack size of zero or
                            // less.
                            int maxPerStack = stickItem.MaxStackSize > 0 ? stickItem.MaxStackSize : 64;
                            int toGive = taken;
                            while (toGive > 0)
                            {
                                // For example, 100 sticks taken with a max stack size of 64 are
                                // handed out as 64, then 36.
                                int give = Math.Min(maxPerStack, toGive);
                                var drop = new ItemStack(stickItem, give);
                                // If the give fails, the whole stack is dropped; if it only partly
                                // fits, the leftover in drop is spawned at the block's centre.
                                if (!byPlayer.InventoryManager.TryGiveItemstack(drop, true) || drop.StackSize > 0)
                                    world.SpawnItemEntity(drop, blockSel.Position.ToVec3d().Add(0.5, 0.5, 0.5), null);
                                toGive -= give;
                            }
                        }
                        // The sound plays whenever sticks were removed, even if the stick item
                        // lookup failed and nothing was handed out.
                        PlayMoveSound(world, byPlayer, blockSel.Position);
                    }
                }

                (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shared by the add and take paths. It plays the plank sound within a range of 16 blocks
        /// at volume 0.6.
        /// </summary>
        private static void PlayMoveSound(IWorldAccessor world, IPlayer byPlayer, BlockPos pos)
        {
            world.PlaySoundAt(new AssetLocation("sounds/block/planks"), pos, 0.0, null, true, 16f, 0.6f);
        }

        /// <summary>
        /// Prevent dropping the block itself when broken or dig-destroyed. Drops all stored sticks instead.
        /// </summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return Array.Empty<ItemStack>();
        }

        /// <summary>
        /// Drop stored sticks when the block is actually removed (e.g. by player breaking).
        /// </summary>
        public override void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
        {
            // This reads the block entity before base.OnBlockRemoved runs, while the stored count
            // is still available.
            var be = world.BlockAccessor.GetBlockEntity(pos) as BEStickStorage;
            if (be != null && be.StickCount > 0)
            {
                var stickItem = world.GetItem(new AssetLocation("game:stick"));
                if (stickItem != null)
                {
                    int maxPerStack = stickItem.MaxStackSize > 0 ? stickItem.MaxStackSize : 64;
                    // Uses the same stack splitting as the take path, but everything is spawned in
                    // the world rather than given to a player.
                    int toGive = be.StickCount;
                    while (toGive > 0)
                    {
                        int give = Math.Min(maxPerStack, toGive);
                        var drop = new ItemStack(stickItem, give);
                        world.SpawnItemEntity(drop, pos.ToVec3d().Add(0.5, 0.5, 0.5), null);
                        toGive -= give;
                    }
                }
            }

            base.OnBlockRemoved(world, pos);
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            // If the stick item cannot be found, the add hints show no item.
            var stickStack = world.GetItem(new AssetLocation("game:stick"));
            return new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = "loggingmod:wi-stickstorage-add",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = stickStack != null ? new[] { new ItemStack(stickStack, 1) } : Array.Empty<ItemStack>()
                },
                new WorldInteraction
                {
                    ActionLangCode = "loggingmod:wi-stickstorage-addbulk",
                    MouseButton = EnumMouseButton.Right,
                    HotKeyCode = "shift",
                    Itemstacks = stickStack != null ? new[] { new ItemStack(stickStack, 1) } : Array.Empty<ItemStack>()
                },
                new WorldInteraction { ActionLangCode = "loggingmod:wi-stickstorage-take", MouseButton = EnumMouseButton.Right },
                new WorldInteraction { ActionLangCode = "loggingmod:wi-stickstorage-takebulk", MouseButton = EnumMouseButton.Right, HotKeyCode = "shift" }
            };
        }
    }
}
