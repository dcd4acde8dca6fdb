/*
 * A wall-mounted empty torch holder whose code carries a side and a plank type. Interacting with a
 * lit basic torch swaps it for the filled wall holder with the same side and plank and uses up the
 * torch. Picking or breaking it gives the wooden holder item of the same plank, and the block
 * itself if that item is missing. Each neighbour change checks the block behind the holder and
 * breaks the holder when that block is air or its facing side is not solid.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;


namespace syvafen.src.legacy
{
    // Block upon interact: change empty to filled (all directions)
    public class WallEmpty : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // Without a selection or a player there is nothing to read the position or the held
            // item from.
            if (blockSel == null || byPlayer == null)
                return false;

            BlockPos pos = blockSel.Position;
            Block blockNow = world.BlockAccessor.GetBlock(pos);
            ItemSlot activeHotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            if (activeHotbarSlot?.Itemstack?.Collectible?.Code.Path.Equals("torch-basic-lit-up") == true)
            {
                if (blockNow?.FirstCodePart(0) == "wallempty")
                {
                    // Example: wallempty-north-oak gives side north and plank oak and swaps to
                    // syvafen:wallfilled-north-oak.
                    string side = blockNow.Variant["side"];
                    string plank = blockNow.Variant["plank"];

                    string blockToCode = "syvafen:wallfilled-" + side + "-" + plank;

                    Block blockTo = world.GetBlock(new AssetLocation(blockToCode));

                    // If the filled code is not registered, the swap is logged and skipped, the
                    // torch stays in hand and the method returns false.
                    if (blockTo != null)
                    {
                        world.BlockAccessor.SetBlock(blockTo.BlockId, pos);
                        activeHotbarSlot.TakeOut(1);
                        activeHotbarSlot.MarkDirty();

                        var craftSound = new AssetLocation("syvafen:sounds/planks");
                        world.PlaySoundAt(craftSound, pos.X, pos.Y, pos.Z, byPlayer, false, 16, 1);

                        return true;
                    }
                    else
                    {
                        world.Logger.Notification("PribeTec: Missing block " + blockToCode);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Picking the block gives the holder item of the same plank, not the block.
        /// </summary>
        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            var block = world.BlockAccessor.GetBlock(pos);
            // A null Variant or a null plank value falls back to oak.
            var plankType = block.Variant?["plank"] ?? "oak";

            string dropCode = "syvafen:woodenholder-" + plankType;
            var drop = world.GetItem(new AssetLocation(dropCode));

            if (drop == null)
            {
                world.Logger.Notification("PribeTec: Missing item for " + dropCode + ", falling back to block itself.");
                return new ItemStack(block, 1);
            }

            return new ItemStack(drop, 1);
        }

        // upon break: drop the holder item
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            var block = world.BlockAccessor.GetBlock(pos);

            // The same plank lookup as for picking, so the drop matches the wood the holder was
            // placed from.
            var plankType = block.Variant?["plank"] ?? "oak";

            string fallbackDrop = "syvafen:woodenholder-" + plankType;
            var drop = world.GetItem(new AssetLocation(fallbackDrop));

            if (drop == null)
            {
                world.Logger.Notification("PribeTec: Missing drop item " + fallbackDrop + ", falling back to block itself.");
                return new ItemStack[] { new ItemStack(block) };
            }

            return new ItemStack[] {
                new ItemStack(drop, (int)(1 * dropQuantityMultiplier))
            };
        }

        // upon losing the supporting wall: remove self
        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            // The base handling runs first, then the support check.
            base.OnNeighbourBlockChange(world, pos, neibpos);

            // The holder faces along its side variant, and its support lies one step the opposite
            // way: side east puts the wall at the west neighbour, and that wall's east face, which
            // touches the holder, must be solid.
            BlockFacing facing = BlockFacing.FromCode(world.BlockAccessor.GetBlock(pos).Variant?["side"]);
            BlockPos wallPos = pos.AddCopy(facing.Opposite);

            Block sourceBlock = world.BlockAccessor.GetBlock(wallPos);

            // Id 0 is air; the holder is broken with no player as breaker.
            if (sourceBlock == null || sourceBlock.Id == 0 || !sourceBlock.SideSolid[facing.Index])
            {
                world.BlockAccessor.BreakBlock(pos, null);
            }
        }
    }
}
