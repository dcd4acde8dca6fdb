/*
 * Empties a hanging holder that holds a torch. Using it sets the block back to the empty hanging
 * variant of the same plank and gives the player a lit torch, which is dropped at the block when
 * the inventory has no room. Breaking it returns the wooden holder item for its plank plus a lit
 * torch, and picking it returns only the holder item. Failed lookups of the holder item are logged
 * and replaced by the block's own stack.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace syvafen.src.legacy
{
    internal class HangingFilled : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockPos pos = blockSel.Position;
            Block block = world.BlockAccessor.GetBlock(pos);

            ItemSlot heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            // Built from the block's own api rather than the world parameter, once per call,
            // whether or not the block turns out to be a filled hanging holder.
            ItemStack litTorch = new ItemStack(api.World.GetBlock(new AssetLocation("torch-basic-lit-up")));

            // Only the block code is checked, so the held item plays no part and an empty hand
            // also takes the torch out.
            if (block?.FirstCodePart(0) == "hangingfilled")
            {
                string plankType = block.Variant["plank"];
                // Plank "spruce" gives "syvafen:hangingempty-spruce".
                string genericHolderLocation = "syvafen:hangingempty-" + plankType;
                Block genericHolder = world.GetBlock(new AssetLocation(genericHolderLocation));

                world.BlockAccessor.SetBlock(genericHolder.BlockId, pos);
                // When TryGiveItemstack returns false, the torch could not be put into the
                // inventory and is spawned as an item entity instead.
                if (!byPlayer.InventoryManager.TryGiveItemstack(litTorch, false))
                {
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
                // The torch stack has size 1 no matter the multiplier, whereas the holder item's
                // count scales with it.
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
