using gates.src.blockentity;
using gates.src.model;
using gates.src.util;
using medievalexpansion.src.util;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace gates.src.block
{
    /// <summary>
    /// Represents a drawbridge block that supports horizontal orientation and handles placement and interaction logic
    /// for block entities in the world.
    /// </summary>
    /// <remarks>The Drawbridge class extends AbstractMultiBlock to provide custom placement validation and
    /// block interaction behavior. It manages the placement of model blocks within a defined area, checks for
    /// availability, and delegates interaction to the appropriate block or block entity. This class is suitable for use
    /// in game worlds where interactive drawbridge mechanics are required.</remarks>
    public class Drawbridge : AbstractMultiBlock
    {
        /// <summary>
        /// Retrieves the list of supported block orientations.
        /// </summary>
        /// <returns>A list of supported OrientationEnum.</returns>
        public override List<OrientationEnum> GetSupportedOrientations()
        {
            // Enables the combined layout: horizontal spacers on row 0 and vertical spacers from
            // row 1 up.
            return [OrientationEnum.VERTICAL, OrientationEnum.HORIZONTAL];
        }

        /// <summary>
        /// Attempts to place the multi-block on the block accessor.
        /// </summary>
        /// <remarks>In some cases, such as a falling block gets placed into the world, TryPlaceBlock is called instead of OnBlockPlaced. TryPlaceBlock is called before OnBlockPlaced.</remarks>
        /// <param name="world">The world object in which to place the block.</param>
        /// <param name="byPlayer">The player that is trying to place the block.</param>
        /// <param name="itemstack">The itemstack representing the block that is being placed.</param>
        /// <param name="blockSel">Details on how the block is being targeted, such as the block position and the block face being targeted.</param>
        /// <param name="failureCode">A failure code explaining why a block can't be placed.</param>
        /// <returns>True if the block was placed, false if not.</returns>
        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            IBlockAccessor accessor = world.BlockAccessor;

            // Placement only succeeds on the top face of a targeted block. Any other face or a
            // missing selection refuses it.
            if (blockSel != null && blockSel.Position != null && blockSel.Face == BlockFacing.UP)
            {
                // The first suggested horizontal orientation becomes the facing encoded in the
                // model code, and every spacer offset is later derived from it.
                BlockFacing pattern = Block.SuggestedHVOrientation(byPlayer, blockSel)[0];


                // Fails without a failureCode when any block in the footprint is non-air,
                // including the targeted position itself.
                if (!BlockPositionsAvailable(FieldsToCheck(), RowsToCheck(), pattern, blockSel.Position, world))
                {
                    return false;
                }

                // Always places the model variant in the closed state with the chosen orientation.
                AssetLocation blockPath = CodeWithVariants(new Dictionary<string, string> {
                    { "horizontalorientation", pattern.Code },
                    { "block", "model" },
                    { "state", "closed"}
                    });
                Block block = accessor.GetBlock(blockPath);

                accessor.SetBlock(block.BlockId, blockSel.Position);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles the event when a block interaction starts for the specified world and player and block selection.
        /// If the code equals the code of the model block, a Drawbridge block entity will be fetched and the OnBlockInteract event will be called,
        /// otherwise the Drawbridge block of the model block will be fetched and the OnBlockInteractStart will be called.
        /// </summary>
        /// <param name="world">The world object.</param>
        /// <param name="byPlayer">The player triggering the interaction start.</param>
        /// <param name="blockSel">The object containing details about what part of a block the player is targeting.</param>
        /// <returns>True if the interaction was handled, otherwise false.</returns>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // A denied interaction still returns true, so it counts as handled and goes no
            // further.
            if (!DoesBehaviorAllow(world, byPlayer, blockSel))
            {
                return true;
            }

            // Only the model block has the DrawbridgeEntity. A spacer redirects to the model
            // position and re-enters this method there.
            if (Code.ToString() == ModelBlock().Code.ToString())
            {
                var drawbridge = GetBlockEntityOfInteraction<DrawbridgeEntity>(blockSel.Position, world);
                drawbridge?.OnBlockInteract();
            }
            else
            {
                var blocks = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);
                var blockPos = DefineStartPosition(blockSel.Position, blocks, ModelBlock());

                var blockSelection = blockSel.Clone();
                blockSelection.Position = blockPos;

                // If the start search fails, blockPos is the spacer's own position. The block
                // there is still a Drawbridge, so the call is skipped for that same position.
                var drawbridgeDoor = GetBlock<Drawbridge>(blockPos, world);

                if (drawbridgeDoor != null && !blockPos.Equals(blockSel.Position))
                {
                    _ = drawbridgeDoor.OnBlockInteractStart(world, byPlayer, blockSelection);
                }
            }
            return true;
        }

        /// <summary>
        /// Occurs immediately after a block has been removed from the world and is used to trigger additional removal logic for block structures.
        /// If a spacer block was removed, the model block is looked up and its OnBlockRemoved is called to remove the remaining blocks of the structure.
        /// </summary>
        /// <param name="world">The world from which the block was removed.</param>
        /// <param name="blockPos">The position of the removed block within the world.</param>
        public override void OnBlockRemoved(IWorldAccessor world, BlockPos blockPos)
        {
            // For the model block this base call already clears the structure. The branch below
            // handles removal of a spacer.
            base.OnBlockRemoved(world, blockPos);

            if (Code.ToString() != ModelBlock().Code.ToString())
            {
                var blocks = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);
                // The model is searched from the removed spacer's position using the spacer
                // offsets. If found, the model's OnBlockRemoved clears the whole structure, since
                // that block's code matches its model.
                var modelPos = DefineStartPosition(blockPos, blocks, ModelBlock());

                GetBlock<Drawbridge>(modelPos, world)?.OnBlockRemoved(world, modelPos);
            }
        }
    }
}
