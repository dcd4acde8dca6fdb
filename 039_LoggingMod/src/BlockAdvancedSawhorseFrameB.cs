/*
 * Turns a placed advanced sawhorse frame into a finished advanced sawhorse after a timed
 * right-click hold with iron nails and strips, and sets what the frame drops and what its help
 * overlay shows. The four interaction callbacks all forward to one static NailBindInteraction, set
 * up with an item-path filter, 20 items, 3 seconds and a hammer. Only when its TryComplete returns
 * true does OnBlockInteractStop go on. It then finds the controller block, reads its wood variant
 * and facing, and swaps the frame's two positions for the matching sawhorse block.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace LoggingMod
{
    public class BlockAdvancedSawhorseFrameB : Block
    {
        private const int RequiredNails = 20;
        private const float HoldDuration = 3f;
        /// <summary>
        /// Because the field is static, one instance serves every placed frame of this block type,
        /// so any per-interaction state it keeps is shared between them. The filter accepts only
        /// the exact path metalnailsandstrips-iron.
        /// </summary>
        private static readonly NailBindInteraction NailBind = new NailBindInteraction(
            p => !string.IsNullOrEmpty(p) && p == "metalnailsandstrips-iron", RequiredNails, HoldDuration, EnumTool.Hammer);

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) =>
            NailBind.OnStart(byPlayer);

        public override bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) =>
            NailBind.OnStep(world, byPlayer, secondsUsed);

        public override bool OnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer,
            BlockSelection blockSel, EnumItemUseCancelReason cancelReason)
        {
            NailBind.OnCancel(world);
            return true;
        }

        public override void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!NailBind.TryComplete(world, byPlayer, secondsUsed)) return;

            // The clicked position is resolved to a controller position using the frame B path
            // prefix. The check below abandons the swap if that position does not hold a frame B
            // block.
            BlockPos controllerPos = SawhorseFrameHelpers.ResolveControllerPos(world, blockSel.Position, "advancedsawhorseframeb");
            Block currentBlock = world.BlockAccessor.GetBlock(controllerPos);
            if (!currentBlock.Code.Path.StartsWith("advancedsawhorseframeb")) return;

            string woodType = currentBlock.Variant.ContainsKey("wood") ? currentBlock.Variant["wood"] : "oak";
            BlockFacing facing = SawhorseFrameHelpers.ResolveFacing(currentBlock, byPlayer);
            // For wood pine facing east this looks up loggingmod:sawhorseadvanced-pine-east. If
            // that returns null, the oak-north block is used instead, and a null or Id 0 result
            // ends the interaction with nothing changed.
            Block advancedSawhorse = world.GetBlock(new AssetLocation("loggingmod:sawhorseadvanced-" + woodType + "-" + facing.Code))
                ?? world.GetBlock(new AssetLocation("loggingmod:sawhorseadvanced-oak-north"));
            if (advancedSawhorse == null || advancedSawhorse.Id == 0) return;

            // The filler position is derived from the controller and the resolved facing, and both
            // positions are handed to ReplaceMultiblock with the planks sound.
            BlockPos fillerPos = SawhorseFrameHelpers.GetFillerPosForward(controllerPos, facing);
            SawhorseFrameHelpers.ReplaceMultiblock(world, byPlayer, controllerPos, fillerPos, advancedSawhorse, "sounds/block/planks");
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
        {
            string wood = world.BlockAccessor.GetBlock(pos).Variant.ContainsKey("wood")
                ? world.BlockAccessor.GetBlock(pos).Variant["wood"]
                : "oak";

            Item plank = world.GetItem(new AssetLocation("game:plank-" + wood));
            Item metalPlate = world.GetItem(new AssetLocation("game:metalplate-iron"));
            Item rod = world.GetItem(new AssetLocation("game:rod-iron"));

            List<ItemStack> drops = new List<ItemStack>();
            // The refund is fixed at 36 planks of the frame's wood, 2 iron plates and 4 iron rods.
            // Any item missing from the registry is skipped, and dropQuantityMultiplier is not
            // applied.
            if (plank != null) drops.Add(new ItemStack(plank, 36));
            if (metalPlate != null) drops.Add(new ItemStack(metalPlate, 2));
            if (rod != null) drops.Add(new ItemStack(rod, 4));

            return drops.ToArray();
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(
            IWorldAccessor world,
            BlockSelection selection,
            IPlayer forPlayer)
        {
            Item nails = world.GetItem(new AssetLocation("game:metalnailsandstrips-iron"));

            return new WorldInteraction[]
            {
                new WorldInteraction
                {
                    ActionLangCode = "loggingmod:wi-advancedsawhorseframeb-nail",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = nails != null ? new[] { new ItemStack(nails, RequiredNails) } : Array.Empty<ItemStack>()
                }
            };
        }
    }
}
