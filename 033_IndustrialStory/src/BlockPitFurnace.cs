/*
 * Block side of the pit furnace, which hands ignition, interaction and the smoke check to the
 * BlockEntityPitFurnace at the same position. Its light level comes only from the block's state
 * variant, and breaking it yields no drops.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory;

/// <summary>
/// An earthen pit furnace. Its block entity handles ignition, interaction and the burning state.
/// </summary>
public class BlockPitFurnace : Block, IIgnitable, ISmokeEmitter
{
	public EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting)
	{
		BlockEntityPitFurnace be = byEntity.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityPitFurnace;
		if (be == null || !be.CanIgnite())
		{
			return EnumIgniteState.NotIgnitablePreventDefault;
		}

		// Ignition needs the igniter held for more than 3 seconds; a shorter hold reports
		// Ignitable so the action can continue.
		return secondsIgniting > 3f ? EnumIgniteState.IgniteNow : EnumIgniteState.Ignitable;
	}

	public void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling)
	{
		handling = EnumHandling.PreventDefault;

		BlockEntityPitFurnace be = byEntity.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityPitFurnace;
		// When the igniting entity is not a player, TryIgnite receives a null player.
		be?.TryIgnite((byEntity as EntityPlayer)?.Player);
	}

	public EnumIgniteState OnTryIgniteStack(EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting)
	{
		// The furnace cannot be lit from an item stack held against it.
		return EnumIgniteState.NotIgnitable;
	}

	public bool EmitsSmoke(BlockPos pos)
	{
		return (api.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityPitFurnace)?.IsBurning == true;
	}

	public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
	{
		BlockEntityPitFurnace be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityPitFurnace;
		if (be != null && be.OnInteract(byPlayer)) return true;

		return base.OnBlockInteractStart(world, byPlayer, blockSel);
	}

	public override byte[] GetLightHsv(IBlockAccessor blockAccessor, BlockPos pos, ItemStack stack = null)
	{
		string state = Variant["state"];
		// The lit and done states share the first two HSV bytes, and done uses a lower third byte,
		// so it glows dimmer.
		if (state == "lit") return new byte[] { 4, 7, 15 };
		if (state == "done") return new byte[] { 4, 7, 4 };
		return base.GetLightHsv(blockAccessor, pos, stack);
	}

	public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
	{
		// Breaking the furnace yields no items.
		return Array.Empty<ItemStack>();
	}
}
