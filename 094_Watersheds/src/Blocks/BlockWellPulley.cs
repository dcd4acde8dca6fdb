/*
 * Block for a well pulley that sends each player interaction either to the bucket logic of its
 * BlockEntityWellPulley or to the base block handling. With Ctrl held, start begins a bucket
 * operation, each step continues it on the server, and stop ends it. Without Ctrl, the entity's
 * bucket handling gets the first try, and the base handling runs otherwise. The rope state is
 * compared before and after the base call, so the block and its entity are redrawn and synced when
 * a rope is removed or attached.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Watersheds.BlockEntities;
using Watersheds.Config;

namespace Watersheds.Blocks
{
    public class BlockWellPulley : Block
    {
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockEntityWellPulley blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityWellPulley;
            // Captured before any handling so the detach and attach branches below can compare
            // against it.
            bool preHasRopeAttached = blockEntity?.HasRopeAttached ?? false;
            bool isRopeInMainHand = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.Collectible?.Code?.Path == "rope";
            bool mainHandEmpty = byPlayer.InventoryManager.ActiveHotbarSlot?.Empty ?? true;

            if (byPlayer.Entity.Controls.CtrlKey && blockEntity != null && blockEntity.CanOperateBucket)
            {
                return blockEntity.HandleBucketOperation(isStarting: true);
            }

            // Ctrl with a rope but no operable bucket is refused, so the base handling never sees
            // it.
            if (byPlayer.Entity.Controls.CtrlKey && blockEntity != null && blockEntity.HasRopeAttached)
            {
                return false;
            }

            bool isBucketHoldingLiquidContainer = false;
            ItemStack? itemStack = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack;
            if (itemStack?.Collectible is BlockLiquidContainerBase liquidContainerBase)
            {
                // Only open containers that allow held liquid transfer and hold under 20 litres
                // count; a 10-litre one passes, a 20-litre one fails.
                isBucketHoldingLiquidContainer = liquidContainerBase.AllowHeldLiquidTransfer && liquidContainerBase.IsTopOpened == true && liquidContainerBase.CapacityLitres < 20;
            }
            // With such a container and a filled bucket slot, the interaction is claimed with no
            // further handling.
            if (isBucketHoldingLiquidContainer && blockEntity != null && !blockEntity.BucketSlot.Empty && !byPlayer.Entity.Controls.CtrlKey)
            {
                return true;
            }
            // Holding a rope skips the bucket interaction so the rope reaches the base handling.
            if (!isRopeInMainHand && !byPlayer.Entity.Controls.CtrlKey && blockEntity != null && blockEntity.TryHandleBucketInteraction(byPlayer))
            {
                return true;
            }

            if (byPlayer.Entity.Controls.CtrlKey)
            {
                return false;
            }

            bool success = base.OnBlockInteractStart(world, byPlayer, blockSel);
            // Detach case: the base call succeeded with an empty hand while a rope was attached;
            // redraw and sync only if the rope is actually gone now.
            if (success && mainHandEmpty && preHasRopeAttached)
            {
                bool postHasRopeAttached = blockEntity?.HasRopeAttached ?? false;
                if (!postHasRopeAttached)
                {
                    world.BlockAccessor.MarkBlockDirty(blockSel.Position);
                    world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                }
            }
            else if (isRopeInMainHand && !preHasRopeAttached)
            {
                // Internal game Update -> Client thread relies on ClothManager.GetClothSystemAttachedToBlock(bpos) which is too soon.
                // So we add a small delay here to let the client asynchronously wait for rope attachement info to be done in the Cloth/DotNet Ball and Stick module.
                world.Api.Event.RegisterCallback(_ =>
                {
                    // Runs 200 ms later; the entity is notified and marked dirty only if the rope
                    // is attached by then.
                    if (blockEntity?.HasRopeAttached == true)
                    {
                        blockEntity.OnRopeAttached();
                        world.BlockAccessor.MarkBlockDirty(blockSel.Position);
                        world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                    }
                }, 200);
            }
            return success;
        }

        public override bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (byPlayer.Entity.Controls.CtrlKey)
            {
                if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityWellPulley blockEntityWellPulleyStart)
                {
                    // The client only keeps the interaction alive; the bucket is advanced on the
                    // server.
                    if (world.Side == EnumAppSide.Client) return true;
                    blockEntityWellPulleyStart.ContinueBucketOperation();
                    return true;
                }
            }

            // Ctrl without a pulley entity ends the interaction.
            if (byPlayer.Entity.Controls.CtrlKey)
            {
                return false;
            }

            bool result = base.OnBlockInteractStep(secondsUsed, world, byPlayer, blockSel);

            return result;
        }

        public override void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // Server-side cleanup: with Ctrl the bucket operation stops, otherwise the entity's
            // interaction state is reset.
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityWellPulley blockEntityWellPulley)
            {
                if (byPlayer.Entity.Controls.CtrlKey)
                {
                    if (world.Side == EnumAppSide.Server)
                    {
                        blockEntityWellPulley.StopBucketOperation();
                    }
                }
                else
                {
                    if (world.Side == EnumAppSide.Server)
                    {
                        blockEntityWellPulley.ResetInteraction();
                    }
                }
            }
            // Matches start and step, which never pass a Ctrl interaction to the base block.
            if (!byPlayer.Entity.Controls.CtrlKey)
            {
                base.OnBlockInteractStop(secondsUsed, world, byPlayer, blockSel);
            }
        }
    }
}
