/*
 * Converts a placed storagerackframe into an empty trunkstorage block of the same wood. This
 * happens after a three-second hold with ten iron nails in hand and a hammer required in the
 * offhand. The hold checks and progress are handled by a static NailBindInteraction that every
 * frame of this class shares. Stop goes on only when TryComplete returns true. It then finds the
 * controller position, reads the wood and facing, picks the target block and replaces the
 * controller and its filler through SawhorseFrameHelpers. Breaking the frame yields rods and
 * planks instead of the frame.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace LoggingMod
{
    /// <summary>
    /// Default roped rack bundle: nailed with 10 iron nails, then replaced in place with an empty
    /// trunk storage block (trunkstorage-{wood}-empty-{facing}).
    /// </summary>
    public class BlockStorageRackFrame : Block
    {
        private const int RequiredNails = 10;
        private const float HoldDuration = 3f;

        /// <summary>
        /// Accepts any held item whose code path contains "metalnailsandstrips-iron".
        /// </summary>
        private static readonly NailBindInteraction NailBind = new NailBindInteraction(
            path => !string.IsNullOrEmpty(path) && path.Contains("metalnailsandstrips-iron"),
            RequiredNails,
            HoldDuration,
            requiredOffhandTool: EnumTool.Hammer);

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
            => NailBind.OnStart(byPlayer);

        public override bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
            => NailBind.OnStep(world, byPlayer, secondsUsed);

        public override bool OnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason)
        {
            NailBind.OnCancel(world);
            return true;
        }

        public override void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!NailBind.TryComplete(world, byPlayer, secondsUsed)) return;

            // The rest of the conversion works from the position ResolveControllerPos returns.
            // That block must still be a storagerackframe for anything to be placed.
            BlockPos pos = SawhorseFrameHelpers.ResolveControllerPos(world, blockSel.Position, "storagerackframe");
            Block current = world.BlockAccessor.GetBlock(pos);
            if (!current.Code.Path.StartsWith("storagerackframe")) return;

            // Without a wood variant, oak is used. For example, wood "birch" facing east requests
            // loggingmod:trunkstorage-birch-empty-east.
            string wood = current.Variant.ContainsKey("wood") ? current.Variant["wood"] : "oak";
            BlockFacing facing = SawhorseFrameHelpers.ResolveFacing(current, byPlayer);

            // If the wood and facing combination has no block, it falls back to the oak,
            // north-facing variant.
            Block toBlock = world.GetBlock(new AssetLocation($"loggingmod:trunkstorage-{wood}-empty-{facing.Code}"))
                         ?? world.GetBlock(new AssetLocation("loggingmod:trunkstorage-oak-empty-north"));
            if (toBlock == null || toBlock.Id == 0) return;

            // The filler position comes from the controller position and the resolved facing. Both
            // positions are then passed to ReplaceMultiblock together.
            BlockPos fillerPos = SawhorseFrameHelpers.GetFillerPosBackward(pos, facing);
            SawhorseFrameHelpers.ReplaceMultiblock(world, byPlayer, pos, fillerPos, toBlock, soundPath: "sounds/block/metal");
        }

        /// <summary>
        /// Drop 4 iron rods + 36 planks when broken.
        /// </summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Uses the same oak fallback as the conversion when the block has no wood variant.
            string wood = world.BlockAccessor.GetBlock(pos).Variant.ContainsKey("wood") ? world.BlockAccessor.GetBlock(pos).Variant["wood"] : "oak";
            var ironRod = world.GetItem(new AssetLocation("game:rod-iron"));
            var planks = world.GetItem(new AssetLocation($"game:plank-{wood}"));
            var drops = new List<ItemStack>();
            if (ironRod != null) drops.Add(new ItemStack(ironRod, 4));
            if (planks != null) drops.Add(new ItemStack(planks, 36));
            // Any item that cannot be found is left out, so the result may hold one stack, or
            // none.
            return drops.ToArray();
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            var nails = world.GetItem(new AssetLocation("game:metalnailsandstrips-iron"));
            return new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = "loggingmod:wi-storagerackframe-nail",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = nails != null ? new[] { new ItemStack(nails, RequiredNails) } : Array.Empty<ItemStack>()
                }
            };
        }
    }
}
