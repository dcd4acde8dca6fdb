using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace syvafen.src.legacy
{
    internal class LegacyGroundHolderEmpty : Block
    {
        //Called when the player right clicks an empty block
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockPos pos = blockSel.Position;
            Block block = world.BlockAccessor.GetBlock(pos);

            // Check if the player is holding a lit torch
            ItemSlot heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            // Unlike the newer holders, a null hotbar slot or code is tolerated here.
            if (heldSlot?.Itemstack?.Collectible?.Code?.Path == "torch-basic-lit-up" && block?.FirstCodePart(0) == "groundholderempty")
            {
                // Replace the current block with the filled variant
                Block filledHolder = world.GetBlock(new AssetLocation("syvafen:groundholderfilled"));
                if (filledHolder != null)
                {
                    world.BlockAccessor.SetBlock(filledHolder.BlockId, pos);

                    // Remove the lit torch from the player's hand
                    heldSlot.TakeOut(1);
                    heldSlot.MarkDirty();

                    // Play a sound
                    AssetLocation sound = new AssetLocation("syvafen:sounds/planks");
                    world.PlaySoundAt(sound, pos.X, pos.Y, pos.Z, byPlayer, false, 16f);
                }
                else
                {
                    world.Logger.Warning("PribeTec: Could not resolve filled holder block.");
                }

                // Returns true even when the filled block is missing, so the click is consumed
                // with no change.
                return true;
            }

            return false;
        }

        // Custom drop function
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            Block block = world.BlockAccessor.GetBlock(pos);

            // Always drop oak wooden item
            string dropCode = "syvafen:woodenholder-oak";

            Item item = world.GetItem(new AssetLocation(dropCode));
            if (item == null)
            {
                world.Logger.Notification("PribeTec: Missing drop item " + dropCode + ", falling back to block itself.");
                return new[] { new ItemStack(block) };
            }

            return new[] { new ItemStack(item, (int)(1 * dropQuantityMultiplier)) }; // 1 item drop
        }

    }


}
