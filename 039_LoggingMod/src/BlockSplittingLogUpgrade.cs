/*
 * Three blocks form a chain of upgrades on one position, and each step swaps the block in place
 * with ExchangeBlock while keeping the wood variant, which defaults to oak when the block has
 * none. A splitting log worked with a chisel in the active hotbar slot and a hammer in the left
 * hand becomes a debarked splitting log. The debarked log takes two iron hoops to become a bound
 * log. The bound log, held with iron nails and strips through a shared NailBindInteraction,
 * becomes an advanced splitting log. The server handles block changes, item use and sounds, while
 * the client plays the first-person animation.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace LoggingMod
{
    public class BlockSplittingLogUpgrade : BlockSplittingLog
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            ItemSlot handSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // Any other held item falls through to the ordinary splitting-log behaviour, so this
            // override only steps in for chisel use.
            if (
                handSlot?.Itemstack?.Collectible?.Tool != EnumTool.Chisel
            )
                return base.OnBlockInteractStart(world, byPlayer, blockSel);

            ItemSlot toolSlot = byPlayer.Entity.LeftHandItemSlot;

            // The hammer must be in the left hand; a chisel without it also falls back to the base
            // behaviour.
            if (toolSlot?.Itemstack?.Collectible?.Tool != EnumTool.Hammer)
                return base.OnBlockInteractStart(world, byPlayer, blockSel);

            if (world.Side != EnumAppSide.Client)
            {
                // Reads the clicked block's wood variant; for example, wood=birch leads to the
                // code loggingmod:debarkedsplittinglog-birch.
                string woodType = world.BlockAccessor.GetBlock(blockSel.Position).Variant.ContainsKey("wood") ? world.BlockAccessor.GetBlock(blockSel.Position).Variant["wood"] : "oak";

                Block debarkedSplittingLog = world.GetBlock(new AssetLocation("loggingmod:debarkedsplittinglog-" + woodType));

                if (
                    debarkedSplittingLog == null ||
                    debarkedSplittingLog.Id == 0
                )
                    return false;

                // The swap runs only after the target block has resolved, and the chisel is
                // damaged after it; a failed lookup returns false with nothing changed.
                world.BlockAccessor.ExchangeBlock(debarkedSplittingLog.Id, blockSel.Position);

                handSlot.Itemstack.Collectible.DamageItem(world, byPlayer.Entity, handSlot);
                world.PlaySoundAt(new AssetLocation("sounds/tool/chisel1"), blockSel.Position, 0.0, byPlayer, true, 16, 1f);
            }

            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack);

            // The client returns true here without knowing whether the server found the target
            // block.
            return true;
        }
    }

    public class BlockDebarkdSplittingLog : Block
    {
        // The number of iron hoops consumed to bind the debarked splitting log.
        private const int RequiredHoops = 2;

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            ItemSlot handSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // Accepts any held item whose code path starts with hoop-iron; a missing stack,
            // collectible or code fails the pattern match and ends here.
            if (
                handSlot?.Itemstack?.Collectible?.Code?.Path is not {} path ||
                string.IsNullOrEmpty(path) ||
                !path.StartsWith("hoop-iron")
            )
                return false;

            // Require both hoops held in the active slot before committing to removing either of them.
            if (handSlot.StackSize < RequiredHoops)
                return false;

            if (world.Side != EnumAppSide.Client)
            {
                string woodType = world.BlockAccessor.GetBlock(blockSel.Position).Variant.ContainsKey("wood") ? world.BlockAccessor.GetBlock(blockSel.Position).Variant["wood"] : "oak";

                Block boundSplittingLog = world.GetBlock(new AssetLocation("loggingmod:boundsplittinglog-" + woodType));

                if (
                    boundSplittingLog == null ||
                    boundSplittingLog.Id == 0
                )
                    return false;

                world.BlockAccessor.ExchangeBlock(boundSplittingLog.Id, blockSel.Position);

                // Takes the hoops only after the block swap has happened; the stack-size check
                // above ensures at least two are present.
                handSlot.TakeOut(RequiredHoops);
                handSlot.MarkDirty();
                world.PlaySoundAt(new AssetLocation("sounds/block/anvil"), blockSel.Position, 0.0, byPlayer, true, 16, 1f);
            }

            if (byPlayer is IClientPlayer clientPlayer)
                clientPlayer.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);

            return true;
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            Item ironHoop = world.GetItem(new AssetLocation("game:hoop-iron"));
            // Shows two iron hoops when that item is registered; otherwise the same hint text is
            // shown with no stacks.
            return new WorldInteraction[] {
                new WorldInteraction() {
                    ActionLangCode = "loggingmod:wi-debarkedsplittinglog-hoop",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = ironHoop != null ? new ItemStack[] { new ItemStack(ironHoop, RequiredHoops) } : Array.Empty<ItemStack>()
                }
            };
        }
    }

    public class BlockBoundSplittingLog : Block
    {
        // The number of nails consumed by the bind once the hold completes.
        private const int RequiredNails = 8;
        private const float HoldDuration = 3f;

        /// <summary>
        /// Start, step, cancel and stop all forward to the one static NailBind, so every bound log
        /// shares that single instance.
        /// </summary>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
            => NailBind.OnStart(byPlayer);

        public override bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
            => NailBind.OnStep(world, byPlayer, secondsUsed);

        public override bool OnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason)
        {
            // Moving away does not cancel the hold.
            if (cancelReason == EnumItemUseCancelReason.MovedAway)
                return false;

            // Any cancel reason other than moving away resets the bind and lets the cancel go
            // through.
            NailBind.OnCancel(world);

            return true;
        }

        public override void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // NailBind is given the elapsed hold time and decides whether the bind finished; if it
            // did not, the block stays as it is.
            if (!NailBind.TryComplete(world, byPlayer, secondsUsed))
                return;

            // Same wood lookup as the earlier steps; for example, a spruce bound log resolves
            // loggingmod:advancedsplittinglog-spruce.
            string woodType = world.BlockAccessor.GetBlock(blockSel.Position).Variant.ContainsKey("wood") ? world.BlockAccessor.GetBlock(blockSel.Position).Variant["wood"] : "oak";

            Block advancedSplittingLog = world.GetBlock(new AssetLocation("loggingmod:advancedsplittinglog-" + woodType));

            if (
                advancedSplittingLog == null ||
                advancedSplittingLog.Id == 0
            )
                return;

            world.BlockAccessor.ExchangeBlock(advancedSplittingLog.Id, blockSel.Position);

            // Damage goes to the left-hand item, if any, as in the chisel step; this method does
            // not touch the active slot directly.
            byPlayer.Entity.LeftHandItemSlot?.Itemstack?.Collectible.DamageItem(world, byPlayer.Entity, byPlayer.Entity.LeftHandItemSlot);
            world.PlaySoundAt(new AssetLocation("sounds/block/anvil"), blockSel.Position, 0.0, byPlayer, true, 16, 1f);
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            Item nailsAndStrips = world.GetItem(new AssetLocation("game:metalnailsandstrips-iron"));
            return new WorldInteraction[] {
                new WorldInteraction() {
                    ActionLangCode = "loggingmod:wi-boundsplittinglog-nail",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = nailsAndStrips != null ? new ItemStack[] { new ItemStack(nailsAndStrips, RequiredNails) } : Array.Empty<ItemStack>()
                }
            };
        }

        /// <summary>
        /// Matches any item path containing metalnailsandstrips-iron, and is built with a count of
        /// eight, a three-second hold and the hammer tool type.
        /// </summary>
        private static readonly NailBindInteraction NailBind = new NailBindInteraction(
            path => !string.IsNullOrEmpty(path) && path.Contains("metalnailsandstrips-iron"),
            RequiredNails,
            HoldDuration,
            EnumTool.Hammer
        );
    }
}
