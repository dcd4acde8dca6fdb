/*
 * Lets a player debark a splitting log by right-clicking with a chisel in the active hotbar slot
 * and a hammer in the left hand. The server exchanges the block for
 * loggingmod:debarkedsplittinglog-<wood>, damages the chisel and plays a chisel sound. The client
 * plays the swing animation.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace LoggingMod
{
    public class BlockBehaviorSplittingLogUpgrade : BlockBehavior
    {
        public BlockBehaviorSplittingLogUpgrade(Block block) : base(block)
        {
        }

        public override bool OnBlockInteractStart(
            IWorldAccessor world,
            IPlayer byPlayer,
            BlockSelection blockSel,
            ref EnumHandling handling)
        {
            var held = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (held == null || held.Itemstack?.Collectible?.Tool != EnumTool.Chisel) return false;

            var offHand = byPlayer.Entity.LeftHandItemSlot;
            if (offHand == null || offHand.Itemstack?.Collectible?.Tool != EnumTool.Hammer) return false;

            // Handling is claimed before the wood variant and the target block are checked, and
            // those checks run only on the server. A block lacking a wood variant or a registered
            // debarked form therefore still has default handling prevented. In that case the
            // server returns false while the client returns true.
            handling = EnumHandling.PreventDefault;

            if (world.Side == EnumAppSide.Server)
            {
                string woodType = block.Variant.ContainsKey("wood") ? block.Variant["wood"] : null;
                if (woodType == null) return false;

                Block debarkedLog = world.GetBlock(new AssetLocation("loggingmod:debarkedsplittinglog-" + woodType));
                if (debarkedLog == null || debarkedLog.Id == 0) return false;

                world.BlockAccessor.ExchangeBlock(debarkedLog.Id, blockSel.Position);
                held.Itemstack.Collectible.DamageItem(world, byPlayer.Entity, held);
                world.PlaySoundAt(new AssetLocation("sounds/tool/chisel1"), blockSel.Position, 0, byPlayer, true, 16f);
            }

            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack);
            return true;
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(
            IWorldAccessor world,
            BlockSelection selection,
            IPlayer forPlayer,
            ref EnumHandling handling)
        {
            return new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = "loggingmod:wi-splittinglog-upgrade",
                    MouseButton = EnumMouseButton.Right
                }
            };
        }
    }
}
