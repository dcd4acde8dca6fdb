/*
 * Provides an arcane rotor utility block entity on the shared generic base. It shows an incomplete
 * notice when the runestone tier is 0, and refuses right clicks made with four magic tool types
 * before the base handler sees them. Each time the base runs its active-effects pass while the
 * block code path contains "-active", the current runestone tier is passed on to
 * RunApplyBuffToPlayers.
 */
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.system;
using System;
using System.Linq;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.common.blockentity.utility
{
    public class BlockEntityUtilityArcaneRotorRM : BlockEntityUtilityGenericRM
    {
        public static string NAME { get; } = "BlockEntityUtilityArcaneRotorRM";

        public BlockEntityUtilityArcaneRotorRM()
        {
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);

            // A tier of 0 adds the incomplete notice after the base info.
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

        #region Events

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // Holding a resonator, proto wand, basic wand or spellcasting tool returns false
            // before the base handler runs.
            if (!byPlayer.Entity.RightHandItemSlot.Empty
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM or ItemToolProtoWandRM or ItemToolBasicWandRM or ItemToolSpellcastingRM)
            {
                return false;
            }

            base.OnPlayerRightClick(byPlayer, blockSel);

            // True is returned whatever the base handler does.
            return true;
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken();
        }

        #endregion

        #region BaseMethods
        public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            base.RunApplyActiveEffects(attachedrunestonetier, world, pos);

            if (Block.Code.Path.Contains("-active"))
            {
                // Unlike the antimagic generator, the tier is passed on here without a cap at 3.
                RunApplyBuffToPlayers(CurrentAttachedRunestoneTier, Api.World, Pos);
            }
        }
        #endregion

        #region Events
        public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if (attachedrunestonetier == 0) { return; }
        }
        #endregion
    }
}
