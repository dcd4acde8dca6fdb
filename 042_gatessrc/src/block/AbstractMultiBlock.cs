using gates.src.util;
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using gates.src.model;
using System.Linq;
using Vintagestory.API.Client;
using medievalexpansion.src.util;

namespace gates.src.block
{
    /// <summary>
    /// Base class for structures made of one model block plus spacer blocks at grid offsets from
    /// it. Placing the model block spawns the spacers, and removing the model block clears them
    /// all.
    /// </summary>
    public abstract class AbstractMultiBlock : Block
    {
        /// <summary>
        /// Supports the flexible capabilities of a multiblock by deciding which spacer directions can be placed.
        /// </summary>
        protected List<OrientationEnum> SupportedOrientation => GetSupportedOrientations();

        //
        // Multi-alias support: try each key in order, return first match.
        //

        /// <summary>Returns the first found int attribute among <paramref name="keys"/>, falling back to <paramref name="def"/>.</summary>
        protected int AttrInt(JsonObject attrs, int def, params string[] keys)
        {
            // Keys are tried in order, and a key that exists wins even if a later alias also
            // exists. A null attrs yields def.
            foreach (string k in keys)
            {
                var node = attrs?[k];
                if (node != null && node.Exists) return node.AsInt(def);
            }
            return def;
        }

        /// <summary>Returns the first found string attribute among <paramref name="keys"/>, falling back to <paramref name="def"/>.</summary>
        protected string AttrStr(JsonObject attrs, string def, params string[] keys)
        {
            foreach (string k in keys)
            {
                var node = attrs?[k];
                if (node != null && node.Exists) return node.AsString(def);
            }
            return def;
        }

        public virtual int LastFieldIndex()
        {
            var fields = FieldsToCheck();
            // Defaults to fieldsToCheck - 1. With fieldsToCheck 5 and no override, the last index
            // is 4.
            return AttrInt(Attributes, fields - 1, "lastFieldIndex", "lastfieldIndex");
        }

        public virtual int LastrowIndex()
        {
            var rows = RowsToCheck();
            return AttrInt(Attributes, rows - 1, "lastRowIndex", "lastrowIndex");
        }
        protected virtual int RowsToCheck()
        {
            return AttrInt(Attributes, 1, "rowsToCheck", "rowstoCheck");
        }
        protected virtual int FieldsToCheck()
        {
            return AttrInt(Attributes, 1, "fieldsToCheck", "fieldstoCheck");
        }

        protected virtual Block ModelBlock()
        {
            // Swaps only the "block" variant to "model" and keeps the other variants of this
            // block. Code comparisons against it therefore also depend on those other variants
            // matching.
            var code = CodeWithVariant("block", "model");
            return api.World.BlockAccessor.GetBlock(code);
        }

        protected virtual string SpacerBlockNameHorizontal()
        {
            // Empty when neither key is set. Spacer names then consist of the counter alone, and
            // spacer codes resolve with an empty block variant.
            return AttrStr(Attributes, "", "spacerBlockNameHorizontal", "spacerBlockName");
        }

        protected virtual string SpacerBlockNameVertical()
        {
            return AttrStr(Attributes, "", "spacerBlockNameVertical", "spacerBlockName");
        }

        /// <summary>
        /// Retrieves the block and returns it as <typeparamref name="T"/>. This way its acceptable to access your custom methods which are used for operating the multiblock.
        /// </summary>
        /// <param name="blockPos">the position you are trying to get the block at</param>
        /// <param name="world">The world object</param>
        /// <returns>The block already cast to <typeparamref name="T"/></returns>
        protected virtual T GetBlock<T>(BlockPos blockPos, IWorldAccessor world) where T : Block
        {
            return world.BlockAccessor.GetBlock(blockPos) as T;
        }

        /// <summary>
        /// Efficiently retrieves the block entity associated with the specified block position in the world.
        /// </summary>
        /// <remarks>This method is typically used when interacting with block entities in response to
        /// player actions, ensuring safe and type-checked access to the underlying block entity.</remarks>
        /// <typeparam name="T">The type of block entity to retrieve. Must derive from BlockEntity.</typeparam>
        /// <param name="blockPos">The position of the block in the world from which to obtain the block entity.</param>
        /// <param name="world">The world accessor providing access to blocks and block entities within the game world.</param>
        /// <returns>An instance of type T if a block entity of that type exists at the specified position; otherwise, <see
        /// langword="null"/>.</returns>
        protected virtual T GetBlockEntityOfInteraction<T>(BlockPos blockPos, IWorldAccessor world) where T : BlockEntity
        {
            return world.BlockAccessor.GetBlockEntity(blockPos) as T;
        }

