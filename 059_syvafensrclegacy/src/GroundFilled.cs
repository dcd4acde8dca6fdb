/*
 * Reverses the ground holder fill: using a filled ground holder swaps it back to the empty variant
 * of the same plank and returns a lit torch to the player. If the inventory can't take the torch,
 * it is spawned into the world. Breaking the block yields the wooden holder item plus a lit torch,
 * while picking it yields only the holder item. Codes are built from the plank variant as for the
 * empty holder, and the block's own stack is used when an item lookup fails.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace syvafen.src.legacy
{
    public class GroundFilled : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockPos pos = blockSel.Position;
            Block block = world.BlockAccessor.GetBlock(pos);

            ItemSlot heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            // A fresh single-torch stack is made on every interaction, before the block code is
            // checked. Its code has no domain prefix, unlike the syvafen codes.
            ItemStack litTorch = new ItemStack(api.World.GetBlock(new AssetLocation("torch-basic-lit-up")));

            // The held item is never checked, so any interaction with a filled holder empties it,
            // even with an empty hand.
            if (block?.FirstCodePart(0) == "groundfilled")
            {
                string plankType = block.Variant["plank"];
                // For plank "pine" this resolves "syvafen:groundempty-pine".
                string genericHolderLocation = "syvafen:groundempty-" + plankType;
                Block genericHolder = world.GetBlock(new AssetLocation(genericHolderLocation));

                world.BlockAccessor.SetBlock(genericHolder.BlockId, pos);

                if (!byPlayer.InventoryManager.TryGiveItemstack(litTorch, false))
                {
                    // Reached when TryGiveItemstack reports that the torch could not be put into
                    // the inventory.
                    world.SpawnItemEntity(litTorch, pos.ToVec3d());
                }

                // Play sound
                AssetLocation sound = new AssetLocation("syvafen:sounds/planks");
                world.PlaySoundAt(sound, pos.X, pos.Y, pos.Z, byPlayer, false, 16f);
                return true;
            }

            return false;
        }

        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            Block block = world.BlockAccessor.GetBlock(pos);
            string plankType = block.Variant?["plank"] ?? "oak";
            string dropCode = "syvafen:woodenholder-" + plankType;

            Item item = world.GetItem(new AssetLocation(dropCode));
            if (item == null)
            {
                world.Logger.Notification("PribeTec: Missing item for " + dropCode + ", falling back to block itself.");
                return new ItemStack(block);
            }

            return new ItemStack(item);
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            Block block = world.BlockAccessor.GetBlock(pos);
            string plankType = block.Variant?["plank"] ?? "oak";
            string dropCode = "syvafen:woodenholder-" + plankType;

            List<ItemStack> loot = new List<ItemStack>();

            Item item = world.GetItem(new AssetLocation(dropCode));
            if (item != null)
            {
                // Two stacks come back. The holder item's count is truncated from the multiplier,
                // and the torch stack is 1 regardless of the multiplier.
                loot.Add(new ItemStack(item, (int)(1 * dropQuantityMultiplier)));
            }
            else
            {
                world.Logger.Notification("PribeTec: Missing drop item " + dropCode + ", falling back to block itself.");
                loot.Add(new ItemStack(block)); // still drop block if item is missing
            }

            // Drop torch (normal behavior)
            Block torch = world.GetBlock(new AssetLocation("torch-basic-lit-up"));
            if (torch != null)
            {
                loot.Add(new ItemStack(torch));
            }
            else
            {
                world.Logger.Notification("PribeTec: Torch block not found! Check code name.");
            }

            return loot.ToArray();
        }
    }

}
