/*
 * The filled wall holder, the counterpart of WallEmpty. Any interaction swaps it back to the empty
 * wall holder with the same side and plank and hands a lit basic torch to the player, or drops it
 * at the block. Picking gives the holder item of the same plank. Breaking drops that item plus one
 * torch. The same support check as the empty holder breaks it once the wall behind it is air or
 * its facing side is not solid.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using System.Collections.Generic;
using System;

namespace syvafen.src.legacy
{
    // Block upon interact: change filled to empty
    public class WallFilled : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockPos pos = blockSel.Position;
            Block blockNow = world.BlockAccessor.GetBlock(pos);
            ItemSlot activeHotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // The torch to return is a new stack created before the code check.
            var torch = new ItemStack(api.World.GetBlock(new AssetLocation("torch-basic-lit-up")), 1);

            // There is no held-item check, so an empty hand also empties the holder.
            if (blockNow?.FirstCodePart(0) == "wallfilled")
            {
                string side = blockNow.Variant["side"];
                string plank = blockNow.Variant["plank"];

                // Example: wallfilled-south-birch swaps to syvafen:wallempty-south-birch.
                string blockToCode = "syvafen:wallempty-" + side + "-" + plank;

                Block blockTo = world.GetBlock(new AssetLocation(blockToCode));

                world.BlockAccessor.SetBlock(blockTo.BlockId, pos);

                // give back the torch
                if (!byPlayer.InventoryManager.TryGiveItemstack(torch))
                    world.SpawnItemEntity(torch, pos.ToVec3d());

                var craftSound = new AssetLocation("syvafen:sounds/planks");
                world.PlaySoundAt(craftSound, pos.X, pos.Y, pos.Z, byPlayer, false, 16, 1);

                return true;
            }

            return false;
        }

        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            var block = world.BlockAccessor.GetBlock(pos);
            // Null Variant or plank falls back to oak, as in the empty wall holder.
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

        // upon break: drop the holder and the torch item
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            var block = world.BlockAccessor.GetBlock(pos);

            var plankType = block.Variant?["plank"] ?? "oak";

            // This drop matches the plank, unlike the legacy holders, which always drop oak.
            string fallbackDrop = "syvafen:woodenholder-" + plankType;

            var drops = new List<ItemStack>();

            var holderDrop = world.GetItem(new AssetLocation(fallbackDrop));
            if (holderDrop != null)
            {
                drops.Add(new ItemStack(holderDrop, (int)(1 * dropQuantityMultiplier)));
            }
            else
            {
                world.Logger.Notification("PribeTec: Missing drop item " + fallbackDrop + ", falling back to block itself.");
                drops.Add(new ItemStack(block));
            }

            // Exactly one torch is added whatever dropQuantityMultiplier is; if the torch block is
            // missing, only the holder drops.
            var torchBlock = world.GetBlock(new AssetLocation("torch-basic-lit-up"));
            if (torchBlock != null)
            {
                drops.Add(new ItemStack(torchBlock, 1));
            }
            else
            {
                world.Logger.Notification("PribeTec: Torch block not found! Check code name.");
            }

            return drops.ToArray();
        }

        // upon losing the supporting wall: remove self
        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);

            // The side variant's opposite direction points at the supporting wall, whose face
            // toward the holder must stay solid.
            BlockFacing facing = BlockFacing.FromCode(world.BlockAccessor.GetBlock(pos).Variant?["side"]);
            BlockPos wallPos = pos.AddCopy(facing.Opposite);

            Block sourceBlock = world.BlockAccessor.GetBlock(wallPos);

            if (sourceBlock == null || sourceBlock.Id == 0 || !sourceBlock.SideSolid[facing.Index])
            {
                world.BlockAccessor.BreakBlock(pos, null);
            }
        }
    }
}
