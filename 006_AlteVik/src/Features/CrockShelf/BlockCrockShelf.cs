/*
 * Defines a two-block-wide shelf block with ten slots in two rows of five, whose selection boxes
 * also serve as the slot hit areas. A right click works out which slot was aimed at and then
 * passes the work to the shelf's block entity: use the held item on the contents, put the held
 * stack, or take the stored item. Inventory changes happen only on the server. Box sets are
 * written once for north and rotated for the other three facings, which are picked from the last
 * variant part of the block code.
 */
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using static AlteVik.Shared.Util.BlockBoxUtil;

namespace AlteVik.Features.CrockShelf;

public sealed class BlockCrockShelf : Block, IMultiBlockColSelBoxes
{
	/// <summary>
	/// Number of slots. It equals the length of NorthBoxes, because a slot index is a position in
	/// that array.
	/// </summary>
	public const int SlotCount = 10;

	/// <summary>
	/// Client-only help entries. On the server this stays null and help falls back to the base
	/// block.
	/// </summary>
	private WorldInteraction[]? interactions;

	public override void OnLoaded(ICoreAPI api)
	{
		base.OnLoaded(api);
		// Lets interacting with this placed block take priority over placing a held block against
		// it.
		PlacedPriorityInteract = true;

		if (api.Side != EnumAppSide.Client)
		{
			return;
		}

		string domain = ModAssetDomain.GetDomain(this);
		ItemStack[] previewStacks = BuildAcceptedPreviewStacks(api);
		// The factory runs only when the key is missing from the cache, so the first shelf loaded
		// in this domain supplies the array that all of them share. The first entry shows up to 24
		// accepted items as examples.
		interactions = ObjectCacheUtil.GetOrCreate(
			api,
			domain + "-crockshelves-interactions",
			() =>
			{
				return new[] {
					new WorldInteraction {
						ActionLangCode = domain + ":blockhelp-crockshelves-use",
						MouseButton = EnumMouseButton.Right,
						Itemstacks = previewStacks
					},
					new WorldInteraction {
						ActionLangCode = domain + ":blockhelp-crockshelves-interact",
						MouseButton = EnumMouseButton.Right
					},
					new WorldInteraction {
						ActionLangCode = domain + ":blockhelp-crockshelves-take",
						MouseButton = EnumMouseButton.Right
					}
				};
			}
		);
	}

	public override WorldInteraction[]? GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
	{
		if (interactions is null)
		{
			return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
		}

		// Shelf entries come first, followed by whatever the base block offers.
		return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
	}

	/// <summary>
	/// Returning true makes the game pick an individual selection box, so
	/// BlockSelection.SelectionBoxIndex can identify the slot.
	/// </summary>
	public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
	{
		return true;
	}

	public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
	{
		return GetSelectionBoxesForFacing();
	}

	public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
	{
		return GetCollisionBoxesForFacing();
	}

	/// <summary>
	/// Shifts this facing's boxes by the given offset through BlockBoxUtil.OffsetBoxes, for queries
	/// made from another position of the multi-block.
	/// </summary>
	public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
	{
		return BlockBoxUtil.OffsetBoxes(GetCollisionBoxesForFacing(), offset);
	}

	public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
	{
		return BlockBoxUtil.OffsetBoxes(GetSelectionBoxesForFacing(), offset);
	}

	/// <summary>
	/// Returns false only when there is no selection. Every other path returns true, so the click
	/// is consumed even when nothing changes.
	/// </summary>
	public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
	{
		if (blockSel is null)
		{
			return false;
		}

		var shelf = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityCrockShelf;
		if (shelf is null)
		{
			// A missing block entity is spawned on the server and fetched again. The client cannot
			// spawn one, so it simply consumes the click.
			if (api.Side == EnumAppSide.Server)
			{
				world.BlockAccessor.SpawnBlockEntity(nameof(BlockEntityCrockShelf), blockSel.Position);
				world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
				shelf = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityCrockShelf;
			}

			if (shelf is null)
			{
				return true;
			}
		}

		// An unresolved slot (-1) or an out-of-range slot is swallowed with no effect.
		int slotIndex = ResolveSlotIndex(blockSel);
		if (slotIndex < 0 || slotIndex >= SlotCount)
		{
			return true;
		}

		var slot = player.InventoryManager?.ActiveHotbarSlot;
		bool hasActiveStack = slot is not null && !slot.Empty;

		if (hasActiveStack)
		{
			// Using the held item on the stored content comes first. The stack is placed only if
			// that declines.
			if (shelf.TryUseContained(player, slot!, slotIndex, blockSel))
			{
				return true;
			}

			// The put itself happens only on the server. The client raises the invalid-item error
			// only for an empty slot that would reject the stack; for an occupied slot the outcome
			// is left to the server.
			if (api.Side == EnumAppSide.Server)
			{
				shelf.TryPut(slot!, slotIndex);
			}
			else if (!shelf.HasItem(slotIndex) && !shelf.CanAcceptInSlot(slot!.Itemstack, slotIndex))
			{
				(api as ICoreClientAPI)?.TriggerIngameError(
					this,
					"crockshelves-invalid",
					Lang.Get(ModAssetDomain.GetLangCode(this, "ingameerror-invalid"))
				);
			}

			return true;
		}

		// Empty hand: the server takes the item out of the aimed slot.
		if (api.Side == EnumAppSide.Server)
		{
			shelf.TryTake(player, slotIndex);
		}

		return true;
	}

