/*
 * Turns a heating rack frame into a resin rack after a 3-second right-click hold with 6 rope
 * items, using the same NailBindInteraction flow as the sawhorse frame but with no tool
 * requirement. On completion it resolves the controller position and reads the color variant and
 * facing. It then clears both frame positions and places the resin rack one block above the
 * controller instead of in the frame's place. Breaking the frame drops one fired bowl of its
 * color.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace LoggingMod
{
    public class BlockHeatingRackFrame : Block
    {
        private const int RequiredRope = 6;
        private const float HoldDuration = 3f;
        private static readonly NailBindInteraction RopeBind = new NailBindInteraction(
            p => !string.IsNullOrEmpty(p) && p.Contains("rope"), RequiredRope, HoldDuration, null);

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) =>
            RopeBind.OnStart(byPlayer);

        public override bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) =>
            RopeBind.OnStep(world, byPlayer, secondsUsed);

        public override bool OnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer,
            BlockSelection blockSel, EnumItemUseCancelReason cancelReason)
        {
            RopeBind.OnCancel(world);
            return true;
        }

        public override void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!RopeBind.TryComplete(world, byPlayer, secondsUsed)) return;

            BlockPos controllerPos = SawhorseFrameHelpers.ResolveControllerPos(world, blockSel.Position, "heatingrackframe");
            Block currentBlock = world.BlockAccessor.GetBlock(controllerPos);
            if (!currentBlock.Code.Path.StartsWith("heatingrackframe")) return;

            BlockFacing facing = SawhorseFrameHelpers.ResolveFacing(currentBlock, byPlayer);
            // A missing color variant falls back to fire, giving for example
            // loggingmod:resinrack-fire-north. If the faced variant is not found, the north
            // variant of the same color is tried.
            string color = currentBlock.Variant.ContainsKey("color") ? currentBlock.Variant["color"] : "fire";

            Block resinRack = world.GetBlock(new AssetLocation("loggingmod:resinrack-" + color + "-" + facing.Code))
                ?? world.GetBlock(new AssetLocation("loggingmod:resinrack-" + color + "-north"));
            if (resinRack == null || resinRack.Id == 0) return;

            BlockPos fillerPos = SawhorseFrameHelpers.GetFillerPosForward(controllerPos, facing);
            // Both frame blocks are cleared before the rack is placed, so the filler and
            // controller positions end up empty and only the position above the controller is
            // occupied.
            world.BlockAccessor.SetBlock(0, fillerPos);
            world.BlockAccessor.SetBlock(0, controllerPos);

            BlockPos top = controllerPos.UpCopy(1);
            SawhorseFrameHelpers.PlaceFacingBlock(world, byPlayer, top, resinRack);
            world.PlaySoundAt(new AssetLocation("sounds/block/wood"), top, 0, byPlayer, true, 16f);
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
        {
            Block current = world.BlockAccessor.GetBlock(pos);
            string color = current.Variant.ContainsKey("color") ? current.Variant["color"] : "fire";
            // The fired bowl is a block, not an item, so it is looked up with GetBlock.
            // dropQuantityMultiplier is ignored.
            Block firedBowl = world.GetBlock(new AssetLocation("game:bowl-" + color + "-fired"));
            return firedBowl == null ? Array.Empty<ItemStack>() : new[] { new ItemStack(firedBowl, 1) };
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(
            IWorldAccessor world,
            BlockSelection selection,
            IPlayer forPlayer)
        {
            Item rope = world.GetItem(new AssetLocation("game:rope"));

            return new WorldInteraction[]
            {
                new WorldInteraction
                {
                    ActionLangCode = "loggingmod:wi-heatingrackframe-bind",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = new[] { new ItemStack(rope, RequiredRope) }
                }
            };
        }
    }
}
