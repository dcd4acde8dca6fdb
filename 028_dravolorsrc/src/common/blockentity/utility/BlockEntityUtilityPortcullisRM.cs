/*
 * A runestone utility block that shows an incomplete tooltip without a runestone and leaves
 * spellcasting-tool clicks unhandled, but adds nothing beyond the base effects:
 * RunApplyBuffToPlayers returns on tier 0 and has no body for other tiers.
 */
using System;
using System.Text;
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
  public class BlockEntityUtilityPortcullisRM: BlockEntityUtilityGenericRM
  {
    public static string NAME { get; } = "BlockEntityUtilityPortcullisRM";
    public BlockEntityUtilityPortcullisRM()
    {

    }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);

            // Tier 0 means no runestone is attached; the tooltip then adds the incomplete message
            // after the base info.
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

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // Holding a resonator, proto wand, basic wand or staff returns false before the base
            // handler runs. Everything else goes to the base handler and the click is reported as
            // handled.
            if (!byPlayer.Entity.RightHandItemSlot.Empty
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null
                && (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM))
                return false;

            // call "base class" OnPlayerRightdClick
            base.OnPlayerRightClick(byPlayer, blockSel);

            return true;
        }

        /// <summary>
        /// Removal and breaking add nothing to the base, since this block places no blocks of its
        /// own in the world.
        /// </summary>
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken(null);
        }

        public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            base.RunApplyActiveEffects(attachedrunestonetier, world, pos);
            // Only a block code containing "-active" reaches RunApplyBuffToPlayers, and only after
            // the base effects have run.
            if (Block.Code.Path.Contains("-active"))
            {
                RunApplyBuffToPlayers(CurrentAttachedRunestoneTier, Api.World, Pos);
               
            }
        }

        /// <summary>
        /// Uses its argument only for the zero check; no tier changes any block or entity here.
        /// </summary>
        public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if (attachedrunestonetier == 0)
                return;


        }
    }
}
