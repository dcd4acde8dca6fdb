/*
 * Keeps a vertical column of elevator blocks above and below this block while its block code marks
 * it active, and clears that column when it turns inactive or is removed or broken. Initialize and
 * RunApplyActiveEffects use the same placement calls. Each maps the attached runestone tier (1 to
 * 4) to a reach of 15, 30, 45 or 60 blocks and hands it to a helper that fills air upward or
 * downward until it meets a non-air block. Removal sweeps 61 blocks each way and clears only
 * elevator blocks, so it covers the longest column any tier builds. All writes go through the
 * shared BlockAccess accessor from the base class.
 */
using System;
using System.Text;
using dravolor.src.common.block.utility.extras;
using dravolor.src.common.item;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using ProtoBuf;

namespace dravolor.src.common.blockentity.utility
{
  public  class BlockEntityUtilityManastreamGeneratorRM: BlockEntityUtilityGenericRM
  {
    public static string NAME { get; } = "BlockEntityUtilityManastreamGeneratorRM";
    public BlockEntityUtilityManastreamGeneratorRM()
    {

        }
    public override void Initialize(ICoreAPI api)
    {
      base.Initialize(api);
      // On load, only a block code containing "-active-" builds the column; any other variant
      // clears a leftover column instead.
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
      UtilityBlockType = EUtilityBlockType.RunestoneTopAndBottom.ToString();
    }
    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
      base.GetBlockInfo(forPlayer, dsc);

      // Tier 0 means no runestone is attached, and every placement method then returns without
      // placing anything, so the tooltip marks the block as incomplete.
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

    public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
    {
      // Holding any of the four spellcasting tools returns false without calling the base handler.
      // Anything else in the hand, including nothing, goes to the base handler, and the click is
      // always reported as handled.
      if (!byPlayer.Entity.RightHandItemSlot.Empty
        && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item
        && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null
        && (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM))
        return false;

      base.OnPlayerRightClick(byPlayer, blockSel);
      return true;
    }

    public override void OnBlockRemoved()
    {
      // The column is cleared before the base removal runs, so the elevator blocks do not outlive
      // the block that placed them.
      RunBarrierBlockPlacementRemove(Api.World, Pos);
      base.OnBlockRemoved();
    }

    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
      RunBarrierBlockPlacementRemove(Api.World, Pos);
      base.OnBlockBroken(null);
    }

