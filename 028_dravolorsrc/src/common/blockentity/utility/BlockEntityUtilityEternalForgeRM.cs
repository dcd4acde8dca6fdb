/*
 * Adds a status tooltip, a tool filter and an active-state gate on top of
 * BlockEntityUtilityGenericRM. Until a runestone tier is stored, it shows an incomplete line.
 * Right-clicks with certain tools are left unhandled. Its active-effect hook does nothing beyond
 * the tier check.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.common.item;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.common.block;

namespace dravolor.src.common.blockentity.utility
{
    public class BlockEntityUtilityEternalForgeRM : BlockEntityUtilityGenericRM
    {
        public static string NAME { get; } = "BlockEntityUtilityEternalForgeRM";
        
		public BlockEntityUtilityEternalForgeRM() : base()
        {
		}

		public override void Initialize(ICoreAPI api)
        {
			base.Initialize(api);

		}

		public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
		{
			base.GetBlockInfo(forPlayer, dsc);

			// A stored tier of 0 means no runestone was recognised, so the tooltip flags the block
			// as incomplete.
			if (this.CurrentAttachedRunestoneTier == 0)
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

		
		// Interactions start
		public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
		{
			// Check if the equipped item is delegate specific
			if (byPlayer.Entity.RightHandItemSlot.Empty == false && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null && !(!(byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM) & !(byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM) & !(byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM) || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM))
            {
				// & outranks ||, so only a resonator, proto wand or basic wand that is not a staff
				// gets here, leaving the click unhandled. Anything else reaches the base handler
				// and returns true.
				return false;
			}

			base.OnPlayerRightClick(byPlayer, blockSel);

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
		// Interactions end

		public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
		{
			base.RunApplyActiveEffects(attachedrunestonetier, world, pos);

			// Only variants whose code path contains "-active" go on, and they pass the stored
			// tier, not the argument.
			if (Block.Code.Path.Contains("-active"))
            {
				RunApplyBuffToPlayers(CurrentAttachedRunestoneTier, Api.World, Pos);
			}
		}

		public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
		{
			// If no rune, just exit
			if (attachedrunestonetier == 0)
			{
				// With a tier attached the method still ends after this check, so the active forge
				// applies no effect of its own.
				return;
			}
		}
	}
}