        /// <summary>
        /// Retrieves a block from the world's block accessor using the specified block type.
        /// </summary>
        /// <remarks>This method queries the world's block accessor to obtain block instances for further
        /// processing.</remarks>
        /// <param name="blocktype">The type of block to retrieve. Must correspond to a valid block identifier in the world's block accessor.</param>
        /// <returns>The block instance associated with the specified block type.</returns>
        protected virtual Block CloneBlockByBlocktype(string blocktype, SpacerGeneratorEnum generator)
        {
            // Ignores the generator argument and resolves the spacer by swapping the "block"
            // variant of this block's code.
            var code = CodeWithVariant("block", blocktype);
            return api.World.BlockAccessor.GetBlock(code);
        }

        /// <summary>
        /// Retrieves the list of supported block orientations.
        /// </summary>
        /// <returns>A list of supported OrientationEnum.</returns>
        public virtual List<OrientationEnum> GetSupportedOrientations()
        {
            return new List<OrientationEnum> { OrientationEnum.VERTICAL };
        }
        /// <summary>
        /// Quick check to see if the targeted blockpos are available.
        /// Please define how many rows you want to check, which the patternfacing is and where is the selectedpos.
        /// </summary>
        /// <param name="facing">The Patternfacing (in which direction the field is extended)</param>
        /// <param name="selectedPos">The actual position of the block at the field</param>
        /// <param name="world">The world object</param>
        /// <returns>true of in the targeted area are no blocks. else false</returns>
        protected bool BlockPositionsAvailable(int fields, int rows, BlockFacing facing, BlockPos selectedPos, IWorldAccessor world)
        {
            bool available = true;
            // With fields or rows at 1 the end equals the start, and only the selected block
            // itself is checked.
            BlockPos blockPosEnd = selectedPos;

            if (SupportedOrientation.Contains(OrientationEnum.VERTICAL) && SupportedOrientation.Contains(OrientationEnum.HORIZONTAL))
            {
                blockPosEnd = BlockPosCalculator.GetLeftToRightPositionVerticalAndHorizontal(fields - 1, rows - 1, rows - 1, facing, selectedPos);
            }
            else if (SupportedOrientation.Contains(OrientationEnum.VERTICAL))
            {
                blockPosEnd = BlockPosCalculator.GetLeftToRightPositionVertical(fields - 1, rows - 1, facing, selectedPos);
            }
            else if (SupportedOrientation.Contains(OrientationEnum.HORIZONTAL))
            {
                blockPosEnd = BlockPosCalculator.GetLeftToRightPositionHorizontal(fields - 1, rows - 1, facing, selectedPos);
            }

            world.BlockAccessor.WalkBlocks(selectedPos, blockPosEnd, (block, x, y, z) =>
            {
                if (block.Id != 0)
                {
                    available = false;
                }
            });

            return available;
        }

