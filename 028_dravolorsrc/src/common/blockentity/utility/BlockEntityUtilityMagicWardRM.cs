/*
 * Raises a flat wall of "dravolor:barrier" blocks above this block and removes it again. The
 * wall runs along X when the block faces north or south, and along Z when it faces east or west.
 * RunApplyActiveEffects clamps the tier and passes it through RunApplyBuffToPlayers to
 * RunBarrierBlockPlacement. That method fills a centre column and then works outward one column at
 * a time on each side, calling RunBarrierVerticalColumn for each. Removal through
 * RunBarrierBlockPlacementRemove sweeps a fixed box above the block, sized for the largest wall,
 * and clears every barrier block in it.
 */
using dravolor.src.common.block.utility.extras;
using dravolor.src.common.item;
using dravolor.src.common.item.tool.spellcasting;
using System;
using System.Linq;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.common.blockentity.utility
{
    public class BlockEntityUtilityMagicWardRM : BlockEntityUtilityGenericRM
    {
        public static string NAME { get; } = "BlockEntityUtilityMagicWardRM";

        public BlockEntityUtilityMagicWardRM()
        {

        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
        }

        /// <summary>
        /// As with the bridge block, the "incomplete" tooltip is added only when no runestone tier
        /// is attached.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer: forPlayer, dsc: dsc);

            if (this.CurrentAttachedRunestoneTier == 0)
            {
                dsc.AppendLine(" ");
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-incomplete1"));
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree: tree, worldForResolving: worldForResolving);
        }
        
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree: tree);
        }
        
        /// <summary>
        /// Holding one of the four spellcasting tools returns false and skips the base handling;
        /// any other click runs the base class and returns true.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!byPlayer.Entity.RightHandItemSlot.Empty &&
                byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item &&
                byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null &&
                (
                    byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM ||
                    byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM ||
                    byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM ||
                    byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM
                )
            )
            {
                return false;
            }

            base.OnPlayerRightClick(byPlayer: byPlayer, blockSel: blockSel);
            return true;
        }

        /// <summary>
        /// The wall is cleared before the base removal, while Block still gives the facing that
        /// sets the sweep box.
        /// </summary>
        public override void OnBlockRemoved()
        {
            this.RunBarrierBlockPlacementRemove(world: Api.World, pos: this.Pos);
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            this.RunBarrierBlockPlacementRemove(world: Api.World, pos: this.Pos);
            base.OnBlockBroken(null);
        }

        /// <summary>
        /// The wall is built only for the "-active" variant, using CurrentAttachedRunestoneTier
        /// capped at 3.
        /// </summary>
        public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            base.RunApplyActiveEffects(attachedrunestonetier: attachedrunestonetier, world: world, pos: pos);

            if (this.Block.Code.Path.Contains("-active"))
            {
                var effectiveYRange = this.CurrentAttachedRunestoneTier;

                //Clamp the tier range to 3 at tier 4 and above.
                if (this.CurrentAttachedRunestoneTier >= 4)
                {
                    effectiveYRange = 3;
                }

                this.RunApplyBuffToPlayers(attachedrunestonetier: effectiveYRange, world: Api.World, pos: this.Pos);
            }
        }
        
        public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            //Runestone Tier 0 is just the utility block. Don't place down anything.
            if (attachedrunestonetier == 0)
            {
            }
            else
            {
                this.RunBarrierBlockPlacement(attachedrunestonetier: attachedrunestonetier, world: Api.World, pos: this.Pos);
            }
        }

        /// <summary>
        /// The tier is ignored because the removal box already covers the tier-3 wall.
        /// </summary>
        public override void RunRemoveActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            //Always removes, regardless of plumulite tier.
            this.RunBarrierBlockPlacementRemove(world: Api.World, pos: this.Pos);
        }

        //Direction Sanity Check(s)
        //A warding block facing north or south builds its wall along the X axis,
        //one facing east or west builds it along the Z axis.
        //The wall starts one block above the warding block.

        //Tier 1 — 3 wide, 3 high

        //Tier 2 — 5 wide, 5 high

        //Tier 3 — 7 wide, 7 high
        
        /// <summary>
        /// Places a wall-like shape above the wardingblock.
        ///
        /// Air and tall grass are turned into the barrier; any other obstruction is not removed
        /// and ends that column.
        /// </summary>
        /// <param name="pos"></param>
        public void RunBarrierBlockPlacement(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if (attachedrunestonetier == 0)
            {
            }
            else
            {
                //Compute ranges for the wall
                int AxisRange = attachedrunestonetier;      // (1, 2, 3..)
                // Half-width and height both grow with the tier. Tier 2 gives 2 columns on each
                // side of the centre, so 5 wide, and a height of 2 × 2 + 1 = 5.
                int verticalHeight = attachedrunestonetier * 2 + 1;   //3, 5, 7...

                //Safeguard/prevent overreach.
                if (attachedrunestonetier >= 4)
                {
                    // Values of 4 or more are capped at the tier-3 size, so direct callers also
                    // stay inside the removal box.
                    AxisRange = 3;
                    verticalHeight = 7;
                }

                //North or South
                var runsAlongX = (this.Block.LastCodePart(0).Equals("north") || this.Block.LastCodePart(0).Equals("south"));

                //East or West
                var runsAlongZ = (this.Block.LastCodePart(0).Equals("east") || this.Block.LastCodePart(0).Equals("west"));

                //Safeguard - None match, return.
                if (!runsAlongX && !runsAlongZ)
                {
                    // An unrecognised facing places nothing, not even the centre column.
                    return;
                }

                //---
                //At the central ward position (offset 0), always place, regardless of the situation.
                this.RunBarrierVerticalColumn(
                    wardPos: pos,
                    horizontalOffset: 0,
                    height: verticalHeight,
                    runsAlongX: runsAlongX
                );

                //Then, generate 1 to AxisRange columns on either side,
                //stopping on a side at the first column whose bottom block is not airlike.
                for (int i = 1; i <= AxisRange; i++)
                {
                    // Columns go outward from offset 1 to AxisRange on this side. With tier 2
                    // facing east, they sit at Z +1 and +2, each filled from Y +1 to +5.
                    var anchorUnderWardingblock = this.RunBarrierVerticalColumn(
                        wardPos: pos,
                        horizontalOffset: i,
                        height: verticalHeight,
                        runsAlongX: runsAlongX
                    );

                    // A column whose lowest cell was blocked ends this side, so the wall never
                    // continues past an obstacle at its base.
                    if (!anchorUnderWardingblock)
                        break;
                }

                // The negative side is built the same way and stops on its own, independent of the
                // positive side.
                for (int i = 1; i <= AxisRange; i++)
                {
                    var anchorUnderWardingblock = this.RunBarrierVerticalColumn(
                        wardPos: pos,
                        horizontalOffset: -i,
                        height: verticalHeight,
                        runsAlongX: runsAlongX
                    );

                    if (!anchorUnderWardingblock)
                        break;
                }

                this.MarkDirty(true);
            }
        }
        
        /// <summary>
        /// Fills one vertical column at the given offset, from one block above the ward up to
        /// height. It returns whether the lowest cell was air, barrier or tall grass, and the
        /// caller uses that to decide whether to keep widening.
        /// </summary>
        protected bool RunBarrierVerticalColumn(BlockPos wardPos, int horizontalOffset, int height, bool runsAlongX)
        {
            this.BlockAccess.Begin();

            //Fetch mapping
            var barrierBlock = Api.World
                .GetBlock(new AssetLocation("dravolor:barrier"));

            bool bottomValid = false;

            // The loop starts at Y 1 so the ward block itself is never overwritten.
            for (int y = 1; y <= height; y++)
            {
                //Start at Y+1, above the warding block.
                BlockPos cursorpos;

                // The offset moves along X for north and south facings, and along Z for east and
                // west.
                if (runsAlongX)
                {
                    cursorpos = wardPos.AddCopy(x: horizontalOffset, y: y, z: 0);
                }
                else
                {
                    cursorpos = wardPos.AddCopy(x: 0, y: y, z: horizontalOffset);
                }

                var currentBlock = this.BlockAccess.GetBlock(cursorpos);

                //Case1: Free air (== 0)
                //Case: Barrier (type check)
                //Case 3: Tallgrass
                //Don't do anything more invasive, so place.
                //                TypeCheck 1, handling air and foliage.
                var recognizedBlock = (currentBlock.Id == 0) ||
                    (currentBlock is BlockBarrierRM) ||
                     ((currentBlock.Code != null && currentBlock.Code.Path.Contains("tallgrass-")));

                //Check for the bottom block.
                //If the bottom block is valid, (air-like), we can proceed further, otherwise, we won't try another layer 
                //on this side.
                if (y == 1)
                {
                    // Only the first cell decides the return value; obstacles higher up shorten
                    // the column but do not stop the next column.
                    bottomValid = recognizedBlock;
                }

                //Not a match, immediately end this column completely to prevent overreach.
                if (!recognizedBlock)
                {
                    // The first unsuitable cell ends the column, so nothing is placed above an
                    // obstacle.
                    break;
                }

                //Checker here for barrier blockwrite
                //Barrier already there, skip.
                if (currentBlock is BlockBarrierRM)
                {
                    // An existing barrier counts as suitable and is kept as it is, so running
                    // placement again fills only the missing cells.
                    continue;
                }

                //Set the barrier
                this.BlockAccess.SetBlock(barrierBlock.Id, cursorpos);
                this.BlockAccess.MarkBlockDirty(cursorpos);
            }

            // The centre column's result is ignored by the caller; it is always attempted.
            return bottomValid;
        }

        /// <summary>
        /// Clears every barrier block in a fixed box above the ward, whatever tier built it.
        /// </summary>
        public void RunBarrierBlockPlacementRemove(IWorldAccessor world, BlockPos pos)
        {
            //Get block path and direction 
            var blockPath = this.Block.LastCodePart(0);

            //Brute forced from the clicked position.
            //Then, since the wardingblock gets strictly removed, set the ranges once more based on the direction (x / z axis.)
            var min = pos.AddCopy(x: -4, y: 1, z: 0);
            // Horizontal offsets -4 to +4 cover the seven-wide tier-3 wall, and Y +1 to +9 covers
            // its seven-high columns.
            var max = pos.AddCopy(x: 4, y: 9, z: 0);

            if (this.Block.LastCodePart(0).Equals("north") ||
                this.Block.LastCodePart(0).Equals("south"))
            {
                min = pos.AddCopy(x: -4, y: 1, z: 0);
                max = pos.AddCopy(x: 4, y: 9, z: 0);
            }

            if (
                this.Block.LastCodePart(0).Equals("east") ||
                this.Block.LastCodePart(0).Equals("west")
            )
            {
                // East and west facings use the same span, turned onto the Z axis.
                min = pos.AddCopy(x: 0, y: 1, z: -4);
                max = pos.AddCopy(x: 0, y: 9, z: 4);
            }

            this.BlockAccess.Begin();
            // Each barrier cell is set to air, its block entity is removed, and both are marked
            // dirty; other blocks in the box are left untouched.
            this.BlockAccess.WalkBlocks(minPos: min, maxPos: max, onBlock: (Block block, int x, int y, int z) =>
            {
                //Only touch our barrier(s)
                if (block is BlockBarrierRM)
                {
                    //Set it to air. (Necessary, or else it will leave a ghost ward behind)
                    this.BlockAccess.SetBlock(0, new BlockPos(x, y, z, pos.dimension));

                    //Mark it as dirtied
                    this.BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, pos.dimension));

                    //Remove the block entity entirely.
                    this.BlockAccess.RemoveBlockEntity(new BlockPos(x, y, z, pos.dimension));

                    //Mark that block entity as dirty functionally.
                    this.BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z, pos.dimension));
                }
            });

            // The ward's own entity is marked dirty after the sweep.
            this.MarkDirty(true);
        }
    }
}
