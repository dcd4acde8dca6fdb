/*
 * Runs a rotor block built on the shared utility block entity. It has the same incomplete-tooltip
 * line and the same magic-tool right-click pass-through as the generator. While the block code
 * contains "-active", it passes the attached tier to RunApplyBuffToPlayers, which has no effect
 * for any tier.
 */
using dravolor.src.common.item;
using dravolor.src.common.item.tool.spellcasting;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.blockentity.utility
{
    public class BlockEntityUtilityArcaneRotorRM : BlockEntityUtilityGenericRM
    {
        public static string NAME { get; } = "BlockEntityUtilityArcaneRotorRM";

        public BlockEntityUtilityArcaneRotorRM() { }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            // A tier of 0 means no rune stone is attached, so the tooltip adds the incomplete
            // notice under the base text.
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
            //Activate/Deactivate generator
            if (//Ignore any item or block not a magic tool (wand/staff/resonator)
                !byPlayer.Entity.RightHandItemSlot.Empty && //Player is holding a item/block
                byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && //If an item, then ignore everything except a valid tool (item)
                byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null && //valid item
                (
                    (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM ||
                    byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM ||
                    byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM)
                    ||
                    byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM
                )
                )
            {
                // A held wand, staff or resonator makes the click skip the base handling and
                // return false, which leaves the interaction to the tool.
                return false;
            }

            base.OnPlayerRightClick(byPlayer, blockSel);
            return true;
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer? byPlayer = null)
        {
            base.OnBlockBroken(null);
        }

        public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            base.RunApplyActiveEffects(attachedrunestonetier, world, pos);
            // Unlike the generator, the tier is passed on without capping tier 4 at 3.
            if (this.Block.Code.Path.Contains("-active"))
            {
                RunApplyBuffToPlayers(CurrentAttachedRunestoneTier, this.Api.World, this.Pos);
            }
        }

        public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            // A tier of 0 returns here, and any other tier also reaches the end of the method
            // without changing any entity.
            if (attachedrunestonetier == 0) { return; } //If runestone is incomplete, don't activate
        }

    }
}