	/// <summary>
	/// Scans every registered item and block in registry order and keeps the first 24 that the
	/// shelf entity accepts.
	/// </summary>
	private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
	{
		var stacks = new List<ItemStack>();

		foreach (var candidate in api.World.Collectibles)
		{
			ItemStack? stack = candidate switch
			{
				Item item => new ItemStack(item),
				Block block => new ItemStack(block),
				_ => null
			};

			if (stack is not null && BlockEntityCrockShelf.IsAcceptedContent(stack))
			{
				stacks.Add(stack);
				if (stacks.Count >= 24)
				{
					break;
				}
			}
		}

		return stacks.ToArray();
	}

	/// <summary>
	/// The selection box index is used directly because selection boxes and slot boxes are the same
	/// array in the same order. For example, hitting the first lower-row box gives
	/// SelectionBoxIndex 5, which is slot 5.
	/// </summary>
	private int ResolveSlotIndex(BlockSelection blockSel)
	{
		if (blockSel.SelectionBoxIndex >= 0 && blockSel.SelectionBoxIndex < SlotCount)
		{
			return blockSel.SelectionBoxIndex;
		}

		// Fallback when no usable box index came through: test the hit position against each slot
		// box with inclusive bounds, and the first box that contains it wins.
		if (blockSel.HitPosition is null)
		{
			return -1;
		}

		var boxes = GetSlotBoxesForFacing();
		float x = (float)blockSel.HitPosition.X;
		float y = (float)blockSel.HitPosition.Y;
		float z = (float)blockSel.HitPosition.Z;

		for (int i = 0; i < boxes.Length; i++)
		{
			var box = boxes[i];
			if (x >= box.X1 && x <= box.X2 && y >= box.Y1 && y <= box.Y2 && z >= box.Z1 && z <= box.Z2)
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Any variant other than east, south or west, including an unexpected one, falls back to the
	/// north set.
	/// </summary>
	private Cuboidf[] GetSlotBoxesForFacing()
	{
		return Code.EndVariant() switch
		{
			"east" => EastBoxes,
			"south" => SouthBoxes,
			"west" => WestBoxes,
			_ => NorthBoxes
		};
	}

	/// <summary>
	/// Uses the same mapping as GetSlotBoxesForFacing, so the selection box index and the slot
	/// index stay in step.
	/// </summary>
	private Cuboidf[] GetSelectionBoxesForFacing()
	{
		return Code.EndVariant() switch
		{
			"east" => EastBoxes,
			"south" => SouthBoxes,
			"west" => WestBoxes,
			_ => NorthBoxes
		};
	}

	private Cuboidf[] GetCollisionBoxesForFacing()
	{
		return Code.EndVariant() switch
		{
			"east" => EastCollisionBoxes,
			"south" => SouthCollisionBoxes,
			"west" => WestCollisionBoxes,
			_ => NorthCollisionBoxes
		};
	}

	/// <summary>
	/// The upper row holds slots 0 to 4 and the lower row slots 5 to 9. Within each row the order
	/// is not left to right, so reordering these entries changes which box maps to which stored
	/// slot. X runs up to 1.96875, reaching into the second block.
	/// </summary>
	internal static readonly Cuboidf[] NorthBoxes = new[]
	{
		// Upper row
		Box(0.40625f, 0.53125f, 0.09375f, 0.71875f, 0.875f, 0.40625f),
		Box(0.03125f, 0.53125f, 0.09375f, 0.34375f, 0.875f, 0.40625f),
		Box(0.84375f, 0.53125f, 0.09375f, 1.15625f, 0.875f, 0.40625f),
		Box(1.28125f, 0.53125f, 0.09375f, 1.59375f, 0.875f, 0.40625f),
		Box(1.65625f, 0.53125f, 0.09375f, 1.96875f, 0.875f, 0.40625f),

		// Lower row
		Box(1.65625f, 0.09375f, 0.09375f, 1.96875f, 0.4375f, 0.40625f),
		Box(1.28125f, 0.09375f, 0.09375f, 1.59375f, 0.4375f, 0.40625f),
		Box(0.84375f, 0.09375f, 0.09375f, 1.15625f, 0.4375f, 0.40625f),
		Box(0.40625f, 0.09375f, 0.09375f, 0.71875f, 0.4375f, 0.40625f),
		Box(0.03125f, 0.09375f, 0.09375f, 0.34375f, 0.4375f, 0.40625f)
	};

	/// <summary>
	/// A single solid box, 2 wide along X, 0.5625 high and 0.4375 deep.
	/// </summary>
	private static readonly Cuboidf[] NorthCollisionBoxes = new[]
	{
		Box(0f, 0f, 0f, 2f, 0.5625f, 0.4375f)
	};

	/// <summary>
	/// Static initializers run in text order, so these rotated sets must stay below NorthBoxes and
	/// NorthCollisionBoxes. Moved above them, they would rotate null arrays.
	/// </summary>
	private static readonly Cuboidf[] EastBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 1);

	private static readonly Cuboidf[] SouthBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 2);

	private static readonly Cuboidf[] WestBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 3);

	private static readonly Cuboidf[] EastCollisionBoxes = BlockBoxUtil.RotateBoxes(NorthCollisionBoxes, 1);

	private static readonly Cuboidf[] SouthCollisionBoxes = BlockBoxUtil.RotateBoxes(NorthCollisionBoxes, 2);

	private static readonly Cuboidf[] WestCollisionBoxes = BlockBoxUtil.RotateBoxes(NorthCollisionBoxes, 3);
}