        /// <summary>
        /// Generates a list of SpacerHelper objects representing grid positions and their attributes. This means
        /// the block that is used (isn't set to spacers in their blocktype), has the defined blocknames its spacing
        /// and the total positions of every helper block. The other side is done seperately because the SpacerHelper
        /// objects are counted continuously. The vertical first means in Row 0 with 5 Fields the Vertical counter
        /// will get to 5. The row is now incremented and the fields start counting again from 0. We dont want
        /// the horizontal ones having the same number (which would results into overriding the block in the threeDObject)
        /// </summary>
        /// <remarks>The method alternates between vertical and horizontal spacer addition for each position,
        /// starting with vertical. The total number of positions is determined by the maximum field and row indices.
        /// This method is typically used to initialize grid structures for multiblock positioning logic.</remarks>
        /// <returns>A list of SpacerHelper instances, each representing a unique position in the grid along with associated
        /// orientation and metadata.</returns>
        protected List<SpacerHelper> GenerateSpacerList(SpacerGeneratorEnum withBlock = SpacerGeneratorEnum.NONE)
        {
            // total counts every grid cell, including the model cell (0,0) that gets no spacer.
            // Each cell therefore has a unique name suffix. Horizontal and vertical spacers in the
            // same cell share the suffix but differ in their prefix.
            var total = 0;
            List<SpacerHelper> availableBlocks = new();
            // The bounds are re-read from the attributes on each iteration. Both limits are
            // inclusive.
            for (var row = 0; row <= LastrowIndex(); row++)
            {
                for (var field = 0; field <= LastFieldIndex(); field++)
                {
                    // Cell (0,0) is the model block itself and never gets a spacer.
                    if (row != 0 || field != 0)
                    {
                        if (SupportedOrientation.Contains(OrientationEnum.VERTICAL))
                        {
                            var multiStartRow = 0;
                            // With both orientations supported, row 0 has only horizontal spacers
                            // and vertical spacers start at row 1. Example: last field 4, last row
                            // 1 gives row 0 fields 1..4 horizontal, then row 1 fields 0..4 both
                            // vertical and horizontal, with suffixes 5..9.
                            if (SupportedOrientation.Count == 2) { multiStartRow = 1; }
                            if (row >= multiStartRow)
                            {
                                availableBlocks.Add(SpacerHelperFactory.CreateSpacerHelper(field, row, SpacerBlockNameVertical() + total, OrientationEnum.VERTICAL, withBlock == SpacerGeneratorEnum.NONE ? null : CloneBlockByBlocktype(SpacerBlockNameVertical(), withBlock)));
                            }

                        }

                        if (SupportedOrientation.Contains(OrientationEnum.HORIZONTAL))
                        {
                            availableBlocks.Add(SpacerHelperFactory.CreateSpacerHelper(field, row, SpacerBlockNameHorizontal() + total, OrientationEnum.HORIZONTAL, withBlock == SpacerGeneratorEnum.NONE ? null : CloneBlockByBlocktype(SpacerBlockNameHorizontal(), withBlock)));
                        }
                    }
                    ++total;
                }
            }
            return availableBlocks;
        }

        /// <summary>
        /// Calculates the starting position for a multi-block structure based on a selected block and a list of available
        /// helper blocks.
        /// </summary>
        /// <remarks>The method determines the orientation of the multi-block using the provided
        /// startBlock and searches for a matching position among the available spacer blocks. If no matching
        /// position is found, the original selected position is returned. This method is useful for locating the
        /// origin of a multi-block structure within a grid based on a user interaction.</remarks>
        /// <param name="pos">The position of the block that was selected by the player.</param>
        /// <param name="availableBlocks">A list of helper blocks (gate block or drawbridge block) of the multiblock used to identify possible anchor positions.</param>
        /// <param name="startBlock">An example of the start Block type which has the oriention configured.</param>
        /// <returns>The starting position of the multi-block structure. If a matching position is not found, the original
        /// selected position is returned.</returns>
        protected BlockPos DefineStartPosition(BlockPos pos, List<SpacerHelper> availableBlocks, Block startBlock)
        {
            // The facing is the last code part of startBlock, so the model code must end with a
            // horizontal direction.
            BlockFacing facing = BlockFacing.FromCode(startBlock.LastCodePart(0));
            BlockPos blockPos = pos;

            // The search runs only when this block is not the model. The model's own position is
            // already the start.
            if (Code.ToString() != startBlock.Code.ToString())
            {
                foreach (var spacerHelper in availableBlocks)
                {
                    // Offsets are negated, stepping from this spacer back toward the model. The
                    // first candidate holding a block with exactly the model code wins. Candidates
                    // with other orientations or rows can also match if another structure of the
                    // same code lies there.
                    var newblockPos = spacerHelper.Orientation == OrientationEnum.VERTICAL ?
                    BlockPosCalculator.GetLeftToRightPositionVertical(-1 * spacerHelper.Field, -1 * spacerHelper.Row, facing, pos) :
                    BlockPosCalculator.GetLeftToRightPositionHorizontal(-1 * spacerHelper.Field, -1 * spacerHelper.Row, facing, pos);

                    Block block = api.World.BlockAccessor.GetBlock(newblockPos);
                    if (block.Code.ToString() == startBlock.Code.ToString())
                    {
                        blockPos = newblockPos;
                        break;
                    }
                }
            }
            return blockPos;
        }

