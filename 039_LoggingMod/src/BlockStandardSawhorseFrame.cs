/*
 * A sawhorse frame multiblock accepts two upgrades, both aimed at its controller block.
 * Right-clicking with iron plates swaps the whole multiblock at once for an advanced frame of the
 * same wood and facing, using up two plates. Any other held item starts a hold-to-nail bind
 * handled by a shared NailBindInteraction, and when that hold completes the frame becomes a
 * standard sawhorse whose code also carries the nail metal. Both paths find the controller from
 * the clicked position and check that it is still a standard frame. They then work out the facing
 * and the filler position and pass the swap to SawhorseFrameHelpers.ReplaceMultiblock.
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
    /// <summary>
    /// A standard sawhorse frame multiblock. Iron plates upgrade it to the advanced frame; nailing it with a
    /// hammer turns it into a standard sawhorse.
    /// </summary>
    public class BlockStandardSawhorseFrame : Block
    {
        // The counts of each material consumed to upgrade the frame.
        private const int RequiredPlates = 2;
        private const int RequiredNails = 20;
        private const float HoldDuration = 3f;

        // Only iron plates upgrade the frame.
        private static bool IsIronPlate(string path) => path == "metalplate-iron";

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            ItemSlot handSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            // This is null when the hand is empty; IsIronPlate then returns false and the nail
            // bind handles the click.
            string path = handSlot?.Itemstack?.Collectible?.Code?.Path;

            world.Logger.Warning("[LoggingMod] OnBlockInteractStart fired, heldPath={0}, isPlate={1}", path, IsIronPlate(path));

            // Iron plates upgrade the frame at once; anything else starts the nail bind.
            if (IsIronPlate(path))
            {
                // A plate-held right click must have two plates or do nothing; it must not stop as a
                // failed nail bind after the multiblock check fails.
                if (handSlot == null || handSlot.StackSize < RequiredPlates)
                    return false;

                if (world.Side != EnumAppSide.Client)
                {
                    // The clicked block may be either part of the frame, so the controller
                    // position is resolved first and checked by code path; if it resolves to some
                    // other block, nothing changes.
                    BlockPos controllerPos = SawhorseFrameHelpers.ResolveControllerPos(world, blockSel.Position, "standardsawhorseframe");
                    Block controllerBlock = world.BlockAccessor.GetBlock(controllerPos);
                    if (!controllerBlock.Code.Path.StartsWith("standardsawhorseframe"))
                        return false;

                    string woodType = controllerBlock.Variant.ContainsKey("wood") ? controllerBlock.Variant["wood"] : "oak";
                    BlockFacing facing = SawhorseFrameHelpers.ResolveFacing(controllerBlock, byPlayer);
                    // The target code is built from wood and facing; for example, oak facing east
                    // gives loggingmod:advancedsawhorseframea-oak-east.
                    Block advancedSawhorseFrame = world.GetBlock(new AssetLocation($"loggingmod:advancedsawhorseframea-{woodType}-{facing.Code}"));
                    Block advancedSawhorseFrameDefault = world.GetBlock(new AssetLocation("loggingmod:advancedsawhorseframea-oak-north"));

                    if (
                        advancedSawhorseFrame == null ||
                        advancedSawhorseFrame.Id == 0
                    )
                        return false;

                    // Consume the plates only once the upgrade is certain to take place.
                    handSlot.TakeOut(RequiredPlates);
                    handSlot.MarkDirty();

                    // The filler position is derived from the controller and the facing, not from
                    // the clicked position.
                    BlockPos fillerPos = SawhorseFrameHelpers.GetFillerPosForward(controllerPos, facing);
                    world.Logger.Debug("[LoggingMod] controller={0} facing={1} computedFillerPos={2} actualBlockThere={3}", controllerPos, facing.Code, fillerPos, world.BlockAccessor.GetBlock(fillerPos).Code);

                    SawhorseFrameHelpers.ReplaceMultiblock(world, byPlayer, controllerPos, fillerPos, advancedSawhorseFrame, "sounds/block/metal");
                }

                // The client plays the animation and returns true whenever two plates are held,
                // without seeing the server's checks.
                if (byPlayer is IClientPlayer clientPlayer)
                    clientPlayer.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);

                return true;
            }

            // Every non-plate item reaches this line, so it is NailBind.OnStart that filters the
            // item and the tool.
            return NailBind.OnStart(byPlayer);
        }

        public override bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
            => NailBind.OnStep(world, byPlayer, secondsUsed);

        public override bool OnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason)
        {
            // Unlike the bound splitting log, this accepts every cancel reason, moving away
            // included, and resets the bind each time.
            NailBind.OnCancel(world);

            return true;
        }

        public override void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // The nails are read before TryComplete takes them from the hand.
            string nailPath = byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack?.Collectible.Code.Path;
            // An unfinished hold returns with the frame unchanged.
            if (!NailBind.TryComplete(world, byPlayer, secondsUsed))
                return;

            // The controller is found again here because the hold may have ended on either part of
            // the frame.
            BlockPos controllerPos = SawhorseFrameHelpers.ResolveControllerPos(world, blockSel.Position, "standardsawhorseframe");
            Block controllerBlock = world.BlockAccessor.GetBlock(controllerPos);
            if (!controllerBlock.Code.Path.StartsWith("standardsawhorseframe"))
                return;

            string woodType = controllerBlock.Variant.ContainsKey("wood") ? controllerBlock.Variant["wood"] : "oak";
            // Takes the text after the last dash; for example, metalnailsandstrips-tinbronze gives
            // tinbronze, and a path without a dash uses copper.
            string nailType = nailPath.Contains("-") ? nailPath.Substring(nailPath.LastIndexOf('-') + 1) : "copper";
            BlockFacing facing = SawhorseFrameHelpers.ResolveFacing(controllerBlock, byPlayer);
            // For example, an oak frame with bismuthbronze nails facing south gives
            // loggingmod:sawhorsestandard-oak-bismuthbronze-south; if that lookup returns null,
            // the oak, copper, north block is tried instead.
            Block advancedSawhorseFrame = world.GetBlock(new AssetLocation($"loggingmod:sawhorsestandard-{woodType}-{nailType}-{facing.Code}"))
                ?? world.GetBlock(new AssetLocation("loggingmod:sawhorsestandard-oak-copper-north"));
            if (advancedSawhorseFrame == null || advancedSawhorseFrame.Id == 0)
                return;

            BlockPos fillerPos = SawhorseFrameHelpers.GetFillerPosForward(controllerPos, facing);
            SawhorseFrameHelpers.ReplaceMultiblock(world, byPlayer, controllerPos, fillerPos, advancedSawhorseFrame, "sounds/block/planks");
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            string woodType = world.BlockAccessor.GetBlock(pos).Variant.ContainsKey("wood") ? world.BlockAccessor.GetBlock(pos).Variant["wood"] : "oak";
            // Reads the wood variant of the broken block and looks up the matching plank; a plank
            // that is not registered gives no drops.
            Item plank = world.GetItem(new AssetLocation("game:plank-" + woodType));

            if (plank == null)
                return Array.Empty<ItemStack>();

            // Drops planks of the frame's wood.
            return new ItemStack[] { new ItemStack(plank, 36) };
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            // Copper nails are shown as the example nail item.
            Item nailsAndStrips = world.GetItem(new AssetLocation("game:metalnailsandstrips-copper"));
            Item ironPlate = world.GetItem(new AssetLocation("game:metalplate-iron"));
            // The two hints list twenty copper nails and two iron plates; if an item is not
            // registered, its hint is shown with no stacks.
            return new WorldInteraction[] {
                new WorldInteraction() {
                    ActionLangCode = "loggingmod:wi-standardsawhorseframe-nail",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = nailsAndStrips != null ? new ItemStack[] { new ItemStack(nailsAndStrips, RequiredNails) } : Array.Empty<ItemStack>()
                },
                new WorldInteraction() {
                    ActionLangCode = "loggingmod:wi-standardsawhorseframe-plate",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = ironPlate != null ? new ItemStack[] { new ItemStack(ironPlate, RequiredPlates) } : Array.Empty<ItemStack>()
                }
            };
        }

        // Nail bind for the underframe: copper or bronze nails with a hammer.
        private static readonly NailBindInteraction NailBind = new NailBindInteraction(
            path => !string.IsNullOrEmpty(path) &&
                path.Contains("metalnailsandstrips") &&
                (path.Contains("copper") || path.Contains("tinbronze") || path.Contains("bismuthbronze") || path.Contains("blackbronze")),
            RequiredNails,
            HoldDuration,
            EnumTool.Hammer
        );
    }
}
