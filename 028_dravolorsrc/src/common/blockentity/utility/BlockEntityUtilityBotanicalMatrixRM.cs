/*
 * Keeps nearby farmland free of frost, heat and salt damage, occasionally revives dead crops, and
 * shows an incomplete state when no runestone is attached. CheckForAttachedRunestoneBlock finds
 * the block on the side named by the position variant, rates it with GetRunestoneTier and stores
 * the result through SetAttachedRunestoneTier. When the block's code marks it active,
 * RunApplyActiveEffects passes the stored tier to RunApplyBuffToPlayers, which turns it into a
 * radius. RunGreenhouseBlockPlacement then walks the cube around the block and rewrites farmland
 * state on the server.
 */
using System;
using System.Text;
using dravolor.src.common.block;
using dravolor.src.common.item;
using dravolor.src.common.item.tool.spellcasting;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity.utility
{
    public class BlockEntityUtilityBotanicalMatrixRM : BlockEntityUtilityGenericRM
    {
        public static string NAME { get; } = "BlockEntityUtilityBotanicalMatrixRM";
        
		public BlockEntityUtilityBotanicalMatrixRM() : base()
        {
		}

		public override void Initialize(ICoreAPI api)
        {
			base.Initialize(api);

		}

		public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
		{
			base.GetBlockInfo(forPlayer, dsc);

			// CurrentAttachedRunestoneTier stays 0 until a recognised runestone is found, so this
			// extra line marks the block as lacking its rune.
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
				// & binds tighter than ||, so this holds when the held item is a resonator, proto
				// wand or basic wand that is not a staff; such clicks return false without
				// reaching the base handler. Empty hands, blocks, staffs and other items go to the
				// base handler and return true.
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

			// Effects run only for variants whose code path contains "-active", and they use the
			// stored CurrentAttachedRunestoneTier rather than the tier passed in.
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
				return;
			}

			// The tier becomes a horizontal radius of twice its value, capped at 6: tier 1 gives
			// 2, tier 3 gives 6, and tier 4 would give 8 but is held at 6.
			var multiplier = (CurrentAttachedRunestoneTier * 2);
			if (CurrentAttachedRunestoneTier >= 4)
            {
				multiplier = 6;
			}
			// The radius goes in as the tier parameter, where it sets the half-width of the walked
			// area.
			RunGreenhouseBlockPlacement(multiplier, Api.World, Pos);
		}

		public void RunGreenhouseBlockPlacement(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
		{
			// If no rune, just exit
			if (attachedrunestonetier == 0)
			{
				return;
			}

			Room room = Api.World.Api.ModLoader.GetModSystem<RoomRegistry>()
				.GetRoomForPosition(Pos);

			BlockPos firstNeighbourPos = Pos.AddCopy(0, 0, 0);
			BlockPos secondNeighbourPos = Pos.AddCopy(0, 0, 0);

			// The corners span the radius on X and Z and one block above and below: radius 2
			// covers 5 by 3 by 5, or 75 positions, and radius 6 covers 13 by 3 by 13, or 507.
			firstNeighbourPos = Pos.AddCopy(-attachedrunestonetier, -1, -attachedrunestonetier);
			secondNeighbourPos = Pos.AddCopy(attachedrunestonetier, 1, attachedrunestonetier);

			BlockAccess.Begin();
			BlockAccess.WalkBlocks(firstNeighbourPos, secondNeighbourPos, (block, x, y, z) => {
				// Rand.Next(1, 101) yields 1 to 100, so each dead crop visited has a 2 in 100
				// chance per pass of being revived.
				if (Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, pos.dimension)) is BlockEntityDeadCrop entity && 2 >= Api.World.Rand.Next(1, 100 + 1) && entity.Inventory[0].Itemstack != null)
				{
					// The dead crop is replaced by the block whose id matches the stack in its
					// first inventory slot.
					Api.World.BlockAccessor.SetBlock(entity.Inventory[0].Itemstack.Id, new BlockPos(x, y, z, pos.dimension));
				}

				if (block is BlockFarmland)
				{
					if (world.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, pos.dimension)) is BlockEntityFarmland targetEntity)
                    {
						TreeAttribute tree = new TreeAttribute();
						// The farmland is serialized into a fresh tree, so only the keys set below
						// change and every other saved value is read back as it was.
						targetEntity.ToTreeAttributes(tree);

						// Only the server rewrites the state, while both sides still mark the
						// entity dirty.
						if (world.Side.IsServer())
                        {
							tree.SetInt("roomness", 1);
							tree.SetBool("ripeCropExposedToFrost", false);
							tree.SetBool("unripeCropExposedToFrost", false);
							tree.SetBool("unripeHeatDamaged", false);
							tree.SetBool("saltExposed", false);

                            // Loading the edited tree back applies roomness 1 and the cleared
                            // damage flags through the entity's own deserialization.
                            targetEntity.FromTreeAttributes(tree, world);
                        }
                        // Passing true also asks the client to redraw the farmland.
                        targetEntity.MarkDirty(true);
                    }
                }
            });
		}
		

		public override void CheckForAttachedRunestoneBlock(int yIn, IWorldAccessor world, BlockPos pos)
		{
			// Without a position or a block code, the tier is reset to 0 instead of probing the
			// world.
			if (pos == null || this.Block?.Code == null)
			{
				SetAttachedRunestoneTier(0);
				return;
			}

			// Calculate the position of the block where the Runestone might be attached
			var posta = GetRelativeRunestonePosition(pos, yIn);
			// Get the block at the calculated position
			var blockax = world.BlockAccessor.GetBlock(posta);

			var potencyTier = GetRunestoneTier(blockax);

			SetAttachedRunestoneTier(potencyTier);
		}

		/// <summary>
		/// Maps the "position" variant to an axis and sign and offsets by yIn, so "north" with yIn
		/// 1 gives pos plus (0, 0, -1); a missing or unknown variant falls back to the upward
		/// offset, so only a null position gives null.
		/// </summary>
		private BlockPos? GetRelativeRunestonePosition(BlockPos? pos, int yIn)
		{
			if (pos == null)
				return null;

			// Check Block Variant to find where it's attached
			var attachedOnVariant = this.Block?.Variant?["position"];
			switch (attachedOnVariant)
			{
				case "up":
					return pos.AddCopy(0, yIn, 0);
				case "down":
					return pos.AddCopy(0, -yIn, 0);
				case "north":
					return pos.AddCopy(0, 0, -yIn);
				case "south":
					return pos.AddCopy(0, 0, yIn);
				case "east":
					return pos.AddCopy(yIn, 0, 0);
				case "west":
					return pos.AddCopy(-yIn, 0, 0);
				default:
					return pos.AddCopy(0, yIn, 0);
			}
		}

		// Returns the rune power of the given block
		private int GetRunestoneTier(Block? block)
		{
			// A missing block, id 0 or a block without a code counts as no rune.
			if (block == null || block.Id == 0 || block.Code == null)
			{
				return 0;
			}

			string blockPath = block.Code.Path;

			// Moonstone and bloodstone are tested before the BlockRunestoneRM check, so they reach
			// tier 4 without being runestones.
			if ((block is BlockMoonstoneRM || block is BlockBloodstoneRM) && (blockPath.Contains("-moonstone") || blockPath.Contains("-bloodstone")))
			{
				return 4;
			}

			if (block is not BlockRunestoneRM)
			{
				return 0;
			}

			// Markers are tested from the highest tier down and the first match wins; a runestone
			// with none of them gives 0.
			if (blockPath.Contains("-mastercraft"))
				return 3;
			if (blockPath.Contains("-advanced"))
				return 2;
			if (blockPath.Contains("-basic"))
				return 1;

			return 0;
		}

		private void SetAttachedRunestoneTier(int potencyTier)
		{
			// Marking dirty only on a change keeps repeated checks with the same tier from
			// re-syncing the entity.
			if (this.CurrentAttachedRunestoneTier == potencyTier)
				return;

			this.CurrentAttachedRunestoneTier = potencyTier;
			MarkDirty();
		}
		
	}
}
