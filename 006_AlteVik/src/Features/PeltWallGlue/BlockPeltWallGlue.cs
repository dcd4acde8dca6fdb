/*
 * Block for the pelt wall display that sends right-click interactions to BlockEntityPeltWallGlue.
 * On load it enables priority interaction and, on the client only, builds add and take help
 * entries. OnBlockInteractStart spawns the block entity on the server if it is missing. Otherwise
 * it hands the active hotbar slot, IsHideLike and the entity's TryPut and TryTake to the shared
 * add/take handler.
 */
using System;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Util;

namespace AlteVik.Features.PeltWallGlue
{
    public sealed class BlockPeltWallGlue : Block
    {
        private WorldInteraction[] interactions;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            PlacedPriorityInteract = true;

            // Interaction help is built only on the client; elsewhere interactions stays null, and
            // GetPlacedBlockInteractionHelp then returns only the base entries.
            if (api.Side != EnumAppSide.Client)
            {
                return;
            }

            interactions = StorageInteractionUtil.GetOrCreateSimpleAddTakeInteraction(
                api,
                this,
                "peltwallglue");
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            if (interactions == null)
            {
                return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
            }

            return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
        {
            if (blockSel == null)
            {
                return false;
            }

            BlockEntityPeltWallGlue be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityPeltWallGlue;
            if (be == null)
            {
                // With no block entity, the server spawns one and marks it dirty. Both sides
                // return true to use up the click, so the player has to click again to place an
                // item.
                if (api.Side == EnumAppSide.Server)
                {
                    world.BlockAccessor.SpawnBlockEntity("BlockEntityPeltWallGlue", blockSel.Position);
                    world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                }

                return true;
            }

            ItemSlot activeSlot = player.InventoryManager?.ActiveHotbarSlot;
            return StorageInteractionUtil.HandleSimpleAddTake(
                api,
                this,
                player,
                activeSlot,
                IsHideLike,
                slot => be.TryPut(slot),
                () => be.TryTake(player));
        }

        /// <summary>
        /// Checks only for the "hide-" prefix, ignoring case. A null stack, collectible or code
        /// gives false.
        /// </summary>
        private static bool IsHideLike(ItemStack stack)
        {
            string path = stack?.Collectible?.Code?.Path;
            return !string.IsNullOrWhiteSpace(path) && path.StartsWith("hide-", StringComparison.OrdinalIgnoreCase);
        }
    }
}