    public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
    {
      base.RunApplyActiveEffects(attachedrunestonetier, world, pos);

      // This runs on every effect pass, so air gaps that opened in the column since the last pass
      // are filled again, while an inactive variant has its column cleared.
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
    /// <summary>
    /// The tier, world and position arguments are ignored; the sweep always centres on this block's
    /// own Pos.
    /// </summary>
    public override void RunRemoveActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
    {
      RunBarrierBlockPlacementRemove(Api.World, Pos);
    }

    /// <summary>
    /// Fills upward: tier n walks from pos+1 to pos+15n. For example, tier 3 covers from one block
    /// above to 45 above. Tiers outside 1 to 4 place nothing.
    /// </summary>
    public void RunBarrierBlockPlacementBottom(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
    {
      if (attachedrunestonetier == 0)
        return;

      if (attachedrunestonetier == 1)
      {
        BlockPos min = pos.AddCopy(0, 1, 0);
        BlockPos max = pos.AddCopy(0, 15, 0);
        RunBlockAccessForBarrierTop(min, max);
        MarkDirty(true);
      }

      if (attachedrunestonetier == 2)
      {
        BlockPos min = pos.AddCopy(0, 1, 0);
        BlockPos max = pos.AddCopy(0, 30, 0);
        RunBlockAccessForBarrierTop(min, max);
        MarkDirty(true);
      }

      if (attachedrunestonetier == 3)
      {
        BlockPos min = pos.AddCopy(0, 1, 0);
        BlockPos max = pos.AddCopy(0, 45, 0);
        RunBlockAccessForBarrierTop(min, max);
        MarkDirty(true);
      }

      if (attachedrunestonetier == 4)
      {
        BlockPos min = pos.AddCopy(0, 1, 0);
        BlockPos max = pos.AddCopy(0, 60, 0);
        RunBlockAccessForBarrierTop(min, max);
        MarkDirty(true);
      }
    }

    /// <summary>
    /// Fills downward through RunBlockAccessForBarrierBottom with a limit of 15 times the tier, so
    /// tier 1 reaches at most 15 blocks below and tier 4 at most 60, matching the upward fill.
    /// </summary>
    public void RunBarrierBlockPlacementTop(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
    {
      if (attachedrunestonetier == 0)
        return;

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
    /// Covers 1 to 61 blocks above and 1 to 61 below, and only BlockElevatorRM blocks are set to
    /// air (id 0). Other blocks in the column are left alone, and the range reaches past the tier 4
    /// column.
    /// </summary>
    public void RunBarrierBlockPlacementRemove(IWorldAccessor world, BlockPos pos)
    {
      string PartialBlockCode = Block.LastCodePart();
      
      BlockPos pos1 = pos.AddCopy(0, 1, 0);
      BlockPos pos2 = pos.AddCopy(0, 61, 0);
      BlockPos pos3 = pos.AddCopy(0, -1, 0);
      BlockPos pos4 = pos.AddCopy(0, -61, 0);


        BlockAccess.Begin();
     BlockAccess.WalkBlocks(pos1, pos2, delegate (Block block, int x, int y, int z) 
        {
        if (block is BlockElevatorRM) 
        {
            BlockAccess.SetBlock(0, new BlockPos(x, y, z, pos.dimension));
                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, pos.dimension));
            }
        });
         BlockAccess.WalkBlocks(pos3, pos4, delegate (Block block, int x, int y, int z)
        {
          if (block is BlockElevatorRM)
            {
                BlockAccess.SetBlock(0, new BlockPos(x, y, z, pos.dimension));
                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, pos.dimension));
            }
        });
        MarkDirty(true);
    }
        /// <summary>
        /// Puts an elevator block into each air block (id 0) between min and max until the walk
        /// meets its first non-air block. After that, topkeepgoing stays false for the rest of the
        /// walk, so air beyond an obstruction is not filled. The elevator block is looked up by its
        /// asset code for every block placed.
        /// </summary>
        protected void RunBlockAccessForBarrierTop(BlockPos min, BlockPos max)
        {
            bool topkeepgoing = true;

            BlockAccess.Begin();
             BlockAccess.WalkBlocks(min, max, delegate (Block block, int x, int y, int z)
            {
                if ((block.Id == 0) & topkeepgoing)
                {
                    Block setblockto = Api.World.GetBlock(new AssetLocation("dravolor:elevator"));
                    BlockAccess.SetBlock(setblockto.Id, new BlockPos(x, y, z, min.dimension));
                    BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, min.dimension));
                }
                else
                {
                    if (topkeepgoing)
                    {
                        topkeepgoing = false;
                    }
                }
            });
        }
    /// <summary>
    /// Reads blocks 1 to max below pos through the world accessor and writes through BlockAccess,
    /// returning at the first non-air block. With max 30 and stone four blocks down, i = 1, 2 and 3
    /// are filled and i = 4 ends the loop, leaving three elevator blocks.
    /// </summary>
    protected void RunBlockAccessForBarrierBottom(BlockPos pos, int max)
        {
            bool keepgoing = true;

            for (int i = 1; i <= max; i++)
            {
                if ((Api.World.BlockAccessor.GetBlock(pos.AddCopy(0, -i, 0)).Id == 0) & keepgoing)
                {
                    Block setblockto = Api.World.GetBlock(new AssetLocation("dravolor:elevator"));
                    BlockAccess.SetBlock(setblockto.Id, pos.AddCopy(0, -i, 0));
                    BlockAccess.MarkBlockDirty(pos.AddCopy(0, -i, 0));
                }
                else
                {
                    return;
                }
            }

        }
    }
}
