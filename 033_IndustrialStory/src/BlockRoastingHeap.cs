/*
 * Block side of a roasting heap whose contents and ignition state are held by the
 * BlockEntityRoastingHeap at the same position. Shift-right-clicking with an item marked
 * heapRoastable adds it to the heap, and breaking the heap drops its contents outside creative
 * mode. Ignition works only once the block entity allows it, and the interaction help shows the
 * ignite action only at that point.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory;

/// <summary>
/// A heap that roastable items are added into and that can then be ignited. Its block entity holds the contents.
/// </summary>
public class BlockRoastingHeap : Block, IIgnitable
{
	public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
	{
		BlockEntityRoastingHeap heap = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityRoastingHeap;
		ItemStack held = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack;

		// Shift + right-click with a roastable to add it into the heap (it's consumed into the heap).
		if (heap != null && byPlayer.Entity.Controls.ShiftKey && held != null && held.Collectible.Attributes?["heapRoastable"].AsBool(false) == true)
		{
			// Only the server adds the item and removes it from the slot. The client still returns
			// true below, so the base interaction does not run there.
			if (world.Side == EnumAppSide.Server && heap.TryAddRoastable(held))
			{
				ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
				// Each successful add takes one item from the hotbar slot.
				slot.TakeOut(1);
				slot.MarkDirty();
			}
			return true;
		}

		return base.OnBlockInteractStart(world, byPlayer, blockSel);
	}

	public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
	{
		// A break with no player still drops the contents; a break by a creative-mode player does
		// not.
		if (world.Side == EnumAppSide.Server && (byPlayer == null || byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative))
		{
			(world.BlockAccessor.GetBlockEntity(pos) as BlockEntityRoastingHeap)?.DropContents();
		}

		base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
	}

	public EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting)
	{
		BlockEntityRoastingHeap heap = byEntity.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityRoastingHeap;
		if (heap == null || !heap.CanIgnite) return EnumIgniteState.NotIgnitablePreventDefault;
		// Ignition needs the igniter held for more than 3 seconds.
		return secondsIgniting > 3f ? EnumIgniteState.IgniteNow : EnumIgniteState.Ignitable;
	}

	public void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling)
	{
		handling = EnumHandling.PreventDefault;
		BlockEntityRoastingHeap heap = byEntity.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityRoastingHeap;
		heap?.TryIgnite();
	}

	/// <summary>
	/// A held stack cannot be used to light the heap.
	/// </summary>
	EnumIgniteState IIgnitable.OnTryIgniteStack(EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting)
	{
		return EnumIgniteState.NotIgnitable;
	}

	/// <summary>
	/// Shows only the heap-ignite interaction while the heap can be ignited; otherwise the block's default help.
	/// </summary>
	public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
	{
		if ((world.BlockAccessor.GetBlockEntity(selection.Position) as BlockEntityRoastingHeap)?.CanIgnite == true)
		{
			// This help entry lists no item stacks, only the right mouse button with the Shift key
			// hint.
			return new[] { new WorldInteraction()
			{
				ActionLangCode = "industrialstory:blockhelp-roastingheap-ignite",
				MouseButton = EnumMouseButton.Right,
				HotKeyCode = "shift"
			} };
		}

		return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
	}
}
