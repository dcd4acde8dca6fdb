/*
 * Turns this frame block into loggingmod:stickstorage after the player holds right-click for three
 * seconds with at least four items whose code path contains "cattailtop". Start, Step and Stop
 * each check the held stack again. Step drives a HeldInteractionProgressBar, which Cancel and Stop
 * clear. On the server, Stop takes four items, clears the position, places the storage block with
 * DoPlaceBlock and plays a sound. A short timestamp then blocks a new start right after a
 * conversion. Breaking the frame yields sticks.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace LoggingMod
{
    /// <summary>
    /// Default roped cattail bundle (cattailtops) that is being turned into stick storage.
    /// When held with 4 cattail tops in hand for three seconds, consumes them and
    /// replaces itself with a stick storage block.
    /// </summary>
    public class BlockStickStorageFrame : Block
    {
        /// <summary>
        /// Environment.TickCount64 value in milliseconds, set by a completed Stop to 300 ms ahead.
        /// Until then, OnBlockInteractStart refuses to begin.
        /// </summary>
        private long _suppressStartUntilMs;
        private readonly HeldInteractionProgressBar _progress = new HeldInteractionProgressBar();

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // Just finished a placement; ignore immediate restarts.
            if (Environment.TickCount64 < _suppressStartUntilMs) return false;

            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            string? code = slot?.Itemstack?.Collectible?.Code?.Path;
            // Every refusal clears the progress bar so no bar from an earlier hold stays on
            // screen.
            if (string.IsNullOrEmpty(code) || !code.Contains("cattailtop")) { _progress.Clear(world); return false; }
            // Reaching this line means code was non-empty, so slot cannot be null here.
            if (slot!.StackSize < 4) { _progress.Clear(world); return false; }

            return true;
        }

        public override bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            string? code = slot?.Itemstack?.Collectible?.Code?.Path;
            if (string.IsNullOrEmpty(code) || !code.Contains("cattailtop")) return false;
            if (slot!.StackSize < 4) return false;
            if (byPlayer.Entity.World.Side == EnumAppSide.Client)
            {
                // On the client, a player that is not an IClientPlayer keeps holding but gets no
                // animation.
                if (byPlayer is not IClientPlayer cp) return true;
                cp.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
            }

            _progress.Update(world, secondsUsed, 3f);
            // Returning false once three seconds are reached ends the hold, which leads to
            // OnBlockInteractStop.
            return secondsUsed < 3f; // continue until hold duration elapsed
        }

        public override bool OnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason)
        {
            _progress.Clear(world);
            return true;
        }

        public override void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            _progress.Clear(world);
            // Allows a 0.1 s tolerance: a release at 2.95 s counts as finished, while one at 2.85
            // s does nothing beyond clearing the bar.
            if (secondsUsed < 3f - 0.1f) return;

            // Set on both sides before the side check, so each side blocks an immediate restart.
            _suppressStartUntilMs = Environment.TickCount64 + 300;
            if (world.Side != EnumAppSide.Server) return;

            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            string? code = slot?.Itemstack?.Collectible?.Code?.Path;
            if (string.IsNullOrEmpty(code) || !code.Contains("cattailtop")) return;
            // The held stack is checked again because the hand may have changed between the last
            // step and the release.
            if (slot == null || slot.StackSize < 4) return;

            var toBlock = world.GetBlock(new AssetLocation("loggingmod:stickstorage"));
            // A missing block or one with id 0 aborts the conversion before any items are taken.
            if (toBlock == null || toBlock.Id == 0) return;

            // The four items are taken only after the target block is confirmed to exist.
            slot.TakeOut(4);
            slot.MarkDirty();

            // Copies the position so the new selection does not share the original position
            // object.
            var pos = blockSel.Position.Copy();
            // Setting block id 0 clears the frame first, and DoPlaceBlock then fills the now empty
            // position.
            world.BlockAccessor.SetBlock(0, pos);
            var newSel = new BlockSelection { Position = pos, Face = BlockFacing.UP };
            toBlock.DoPlaceBlock(world, byPlayer, newSel, null);
            world.PlaySoundAt(new AssetLocation("sounds/block/wood"), pos, 0.0, byPlayer, true, 16f, 1f);
        }

        /// <summary>
        /// Drop sticks instead of the bundle itself.
        /// </summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            var sticks = world.GetItem(new AssetLocation("game:stick"));
            if (sticks == null) return Array.Empty<ItemStack>();

            // Always six sticks; dropQuantityMultiplier is not applied.
            int amount = 6;
            return new[] { new ItemStack(sticks, amount) };
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            // The hint shows four game:cattailtops, although any path containing "cattailtop" is
            // accepted.
            var tops = world.GetItem(new AssetLocation("game:cattailtops"));
            return new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = "loggingmod:wi-stickstorageframe-finish",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = tops != null ? new[] { new ItemStack(tops, 4) } : Array.Empty<ItemStack>()
                }
            };
        }
    }
}
