/*
 * Fills an empty hanging holder. When used with a lit torch in the active hotbar slot, it is
 * replaced by the hanging filled block of the same plank and one torch is consumed. Picking or
 * breaking the block gives the wooden holder item for its plank. It falls back to oak when the
 * block has no plank variant, and to the block's own stack when that item isn't registered.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace syvafen.src.legacy
{
    internal class HangingEmpty : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockPos pos = blockSel.Position;
            Block block = world.BlockAccessor.GetBlock(pos);

            ItemSlot heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            // The block code must start with "hangingempty" before its first dash, and the torch
            // check compares only the code path.
            if (heldSlot.Itemstack?.Collectible?.Code.Path == "torch-basic-lit-up" && block?.FirstCodePart(0) == "hangingempty")
            {
                string plankType = block.Variant["plank"];
                // Plank "oak" yields "syvafen:hangingfilled-oak".
                string genericHolderLocation = "syvafen:hangingfilled-" + plankType;
                Block genericHolder = world.GetBlock(new AssetLocation(genericHolderLocation));

                if (genericHolder != null)
                {
                    // Place genericholder
                    world.BlockAccessor.SetBlock(genericHolder.BlockId, pos);

                    // Take lit torch from player
                    heldSlot.TakeOut(1);
                    // Reached only after the filled block has been set, so a missing filled block
                    // never costs a torch.
                    heldSlot.MarkDirty();

                    // Play sound
                    AssetLocation sound = new AssetLocation("syvafen:sounds/planks");
                    world.PlaySoundAt(sound, pos.X, pos.Y, pos.Z, byPlayer, false, 16f);
                    return true;

                }
                else
                {
                    world.Logger.Notification("PribeTec: Missing block " + genericHolderLocation);
                }
            }

            return false;
        }

        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            Block block = world.BlockAccessor.GetBlock(pos);
            // A block with no plank variant gives "syvafen:woodenholder-oak".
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

            Item item = world.GetItem(new AssetLocation(dropCode));
            if (item == null)
            {
                world.Logger.Notification("PribeTec: Missing drop item " + dropCode + ", falling back to block itself.");
                return new[] { new ItemStack(block) };
            }

            // The multiplier is truncated: 2.0 drops 2 items, and 1.9 drops 1.
            return new[] { new ItemStack(item, (int)(1 * dropQuantityMultiplier)) }; // 1 item drop
        }
    }

}
