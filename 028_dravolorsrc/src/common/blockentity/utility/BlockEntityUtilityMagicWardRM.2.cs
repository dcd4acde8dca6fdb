/*
 * Builds a wall of barrier blocks above a ward block while it is active, and clears it when the
 * ward is switched off, removed or broken. The wall's plane follows the block's last code part:
 * north and south facings spread it along X, and east and west facings spread it along Z. After
 * the base logic runs, RunApplyActiveEffects maps the attached runestone tier to a wall size.
 * RunBarrierBlockPlacement then fills one vertical column per offset through
 * RunBlockAccessForBarrier. Clearing scans a fixed box that is larger than the biggest wall and
 * removes every BlockEntityUtilityMagicWardRM barrier found there, so it keeps no record of what
 * was placed.
 */
using System.Linq;
using System.Text;
using dravolor.src.common.block.utility;
using dravolor.src.common.block.utility.extras;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.system.enums;
using dravolor.src.system.helper;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Client.NoObf;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity.utility;

public class BlockEntityUtilityMagicWardRM : BlockEntityUtilityGenericRM
{
    /// <summary>
    /// Holds the simple type name, "BlockEntityUtilityMagicWardRM", without the namespace, as
    /// typeof(...).Name yields it.
    /// </summary>
    public static string NAME { get; } = typeof(BlockEntityUtilityMagicWardRM).Name;

    public BlockEntityUtilityMagicWardRM() : base()
    {

    }

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        base.GetBlockInfo(forPlayer, dsc);

