/*
 * Moves item stacks between a block's inventory, a player and the world. Slots yields a clamped
 * range of inventory slots for the other helpers to walk. TryPutIntoInventory caps the total
 * content and merges into matching stacks before filling empty slots. TryTakeFromInventory and
 * TryTakeFromSlot hand taken stacks to the player through GiveOrDrop, which spawns whatever does
 * not fit at the block position plus an offset. Slots that change are marked dirty by these
 * helpers or by callers through MarkStorageDirty, and a quantity of int.MaxValue means take
 * everything.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util
{
    internal static class StorageTransferUtil
    {
        /// <summary>
        /// Range is clamped to the inventory: start 5, count 10 on 8 slots yields 5 to 7, and start
        /// -2, count 4 yields 0 and 1. Being an iterator, nothing here runs, including the count
        /// check, until the result is enumerated.
        /// </summary>
        public static IEnumerable<ItemSlot> Slots(InventoryBase inventory, int start, int count, bool reverse = false)
        {
            if (count <= 0)
            {
                yield break;
            }

            var first = Math.Clamp(start, 0, inventory.Count);
            var end = Math.Clamp(start + count, first, inventory.Count);

            if (reverse)
            {
                for (var slotIndex = end - 1; slotIndex >= first; slotIndex--)
                {
                    yield return inventory[slotIndex];
                }

                yield break;
            }

            for (var slotIndex = first; slotIndex < end; slotIndex++)
            {
                yield return inventory[slotIndex];
            }
        }

        /// <summary>
        /// A non-empty slot matching sourceStack (ignoring GlobalConstants.IgnoredStackAttributes)
        /// wins at once, whatever its fill level. Otherwise the first empty slot seen is returned,
        /// or null when there is neither.
        /// </summary>
        public static ItemSlot? FindBestSlot(IWorldAccessor world, IEnumerable<ItemSlot> slots, ItemStack sourceStack)
        {
            ItemSlot? empty = null;

            foreach (var slot in slots)
            {
                if (slot.Empty)
                {
                    empty ??= slot;
                    continue;
                }

                if (slot.Itemstack != null && slot.Itemstack.Equals(world, sourceStack, GlobalConstants.IgnoredStackAttributes))
                {
                    return slot;
                }
            }

            return empty;
        }

        /// <summary>
        /// Returns how many items moved. Example: quantity 10, source holding 6, maxContentCount 8
        /// and currentContentCount 5 give remaining = min(10, 6, 3) = 3. Matching stacks in
        /// existingStackTargets are filled first, then empty slots in emptySlotTargets; both
        /// sequences may be the same slots.
        /// </summary>
        public static int TryPutIntoInventory(IWorldAccessor world, ItemSlot sourceSlot, IEnumerable<ItemSlot> existingStackTargets, IEnumerable<ItemSlot> emptySlotTargets, int quantity, int maxContentCount, int currentContentCount)
        {
            if (sourceSlot.Empty || sourceSlot.Itemstack == null || quantity <= 0 || maxContentCount <= currentContentCount)
            {
                return 0;
            }

            var firstStack = sourceSlot.Itemstack;
            var remaining = Math.Min(Math.Min(quantity, sourceSlot.StackSize), maxContentCount - currentContentCount);
            if (remaining <= 0)
            {
                return 0;
            }

            var moved = 0;
            foreach (var slot in existingStackTargets)
            {
                if (remaining <= 0)
                {
                    break;
                }

                if (slot.Empty || slot.Itemstack == null || !slot.Itemstack.Equals(world, firstStack, GlobalConstants.IgnoredStackAttributes))
                {
                    continue;
                }

                // Raises the slot's limit to the container-wide cap; the merge below adds to
                // StackSize directly and relies on remaining, not this limit, to stay within the
                // cap.
                slot.MaxSlotStackSize = maxContentCount;
                var transferred = MoveIntoSlot(sourceSlot, slot, remaining);
                if (transferred > 0)
                {
                    moved += transferred;
                    remaining -= transferred;
                    slot.MarkDirty();
                }
            }

            foreach (var slot in emptySlotTargets)
            {
                if (remaining <= 0)
                {
                    break;
                }

                if (!slot.Empty)
                {
                    continue;
                }

                slot.MaxSlotStackSize = maxContentCount;

                // remaining is already at most maxContentCount - currentContentCount, so this take
                // is normally remaining itself.
                var takeCount = Math.Min(remaining, maxContentCount);
                // TakeOut may hand back fewer items than asked, so moved and remaining are updated
                // from the taken stack's actual size.
                var takenStack = sourceSlot.TakeOut(takeCount);
                if (takenStack == null)
                {
                    // A null or empty take means the source has run out, so the remaining empty
                    // slots are skipped.
                    break;
                }
                if (takenStack.StackSize <= 0)
                {
                    break;
                }
                slot.Itemstack = takenStack;
                slot.MarkDirty();

                moved += takenStack.StackSize;
                remaining -= takenStack.StackSize;
            }

            // The source is marked dirty only when something left it.
            if (moved > 0)
            {
                sourceSlot.MarkDirty();
            }

            return moved;
        }

        /// <summary>
        /// Takes up to quantity from the source and either places it in an empty target or adds its
        /// size to the target's stack. Item match and room are not checked here, so callers must
        /// ensure both. Returns the count moved and marks neither slot dirty.
        /// </summary>
        public static int MoveIntoSlot(ItemSlot sourceSlot, ItemSlot targetSlot, int quantity)
        {
            if (sourceSlot.Itemstack == null || quantity <= 0)
            {
                return 0;
            }

            if (targetSlot.Empty)
            {
                var takenAll = sourceSlot.TakeOut(quantity);
                if (takenAll == null || takenAll.StackSize <= 0)
                {
                    return 0;
                }
                targetSlot.Itemstack = takenAll;
                return takenAll.StackSize;
            }

            // An occupied slot with no stack object cannot be merged into, so nothing is taken
            // from the source.
            if (targetSlot.Itemstack == null)
            {
                return 0;
            }

            var taken = sourceSlot.TakeOut(quantity);
            if (taken == null || taken.StackSize <= 0)
            {
                return 0;
            }
            targetSlot.Itemstack.StackSize += taken.StackSize;
            return taken.StackSize;
        }

        /// <summary>
        /// Walks sourceSlots in the order given, so a reversed Slots range takes from the end
        /// first. Example: quantity 5 over slots of 3 and 4 takes 3, then 2. Returns true if any
        /// stack was taken.
        /// </summary>
        public static bool TryTakeFromInventory(ICoreAPI api, BlockPos pos, IPlayer byPlayer, IEnumerable<ItemSlot> sourceSlots, int quantity, Vec3d spawnOffset)
        {
            if (quantity <= 0)
            {
                return false;
            }

            // int.MaxValue is the take-all sentinel: every slot is emptied whole and remaining is
            // never decreased.
            var takeAll = quantity == int.MaxValue;
            var remaining = quantity;
            var didTake = false;

            foreach (var sourceSlot in sourceSlots)
            {
                if (sourceSlot.Empty || sourceSlot.Itemstack == null)
                {
                    continue;
                }

                var takeCount = takeAll ? sourceSlot.StackSize : Math.Min(remaining, sourceSlot.StackSize);
                if (takeCount <= 0)
                {
                    continue;
                }

                var takenStack = sourceSlot.TakeOut(takeCount);
                if (takenStack == null || takenStack.StackSize <= 0)
                {
                    continue;
                }

                GiveOrDrop(api, pos, byPlayer, takenStack, spawnOffset);
                sourceSlot.MarkDirty();
                didTake = true;

                if (!takeAll)
                {
                    remaining -= takenStack.StackSize;
                    if (remaining <= 0)
                    {
                        break;
                    }
                }
            }

            return didTake;
        }

        /// <summary>
        /// Null checks run here because the range below reads inventory.Count.
        /// </summary>
        public static void SpawnContentsAt(InventoryBase inventory, ICoreAPI api, Vec3d atPos)
        {
            if (inventory == null || api == null)
            {
                return;
            }
            SpawnContentsAt(inventory, api, atPos, 0, inventory.Count);
        }

        public static void SpawnAllContents(InventoryBase inventory, ICoreAPI api, Vec3d atPos)
        {
            SpawnContentsAt(inventory, api, atPos);
        }

        /// <summary>
        /// Empties each non-empty slot in range with TakeOutWhole and spawns every stack at the
        /// same position; the slots are not marked dirty here.
        /// </summary>
        public static void SpawnContentsAt(InventoryBase inventory, ICoreAPI api, Vec3d atPos, int start, int count)
        {
            if (inventory == null || api == null || count <= 0)
            {
                return;
            }

            foreach (var slot in Slots(inventory, start, count))
            {
                if (slot.Empty)
                {
                    continue;
                }

                var stack = slot.TakeOutWhole();
                if (stack != null)
                {
                    api.World.SpawnItemEntity(stack, atPos);
                }
            }
        }

        /// <summary>
        /// Without take-all, one take of min(size, quantity) is made. With take-all the slot is
        /// drained in chunks, e.g. 100 items with a chunk size of 64 go out as 64, then 36.
        /// onTakenStack sees each stack before GiveOrDrop hands it to the player.
        /// </summary>
        public static bool TryTakeFromSlot(
            ICoreAPI api,
            BlockPos pos,
            IPlayer byPlayer,
            ItemSlot sourceSlot,
            int quantity,
            Vec3d spawnOffset,
            int? takeAllChunkSize = null,
            Action<ItemStack>? onTakenStack = null)
        {
            if (sourceSlot.Empty || sourceSlot.Itemstack == null)
            {
                return false;
            }
            if (quantity <= 0)
            {
                return false;
            }

            var takeAll = quantity == int.MaxValue;
            var remaining = takeAll
                ? sourceSlot.StackSize
                : Math.Min(sourceSlot.StackSize, Math.Max(1, quantity));
            // Without an explicit chunk size, take-all drains the slot in a single piece.
            var chunkSize = Math.Max(1, takeAllChunkSize ?? remaining);
            var didTake = false;

            while (remaining > 0 && !sourceSlot.Empty && sourceSlot.Itemstack != null)
            {
                var takeCount = takeAll ? Math.Min(remaining, chunkSize) : remaining;
                var takenStack = sourceSlot.TakeOut(takeCount);
                if (takenStack == null || takenStack.StackSize <= 0)
                {
                    break;
                }

                onTakenStack?.Invoke(takenStack);
                GiveOrDrop(api, pos, byPlayer, takenStack, spawnOffset);
                remaining -= takenStack.StackSize;
                didTake = true;

                if (!takeAll)
                {
                    break;
                }
            }

            if (didTake)
            {
                sourceSlot.MarkDirty();
            }
            return didTake;
        }

        /// <summary>
        /// Null slots are skipped; the visual callback runs after all slots are marked.
        /// </summary>
        public static void MarkStorageDirty(Action? markVisualDirty, params ItemSlot[] slots)
        {
            foreach (var slot in slots)
            {
                slot?.MarkDirty();
            }
            markVisualDirty?.Invoke();
        }

        /// <summary>
        /// TryGiveItemstack may place only part of the stack, so whatever it leaves behind is
        /// spawned in the world.
        /// </summary>
        private static void GiveOrDrop(ICoreAPI api, BlockPos pos, IPlayer byPlayer, ItemStack stack, Vec3d spawnOffset)
        {
            // Leftovers spawn at the block's minimum corner shifted by spawnOffset.
            if (!byPlayer.InventoryManager.TryGiveItemstack(stack) || stack.StackSize > 0)
            {
                api.World.SpawnItemEntity(stack, pos.ToVec3d().Add(spawnOffset.X, spawnOffset.Y, spawnOffset.Z));
            }
        }
    }

}
