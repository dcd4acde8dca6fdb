/*
 * Block class for the storage pane. A right click fills or empties the targeted slot through the
 * block entity. After a successful change, the block is swapped between its lit and unlit variants
 * depending on whether any stored item gives off light. The swap saves the old entity's
 * attributes, places the new block, and loads those attributes into the new entity so the contents
 * carry over.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace windowstorage
{
    public class BlockVanillaPaneStorage : BlockMoldRack
    {
        // === Item Interaction ===
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockEntity blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position);
            if (blockEntity is BEVanillaPaneStorage be)
            {
                bool result = HandleItemInteraction(be, byPlayer, blockSel);

                // ✅ Handle light state update after item change
                if (result)
                {
                    // Only a successful put or take can change the light state, so the variant
                    // check runs only then.
                    UpdateLightVariant(world, blockSel.Position, be);
                }

                return result;
            }
            return false;
        }

        private bool HandleItemInteraction(object be, IPlayer byPlayer, BlockSelection blockSel)
        {
            // An empty hand means take and anything held means put. Both calls are resolved at run
            // time on the entity passed in.
            ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (slot.Empty)
            {
                return ((dynamic)be).TryTake(byPlayer, blockSel);
            }
            else
            {
                return ((dynamic)be).TryPut(slot, blockSel);
            }
        }

        /// <summary>
        /// Swap between lit and unlit variants depending on inventory.
        /// </summary>
        private void UpdateLightVariant(IWorldAccessor world, BlockPos pos, BEVanillaPaneStorage be)
        {
            bool shouldBeLit = CheckForLightSources(be);
            Block currentBlock = world.BlockAccessor.GetBlock(pos);
            string currentPath = currentBlock.Code.Path;

            // The state is read from the block code: a path containing -lit- is treated as lit,
            // and anything else as unlit.
            bool isCurrentlyLit = currentPath.Contains("-lit-");

            if (shouldBeLit && !isCurrentlyLit)
            {
                SwapBlock(world, pos, be, "-unlit-", "-lit-");
            }
            else if (!shouldBeLit && isCurrentlyLit)
            {
                SwapBlock(world, pos, be, "-lit-", "-unlit-");
            }
        }

        /// <summary>
        /// Performs the block swap and copies NBT/inventory data.
        /// </summary>
        private void SwapBlock(IWorldAccessor world, BlockPos pos, BEVanillaPaneStorage be, string oldPattern, string newPattern)
        {
            Block currentBlock = world.BlockAccessor.GetBlock(pos);
            string newPath = currentBlock.Code.Path.Replace(oldPattern, newPattern);
            // The target code comes from replacing the pattern in the current path. If no such
            // block is registered, the method returns before anything changes.
            Block newBlock = world.GetBlock(new AssetLocation(currentBlock.Code.Domain, newPath));

            if (newBlock == null || newBlock.Id == 0) return;

            // ✅ Copy tree attributes properly using TreeAttribute
            var treeAttr = new TreeAttribute();
            // Attributes are captured before SetBlock, because the entity is read back afresh
            // afterwards and filled from this copy.
            be.ToTreeAttributes(treeAttr);

            // Replace block
            world.BlockAccessor.SetBlock(newBlock.Id, pos);

            BlockEntity newBe = world.BlockAccessor.GetBlockEntity(pos);
            if (newBe != null)
            {
                newBe.FromTreeAttributes(treeAttr, world);
                newBe.MarkDirty(true);
            }

            // ✅ Force rendering update
            world.BlockAccessor.MarkBlockDirty(pos);
            world.BlockAccessor.MarkBlockEntityDirty(pos);

            // Update neighboring blocks (in 1 block radius)
            for (int dx = -1; dx <= 1; dx++)
                for (int dy = -1; dy <= 1; dy++)
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        // Redraws the 3x3x3 cube around the pane, 27 positions including the pane
                        // itself, so the change in light shows on nearby blocks.
                        world.BlockAccessor.MarkBlockDirty(pos.AddCopy(dx, dy, dz));
                    }
        }

        /// <summary>
        /// Checks if any item in the BE provides light.
        /// </summary>
        private bool CheckForLightSources(BEVanillaPaneStorage be)
        {
            for (int i = 0; i < be.Inventory.Count; i++)
            {
                ItemSlot slot = be.Inventory[i];
                if (slot.Empty) continue;

                // Index 2 of LightHsv is the brightness. Any stored item with brightness above
                // zero makes the pane lit.
                if (slot.Itemstack?.Collectible?.LightHsv != null &&
                    slot.Itemstack.Collectible.LightHsv[2] > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