        // A tier of 0 means no runestone is counted. The base info is followed by a blank spacer
        // line and a localized notice that the block is incomplete.
        if (CurrentAttachedRunestoneTier == 0)
        {
            dsc.AppendLine(" ");
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-incomplete1"));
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
        // If the right hand holds any of the four listed tool item types, the click returns false
        // and the base handler is not run. Any other hand content, including an empty hand or a
        // block stack, runs the base handler and reports true whatever the base returned.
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
        // Barriers are cleared before the base removal runs. The clearing uses this block's facing
        // to choose which plane to scan.
        RunBarrierBlockPlacementRemove(Api.World, Pos);
        base.OnBlockRemoved();
    }

    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
        // Same clearing step as on removal, run before the base break logic.
        RunBarrierBlockPlacementRemove(Api.World, Pos);
        base.OnBlockBroken();
    }

    #endregion

    #region Logic

    public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
    {
        base.RunApplyActiveEffects(attachedrunestonetier, world, pos);

        // Only active block variants build walls. The test is a substring match on the code path,
        // so any path containing "-active" passes.
        if (Block.Code.Path.Contains("-active"))
        {
            // The tier is capped at 3 because the placement code only has layouts for tiers 1 to
            // 3. For example, tier 4 or tier 5 becomes 3 and gets the seven-column wall reaching
            // y+7.
            int extendy = CurrentAttachedRunestoneTier;

            if (CurrentAttachedRunestoneTier >= 4) extendy = 3;

            // This passes the instance's Api.World and Pos, not the world and pos parameters
            // received above.
            RunApplyBuffToPlayers(extendy, Api.World, Pos);
        }
    }

    public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
    {
        // A tier of 0 returns early, so no placement is attempted for a ward with no runestone.
        if (attachedrunestonetier == 0) return;

        RunBarrierBlockPlacement(attachedrunestonetier, Api.World, Pos);
    }

    /// <summary>
    /// Clears the wall whatever tier is passed. The base method is not called here.
    /// </summary>
    public override void RunRemoveActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
    {
        RunBarrierBlockPlacementRemove(Api.World, Pos);
    }

    #region Barriers

    /// <summary>
    /// Tier n builds 2n+1 columns centred on the ward, each spanning y+1 to y+2n+1. Tier 1 gives 3
    /// columns of 3 blocks (at most 9), tier 2 gives 5 columns of 5 (at most 25), and tier 3 gives
    /// 7 columns of 7 (at most 49). A facing other than the four named, or a tier outside 1 to 3,
    /// builds nothing.
    /// </summary>
    public void RunBarrierBlockPlacement(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
    {
        if (attachedrunestonetier == 0) return;

        // North and south facings lay the wall along X, keeping Z at the ward's Z.
        if (Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south"))
        {
            if (attachedrunestonetier == 1)
            {
                BlockPos lowerleft = pos.AddCopy(-1, 1, 0);
                BlockPos topleft = pos.AddCopy(-1, 3, 0);

                BlockPos lowermid = pos.AddCopy(0, 1, 0);
                BlockPos topmid = pos.AddCopy(0, 3, 0);

                BlockPos lowerright = pos.AddCopy(1, 1, 0);
                BlockPos topright = pos.AddCopy(1, 3, 0);

                RunBlockAccessForBarrier(lowerleft, topleft);
                RunBlockAccessForBarrier(lowermid, topmid);
                RunBlockAccessForBarrier(lowerright, topright);

                // MarkDirty(true) follows each completed layout, so the block entity is flagged
                // once per build.
                MarkDirty(true);
            }

            if (attachedrunestonetier == 2)
            {
                BlockPos lowersecleft = pos.AddCopy(-2, 1, 0);
                BlockPos topsecleft = pos.AddCopy(-2, 5, 0);

                BlockPos lowerleft = pos.AddCopy(-1, 1, 0);
                BlockPos topleft = pos.AddCopy(-1, 5, 0);

                BlockPos lowermid = pos.AddCopy(0, 1, 0);
                BlockPos topmid = pos.AddCopy(0, 5, 0);

                BlockPos lowerright = pos.AddCopy(1, 1, 0);
                BlockPos topright = pos.AddCopy(1, 5, 0);

                BlockPos lowersecright = pos.AddCopy(2, 1, 0);
                BlockPos topsecright = pos.AddCopy(2, 5, 0);

                RunBlockAccessForBarrier(lowersecleft, topsecleft);
                RunBlockAccessForBarrier(lowerleft, topleft);
                RunBlockAccessForBarrier(lowermid, topmid);
                RunBlockAccessForBarrier(lowerright, topright);
                RunBlockAccessForBarrier(lowersecright, topsecright);

                MarkDirty(true);
            }

            if (attachedrunestonetier == 3)
            {
                BlockPos thirdlowerleft = pos.AddCopy(-3, 1, 0);
                BlockPos thirdupperleft = pos.AddCopy(-3, 7, 0);

                BlockPos lowersecleft = pos.AddCopy(-2, 1, 0);
                BlockPos topsecleft = pos.AddCopy(-2, 7, 0);

                BlockPos lowerleft = pos.AddCopy(-1, 1, 0);
                BlockPos topleft = pos.AddCopy(-1, 7, 0);

                BlockPos lowermid = pos.AddCopy(0, 1, 0);
                BlockPos topmid = pos.AddCopy(0, 7, 0);

                BlockPos lowerright = pos.AddCopy(1, 1, 0);
                BlockPos topright = pos.AddCopy(1, 7, 0);

                BlockPos lowersecright = pos.AddCopy(2, 1, 0);
                BlockPos topsecright = pos.AddCopy(2, 7, 0);

                BlockPos thirdlowerright = pos.AddCopy(3, 1, 0);
                BlockPos thirdupperright = pos.AddCopy(3, 7, 0);

                RunBlockAccessForBarrier(thirdlowerleft, thirdupperleft);
                RunBlockAccessForBarrier(lowersecleft, topsecleft);
                RunBlockAccessForBarrier(lowerleft, topleft);
                RunBlockAccessForBarrier(lowermid, topmid);
                RunBlockAccessForBarrier(lowerright, topright);
                RunBlockAccessForBarrier(lowersecright, topsecright);
                RunBlockAccessForBarrier(thirdlowerright, thirdupperright);

                MarkDirty(true);
            }
        }

        // Mirror of the north/south layouts, with the same offsets applied on Z and X held fixed.
        if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
        {
            if (attachedrunestonetier == 1)
            {
                BlockPos lowerleft = pos.AddCopy(0, 1, -1);
                BlockPos topleft = pos.AddCopy(0, 3, -1);

                BlockPos lowermid = pos.AddCopy(0, 1, 0);
                BlockPos topmid = pos.AddCopy(0, 3, 0);

                BlockPos lowerright = pos.AddCopy(0, 1, 1);
                BlockPos topright = pos.AddCopy(0, 3, 1);

                RunBlockAccessForBarrier(lowerleft, topleft);
                RunBlockAccessForBarrier(lowermid, topmid);
                RunBlockAccessForBarrier(lowerright, topright);

                MarkDirty(true);
            }

            if (attachedrunestonetier == 2)
            {
                BlockPos lowersecleft = pos.AddCopy(0, 1, -2);
                BlockPos topsecleft = pos.AddCopy(0, 5, -2);

                BlockPos lowerleft = pos.AddCopy(0, 1, -1);
                BlockPos topleft = pos.AddCopy(0, 5, -1);

                BlockPos lowermid = pos.AddCopy(0, 1, 0);
                BlockPos topmid = pos.AddCopy(0, 5, 0);

                BlockPos lowerright = pos.AddCopy(0, 1, 1);
                BlockPos topright = pos.AddCopy(0, 5, 1);

                BlockPos lowersecright = pos.AddCopy(0, 1, 2);
                BlockPos topsecright = pos.AddCopy(0, 5, 2);

                RunBlockAccessForBarrier(lowersecleft, topsecleft);
                RunBlockAccessForBarrier(lowerleft, topleft);
                RunBlockAccessForBarrier(lowermid, topmid);
                RunBlockAccessForBarrier(lowerright, topright);
                RunBlockAccessForBarrier(lowersecright, topsecright);

                MarkDirty(true);
            }

            if (attachedrunestonetier == 3)
            {
                BlockPos thirdlowerleft = pos.AddCopy(0, 1, -3);
                BlockPos thirdupperleft = pos.AddCopy(0, 7, -3);

                BlockPos lowersecleft = pos.AddCopy(0, 1, -2);
                BlockPos topsecleft = pos.AddCopy(0, 7, -2);

                BlockPos lowerleft = pos.AddCopy(0, 1, -1);
                BlockPos topleft = pos.AddCopy(0, 7, -1);

                BlockPos lowermid = pos.AddCopy(0, 1, 0);
                BlockPos topmid = pos.AddCopy(0, 7, 0);

                BlockPos lowerright = pos.AddCopy(0, 1, 1);
                BlockPos topright = pos.AddCopy(0, 7, 1);

                BlockPos lowersecright = pos.AddCopy(0, 1, 2);
                BlockPos topsecright = pos.AddCopy(0, 7, 2);

                BlockPos thirdlowerright = pos.AddCopy(0, 1, 3);
                BlockPos thirdupperright = pos.AddCopy(0, 7, 3);

                RunBlockAccessForBarrier(thirdlowerleft, thirdupperleft);
                RunBlockAccessForBarrier(lowersecleft, topsecleft);
                RunBlockAccessForBarrier(lowerleft, topleft);
                RunBlockAccessForBarrier(lowermid, topmid);
                RunBlockAccessForBarrier(lowerright, topright);
                RunBlockAccessForBarrier(lowersecright, topsecright);
                RunBlockAccessForBarrier(thirdlowerright, thirdupperright);

                MarkDirty(true);
            }
        }
    }

    /// <summary>
    /// Walks the box from min to max; every caller passes a single column with the same X and Z.
    /// Air (Id 0) and any block whose path contains "tallgrass-" are replaced with
    /// dravolor:barrier. The first other block that is not a BlockUtilityMagicWardRM clears
    /// topkeepgoing. After that, no later position in this walk is filled. Ward blocks are passed
    /// over without stopping the fill.
    /// </summary>
    protected void RunBlockAccessForBarrier(BlockPos min, BlockPos max)
    {
        BlockAccess.Begin();
        bool topkeepgoing = true;

        BlockAccess.WalkBlocks(min, max, (block, x, y, z) =>
        {
            if ((block.Id == 0 || block.Code.Path.Contains("tallgrass-")) && topkeepgoing)
            {
                // The barrier block is looked up by its asset code each time a position is filled.
                Block block1 = Api.World.GetBlock(new AssetLocation("dravolor:barrier"));

                BlockAccess.SetBlock(block1.Id, new BlockPos(x, y, z));
                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
            }
            else
            {
                if (topkeepgoing && block is not BlockUtilityMagicWardRM) topkeepgoing = false;
            }
        });
    }

    /// <summary>
    /// The scan box spans y+1 to y+9 and ±4 along the facing axis. This covers the tier 3 wall (±3,
    /// up to y+7) with room to spare. The orientation local is read but not used afterwards.
    /// </summary>
    public void RunBarrierBlockPlacementRemove(IWorldAccessor world, BlockPos pos)
    {
        string orientation = Block.LastCodePart();

        // These bounds stay as the default when the facing matches none of the four names, so such
        // a block scans along X.
        BlockPos boxminpos = pos.AddCopy(-4, 1, 0);
        BlockPos boxmaxpos = pos.AddCopy(4, 9, 0);


        if (Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south"))
        {
            boxminpos = pos.AddCopy(-4, 1, 0);
            boxmaxpos = pos.AddCopy(4, 9, 0);
        }

        if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
        {
            boxminpos = pos.AddCopy(0, 1, -4);
            boxmaxpos = pos.AddCopy(0, 9, 4);
        }

        BlockAccess.Begin();

        BlockAccess.WalkBlocks(boxminpos, boxmaxpos, (block, x, y, z) =>
        {

            // Only BlockBarrierRM blocks are changed; any other block inside the box is left in
            // place.
            if (block is BlockBarrierRM)
            {
                // Each cleared cell is set to air (Id 0), and any block entity there is removed
                // and marked dirty.
                BlockAccess.SetBlock(0, new BlockPos(x, y, z));
                BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));

                BlockAccess.RemoveBlockEntity(new BlockPos(x, y, z));
                BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z));
            }

        });

        // The ward's own entity is flagged once after the whole box is scanned.
        MarkDirty(true);
    }

    #endregion
    #endregion

}