        /// <summary>
        /// Removes helper blocks aligned with the specified block facing from the current block position using the world
        /// accessor.
        /// </summary>
        /// <remarks>This method is typically used in scenarios where helper or utility blocks need to be
        /// removed programmatically, such as during dynamic level editing or automated cleanup operations.</remarks>
        /// <param name="facing">Specifies the orientation of the block facing which determines which helper blocks are considered for
        /// removal.</param>
        /// <param name="blockPosStart">The position of the block from which helper blocks should be removed.</param>
        /// <param name="world">The world accessor used to interact with and modify blocks within the game world.</param>
        /// <param name="blocksToCheck">The Spacer helper blocks of the multiblock to check. (these can be returned via GenerateSpacerList)</param>
        protected void RemoveHelperBlocks(BlockFacing facing, BlockPos blockPosStart, IWorldAccessor world, List<SpacerHelper> blocksToCheck)
        {
            // Every listed position is set to air, whatever block is there now.
            blocksToCheck.ForEach(helper =>
            {
                var pos = helper.Orientation == OrientationEnum.VERTICAL ?
                BlockPosCalculator.GetLeftToRightPositionVertical(helper.Field, helper.Row, facing, blockPosStart) :
                BlockPosCalculator.GetLeftToRightPositionHorizontal(helper.Field, helper.Row, facing, blockPosStart);

                world.BlockAccessor.SetBlock(0, pos);
            });
        }

        /// <summary>
        /// Occurs immediately after the block has been placed. Allows the block to adapt its state, appearance, or behavior
        /// based on the placement context, such as player actions or neighboring blocks. This method is typically used to
        /// initialize block entities, update visuals, or trigger other game logic that depends on the block’s position in the
        /// world.
        /// </summary>
        /// <param name="world">The world object representing the game world in which the block is being placed.</param>
        /// <param name="blockPos">The position of the block being placed within the world.</param>
        /// <param name="byItemStack">The item stack that was used to place the block, or null if the block was not placed by a player action.</param>
        public override void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(world, blockPos, byItemStack);

            // Only the server spawns the spacers, and only when the model block was placed.
            // Placing spacers must not recurse.
            if (!world.Side.IsServer() || Code.ToString() != ModelBlock().Code.ToString()) 
            { 
                return;
            }
            var facing = BlockFacing.FromCode(ModelBlock().LastCodePart(0));
            // CLONE makes each helper carry a resolved spacer Block. PlaceBlock* reads block.Id,
            // so the list must not be generated with NONE here.
            List<SpacerHelper> spacerHelpers = GenerateSpacerList(SpacerGeneratorEnum.CLONE);
            spacerHelpers.ForEach(spacerHelper =>
            {
                if (spacerHelper.Orientation == OrientationEnum.VERTICAL)
                {
                    PlaceBlockVertical(spacerHelper.Block, spacerHelper.Field, spacerHelper.Row, facing, blockPos, world);
                }
                else if (spacerHelper.Orientation == OrientationEnum.HORIZONTAL)
                {
                    PlaceBlockHorizontal(spacerHelper.Block, spacerHelper.Field, spacerHelper.Row, facing, blockPos, world);
                }
            });

            spacerHelpers.Clear();
        }

