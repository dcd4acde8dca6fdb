/*
 * Builds a vertical column of elevator blocks above and below a generator block while it is
 * active, and clears that column when the block turns inactive, is removed or broken. The column's
 * reach scales with the attached runestone tier at 15 blocks per tier, up to 60 blocks at tier 4.
 * Initialize and RunApplyActiveEffects both check the block code to decide whether to build or
 * clear. Building runs the upward pass and the downward pass twice in turn. Clearing scans 61
 * blocks up and down and sets every BlockElevatorRM found to air.
 */
using System.Linq;
using System.Text;
using dravolor.src.common.block.utility.extras;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.system.enums;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Client.NoObf;

namespace dravolor.src.common.blockentity.utility;

public class BlockEntityUtilityManastreamGeneratorRM : BlockEntityUtilityGenericRM
{
    public static string NAME { get; } = typeof(BlockEntityUtilityManastreamGeneratorRM).Name;

    public BlockEntityUtilityManastreamGeneratorRM() : base()
    {

    }

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);

        // Initialize needs "-active-" with hyphens on both sides, whereas RunApplyActiveEffects
        // accepts "-active". Any non-matching path clears the column.
        if (Block.Code.Path.Contains("-active-"))
        {
            RunBarrierBlockPlacementTop(CurrentAttachedRunestoneTier, Api.World, Pos);
            RunBarrierBlockPlacementBottom(CurrentAttachedRunestoneTier, Api.World, Pos);
            RunBarrierBlockPlacementTop(CurrentAttachedRunestoneTier, Api.World, Pos);
            RunBarrierBlockPlacementBottom(CurrentAttachedRunestoneTier, Api.World, Pos);
        }
        else
        {
            RunBarrierBlockPlacementRemove(Api.World, Pos);
        }

        // UtilityBlockType is set to the enum member's name string on every Initialize, after the
        // column work is done.
        UtilityBlockType = EUtilityBlockType.RunestoneTopAndBottom.ToString();
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        base.GetBlockInfo(forPlayer, dsc);

        if (CurrentAttachedRunestoneTier == 0)
        {
            dsc.AppendLine(" ");
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-incomplete2"));
        }
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        base.FromTreeAttributes(tree, worldForResolving);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
    }

    #region EventHandling
    public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
    {
        // Holding one of the four listed tools returns false and skips the base handler. Any other
        // hand content runs the base handler and returns true.
        if ((!byPlayer.Entity.RightHandItemSlot.Empty && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item) && (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM))
        {
            return false;
        }
        else
        {
            base.OnPlayerRightClick(byPlayer, blockSel);
            return true;
        }
    }

    public override void OnBlockRemoved()
    {
        // The elevator column is cleared before the base removal runs.
        RunBarrierBlockPlacementRemove(Api.World, Pos);
        base.OnBlockRemoved();
    }

    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
        RunBarrierBlockPlacementRemove(Api.World, Pos);
        base.OnBlockBroken();
    }

    #endregion

    #region Logic

    public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
    {
        base.RunApplyActiveEffects(attachedrunestonetier, world, pos);

        // The same build-or-clear choice as in Initialize, but with the looser "-active" substring
        // test.
        if (Block.Code.Path.Contains("-active"))
        {
            RunBarrierBlockPlacementTop(CurrentAttachedRunestoneTier, Api.World, Pos);
            RunBarrierBlockPlacementBottom(CurrentAttachedRunestoneTier, Api.World, Pos);
            RunBarrierBlockPlacementTop(CurrentAttachedRunestoneTier, Api.World, Pos);
            RunBarrierBlockPlacementBottom(CurrentAttachedRunestoneTier, Api.World, Pos);
        }
        else
        {
            RunBarrierBlockPlacementRemove(Api.World, Pos);
        }
    }

    public override void RunRemoveActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
    {
        // Clears whatever tier is passed; the base method is not called.
        RunBarrierBlockPlacementRemove(Api.World, Pos);
    }

    #region Top/Bottom Barriers and Elevator placement

    /// <summary>
    /// Fills upward from y+1 to y+15·tier through RunBlockAccessForBarrierTop. For example, tier 2
    /// spans y+1 to y+30 and tier 4 spans y+1 to y+60. Tiers above 4, or negative tiers, place
    /// nothing.
    /// </summary>
    public void RunBarrierBlockPlacementBottom(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
    {
        if (attachedrunestonetier == 0) return;

        if (attachedrunestonetier == 1)
        {
            BlockPos bottomUpper = pos.AddCopy(0, 1, 0);
            BlockPos bottomLower = pos.AddCopy(0, 15, 0);

            RunBlockAccessForBarrierTop(bottomUpper, bottomLower);

            MarkDirty(true);
        }

        if (attachedrunestonetier == 2)
        {
            BlockPos bottomUpper = pos.AddCopy(0, 1, 0);
            BlockPos bottomLower = pos.AddCopy(0, 30, 0);

            RunBlockAccessForBarrierTop(bottomUpper, bottomLower);

            MarkDirty(true);
        }

        if (attachedrunestonetier == 3)
        {
            BlockPos bottomUpper = pos.AddCopy(0, 1, 0);
            BlockPos bottomLower = pos.AddCopy(0, 45, 0);

            RunBlockAccessForBarrierTop(bottomUpper, bottomLower);

            MarkDirty(true);
        }

        if (attachedrunestonetier == 4)
        {
            BlockPos bottomUpper = pos.AddCopy(0, 1, 0);
            BlockPos bottomLower = pos.AddCopy(0, 60, 0);

            RunBlockAccessForBarrierTop(bottomUpper, bottomLower);

            MarkDirty(true);
        }
    }

    /// <summary>
    /// Fills downward through RunBlockAccessForBarrierBottom with a reach of 15·tier, so tier 3
    /// reaches at most 45 blocks below. Tiers outside 1 to 4 place nothing.
    /// </summary>
    public void RunBarrierBlockPlacementTop(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
    {
        if (attachedrunestonetier == 0) return;

        if (attachedrunestonetier == 4)
        {
            RunBlockAccessForBarrierBottom(pos, 60);
            MarkDirty(true);
        }

        if (attachedrunestonetier == 3)
        {
            RunBlockAccessForBarrierBottom(pos, 45);
            MarkDirty(true);
        }

        if (attachedrunestonetier == 2)
        {
            RunBlockAccessForBarrierBottom(pos, 30);
            MarkDirty(true);
        }

        if (attachedrunestonetier == 1)
        {
            RunBlockAccessForBarrierBottom(pos, 15);
            MarkDirty(true);
        }
    }


    /// <summary>
    /// Only air (Id 0) is filled, with dravolor:elevator. The first non-air block of any kind,
    /// including an elevator already placed there, clears topkeepgoing and ends the filling for
    /// this walk.
    /// </summary>
    protected void RunBlockAccessForBarrierTop(BlockPos min, BlockPos max)
    {
        BlockAccess.Begin();
        bool topkeepgoing = true;

        BlockAccess.WalkBlocks(min, max, (block, x, y, z) =>
        {
            if (block.Id == 0 && topkeepgoing)
            {
                Block block1 = Api.World.GetBlock(new AssetLocation("dravolor:elevator"));

                BlockAccess.SetBlock(block1.Id, new BlockPos(x, y, z));
                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
            }
            else
            {
                if (topkeepgoing == true) topkeepgoing = false;
            }
        });
    }

    /// <summary>
    /// Fills downward from y-1, stopping at the first non-air block. Because the loop runs i =
    /// 1..max, a max of 15 fills at most 15 blocks (y-1..y-15), matching the upward fill.
    /// If the block directly below is not air, nothing is placed.
    /// </summary>
    protected void RunBlockAccessForBarrierBottom(BlockPos pos, int max)
    {
        // Reads go through Api.World.BlockAccessor, while writes go through BlockAccess.
        if (Api.World.BlockAccessor.GetBlock(pos.AddCopy(0, -1, 0)).Id == 0)
        {
            for (int i = 1; i <= max; i++)
            {
                if (Api.World.BlockAccessor.GetBlock(pos.AddCopy(0, -i, 0)).Id == 0)
                {
                    // The elevator block is looked up by its asset code for every placed position.
                    Block block1 = Api.World.GetBlock(new AssetLocation("dravolor:elevator"));

                    BlockAccess.SetBlock(block1.Id, pos.AddCopy(0, -i, 0));
                    BlockAccess.MarkBlockDirty(pos.AddCopy(0, -i, 0));
                }
                else
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// The scan reaches 61 blocks each way, one beyond the 60-block tier 4 reach. Only
    /// BlockElevatorRM blocks are set to air. The orientation local is not used afterwards.
    /// </summary>
    public void RunBarrierBlockPlacementRemove(IWorldAccessor world, BlockPos pos)
    {
        string orientation = Block.LastCodePart();

        BlockPos boxminpos = pos.AddCopy(0, 1, 0);
        BlockPos boxmaxpos = pos.AddCopy(0, 61, 0);

        BlockPos boxminnegativepos = pos.AddCopy(0, -1, 0);
        BlockPos boxmaxnegativepos = pos.AddCopy(0, -61, 0);

        BlockAccess.Begin();

        BlockAccess.WalkBlocks(boxminpos, boxmaxpos, (block, x, y, z) =>
        {

            if (block is BlockElevatorRM)
            {
                BlockAccess.SetBlock(0, new BlockPos(x, y, z));
                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
            }

        });

        BlockAccess.WalkBlocks(boxminnegativepos, boxmaxnegativepos, (block, x, y, z) =>
        {

            if (block is BlockElevatorRM)
            {
                BlockAccess.SetBlock(0, new BlockPos(x, y, z));
                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
            }

        });

        // The generator's entity is flagged once, after both the upward and downward scans.
        MarkDirty(true);
    }

    #endregion
    #endregion

}
