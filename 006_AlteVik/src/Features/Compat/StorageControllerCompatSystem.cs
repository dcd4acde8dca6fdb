/*
 * Hooks an optional storage controller type, found by name at runtime, with two Harmony prefixes.
 * On the server tick, one slot's worth of items is pushed from the controller's inventory into
 * linked specialty storages in a fixed type priority, and the controller's own tick is skipped for
 * that tick only when a transfer succeeded. On linking, blocks whose entity class is in the
 * link-all set are handled by sending the link packet from the client, and the controller's own
 * link method never runs for them. The controller's link list and transfer limit are read by
 * reflection, so missing members fall back to null or 1.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AlteVik.Features.BlockPalet;
using AlteVik.Features.FirewoodHolder;
using AlteVik.Features.GemShelf;
using AlteVik.Features.IngotDisplay;
using AlteVik.Features.PowderJar;
using AlteVik.Features.StoneStorage;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.Compat
{
    internal static class StorageControllerCompatSystem
    {
        /// <summary>
        /// Full type name resolved through AccessTools.TypeByName; if that type is not loaded,
        /// nothing is patched.
        /// </summary>
        private const string StorageControllerTypeName = "storagecontroller.BlockEntityStorageController";

        /// <summary>
        /// Compared case-insensitively against Block.EntityClass; a block whose entity class is
        /// listed here bypasses the controller's own LinkChestPos entirely.
        /// </summary>
        private static readonly HashSet<string> LinkAllEntityClasses = new(StringComparer.OrdinalIgnoreCase)
        {
            "BlockEntityPowderJar",
            "BlockEntityStoneStorage",
            "BlockEntityFirewoodHolder",
            "BlockEntityIngotDisplay",
            "BlockEntityGemShelf",
            "BlockEntityPalet"
        };

        /// <summary>
        /// Set only once the controller type is found, so calls made before it loads can still
        /// retry; it is set before patching, so a failed patch is not retried.
        /// </summary>
        internal static bool patchAttempted;

        public static void TryApply(ICoreAPI api, Harmony harmony)
        {
            if (patchAttempted)
            {
                return;
            }

            Type? storageControllerType = AccessTools.TypeByName(StorageControllerTypeName);
            if (storageControllerType == null)
            {
                return;
            }

            patchAttempted = true;

            try
            {
                // Each method is patched only if found with this exact parameter list, so one can
                // be patched without the other.
                MethodInfo? serverTick = AccessTools.Method(storageControllerType, "OnServerTick", new[] { typeof(float) });
                MethodInfo? linkChestPos = AccessTools.Method(storageControllerType, "LinkChestPos", new[] { typeof(Block), typeof(int), typeof(int), typeof(int) });
                if (serverTick != null)
                {
                    harmony.Patch(serverTick, prefix: new HarmonyMethod(typeof(StorageControllerCompatPatches), nameof(StorageControllerCompatPatches.OnServerTickPrefix)));
                }

                if (linkChestPos != null)
                {
                    harmony.Patch(linkChestPos, prefix: new HarmonyMethod(typeof(StorageControllerCompatPatches), nameof(StorageControllerCompatPatches.LinkChestPosPrefix)));
                }

                api.Logger.Notification("[AlteVik.Code] QP Storage Controller compatibility enabled for specialty storage.");
            }
            catch (Exception ex)
            {
                api.Logger.Warning("[AlteVik.Code] QP Storage Controller compatibility could not be enabled: {0}", ex);
            }
        }

        private static bool IsLinkAllTarget(Block? block)
        {
            return block?.EntityClass != null && LinkAllEntityClasses.Contains(block.EntityClass);
        }

        private static bool TryMoveIntoSpecialtyStorage(object? storageController)
        {
            // Only a server-side controller with a non-empty inventory is handled; anything else
            // lets the original tick run.
            if (storageController is not BlockEntityContainer controllerContainer
                || controllerContainer.Api is not { Side: EnumAppSide.Server }
                || controllerContainer.Inventory == null
                || controllerContainer.Inventory.Empty)
            {
                return false;
            }

            List<BlockPos>? linkedPositions = GetContainerList(storageController);
            if (linkedPositions == null || linkedPositions.Count == 0)
            {
                return false;
            }

            int remainingWork = GetMaxTransferPerTick(storageController);
            for (int slotId = 0; slotId < controllerContainer.Inventory.Count; slotId++)
            {
                ItemSlot source = controllerContainer.Inventory[slotId];
                ItemStack? sourceStack = source.Itemstack;
                if (source.Empty || sourceStack == null || sourceStack.StackSize <= 0)
                {
                    continue;
                }

                // Returning here instead of continuing stops the whole scan at the first stack
                // with transition properties, leaving that tick to the controller's own logic.
                if (sourceStack.Collectible?.TransitionableProps != null)
                {
                    return false;
                }

                // The amount is capped by the per-tick limit: with MaxTransferPerTick 8 and a
                // source stack of 20, 8 items are offered.
                int quantity = Math.Min(source.StackSize, remainingWork);
                if (quantity <= 0 || !TryMoveIntoPriorityTargets(controllerContainer, linkedPositions, source, quantity))
                {
                    continue;
                }

                controllerContainer.MarkDirty();
                // At most one slot is moved per tick; the first success ends the scan and makes
                // the prefix skip the original tick.
                return true;
            }

            return false;
        }

        private static bool TryMoveIntoPriorityTargets(BlockEntityContainer controller, List<BlockPos> linkedPositions, ItemSlot sourceSlot, int quantity)
        {
            // Priorities are the outer loop, so a powder jar anywhere in the list is tried before
            // any stone storage; each position's block entity is looked up once per priority, six
            // passes in all.
            for (int priority = 0; priority <= 5; priority++)
            {
                foreach (BlockPos pos in linkedPositions)
                {
                    BlockEntity? blockEntity = controller.Api.World.BlockAccessor.GetBlockEntity(pos);
                    if (GetTargetPriority(blockEntity) == priority && TryPutIntoTarget(blockEntity, sourceSlot, quantity))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static int GetTargetPriority(BlockEntity? blockEntity)
        {
            // The order here sets the fill preference; -1 never matches any priority in the loop,
            // so other block entities are never targeted.
            return blockEntity switch
            {
                BlockEntityPowderJar => 0,
                BlockEntityStoneStorage => 1,
                BlockEntityFirewoodHolder => 2,
                BlockEntityIngotDisplay => 3,
                BlockEntityGemShelf => 4,
                BlockEntityPalet => 5,
                _ => -1
            };
        }

        private static bool TryPutIntoTarget(BlockEntity? blockEntity, ItemSlot sourceSlot, int quantity)
        {
            return blockEntity switch
            {
                BlockEntityPowderJar powderJar => TryPutIntoPowderJar(powderJar, sourceSlot, quantity),
                BlockEntityStoneStorage stoneStorage => stoneStorage.TryPut(sourceSlot, quantity),
                BlockEntityFirewoodHolder firewoodHolder => firewoodHolder.TryPut(sourceSlot, quantity),
                BlockEntityIngotDisplay ingotDisplay => TryPutIntoIngotDisplay(ingotDisplay, sourceSlot, quantity),
                BlockEntityGemShelf gemShelf => TryPutIntoGemShelf(gemShelf, sourceSlot, quantity),
                BlockEntityPalet palet => palet.TryPut(sourceSlot, quantity),
                _ => false
            };
        }

        private static bool TryPutIntoPowderJar(BlockEntityPowderJar powderJar, ItemSlot sourceSlot, int quantity)
        {
            for (int jarIndex = 0; jarIndex < powderJar.VisibleJarCount; jarIndex++)
            {
                if (powderJar.TryPut(sourceSlot, jarIndex, quantity))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool TryPutIntoIngotDisplay(BlockEntityIngotDisplay ingotDisplay, ItemSlot sourceSlot, int quantity)
        {
            // Six slots are scanned for an ingot display.
            if (TryPutIntoExistingStacksFirst(ingotDisplay, sourceSlot, 6, slotIndex => ingotDisplay.TryPut(sourceSlot, slotIndex, quantity)))
            {
                return true;
            }

            return false;
        }

        private static bool TryPutIntoGemShelf(BlockEntityGemShelf gemShelf, ItemSlot sourceSlot, int quantity)
        {
            // Twelve slots are scanned for a gem shelf.
            if (TryPutIntoExistingStacksFirst(gemShelf, sourceSlot, 12, slotIndex => gemShelf.TryPut(sourceSlot, slotIndex, quantity)))
            {
                return true;
            }

            return false;
        }

        private static bool TryPutIntoExistingStacksFirst(BlockEntityDisplay display, ItemSlot sourceSlot, int slotCount, Func<int, bool> tryPut)
        {
            var inventory = display.Inventory;
            var world = display.Api.World;
            // The caller has already checked that the source slot holds a stack.
            ItemStack sourceStack = sourceSlot.Itemstack!;

            // Fill matching partial stacks before opening new slots.
            for (int slotIndex = 0; slotIndex < slotCount; slotIndex++)
            {
                ItemSlot targetSlot = inventory[slotIndex];
                // Stacks count as matching when they are equal while ignoring the attributes in
                // GlobalConstants.IgnoredStackAttributes.
                if (targetSlot.Empty || targetSlot.Itemstack == null || !targetSlot.Itemstack.Equals(world, sourceStack, GlobalConstants.IgnoredStackAttributes))
                {
                    continue;
                }

                if (tryPut(slotIndex))
                {
                    return true;
                }
            }

            // Second pass only tries empty slots, after no matching stack took the items.
            for (int slotIndex = 0; slotIndex < slotCount; slotIndex++)
            {
                if (!inventory[slotIndex].Empty)
                {
                    continue;
                }

                if (tryPut(slotIndex))
                {
                    return true;
                }
            }

            return false;
        }

        private static List<BlockPos>? GetContainerList(object storageController)
        {
            // Returns null when the property is missing or is not a List<BlockPos>, which the
            // caller treats as no linked storage.
            return AccessTools.Property(storageController.GetType(), "ContainerList")?.GetValue(storageController) as List<BlockPos>;
        }

        private static int GetMaxTransferPerTick(object storageController)
        {
            object? value = AccessTools.Property(storageController.GetType(), "MaxTransferPerTick")?.GetValue(storageController);
            // A missing, non-int or non-positive value falls back to 1 item per tick.
            return value is int transferPerTick && transferPerTick > 0 ? transferPerTick : 1;
        }

        private static class StorageControllerCompatPatches
        {
            public static bool OnServerTickPrefix(object __instance)
            {
                try
                {
                    if (TryMoveIntoSpecialtyStorage(__instance))
                    {
                        // Skipping the original only after a successful transfer keeps the
                        // controller's normal behaviour whenever specialty storage takes nothing.
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged with their message only, and the original tick still runs.
                    if (__instance is BlockEntity blockEntity)
                    {
                        blockEntity.Api?.Logger.Warning("[AlteVik.Code] QP Storage Controller specialty transfer skipped: {0}", ex.Message);
                    }
                }

                return true;
            }

            public static bool LinkChestPosPrefix(object __instance, Block toblock, int tox, int toy, int toz)
            {
                if (!IsLinkAllTarget(toblock) || __instance is not BlockEntity blockEntity || blockEntity.Api is not ICoreClientAPI capi)
                {
                    // Non-target blocks return true so the original runs; target blocks on the
                    // server, or with a non-block-entity instance, return false and are not linked
                    // at all.
                    return !IsLinkAllTarget(toblock);
                }

                // The packet id comes from the controller's static linkChestPacket field when it
                // is an int, otherwise a fixed fallback id is used.
                int packetId = (AccessTools.Field(__instance.GetType(), "linkChestPacket")?.GetValue(null) as int?) ?? 320003;
                // The target position keeps the controller's dimension so the server resolves it
                // in the same dimension.
                byte[] data = SerializerUtil.Serialize(new BlockPos(tox, toy, toz, blockEntity.Pos.dimension));
                capi.Network.SendBlockEntityPacket(blockEntity.Pos, packetId, data);
                return false;
            }
        }
    }
}
