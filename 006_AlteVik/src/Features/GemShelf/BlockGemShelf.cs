/*
 * Defines the placed shelf block. It maps clicks on one of twelve per-slot selection boxes to a
 * slot index and hands add/take actions to the shelf's block entity. Selection boxes are built
 * once for north and rotated for the other facings, and the block code's last variant picks which
 * set is used. On the client it also builds add/take help with preview stacks of accepted items.
 */
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace AlteVik.Features.GemShelf;

public sealed class BlockGemShelf : Block
{
	public const int SlotCount = 12;
	/// <summary>
	/// Listed in slot order, so a selection box index equals a slot index and lines up with the
	/// block entity's anchors.
	/// </summary>
	internal static readonly Cuboidf[] NorthBoxes = BuildNorthBoxes();
	private static readonly Cuboidf[] EastBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 1);
	private static readonly Cuboidf[] SouthBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 2);
	private static readonly Cuboidf[] WestBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 3);
	private WorldInteraction[] interactions;

	public override void OnLoaded(ICoreAPI api)
	{
		base.OnLoaded(api);
		// Gives this block's interaction priority over the held item when used while placed.
		PlacedPriorityInteract = true;
		if (api.Side != EnumAppSide.Client)
		{
			return;
		}

		// Help previews exist only on the client, so the server leaves interactions null and falls
		// back to the base help.
		ItemStack[] previewStacks = BuildAcceptedPreviewStacks(api);
		interactions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
			api,
			this,
			"gemshelf",
			previewStacks,
			StorageInteractionHelpKinds.AddAndTake);
	}

	public override WorldInteraction[] GetPlacedBlockInteractionHelp(
		IWorldAccessor world,
		BlockSelection selection,
		IPlayer forPlayer)
	{
		if (interactions == null)
		{
			return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
		}

		// The shelf's add/take help is shown before the base block help.
		return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
	}

	/// <summary>
	/// Enables per-box selection so SelectionBoxIndex identifies the clicked slot.
	/// </summary>
	public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
	{
		return true;
	}

	public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
	{
		return GetSelectionBoxesForFacing();
	}

	public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
	{
		if (blockSel == null)
		{
			return false;
		}

		BlockEntityGemShelf be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityGemShelf;
		// A missing entity is created on the server; the client just consumes the click and waits
		// for the sync.
		if (be == null)
		{
			if (api.Side == EnumAppSide.Server)
			{
				world.BlockAccessor.SpawnBlockEntity("BlockEntityGemShelf", blockSel.Position);
				world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
				be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityGemShelf;
			}

			if (be == null)
			{
				return true;
			}
		}

		int slotIndex = ResolveSlotIndex(blockSel);
		if (slotIndex < 0 || slotIndex >= SlotCount)
		{
			return true;
		}

		// The player's active hotbar slot is the source for adding items.
		ItemSlot offhand = player.InventoryManager?.ActiveHotbarSlot;
		return StorageInteractionUtil.HandleAddTake(
			api,
			this,
			player,
			offhand,
			stack => be.CanAcceptInSlot(stack, slotIndex),
			(slot, quantity) => be.TryPut(slot, slotIndex, quantity),
			quantity => be.TryTake(player, slotIndex, quantity),
			() => be.GetTakeStackSize(slotIndex));
	}
	/// <summary>
	/// Collects, in collectible order, at most SlotCount items that the shelf accepts, one of each,
	/// for the help previews.
	/// </summary>
	private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
	{
		List<ItemStack> previews = new List<ItemStack>();
		foreach (CollectibleObject collectible in api.World.Collectibles)
		{
			if (collectible is not Item item)
			{
				continue;
			}

			ItemStack probe = new ItemStack(item, 1);
			if (!BlockEntityGemShelf.IsAcceptedContent(probe))
			{
				continue;
			}

			previews.Add(probe);
			if (previews.Count >= SlotCount)
			{
				break;
			}
		}

		return previews.ToArray();
	}

	/// <summary>
	/// Prefers the selection box index; otherwise finds the first facing box containing the hit
	/// position. Returns -1 when nothing matches.
	/// </summary>
	private int ResolveSlotIndex(BlockSelection blockSel)
	{
		if (blockSel.SelectionBoxIndex >= 0 && blockSel.SelectionBoxIndex < SlotCount)
		{
			return blockSel.SelectionBoxIndex;
		}

		if (blockSel.HitPosition == null)
		{
			return -1;
		}

		Cuboidf[] facingBoxes = GetSelectionBoxesForFacing();
		float x = (float)blockSel.HitPosition.X;
		float y = (float)blockSel.HitPosition.Y;
		float z = (float)blockSel.HitPosition.Z;
		for (int i = 0; i < facingBoxes.Length; i++)
		{
			Cuboidf box = facingBoxes[i];
			if (x >= box.X1 && x <= box.X2 && y >= box.Y1 && y <= box.Y2 && z >= box.Z1 && z <= box.Z2)
			{
				return i;
			}
		}

		return -1;
	}

	private Cuboidf[] GetSelectionBoxesForFacing()
	{
		// Any last variant other than east, south or west uses the north boxes.
		string facing = Code.EndVariant();
		return facing switch
		{
			"east" => EastBoxes,
			"south" => SouthBoxes,
			"west" => WestBoxes,
			_ => NorthBoxes
		};
	}

	private static Cuboidf[] BuildNorthBoxes()
	{
		return
		[
			BlockBoxUtil.Box(0.03125f, 0.671875f, 0.25f, 0.234375f, 0.90625f, 0.34375f),
			BlockBoxUtil.Box(0.265625f, 0.671875f, 0.25f, 0.46875f, 0.90625f, 0.34375f),
			BlockBoxUtil.Box(0.765625f, 0.671875f, 0.25f, 0.96875f, 0.90625f, 0.34375f),
			BlockBoxUtil.Box(0.53125f, 0.671875f, 0.25f, 0.734375f, 0.90625f, 0.34375f),
			BlockBoxUtil.Box(0.53125f, 0.390625f, 0.25f, 0.734375f, 0.640625f, 0.34375f),
			BlockBoxUtil.Box(0.03125f, 0.390625f, 0.25f, 0.234375f, 0.640625f, 0.34375f),
			BlockBoxUtil.Box(0.265625f, 0.390625f, 0.25f, 0.46875f, 0.640625f, 0.34375f),
			BlockBoxUtil.Box(0.765625f, 0.390625f, 0.25f, 0.96875f, 0.640625f, 0.34375f),
			BlockBoxUtil.Box(0.765625f, 0.09375f, 0.25f, 0.96875f, 0.359375f, 0.34375f),
			BlockBoxUtil.Box(0.265625f, 0.09375f, 0.25f, 0.46875f, 0.359375f, 0.34375f),
			BlockBoxUtil.Box(0.03125f, 0.09375f, 0.25f, 0.234375f, 0.359375f, 0.34375f),
			BlockBoxUtil.Box(0.53125f, 0.09375f, 0.25f, 0.734375f, 0.359375f, 0.34375f)
		];
	}
}
