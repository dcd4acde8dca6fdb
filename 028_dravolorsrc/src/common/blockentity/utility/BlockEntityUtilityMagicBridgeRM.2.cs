/*
 * Builds a facing-dependent bridge for a utility block and clears it again. While the block's code
 * path contains "-active" and a runestone tier is attached, it fills air and tall grass in three
 * parallel rows in front of the block with bridge blocks. RunApplyActiveEffects clamps the tier to
 * 3 and passes through RunApplyBuffToPlayers into RunBridgeBlockPlacement. That method picks row
 * corners from the block code's facing and the tier, giving rows 8, 16 or 32 blocks long, and
 * hands each row to RunBlockAccessForBridge. RunBridgeBlockPlacementRemove always scans the widest
 * footprint, the tier-3 one, so it clears a bridge built at any tier; it runs on effect removal,
 * block removal and block breaking. Both walks go through the inherited BlockAccess and call Begin
 * before walking.
 */
using dravolor.src.common.block.utility;
using dravolor.src.common.block.utility.extras;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.common.networking;
using dravolor.src.common.register;
using System;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity.utility
{
    /// <summary>
    /// Adds no state of its own; the runestone tier, BlockAccess and the effect loop all come from
    /// BlockEntityUtilityGenericRM.
    /// </summary>
    public class BlockEntityUtilityMagicBridgeRM : BlockEntityUtilityGenericRM
    {

        #region blockentity

        /// <summary>
        /// Holds the class name as a string; nothing in this class reads it.
        /// </summary>
        public static string NAME { get; } = "BlockEntityUtilityMagicBridgeRM";

        #endregion

        public BlockEntityUtilityMagicBridgeRM() { }

        #region general functions

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);

            // Tier 0 means no runestone is attached; the placement methods also return early on 0,
            // so this hint shows exactly when no bridge can be built. The blank line before it
            // separates the hint from the base text.
            if (CurrentAttachedRunestoneTier == 0)
            {
                dsc.AppendLine(" ");
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-incomplete1"));
            }
        }

        /// <summary>
        /// The class has no fields of its own, so loading is left entirely to the base class.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {

            base.FromTreeAttributes(tree, worldForResolving);

        }

        /// <summary>
        /// Saving is likewise left entirely to the base class.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
        }

        #endregion

        #region player interactions
        /// <summary>
        /// Right-clicks holding one of four tool items return false without reaching the base
        /// handler; every other click goes to the base and reports true.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // The conditions are ordered so that Itemstack is only read once the slot is known to
            // be non-empty, and Item is checked for null before the type switch. Block stacks fail
            // the Class test and fall through to the base.
            if (!byPlayer.Entity.RightHandItemSlot.Empty
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null)
            {
                // Type patterns match the item's class. The four cases share one exit, so matching
                // any of these tools skips base.OnPlayerRightClick entirely.
                switch (byPlayer.Entity.RightHandItemSlot.Itemstack.Item)
                {
                    case ItemToolResonatorRM:
                    case ItemToolProtoWandRM:
                    case ItemToolBasicWandRM:
                    case ItemToolSpellcastingRM:
                        return false;
                }
            }
            // The base result is discarded; an empty hand or any other item always reports the
            // click as handled.
            base.OnPlayerRightClick(byPlayer, blockSel);
            return true;
        }
        #endregion

        #region block events
        /// <summary>
        /// Clearing runs before the base removal, while Block still reports this block's code,
        /// because the removal box is chosen from the facing in that code.
        /// </summary>
        public override void OnBlockRemoved()
        {
            RunBridgeBlockPlacementRemove(Api.World, Pos);

            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            RunBridgeBlockPlacementRemove(Api.World, Pos);

            base.OnBlockBroken();
        }
        #endregion

        #region effect handling
        /// <summary>
        /// The attachedrunestonetier, world and pos arguments go only to the base call; the bridge
        /// uses this entity's own CurrentAttachedRunestoneTier, Api.World and Pos.
        /// </summary>
        public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            base.RunApplyActiveEffects(attachedrunestonetier, world, pos);
            // This is a substring test on the code path, so any variant whose path contains
            // "-active" counts as active.
            if (Block.Code.Path.Contains("-active"))
            {
                // Placement only handles tiers 1 to 3, so higher tiers are capped. For example,
                // tier 5 becomes 3 and builds 32-block rows, while tier 2 passes through
                // unchanged.
                int pass = CurrentAttachedRunestoneTier;
                if (CurrentAttachedRunestoneTier >= 4) pass = 3;
                RunApplyBuffToPlayers(pass, Api.World, Pos);

            }
        }
        /// <summary>
        /// Only guards against tier 0 and forwards to RunBridgeBlockPlacement. Its world and pos
        /// arguments are not read; Api.World and Pos are passed instead.
        /// </summary>
        public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            // Negative tiers pass this guard, but RunBridgeBlockPlacement matches only 1, 2 and 3,
            // so they place nothing.
            if (attachedrunestonetier == 0) { return; }
            

            RunBridgeBlockPlacement(attachedrunestonetier,Api.World, Pos);
        }
        /// <summary>
        /// Ignores the tier and its arguments. It clears bridge blocks inside the fixed tier-3
        /// footprint, so any bridge built at a lower tier is also covered.
        /// </summary>
        public override void RunRemoveActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            RunBridgeBlockPlacementRemove(Api.World, Pos);
        }

        /// <summary>
        /// Chooses three parallel rows one block apart: left, middle and right of the block, at the
        /// block's own height, starting one block out and reaching 8, 16 or 32 blocks for tiers 1,
        /// 2 and 3. Each branch walks its rows and then calls MarkDirty(true). Any other tier, or a
        /// last code part that is not one of the four horizontal facing codes, places nothing.
        /// </summary>
        public void RunBridgeBlockPlacement(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            // Repeats the tier-0 guard, because this method is public and can be called without
            // RunApplyBuffToPlayers.
            if (attachedrunestonetier == 0) { return; }

            // LastCodePart(0) is the final dash-separated segment of the block code, compared as a
            // string with the facing code. The four facing tests are independent ifs, and at most
            // one can match.
            if (Block.LastCodePart(0).Equals(BlockFacing.NORTH.Code))
            {
                // Example: facing north at (100, 50, 200) with tier 1 gives rows at x = 99, 100
                // and 101, each running from z = 199 to z = 192.
                if (attachedrunestonetier == 1)
                {
                    //mindeVereIn -1,0,-1
                    //maxdeVereIn -1,0,-8
                    BlockPos mindeVereIn = pos.AddCopy(-1, 0, -1);
                    BlockPos maxdeVereIn = pos.AddCopy(-1, 0, -8);
                    //mindeVereMiterIn 0,0,-1
                    //maxdeVereMiterIn 0,0,-8
                    BlockPos mindeVereMiterIn = pos.AddCopy(0, 0, -1);
                    BlockPos maxdeVereMiterIn = pos.AddCopy(0, 0, -8);
                    //mindeVereUt 1,0,-1
                    //maxdeVereUt 1,0,-8
                    BlockPos mindeVereUt = pos.AddCopy(1, 0, -1);
                    BlockPos maxdeVereUt = pos.AddCopy(1, 0, -8);
                    // Each row is walked separately, and each walk calls BlockAccess.Begin again
                    // before it runs.
                    RunBlockAccessForBridge(mindeVereIn, maxdeVereIn);
                    RunBlockAccessForBridge(mindeVereMiterIn, maxdeVereMiterIn);
                    RunBlockAccessForBridge(mindeVereUt, maxdeVereUt);
                    // Passing true to MarkDirty also asks clients to redraw this block entity
                    // after the rows change.
                    MarkDirty(true);
                }
                //attachedrunestonetier is 2  12  16  -Z
                if (attachedrunestonetier == 2)
                {
                    //mindeVereIn -1,0,-1
                    //maxdeVereIn -1,0,-16
                    BlockPos mindeVereIn = pos.AddCopy(-1, 0, -1);
                    BlockPos maxdeVereIn = pos.AddCopy(-1, 0, -16);
                    //mindeVereMiterIn 0,0,-1
                    //maxdeVereMiterIn 0,0,-16
                    BlockPos mindeVereMiterIn = pos.AddCopy(0, 0, -1);
                    BlockPos maxdeVereMiterIn = pos.AddCopy(0, 0, -16);
                    //mindeVereUt 1,0,-1
                    //maxdeVereUt 1,0,-16
                    BlockPos mindeVereUt = pos.AddCopy(1, 0, -1);
                    BlockPos maxdeVereUt = pos.AddCopy(1, 0, -16);
                    RunBlockAccessForBridge(mindeVereIn, maxdeVereIn);
                    RunBlockAccessForBridge(mindeVereMiterIn, maxdeVereMiterIn);
                    RunBlockAccessForBridge(mindeVereUt, maxdeVereUt);
                    MarkDirty(true);
                }
                //attachedrunestonetier is 3+  32  -Z
                if (attachedrunestonetier == 3)
                {
                    //mindeVereIn -1,0,-1
                    //maxdeVereIn -1,0,-32
                    BlockPos mindeVereIn = pos.AddCopy(-1, 0, -1);
                    // For tier 3 facing north at (100, 50, 200), the rows reach z = 168, which is
                    // the far edge the removal box also uses.
                    BlockPos maxdeVereIn = pos.AddCopy(-1, 0, -32);
                    //mindeVereMiterIn 0,0,-1
                    //maxdeVereMiterIn 0,0,-32
                    BlockPos mindeVereMiterIn = pos.AddCopy(0, 0, -1);
                    BlockPos maxdeVereMiterIn = pos.AddCopy(0, 0, -32);
                    //mindeVereUt 1,0,-1
                    //maxdeVereUt 1,0,-32
                    BlockPos mindeVereUt = pos.AddCopy(1, 0, -1);
                    BlockPos maxdeVereUt = pos.AddCopy(1, 0, -32);
                    RunBlockAccessForBridge(mindeVereIn, maxdeVereIn);
                    RunBlockAccessForBridge(mindeVereMiterIn, maxdeVereMiterIn);
                    RunBlockAccessForBridge(mindeVereUt, maxdeVereUt);
                    MarkDirty(true);
                }
            }


            // South mirrors north: the same x offsets of -1, 0 and +1, with rows running toward
            // positive Z.
            if (Block.LastCodePart(0).Equals(BlockFacing.SOUTH.Code))
            {
                if (attachedrunestonetier == 1)
                {
                    //mindeVereIn -1,0,1
                    //maxdeVereIn -1,0,8
                    BlockPos mindeVereIn = pos.AddCopy(-1, 0, 1);
                    BlockPos maxdeVereIn = pos.AddCopy(-1, 0, 8);
                    //mindeVereMiterIn 0,0,1
                    //maxdeVereMiterIn 0,0,8
                    BlockPos mindeVereMiterIn = pos.AddCopy(0, 0, 1);
                    BlockPos maxdeVereMiterIn = pos.AddCopy(0, 0, 8);
                    //mindeVereUt 1,0,1
                    //maxdeVereUt 1,0,8
                    BlockPos mindeVereUt = pos.AddCopy(1, 0, 1);
                    BlockPos maxdeVereUt = pos.AddCopy(1, 0, 8);
                    RunBlockAccessForBridge(mindeVereIn, maxdeVereIn);
                    RunBlockAccessForBridge(mindeVereMiterIn, maxdeVereMiterIn);
                    RunBlockAccessForBridge(mindeVereUt, maxdeVereUt);
                    MarkDirty(true);
                }
                //attachedrunestonetier is 2  12  16  Z
                if (attachedrunestonetier == 2)
                {
                    //mindeVereIn -1,0,1
                    //maxdeVereIn -1,0,16
                    BlockPos mindeVereIn = pos.AddCopy(-1, 0, 1);
                    BlockPos maxdeVereIn = pos.AddCopy(-1, 0, 16);
                    //mindeVereMiterIn 0,0,1
                    //maxdeVereMiterIn 0,0,16
                    BlockPos mindeVereMiterIn = pos.AddCopy(0, 0, 1);
                    BlockPos maxdeVereMiterIn = pos.AddCopy(0, 0, 16);
                    //mindeVereUt 1,0,1
                    //maxdeVereUt 1,0,16
                    BlockPos mindeVereUt = pos.AddCopy(1, 0, 1);
                    BlockPos maxdeVereUt = pos.AddCopy(1, 0, 16);
                    RunBlockAccessForBridge(mindeVereIn, maxdeVereIn);
                    RunBlockAccessForBridge(mindeVereMiterIn, maxdeVereMiterIn);
                    RunBlockAccessForBridge(mindeVereUt, maxdeVereUt);

                    MarkDirty(true);
                }
                //attachedrunestonetier is 3+ 32  Z
                if (attachedrunestonetier == 3)
                {
                    //mindeVereIn -1,0,1
                    //maxdeVereIn -1,0,32
                    BlockPos mindeVereIn = pos.AddCopy(-1, 0, 1);
                    BlockPos maxdeVereIn = pos.AddCopy(-1, 0, 32);
                    //mindeVereMiterIn 0,0,1
                    //maxdeVereMiterIn 0,0,32
                    BlockPos mindeVereMiterIn = pos.AddCopy(0, 0, 1);
                    BlockPos maxdeVereMiterIn = pos.AddCopy(0, 0, 32);
                    //mindeVereUt 1,0,1
                    //maxdeVereUt 1,0,32
                    BlockPos mindeVereUt = pos.AddCopy(1, 0, 1);
                    BlockPos maxdeVereUt = pos.AddCopy(1, 0, 32);
                    RunBlockAccessForBridge(mindeVereIn, maxdeVereIn);
                    RunBlockAccessForBridge(mindeVereMiterIn, maxdeVereMiterIn);
                    RunBlockAccessForBridge(mindeVereUt, maxdeVereUt);

                    MarkDirty(true);
                }
            }


            // East and west rows run along X instead. The side offsets move to Z (-1, 0, +1), and
            // the rows start one block out along X.
            if (Block.LastCodePart(0).Equals(BlockFacing.EAST.Code))
            {
                if (attachedrunestonetier == 1)
                {
                    //mindeVereIn 1,0,-1
                    //maxdeVereIn 8,0,-1
                    BlockPos mindeVereIn = pos.AddCopy(1, 0, -1);
                    // The "max" corner is the far end of the row, not the numerically larger one;
                    // for north and west it has the smaller coordinate.
                    BlockPos maxdeVereIn = pos.AddCopy(8, 0, -1);
                    //mindeVereMiterIn 1,0,0
                    //maxdeVereMiterIn 8,0,0
                    BlockPos mindeVereMiterIn = pos.AddCopy(1, 0, 0);
                    BlockPos maxdeVereMiterIn = pos.AddCopy(8, 0, 0);
                    //mindeVereUt 1,0,1
                    //maxdeVereUt 8,0,1
                    BlockPos mindeVereUt = pos.AddCopy(1, 0, 1);
                    BlockPos maxdeVereUt = pos.AddCopy(8, 0, 1);
                    RunBlockAccessForBridge(mindeVereIn, maxdeVereIn);
                    RunBlockAccessForBridge(mindeVereMiterIn, maxdeVereMiterIn);
                    RunBlockAccessForBridge(mindeVereUt, maxdeVereUt);

                    MarkDirty(true);
                }
                //attachedrunestonetier is 2  12  16  X
                if (attachedrunestonetier == 2)
                {
                    //mindeVereIn 1,0,-1
                    //maxdeVereIn 16,0,-1
                    BlockPos mindeVereIn = pos.AddCopy(1, 0, -1);
                    BlockPos maxdeVereIn = pos.AddCopy(16, 0, -1);
                    //mindeVereMiterIn 1,0,0
                    //maxdeVereMiterIn 16,0,0
                    BlockPos mindeVereMiterIn = pos.AddCopy(1, 0, 0);
                    BlockPos maxdeVereMiterIn = pos.AddCopy(16, 0, 0);
                    //mindeVereUt 1,0,1
                    //maxdeVereUt 16,0,1
                    BlockPos mindeVereUt = pos.AddCopy(1, 0, 1);
                    BlockPos maxdeVereUt = pos.AddCopy(16, 0, 1);
                    RunBlockAccessForBridge(mindeVereIn, maxdeVereIn);
                    RunBlockAccessForBridge(mindeVereMiterIn, maxdeVereMiterIn);
                    RunBlockAccessForBridge(mindeVereUt, maxdeVereUt);

                    MarkDirty(true);
                }
                //attachedrunestonetier is 3+ 32  X
                if (attachedrunestonetier == 3)
                {
                    //mindeVereIn 1,0,-1
                    //maxdeVereIn 32,0,-1
                    BlockPos mindeVereIn = pos.AddCopy(1, 0, -1);
                    BlockPos maxdeVereIn = pos.AddCopy(32, 0, -1);
                    //mindeVereMiterIn 1,0,0
                    //maxdeVereMiterIn 32,0,0
                    BlockPos mindeVereMiterIn = pos.AddCopy(1, 0, 0);
                    BlockPos maxdeVereMiterIn = pos.AddCopy(32, 0, 0);
                    //mindeVereUt 1,0,1
                    //maxdeVereUt 32,0,1
                    BlockPos mindeVereUt = pos.AddCopy(1, 0, 1);
                    BlockPos maxdeVereUt = pos.AddCopy(32, 0, 1);
                    RunBlockAccessForBridge(mindeVereIn, maxdeVereIn);
                    RunBlockAccessForBridge(mindeVereMiterIn, maxdeVereMiterIn);
                    RunBlockAccessForBridge(mindeVereUt, maxdeVereUt);

                    MarkDirty(true);
                }
            }


            // West mirrors east, with rows running toward negative X.
            if (Block.LastCodePart(0).Equals(BlockFacing.WEST.Code))
            {
                if (attachedrunestonetier == 1)
                {
                    //mindeVereIn -1,0,-1
                    //maxdeVereIn -8,0,-1
                    BlockPos mindeVereIn = pos.AddCopy(-1, 0, -1);
                    BlockPos maxdeVereIn = pos.AddCopy(-8, 0, -1);
                    //mindeVereMiterIn -1,0,0
                    //maxdeVereMiterIn -8,0,0
                    BlockPos mindeVereMiterIn = pos.AddCopy(-1, 0, 0);
                    BlockPos maxdeVereMiterIn = pos.AddCopy(-8, 0, 0);
                    //mindeVereUt -1,0,1
                    //maxdeVereUt -8,0,1
                    BlockPos mindeVereUt = pos.AddCopy(-1, 0, 1);
                    BlockPos maxdeVereUt = pos.AddCopy(-8, 0, 1);
                    RunBlockAccessForBridge(mindeVereIn, maxdeVereIn);
                    RunBlockAccessForBridge(mindeVereMiterIn, maxdeVereMiterIn);
                    RunBlockAccessForBridge(mindeVereUt, maxdeVereUt);

                    MarkDirty(true);
                }
                //attachedrunestonetier is 2  12  16  -X
                if (attachedrunestonetier == 2)
                {
                    //mindeVereIn -1,0,-1
                    //maxdeVereIn -16,0,-1
                    BlockPos mindeVereIn = pos.AddCopy(-1, 0, -1);
                    BlockPos maxdeVereIn = pos.AddCopy(-16, 0, -1);
                    //mindeVereMiterIn -1,0,0
                    //maxdeVereMiterIn -16,0,0
                    BlockPos mindeVereMiterIn = pos.AddCopy(-1, 0, 0);
                    BlockPos maxdeVereMiterIn = pos.AddCopy(-16, 0, 0);
                    //mindeVereUt -1,0,1
                    //maxdeVereUt -16,0,1
                    BlockPos mindeVereUt = pos.AddCopy(-1, 0, 1);
                    BlockPos maxdeVereUt = pos.AddCopy(-16, 0, 1);
                    RunBlockAccessForBridge(mindeVereIn, maxdeVereIn);
                    RunBlockAccessForBridge(mindeVereMiterIn, maxdeVereMiterIn);
                    RunBlockAccessForBridge(mindeVereUt, maxdeVereUt);
                    MarkDirty(true);
                }
                //attachedrunestonetier is 3+ 32  -X
                if (attachedrunestonetier == 3)
                {
                    //mindeVereIn -1,0,-1
                    //maxdeVereIn -32,0,-1
                    BlockPos mindeVereIn = pos.AddCopy(-1, 0, -1);
                    BlockPos maxdeVereIn = pos.AddCopy(-32, 0, -1);
                    //mindeVereMiterIn -1,0,0
                    //maxdeVereMiterIn -32,0,0
                    BlockPos mindeVereMiterIn = pos.AddCopy(-1, 0, 0);
                    BlockPos maxdeVereMiterIn = pos.AddCopy(-32, 0, 0);
                    //mindeVereUt -1,0,1
                    //maxdeVereUt -32,0,1
                    BlockPos mindeVereUt = pos.AddCopy(-1, 0, 1);
                    BlockPos maxdeVereUt = pos.AddCopy(-32, 0, 1);
                    RunBlockAccessForBridge(mindeVereIn, maxdeVereIn);
                    RunBlockAccessForBridge(mindeVereMiterIn, maxdeVereMiterIn);
                    RunBlockAccessForBridge(mindeVereUt, maxdeVereUt);
                    MarkDirty(true);
                }
            }
        }
        /// <summary>
        /// Fills one row between the two corners. Air (block Id 0) and any block whose path
        /// contains "tallgrass-" are replaced with the bridge block; every other block is left as
        /// it is and the walk goes on past it.
        /// </summary>
        protected void RunBlockAccessForBridge(BlockPos min, BlockPos max)
        {
            // The flag starts true and is only ever assigned true, so a solid block in the row
            // does not stop later positions from being filled.
            bool topkeepgoing = true;
            BlockAccess.Begin();
            BlockAccess.WalkBlocks(min, max, (Block block, int x, int y, int z) =>
            {
                // With the non-short-circuit &, the flag is read on every position. Since the flag
                // is always true, the result depends only on the air or tall-grass test.
                if ((block.Id == 0 || block.Code.Path.Contains("tallgrass-")) & topkeepgoing)
                {
                    // The bridge block is looked up by code on every replaced position; if
                    // "dravolor:bridge" is not registered, bridge is null and the Id access
                    // throws inside the walk.
                    Block bridge = Api.World.GetBlock(new AssetLocation("dravolor:bridge"));
                    // The four-argument BlockPos sets the dimension to 0, so writes go to
                    // dimension 0 whatever dimension Pos is in.
                    this.BlockAccess.SetBlock(bridge.Id, new BlockPos(x, y, z, 0));
                    this.BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, 0));
                }
                else { if (topkeepgoing && block is not BlockUtilityMagicBridgeRM) { topkeepgoing = true; } }

            });
        }

        /// <summary>
        /// Clears bridge blocks in front of the block. The box always spans the tier-3 footprint of
        /// the current facing: three blocks wide and 32 long, at the block's height. Only blocks of
        /// class BlockBridgeRM are removed, so other blocks in the box are never touched.
        /// </summary>
        public void RunBridgeBlockPlacementRemove(IWorldAccessor world, BlockPos pos)
        {
            string directionOfPlacement = Block.LastCodePart(0);
            // This fallback box is used only when the last code part matches none of the four
            // facings. It spans x from -4 to +4 and y from 0 to +8 at the block's own Z, which
            // includes Pos itself.
            BlockPos minOfPlacement = pos.AddCopy(-4, 0, 0);
            BlockPos maxOfPlacement = pos.AddCopy(4, 8, 0);
            // Example: facing north at (100, 50, 200) scans x = 99 to 101 and z = 199 to 168 at y
            // = 50. That covers every row tiers 1 to 3 can place.
            if (Block.LastCodePart(0).Equals(BlockFacing.NORTH.Code))
            {
                minOfPlacement = pos.AddCopy(-1, 0, -1);
                maxOfPlacement = pos.AddCopy(1, 0, -32);
            }
            if (Block.LastCodePart(0).Equals(BlockFacing.SOUTH.Code))
            {
                minOfPlacement = pos.AddCopy(-1, 0, 1);
                maxOfPlacement = pos.AddCopy(1, 0, 32);
            }
            if (Block.LastCodePart(0).Equals(BlockFacing.EAST.Code))
            {
                minOfPlacement = pos.AddCopy(1, 0, -1);
                // East corners go from one block out with z - 1 to 32 blocks out with z + 1.
                maxOfPlacement = pos.AddCopy(32, 0, 1);
            }
            if (Block.LastCodePart(0).Equals(BlockFacing.WEST.Code))
            {
                minOfPlacement = pos.AddCopy(-1, 0, -1);
                // West corners run from x - 1 down to x - 32, with the same Z spread as east.
                maxOfPlacement = pos.AddCopy(-32, 0, 1);
            }
            // Begin is called before this walk as well, matching the placement path.
            BlockAccess.Begin();
            BlockAccess.WalkBlocks(minOfPlacement, maxOfPlacement, (Block block, int x, int y, int z) =>
            {
                // The test is on the block's class, not its code, so any block whose class is
                // BlockBridgeRM is cleared, whatever its code.
                if (block is BlockBridgeRM)
                {
                    // Each bridge position is set to air (Id 0) and marked dirty first; its block
                    // entity is then removed and marked dirty as well.
                    this.BlockAccess.SetBlock(0, new BlockPos(x, y, z, 0));
                    this.BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, 0));
                    this.BlockAccess.RemoveBlockEntity(new BlockPos(x, y, z, 0));
                    this.BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z, 0));

                }

            });
            // Marks this entity dirty with a client redraw once the whole box has been scanned,
            // even if nothing was removed.
            MarkDirty(true);
        }

        #endregion

    }
}
