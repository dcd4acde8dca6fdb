/*
 * Builds a temporary bridge of "dravolor:bridge" blocks out from this block and clears it
 * again. The block's facing comes from the last part of its code: "north", "south", "east" or
 * "west". Placement runs RunApplyActiveEffects, then RunApplyBuffToPlayers, then
 * RunBridgeBlockPlacement, which calls RunBlockAccessForBridge once for each of three parallel
 * lanes. The bridge is 8, 16 or 32 blocks long for tiers 1 to 3. Removal goes through
 * RunBridgeBlockPlacementRemove, which the block triggers when switched off, removed or broken. It
 * sweeps a fixed region sized for the longest tier and turns every bridge block inside it back
 * into air.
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
    public class BlockEntityUtilityMagicBridgeRM : BlockEntityUtilityGenericRM
    {
        public static string NAME { get; } = "BlockEntityUtilityMagicBridgeRM";

        public BlockEntityUtilityMagicBridgeRM()
        {

        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
        }

        /// <summary>
        /// Shows the base block info first, then adds a blank line and the "incomplete" tooltip
        /// when no runestone tier is attached.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer: forPlayer, dsc: dsc);

            // A tier of 0 means no runestone is attached, so the block has nothing to build.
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
        /// Lets the spellcasting tools handle their own clicks on this block; every other click
        /// goes to the base class.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // Slot emptiness is tested before Itemstack is read, and Item is null-checked before
            // the type tests, so the chain never dereferences a missing stack or item.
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
                // Returning false here skips the base right-click handling completely while one of
                // these four tool types is held in the right hand.
                return false;
            }

            // The base method's own result is ignored; any click that reaches this point reports
            // true.
            base.OnPlayerRightClick(byPlayer: byPlayer, blockSel: blockSel);
            return true;
        }

        /// <summary>
        /// Clears the bridge while this entity's Block and Pos are still usable, since removal
        /// reads the facing from Block before the base teardown runs.
        /// </summary>
        public override void OnBlockRemoved()
        {
            this.RunBridgeBlockPlacementRemove(world: Api.World, pos: this.Pos);
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            this.RunBridgeBlockPlacementRemove(world: Api.World, pos: this.Pos);
            // The base call always gets null, not the breaking player.
            base.OnBlockBroken(null);
        }

        /// <summary>
        /// The base class runs first; bridge placement then runs only for the "-active" block
        /// variant.
        /// </summary>
        public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            base.RunApplyActiveEffects(attachedrunestonetier: attachedrunestonetier, world: world, pos: pos);

            // The check is a substring test on the code path, so any code containing "-active"
            // counts as switched on.
            if (this.Block.Code.Path.Contains("-active"))
            {
                // The tier is read from CurrentAttachedRunestoneTier, not from the
                // attachedrunestonetier argument, which goes only to the base call. With a tier-5
                // runestone, effectiveYRange becomes 3 and the bridge is 32 long.
                var effectiveYRange = this.CurrentAttachedRunestoneTier;

                //Clamp the tier range to 3 at tier 4 and above.
                if (this.CurrentAttachedRunestoneTier >= 4)
                {
                    effectiveYRange = 3;
                }

                this.RunApplyBuffToPlayers(attachedrunestonetier: effectiveYRange, world: Api.World, pos: this.Pos);
            }
        }
        
        /// <summary>
        /// A tier of 0 places nothing; any other value is handed to RunBridgeBlockPlacement
        /// unchanged.
        /// </summary>
        public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            //Runestone Tier 0 is just the utility block. Don't place down anything.
            if (attachedrunestonetier == 0)
            {
            }
            else
            {
                this.RunBridgeBlockPlacement(attachedrunestonetier: attachedrunestonetier, world: Api.World, pos: this.Pos);
            }
        }

        /// <summary>
        /// The tier is ignored because removal always sweeps the tier-3 region, which contains the
        /// bridge of every lower tier.
        /// </summary>
        public override void RunRemoveActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            //Always removes, regardless of plumulite tier.
            this.RunBridgeBlockPlacementRemove(world: Api.World, pos: this.Pos);
        }
        
        /// <summary>
        /// Builds three parallel lanes: one in line with this block and one on each side of it, all
        /// at the same Y. Each lane starts one block out in the facing direction and ends 8, 16 or
        /// 32 blocks out for tiers 1, 2 and 3. Any other tier value, or an unrecognised facing,
        /// places nothing.
        /// </summary>
        public void RunBridgeBlockPlacement(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if (attachedrunestonetier == 0)
            {
            }
            else
            {
                if (this.Block.LastCodePart(0).Equals("north"))
                {
                    //Tier 1, 3 wide, 8 long bridge
                    if (attachedrunestonetier == 1)
                    {
                        // North is -Z. For a block at (10,5,20), the left lane runs from (9,5,19)
                        // to (9,5,12), which is eight blocks.
                        var pos1 = pos.AddCopy(x: -1, y: 0, z: -1);
                        var pos2 = pos.AddCopy(x: -1, y: 0, z: -8);

                        var pos3 = pos.AddCopy(x: 0, y: 0, z: -1);
                        var pos4 = pos.AddCopy(x: 0, y: 0, z: -8);

                        var pos5 = pos.AddCopy(x: 1, y: 0, z: -1);
                        var pos6 = pos.AddCopy(x: 1, y: 0, z: -8);

                        this.RunBlockAccessForBridge(min: pos1, max: pos2);
                        this.RunBlockAccessForBridge(min: pos3, max: pos4);
                        this.RunBlockAccessForBridge(min: pos5, max: pos6);

                        // The entity is marked dirty once, after all three lanes of this tier have
                        // been written.
                        this.MarkDirty(true);
                    }

                    //Tier 2, 3 wide, 16 long bridge
                    if (attachedrunestonetier == 2)
                    {
                        var pos1 = pos.AddCopy(x: -1, y: 0, z: -1);
                        var pos2 = pos.AddCopy(x: -1, y: 0, z: -16);

                        var pos3 = pos.AddCopy(x: 0, y: 0, z: -1);
                        var pos4 = pos.AddCopy(x: 0, y: 0, z: -16);

                        var pos5 = pos.AddCopy(x: 1, y: 0, z: -1);
                        var pos6 = pos.AddCopy(x: 1, y: 0, z: -16);

                        this.RunBlockAccessForBridge(min: pos1, max: pos2);
                        this.RunBlockAccessForBridge(min: pos3, max: pos4);
                        this.RunBlockAccessForBridge(min: pos5, max: pos6);

                        this.MarkDirty(true);
                    }

                    

                    //Tier 3, 3 wide, 32 long bridge
                    if (attachedrunestonetier == 3)
                    {
                        var pos1 = pos.AddCopy(x: -1, y: 0, z: -1);
                        var pos2 = pos.AddCopy(x: -1, y: 0, z: -32);

                        var pos3 = pos.AddCopy(x: 0, y: 0, z: -1);
                        var pos4 = pos.AddCopy(x: 0, y: 0, z: -32);

                        var pos5 = pos.AddCopy(x: 1, y: 0, z: -1);
                        var pos6 = pos.AddCopy(x: 1, y: 0, z: -32);

                        this.RunBlockAccessForBridge(min: pos1, max: pos2);
                        this.RunBlockAccessForBridge(min: pos3, max: pos4);
                        this.RunBlockAccessForBridge(min: pos5, max: pos6);

                        this.MarkDirty(true);
                    }
                }

                // South mirrors north along +Z. The lanes sit at X offsets -1, 0 and +1, and end
                // at Z +8, +16 or +32.
                if (this.Block.LastCodePart(0).Equals("south"))
                {
                    if (attachedrunestonetier == 1)
                    {
                        var pos1 = pos.AddCopy(x: -1, y: 0, z: 1);
                        var pos2 = pos.AddCopy(x: -1, y: 0, z: 8);

                        var pos3 = pos.AddCopy(x: 0, y: 0, z: 1);
                        var pos4 = pos.AddCopy(x: 0, y: 0, z: 8);

                        var pos5 = pos.AddCopy(x: 1, y: 0, z: 1);
                        var pos6 = pos.AddCopy(x: 1, y: 0, z: 8);

                        this.RunBlockAccessForBridge(min: pos1, max: pos2);
                        this.RunBlockAccessForBridge(min: pos3, max: pos4);
                        this.RunBlockAccessForBridge(min: pos5, max: pos6);

                        this.MarkDirty(true);
                    }

                    if (attachedrunestonetier == 2)
                    {
                        var pos1 = pos.AddCopy(x: -1, y: 0, z: 1);
                        var pos2 = pos.AddCopy(x: -1, y: 0, z: 16);

                        var pos3 = pos.AddCopy(x: 0, y: 0, z: 1);
                        var pos4 = pos.AddCopy(x: 0, y: 0, z: 16);

                        var pos5 = pos.AddCopy(x: 1, y: 0, z: 1);
                        var pos6 = pos.AddCopy(x: 1, y: 0, z: 16);

                        this.RunBlockAccessForBridge(min: pos1, max: pos2);
                        this.RunBlockAccessForBridge(min: pos3, max: pos4);
                        this.RunBlockAccessForBridge(min: pos5, max: pos6);

                        this.MarkDirty(true);
                    }

                    if (attachedrunestonetier == 3)
                    {
                        var pos1 = pos.AddCopy(x: -1, y: 0, z: 1);
                        var pos2 = pos.AddCopy(x: -1, y: 0, z: 32);

                        var pos3 = pos.AddCopy(x: 0, y: 0, z: 1);
                        var pos4 = pos.AddCopy(x: 0, y: 0, z: 32);

                        var pos5 = pos.AddCopy(x: 1, y: 0, z: 1);
                        var pos6 = pos.AddCopy(x: 1, y: 0, z: 32);

                        this.RunBlockAccessForBridge(min: pos1, max: pos2);
                        this.RunBlockAccessForBridge(min: pos3, max: pos4);
                        this.RunBlockAccessForBridge(min: pos5, max: pos6);

                        this.MarkDirty(true);
                    }
                }

                // East runs along +X. Here the lanes sit at Z offsets -1, 0 and +1 instead of X
                // offsets.
                if (this.Block.LastCodePart(0).Equals("east"))
                {
                    if (attachedrunestonetier == 1)
                    {
                        var pos1 = pos.AddCopy(x: 1, y: 0, z: -1);
                        var pos2 = pos.AddCopy(x: 8, y: 0, z: -1);

                        var pos3 = pos.AddCopy(x: 1, y: 0, z: 0);
                        var pos4 = pos.AddCopy(x: 8, y: 0, z: 0);

                        var pos5 = pos.AddCopy(x: 1, y: 0, z: 1);
                        var pos6 = pos.AddCopy(x: 8, y: 0, z: 1);

                        this.RunBlockAccessForBridge(min: pos1, max: pos2);
                        this.RunBlockAccessForBridge(min: pos3, max: pos4);
                        this.RunBlockAccessForBridge(min: pos5, max: pos6);

                        this.MarkDirty(true);
                    }

                    if (attachedrunestonetier == 2)
                    {
                        var pos1 = pos.AddCopy(x: 1, y: 0, z: -1);
                        var pos2 = pos.AddCopy(x: 16, y: 0, z: -1);

                        var pos3 = pos.AddCopy(x: 1, y: 0, z: 0);
                        var pos4 = pos.AddCopy(x: 16, y: 0, z: 0);

                        var pos5 = pos.AddCopy(x: 1, y: 0, z: 1);
                        var pos6 = pos.AddCopy(x: 16, y: 0, z: 1);

                        this.RunBlockAccessForBridge(min: pos1, max: pos2);
                        this.RunBlockAccessForBridge(min: pos3, max: pos4);
                        this.RunBlockAccessForBridge(min: pos5, max: pos6);

                        this.MarkDirty(true);
                    }

                    if (attachedrunestonetier == 3)
                    {
                        var pos1 = pos.AddCopy(x: 1, y: 0, z: -1);
                        var pos2 = pos.AddCopy(x: 32, y: 0, z: -1);

                        var pos3 = pos.AddCopy(x: 1, y: 0, z: 0);
                        var pos4 = pos.AddCopy(x: 32, y: 0, z: 0);

                        var pos5 = pos.AddCopy(x: 1, y: 0, z: 1);
                        var pos6 = pos.AddCopy(x: 32, y: 0, z: 1);

                        this.RunBlockAccessForBridge(min: pos1, max: pos2);
                        this.RunBlockAccessForBridge(min: pos3, max: pos4);
                        this.RunBlockAccessForBridge(min: pos5, max: pos6);

                        this.MarkDirty(true);
                    }
                }

                // West runs along -X, with the same Z-offset lanes as east.
                if (this.Block.LastCodePart(0).Equals("west"))
                {
                    if (attachedrunestonetier == 1)
                    {
                        var pos1 = pos.AddCopy(x: -1, y: 0, z: -1);
                        var pos2 = pos.AddCopy(x: -8, y: 0, z: -1);

                        var pos3 = pos.AddCopy(x: -1, y: 0, z: 0);
                        var pos4 = pos.AddCopy(x: -8, y: 0, z: 0);

                        var pos5 = pos.AddCopy(x: -1, y: 0, z: 1);
                        var pos6 = pos.AddCopy(x: -8, y: 0, z: 1);

                        this.RunBlockAccessForBridge(min: pos1, max: pos2);
                        this.RunBlockAccessForBridge(min: pos3, max: pos4);
                        this.RunBlockAccessForBridge(min: pos5, max: pos6);

                        this.MarkDirty(true);
                    }

                    if (attachedrunestonetier == 2)
                    {
                        var pos1 = pos.AddCopy(x: -1, y: 0, z: -1);
                        var pos2 = pos.AddCopy(x: -16, y: 0, z: -1);

                        var pos3 = pos.AddCopy(x: -1, y: 0, z: 0);
                        var pos4 = pos.AddCopy(x: -16, y: 0, z: 0);

                        var pos5 = pos.AddCopy(x: -1, y: 0, z: 1);
                        var pos6 = pos.AddCopy(x: -16, y: 0, z: 1);

                        this.RunBlockAccessForBridge(min: pos1, max: pos2);
                        this.RunBlockAccessForBridge(min: pos3, max: pos4);
                        this.RunBlockAccessForBridge(min: pos5, max: pos6);

                        this.MarkDirty(true);
                    }

                    if (attachedrunestonetier == 3)
                    {
                        var pos1 = pos.AddCopy(x: -1, y: 0, z: -1);
                        var pos2 = pos.AddCopy(x: -32, y: 0, z: -1);

                        var pos3 = pos.AddCopy(x: -1, y: 0, z: 0);
                        var pos4 = pos.AddCopy(x: -32, y: 0, z: 0);

                        var pos5 = pos.AddCopy(x: -1, y: 0, z: 1);
                        var pos6 = pos.AddCopy(x: -32, y: 0, z: 1);

                        this.RunBlockAccessForBridge(min: pos1, max: pos2);
                        this.RunBlockAccessForBridge(min: pos3, max: pos4);
                        this.RunBlockAccessForBridge(min: pos5, max: pos6);

                        this.MarkDirty(true);
                    }
                }
            }
        }

        /// <summary>
        /// Walks one straight lane from min to max, placing bridge blocks, and stops at the first
        /// cell that is neither air nor tall grass. A blocked lane stays short, and cells beyond
        /// the obstacle are never filled.
        /// </summary>
        protected void RunBlockAccessForBridge(BlockPos min, BlockPos max)
        {
            // Begin is called on the shared BlockAccess before any writes in this lane.
            this.BlockAccess.Begin();

            //Fetch mapping
            var bridgeBlock = Api.World
                .GetBlock(new AssetLocation("dravolor:bridge"));

            //Safeguard
            if (bridgeBlock == null)
                return;

            //Compute path direction
            int stepX = Math.Sign(max.X - min.X);
            // Each axis step is -1, 0 or +1. The lanes built by RunBridgeBlockPlacement differ on
            // only one axis, so the other step is 0.
            int stepZ = Math.Sign(max.Z - min.Z);

            //Determine total steps (X or Z)
            int totalSteps = Math.Max(Math.Abs(max.X - min.X), Math.Abs(max.Z - min.Z));

            // The loop bounds are inclusive, so both ends are placed. North tier 1 goes from z -1
            // to -8: stepZ is -1, totalSteps is 7, and i from 0 to 7 gives eight cells.
            for (int i = 0; i <= totalSteps; i++)
            {
                // Y and dimension come from min, so the lane stays level in the start block's
                // dimension.
                var cursorPos = new BlockPos(min.X + stepX * i, min.Y, min.Z + stepZ * i, min.dimension);

                // The current block is read from the world's block accessor, while the writes
                // below go through this.BlockAccess.
                var currentBlock = Api.World.BlockAccessor.GetBlock(cursorPos);

                //---
                //Safeguard - If it's null, stop. Don't run deeper.
                if (currentBlock == null)
                {
                    // A null block ends the whole lane, not just this cell.
                    return;
                }

                //Already a bridge block, skip it.
                if (currentBlock is BlockBridgeRM)
                {
                    // Existing bridge blocks are passed over without stopping the lane, so running
                    // the placement again extends or refills a lane instead of ending at its first
                    // block.
                    continue;
                }

                //(Case 1) - If it shows up as 0 (which in VSA is air), proceed
                //(Case 2) - If it's tallgrass, proceed.
                var air = currentBlock.Id == 0;
                // Tall grass is detected by a "tallgrass-" substring in the code path; blocks
                // whose Code is null never count.
                var tallGrass = currentBlock.Code != null && currentBlock.Code.Path.Contains("tallgrass-");

                //Neither open, nor tall grass. Stop.
                if (!air && !tallGrass)
                    return;

                //Absolute safeguard.
                if (bridgeBlock == null)
                    return;

                // Air or tall grass in this cell is replaced by the bridge block, and the cell is
                // marked dirty.
                this.BlockAccess.SetBlock(bridgeBlock.Id, cursorPos);
                this.BlockAccess.MarkBlockDirty(cursorPos);
            }
        }

        /// <summary>
        /// Sweeps the fixed region that holds the longest possible bridge for this facing and
        /// clears only bridge blocks. Any BlockBridgeRM inside that region is cleared, whichever
        /// tier or source placed it.
        /// </summary>
        public void RunBridgeBlockPlacementRemove(IWorldAccessor world, BlockPos pos)
        {
            //Get block path and direction 
            var blockPath = this.Block.LastCodePart(0);

            //Brute forced from the clicked position.
            //Then, since the bridge gets strictly removed, set the ranges once more based on the direction.
            var min = pos.AddCopy(x: -4, y: 0, z: 0);
            // This fallback box, x -4 to +4 and y 0 to +8 at the same Z, is used only when the
            // facing matches none of the four directions.
            var max = pos.AddCopy(x: 4, y: 8, z: 0);

            if (this.Block.LastCodePart(0).Equals("north"))
            {
                min = pos.AddCopy(x: -1, y: 0, z: -1);
                // Lateral offsets -1 to +1 and a length of 32 match the tier-3 layout, so bridges
                // of tiers 1 and 2 also lie inside.
                max = pos.AddCopy(x: 1, y: 0, z: -32);
            }

            if (this.Block.LastCodePart(0).Equals("south"))
            {
                min = pos.AddCopy(x: -1, y: 0, z: 1);
                max = pos.AddCopy(x: 1, y: 0, z: 32);
            }

            if (this.Block.LastCodePart(0).Equals("east"))
            {
                min = pos.AddCopy(x: 1, y: 0, z: -1);
                max = pos.AddCopy(x: 32, y: 0, z: 1);
            }

            if (this.Block.LastCodePart(0).Equals("west"))
            {
                min = pos.AddCopy(x: -1, y: 0, z: -1);
                max = pos.AddCopy(x: -32, y: 0, z: 1);
            }

            this.BlockAccess.Begin();
            // Each matching cell is set to air, its block entity is removed, and both the block
            // and the block entity are marked dirty. Non-bridge blocks in the region are left
            // alone.
            this.BlockAccess.WalkBlocks(minPos: min, maxPos: max, onBlock: (Block block, int x, int y, int z) =>
            {
                //Only touch our bridge block(s)
                if (block is BlockBridgeRM)
                {
                    //Set it to air. (Necessary, or else it will leave a ghost bridge behind)
                    this.BlockAccess.SetBlock(0, new BlockPos(x, y, z, pos.dimension));

                    //Mark it as dirtied
                    this.BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, pos.dimension));

                    //Remove the block entity entirely.
                    this.BlockAccess.RemoveBlockEntity(new BlockPos(x, y, z, pos.dimension));

                    //Mark that block entity as dirty functionally.
                    this.BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z, pos.dimension));
                }
            });

            // The utility block's own entity is marked dirty after the sweep, whether or not
            // anything was removed.
            this.MarkDirty(true);
        }
    }
}