        /// <summary>
        /// Occurs immediately after a block has been removed from the world. This method is called on the server side when a block
        /// is destroyed or removed, allowing for custom logic such as dropping items, triggering events, or updating game state.
        /// </summary>
        /// <param name="world">The world object representing the current world instance, providing access to world properties and utility methods.</param>
        /// <param name="blockPos">The position of the block that was removed, specified as a BlockPos object.</param>
        public override void OnBlockRemoved(IWorldAccessor world, BlockPos blockPos)
        {
            base.OnBlockRemoved(world, blockPos);
            // Only the model runs the teardown. Spacer subclasses forward to the model position
            // instead (see Drawbridge).
            if (Code.ToString() == ModelBlock().Code.ToString())
            {
                var facing = BlockFacing.FromCode(ModelBlock().LastCodePart(0));

                List<SpacerHelper> availableBlocks = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);
                // From the model position, DefineStartPosition returns that same position
                // unchanged.
                BlockPos newBlockPos = DefineStartPosition(blockPos, availableBlocks, ModelBlock());
                // Zero offsets give a copy of newBlockPos, which is the model position itself.
                BlockPos modelBlockPos = BlockPosCalculator.GetLeftToRightPositionVertical(0, 0, facing, newBlockPos);
                // if the player has destroyed the model the whole multiblock
                // will be destroyed. Therefor we need to set the first model as well.
                // This results in calling the method twice. But we are checking
                // it via the OnBlockRemoved method and call it only if this block is the model one
                world.BlockAccessor.SetBlock(0, modelBlockPos);
                RemoveHelperBlocks(facing, newBlockPos, world, availableBlocks);
            }
        }

        /// <summary>
        /// Places a block at a position offset from a given block position along a horizontal row or field, using the
        /// specified block facing.
        /// </summary>
        /// <remarks>This method is typically used to programmatically arrange blocks in a grid pattern.
        /// The exact placement is determined by the values of <paramref name="addField"/> and
        /// <paramref name="addRow"/> relative to the specified <paramref name="facing"/>.</remarks>
        /// <param name="block">The block to place in the world.</param>
        /// <param name="addField">The number of positions to add along the horizontal field axis from the starting block position.</param>
        /// <param name="addRow">The number of positions to add along the horizontal row axis from the starting block position.</param>
        /// <param name="facing">The direction used to orient the field and row axes when calculating the target block position.</param>
        /// <param name="blockPos">The starting block position from which offsets are applied.</param>
        /// <param name="world">The world accessor used to set the block in the specified position.</param>
        protected void PlaceBlockHorizontal(Block block, int addField, int addRow, BlockFacing facing, BlockPos blockPos, IWorldAccessor world)
        {
            // block must not be null. Spacer lists built with NONE carry no block.
            var newBlockPos = BlockPosCalculator.GetLeftToRightPositionHorizontal(addField, addRow, facing, blockPos);
            world.BlockAccessor.SetBlock(block.Id, newBlockPos);
        }

        /// <summary>
        /// Places a block at a position offset from the given block position in a vertical row or field, using the specified
        /// facing direction.
        /// </summary>
        /// <remarks>This method is typically used to programmatically arrange blocks in vertical rows or
        /// fields within a world-based grid structure. The offsets provided determine the placement
        /// relative to the starting block position and the chosen facing direction.</remarks>
        /// <param name="block">The block to be placed at the calculated position.</param>
        /// <param name="addField">The number of blocks to offset along the field axis from the specified block position.</param>
        /// <param name="addRow">The number of blocks to offset along the row axis from the specified block position.</param>
        /// <param name="facing">The direction in which to arrange the rows and fields relative to the block position.</param>
        /// <param name="blockPos">The starting block position from which offsets are applied.</param>
        /// <param name="world">The world accessor used to place the block at the calculated position.</param>
        protected void PlaceBlockVertical(Block block, int addField, int addRow, BlockFacing facing, BlockPos blockPos, IWorldAccessor world)
        {
            var newBlockPos = BlockPosCalculator.GetLeftToRightPositionVertical(addField, addRow, facing, blockPos);
            world.BlockAccessor.SetBlock(block.Id, newBlockPos);
        }

        /// <summary>
        /// Finds the starting position of a multiblock structure based on the provided block position.
        /// </summary>
        /// <remarks>This method is useful for locating the origin of a multiblock structure when you only
        /// have the position of one of its blocks. If the provided position is not part of a multiblock, the method
        /// returns the original position.</remarks>
        /// <param name="pos">The position of a block within the multiblock.</param>
        /// <returns>The position of the starting block of the multiblock. If the provided position is not part of a multiblock,
        /// the method returns the original position.</returns>
        public BlockPos FindStartPositionOfMultiblockByPos(BlockPos pos)
        {
            var availableBlocks = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);
            return DefineStartPosition(pos, availableBlocks, ModelBlock());
        }

        /// <summary>
        /// Retrieves the string value that represents the "opened" state.
        /// </summary>
        /// <remarks>By default, this method returns the constant "opened". Derived classes can override
        /// this method to provide a custom representation of the "opened" state.</remarks>
        /// <returns>A string containing the value "opened".</returns>
        public virtual string GetOpenedStateString()
        {
            return "opened";
        }

        #region overrides

        /// <summary>
        /// Determines the retention value of the block at the specified position and facing.
        /// </summary>
        /// <remarks>If the block is configured as airtight, the sound retention type returns 10. For other
        /// retention types it returns -1 on soil, stone, ore or ceramic material and 1 otherwise.</remarks>
        /// <param name="pos">The position of the block within the world.</param>
        /// <param name="facing">The direction the block is facing.</param>
        /// <param name="type">The type of retention to evaluate.</param>
        /// <returns>An integer indicating the retention value for the specified block and retention type. Non-airtight
        /// blocks use the base implementation.</returns>
        public override int GetRetention(BlockPos pos, BlockFacing facing, EnumRetentionType type)
        {
            // A missing attribute counts as not airtight.
            if (Attributes?["airtight"]?.AsBool(false) ?? false)
            {
                // Airtight blocks give sound retention 10. For other retention types they give -1
                // on ore, stone, soil or ceramic material, and 1 otherwise.
                if (type == EnumRetentionType.Sound) return 10;
                else
                {
                    var material = this.GetBlockMaterial(api.World.BlockAccessor, pos);
                    if (material is
                        EnumBlockMaterial.Ore or
                        EnumBlockMaterial.Stone or
                        EnumBlockMaterial.Soil or
                        EnumBlockMaterial.Ceramic)
                    {
                        return -1;
                    }
                    return 1;
                }
            }
            return base.GetRetention(pos, facing, type);
        }

        /// <summary>
        /// Determines the height of the liquid barrier on the specified side of the block at the given position.
        /// </summary>
        /// <remarks>If the block is configured as airtight, the method returns 1.0f, indicating full
        /// obstruction. Otherwise, the result is determined by the base implementation.</remarks>
        /// <param name="face">The face of the block for which to evaluate the liquid barrier height.</param>
        /// <param name="pos">The position of the block within the world.</param>
        /// <returns>A value indicating the height of the liquid barrier on the specified side. Returns 1.0f if the block is
        /// airtight; otherwise, returns the barrier height as determined by the base implementation.</returns>
        public override float GetLiquidBarrierHeightOnSide(BlockFacing face, BlockPos pos)
        {
            if (Attributes?["airtight"]?.AsBool(false) ?? false)
            {
                return 1f;
            }

            return base.GetLiquidBarrierHeightOnSide(face, pos);
        }

        /// <summary>
        /// Determines whether a side of the block at the specified position is considered solid for physics and interaction
        /// purposes.
        /// </summary>
        /// <remarks>If the block is configured as airtight, all sides are considered solid regardless of
        /// the facing index.</remarks>
        /// <param name="pos">The position of the block in the world.</param>
        /// <param name="facingIndex">The index representing which side of the block to check for solidity.</param>
        /// <returns>true if the specified side of the block is solid; otherwise, false.</returns>
        public override bool SideIsSolid(BlockPos pos, int facingIndex)
        {
            if (Attributes?["airtight"]?.AsBool(false) ?? false)
            {
                return true;
            }

            return base.SideIsSolid(pos, facingIndex);
        }
        #endregion

        #region private methods
        protected virtual bool DoesBehaviorAllow(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // On the server, a player at a claim that lets everyone traverse is allowed
            // immediately, and block behaviors are not consulted. Otherwise the first behavior
            // that does not pass through denies the interaction.
            if (byPlayer != null && world.Side == EnumAppSide.Server && IsTraverseAllowedByLandClaim(world, blockSel.Position)) return true;

            var handHandling = EnumHandling.PassThrough;
            foreach (var behavior in BlockBehaviors)
            {
                behavior.OnBlockInteractStart(world, byPlayer, blockSel, ref handHandling);
                if (handHandling != EnumHandling.PassThrough) return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether movement through the specified position is permitted by any land claim at that
        /// location.
        /// </summary>
        /// <remarks>Use this method to check if entities or block behaviors are allowed to traverse a
        /// given position, typically for rendering or map display purposes. This method does not enforce traversal
        /// restrictions but only evaluates whether any land claim permits movement.</remarks>
        /// <param name="world">The world accessor used to retrieve land claim information.</param>
        /// <param name="pos">The position to test for traversal permission.</param>
        /// <returns>true if any land claim at the specified position allows traversal by everyone; otherwise, false.</returns>
        protected bool IsTraverseAllowedByLandClaim(IWorldAccessor world, BlockPos pos)
        {
            //This only checks for display purposes if this specific block can be traversed in the map (only accounting for land claims)
            var claims = world.Claims.Get(pos);

            // No claim at the position means not traversable by claim. This returns false rather
            // than true.
            if (claims == null || claims.Length == 0) return false;

            foreach (var claim in claims)
            {
                if (claim.AllowTraverseEveryone)
                    return true;
            }

            return false;
        }
        #endregion

    }
}
