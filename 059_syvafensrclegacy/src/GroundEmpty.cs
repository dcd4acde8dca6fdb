/*
 * Turns an empty ground holder into its filled counterpart when a player uses it while holding a
 * lit torch, consuming one torch. Picking or breaking the block gives the wooden holder item
 * instead. The plank variant of the clicked block is carried into each derived code, so an oak
 * block becomes "syvafen:groundfilled-oak" and drops "syvafen:woodenholder-oak". When a looked-up
 * item is missing, a notification is logged and the block's own stack stands in.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace syvafen.src.legacy
{
    internal class GroundEmpty : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockPos pos = blockSel.Position;
            Block block = world.BlockAccessor.GetBlock(pos);

            ItemSlot heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            // Only the code path is compared, so a torch with that path from any domain matches.
            // FirstCodePart(0) takes the code path up to its first dash, e.g. "groundempty-birch"
            // gives "groundempty".
            if (heldSlot.Itemstack?.Collectible?.Code.Path == "torch-basic-lit-up" && block?.FirstCodePart(0) == "groundempty")
            {
                string plankType = block.Variant["plank"];
                // For plank "birch" this builds "syvafen:groundfilled-birch".
                string genericHolderLocation = "syvafen:groundfilled-" + plankType;
                Block genericHolder = world.GetBlock(new AssetLocation(genericHolderLocation));

                if (genericHolder != null)
                {
                    // Place genericholder
                    world.BlockAccessor.SetBlock(genericHolder.BlockId, pos);

                    // Take lit torch from player
                    heldSlot.TakeOut(1);
                    // The torch leaves the hand only after the filled block is set, and MarkDirty
                    // flags the slot as changed.
                    heldSlot.MarkDirty();

                    // Play sound
                    AssetLocation sound = new AssetLocation("syvafen:sounds/planks");
                    world.PlaySoundAt(sound, pos.X, pos.Y, pos.Z, byPlayer, false, 16f);
                    return true;

                }
                else
                {
                    // No block is placed and no torch is taken, and control falls through to
                    // return false.
                    world.Logger.Notification("PribeTec: Missing block " + genericHolderLocation);
                }
            }

            return false;
        }

        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            Block block = world.BlockAccessor.GetBlock(pos);
            // Blocks without a plank variant fall back to oak, so picking always names an item
            // such as "syvafen:woodenholder-oak".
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

            // The multiplier is truncated: 1.0 gives 1 item, 1.5 gives 1, and 0.5 gives a stack
            // size of 0.
            return new[] { new ItemStack(item, (int)(1 * dropQuantityMultiplier)) }; // 1 item drop
        }
    }

}
