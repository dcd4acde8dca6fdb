/*
 * Handles the single non-variant ground holder. Using the filled block sets it back to
 * "syvafen:groundholderempty" and gives the player a lit torch, spawning it at the block if the
 * inventory can't take it. Breaking it drops the oak wooden holder item, or the block's own stack
 * when that item isn't registered, together with a lit torch.
 */
using System.Collections.Generic;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;


namespace syvafen.src.legacy
{
    public class LegacyGroundHolderFilled : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockPos pos = blockSel.Position;
            Block block = world.BlockAccessor.GetBlock(pos);

            ItemSlot heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            // Created on every interaction, before the code check, but handed out only when the
            // block is the filled ground holder.
            ItemStack litTorch = new ItemStack(api.World.GetBlock(new AssetLocation("torch-basic-lit-up")));

            // The held item isn't checked, so any interaction empties the holder.
            if (block?.FirstCodePart(0) == "groundholderfilled")
            {
                Block genericHolder = world.GetBlock(new AssetLocation("syvafen:groundholderempty"));

                // Then replace the block and give back the torch
                world.BlockAccessor.SetBlock(genericHolder.BlockId, pos);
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

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            Block block = world.BlockAccessor.GetBlock(pos);

            // The drop code is fixed and has no variant lookup.
            string dropCode = "syvafen:woodenholder-oak";


            List<ItemStack> loot = new List<ItemStack>();

            //Add the wooden holder item
            Item item = world.GetItem(new AssetLocation(dropCode));
            if (item != null)
            {
                // The count is the multiplier truncated, e.g. 1.0 gives 1 and 0.9 gives 0, while
                // the torch added below stays at 1.
                loot.Add(new ItemStack(item, (int)(1 * dropQuantityMultiplier)));
            }
            else
            {
                world.Logger.Notification("PribeTec: Missing drop item " + dropCode + ", falling back to block itself.");
                loot.Add(new ItemStack(block));//Still drop block if item is missing
            }

            //Add the lit torch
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
