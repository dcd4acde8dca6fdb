/*
 * Runs a wall shelf block entity that holds up to twelve stacks of accepted gem items, one stack
 * per slot, and draws each stack at a fixed spot on the shelf. The block class passes a slot index
 * and player actions to CanAcceptInSlot, TryPut, TryTake and GetTakeStackSize; each change marks
 * the meshes dirty and resends the entity. On the client, OnTesselation adds the shelf mesh and
 * then one scaled, rotated item mesh per filled slot. Meshes are cached in MeshCache and rebuilt
 * when the meshesDirty flag is set or transform-editing events arrive over the event bus.
 */
using System;
using System.Linq;
using System.Text;
using AlteVik.Core;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.GemShelf;

public sealed class BlockEntityGemShelf : BlockEntityDisplay
{
	private const int SlotCount = 12;
	/// <summary>
	/// Slot positions for a north-facing shelf, indexed by slot; other facings are reached by
	/// rotating around the block centre in AddSlotMeshes.
	/// </summary>
	private static readonly Vec3f[] NorthAnchors = BuildNorthAnchors();
	private InventoryGeneric inventory;
	private MeshData blockMesh;
	private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");
	/// <summary>
	/// Forces the shelf mesh to be rebuilt on the next tesselation; set by load, sync, inventory
	/// changes and transform events.
	/// </summary>
	private bool meshesDirty = true;
	/// <summary>
	/// Guards against registering the event bus listener twice when Initialize runs more than once,
	/// and tells UnregisterEventListener whether there is anything to remove.
	/// </summary>
	private bool eventListenerRegistered;

	public override InventoryBase Inventory => inventory;

	public override string InventoryClassName => "gemshelf";

	public override string AttributeTransformCode => "onGemShelfTransform";

	public override int DisplayedItems => inventory?.Count ?? SlotCount;

	public BlockEntityGemShelf()
	{
		inventory = new InventoryGeneric(SlotCount, "gemshelf-0", null);
	}

	public override void Initialize(ICoreAPI api)
	{
		// The inventory must exist before base initialisation, which sets up the inventory it
		// holds.
		EnsureInventory();
		base.Initialize(api);
		// The listener only reacts to client-side transform editing, so the server never registers
		// it.
		if (api.Side == EnumAppSide.Client && !eventListenerRegistered)
		{
			api.Event.RegisterEventBusListener(OnEventBusEvent, 0.5, null);
			eventListenerRegistered = true;
		}
		meshesDirty = true;
	}

	public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
	{
		// Base deserialisation fills the inventory, so it has to exist first.
		EnsureInventory();
		base.FromTreeAttributes(tree, worldForResolving);
		// Picks up the shelf's stored material variant so the rebuilt shelf mesh matches it.
		blockVariantMesh.UpdateFromTreeAttributes(tree);
		meshesDirty = true;
		RedrawAfterReceivingTreeAttributes(worldForResolving);
	}

	public override void ToTreeAttributes(ITreeAttribute tree)
	{
		base.ToTreeAttributes(tree);
		// Writes the material variant so it survives saving and syncing.
		blockVariantMesh.EnsureTreeAttributes(tree);
	}

	public override void OnBlockBroken(IPlayer byPlayer = null)
	{
		// Only the server spawns drops, so contents are not duplicated on the client.
		if (inventory != null && Api?.Side == EnumAppSide.Server)
		{
			DropContents(Pos.ToVec3d().Add(0.5, 0.35, 0.5));
		}
		base.OnBlockBroken(byPlayer);
	}

	public override void DropContents(Vec3d atPos)
	{
		StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
	}

	/// <summary>
	/// Returns true when the stack is gem content and the slot is empty, or holds an equal stack
	/// (ignoring the standard ignored attributes) below the configured capacity.
	/// </summary>
	public bool CanAcceptInSlot(ItemStack stack, int slotIndex)
	{
		if (inventory == null || Api == null)
		{
			return false;
		}

		if (slotIndex < 0 || slotIndex >= SlotCount)
		{
			return false;
		}

		if (!IsAcceptedContent(stack))
		{
			return false;
		}

		ItemSlot slot = inventory[slotIndex];
		if (slot.Empty)
		{
			return true;
		}

		if (slot.Itemstack == null)
		{
			return false;
		}

		if (!slot.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes))
		{
			return false;
		}

		return slot.StackSize < GetSlotCapacity();
	}

	/// <summary>
	/// Moves up to quantity items from sourceSlot into the slot, capped by the source size and the
	/// room left under the configured capacity. Example: capacity 4, target holds 3, request 10, so
	/// one item moves.
	/// </summary>
	public bool TryPut(ItemSlot sourceSlot, int slotIndex, int quantity)
	{
		if (Api == null || inventory == null)
		{
			return false;
		}

		if (sourceSlot.Empty || sourceSlot.Itemstack == null)
		{
			return false;
		}

		if (!CanAcceptInSlot(sourceSlot.Itemstack, slotIndex))
		{
			return false;
		}

		ItemSlot targetSlot = inventory[slotIndex];
		int slotCapacity = GetSlotCapacity();
		// Capacity comes from server config and can change, so it is reapplied on every put before
		// the room is measured.
		targetSlot.MaxSlotStackSize = slotCapacity;

		int availableRoom = targetSlot.MaxSlotStackSize - targetSlot.StackSize;
		int amount = Math.Min(Math.Min(quantity, sourceSlot.StackSize), availableRoom);
		if (amount <= 0)
		{
			return false;
		}

		int moved = 0;
		// An empty target gets a split of the source stack directly; a filled one merges through
		// TryPutInto, which reports how many items actually moved.
		if (targetSlot.Empty)
		{
			ItemStack split = sourceSlot.TakeOut(amount);
			if (split == null || split.StackSize <= 0)
			{
				return false;
			}

			targetSlot.Itemstack = split;
			moved = split.StackSize;
		}
		else
		{
			moved = sourceSlot.TryPutInto(Api.World, targetSlot, amount);
		}

		if (moved <= 0)
		{
			return false;
		}

		sourceSlot.MarkDirty();
		targetSlot.MarkDirty();
		MarkVisualDirty();
		return true;
	}

	/// <summary>
	/// Removes items from a slot and gives them to the player, dropping them above the shelf if the
	/// player has no room. int.MaxValue takes the whole stack; other requests are clamped to
	/// 1..stack size, so 0 takes one.
	/// </summary>
	public bool TryTake(IPlayer byPlayer, int slotIndex, int quantity)
	{
		if (Api == null || inventory == null)
		{
			return false;
		}

		if (slotIndex < 0 || slotIndex >= SlotCount)
		{
			return false;
		}

		ItemSlot slot = inventory[slotIndex];
		if (slot.Empty)
		{
			return false;
		}

		int moveAmount = quantity == int.MaxValue
			? slot.StackSize
			: Math.Min(Math.Max(quantity, 1), slot.StackSize);

		ItemStack takenStack = slot.TakeOut(moveAmount);
		if (takenStack == null || takenStack.StackSize <= 0)
		{
			return false;
		}

		if (!byPlayer.InventoryManager.TryGiveItemstack(takenStack, false))
		{
			Api.World.SpawnItemEntity(takenStack, Pos.ToVec3d().Add(0.5, 0.35, 0.5));
		}

		slot.MarkDirty();
		MarkVisualDirty();
		return true;
	}

	/// <summary>
	/// Reports the item's own max stack size, at least 1, for the shared add/take helper.
	/// </summary>
	public int GetTakeStackSize(int slotIndex)
	{
		if (inventory == null || slotIndex < 0 || slotIndex >= SlotCount)
		{
			return 1;
		}

		ItemStack stack = inventory[slotIndex].Itemstack;
		return Math.Max(1, stack?.Collectible?.MaxStackSize ?? 1);
	}

	public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
	{
		// With partial selection on, the hovered selection box index is the slot index; without a
		// valid slot the default block info is shown.
		int selectedSlot = forPlayer?.CurrentBlockSelection?.SelectionBoxIndex ?? -1;
		if (inventory == null || selectedSlot < 0 || selectedSlot >= SlotCount)
		{
			base.GetBlockInfo(forPlayer, sb);
			return;
		}

		ItemSlot slot = inventory[selectedSlot];
		if (slot.Empty || slot.Itemstack == null)
		{
			sb.AppendLine(Lang.Get("Empty"));
			return;
		}

		sb.AppendLine($"{slot.StackSize}x {slot.Itemstack.GetName()}");
	}

	public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
	{
		// Returning true skips the default block tesselation, because this method adds the shelf
		// mesh itself.
		if (Api?.Side != EnumAppSide.Client)
		{
			return true;
		}

		if (Api is not ICoreClientAPI clientApi || Block == null || inventory == null)
		{
			return true;
		}

		// Resolves item references in the inventory before their meshes are built.
		inventory.ResolveBlocksOrItems();
		if (meshesDirty || blockMesh == null)
		{
			blockMesh = blockVariantMesh.GetOrCreateBlockMesh(clientApi, Block, Pos, meshesDirty);
			meshesDirty = false;
		}

		if (blockMesh != null)
		{
			mesher.AddMeshData(blockMesh);
		}

		for (int slotIndex = 0; slotIndex < SlotCount; slotIndex++)
		{
			// A failure in one slot's mesh is logged and skipped, so the rest of the shelf still
			// renders.
			try
			{
				AddSlotMeshes(mesher, slotIndex);
			}
			catch (Exception ex)
			{
				string stack = inventory[slotIndex].Itemstack?.Collectible?.Code?.ToString() ?? "(empty)";
				Api.World.Logger.Warning(
					"Gem shelf mesh skipped for slot {0} stack {1}: {2}",
					slotIndex,
					stack,
					ex.Message);
			}
		}

		return true;
	}

	/// <summary>
	/// Placement is computed per slot in AddSlotMeshes, so no display matrices are supplied here.
	/// </summary>
	protected override float[][] genTransformationMatrices()
	{
		return Array.Empty<float[]>();
	}

	/// <summary>
	/// Accepts only items: anything matched by the "gemshelf" restriction registry, or else items
	/// whose lower-cased code path starts with one of the listed gem prefixes.
	/// </summary>
	public static bool IsAcceptedContent(ItemStack stack)
	{
		if (stack?.Collectible == null || stack.Class != EnumItemClass.Item)
		{
			return false;
		}

		if (PatchableRestrictionRegistry.Matches(stack, "gemshelf"))
		{
			return true;
		}

		string path = (stack.Collectible.Code?.Path ?? string.Empty).ToLowerInvariant();
		return path.StartsWith("gem-diamond-", StringComparison.Ordinal) ||
		       path.StartsWith("gem-emerald-", StringComparison.Ordinal) ||
		       path.StartsWith("gem-olivine_peridot-", StringComparison.Ordinal);
	}

	private void AddSlotMeshes(ITerrainMeshPool mesher, int slotIndex)
	{
		if (inventory == null)
		{
			return;
		}

		ItemSlot slot = inventory[slotIndex];
		ItemStack stack = slot.Itemstack;
		if (slot.Empty || stack == null)
		{
			return;
		}

		MeshData baseMesh = getOrCreateMesh(slot, slotIndex);
		if (baseMesh == null)
		{
			return;
		}

		// Base scale is measured on the cached mesh before the display transform, and alignment
		// bounds on the transformed clone.
		float baseScale = GetBaseScale(DisplayMeshLayout.Measure(baseMesh));
		MeshData meshData = baseMesh.Clone();
		ApplyGemShelfDisplayTransform(meshData);
		DisplayMeshBounds bounds = DisplayMeshLayout.GetAlignmentBounds(
			DisplayMeshLayout.Measure(meshData),
			GetGemShelfTransform());
		float blockFacingYRotation = BlockBoxUtil.GetFacingYRotationDeg(Block);
		Vec3f anchor = NorthAnchors[slotIndex];
		int slotCapacity = GetSlotCapacity();
		// Fuller stacks draw slightly larger, from 0.96 at one item to 1.04 at capacity. Example:
		// capacity 5, stack 3 gives 0.96 + 0.5 * 0.08 = 1.0.
		float stackScaleBoost = slotCapacity <= 1
			? 1f
			: 0.96f + (Math.Clamp((float)(slot.StackSize - 1) / (float)(slotCapacity - 1), 0f, 1f) * 0.08f);
		float finalScale = baseScale * stackScaleBoost;

		// Read from the bottom up: the mesh is centred on X/Z with its lowest point at y 0,
		// scaled, moved to the slot anchor relative to the block centre, rotated by the block's
		// facing, then moved back from the centre.
		mesher.AddMeshData(meshData, new Matrixf()
			.Translate(0.5f, 0f, 0.5f)
			.RotateYDeg(blockFacingYRotation)
			.Translate(anchor.X - 0.5f, anchor.Y, anchor.Z - 0.5f)
			.Scale(finalScale, finalScale, finalScale)
			.Translate(-bounds.CenterX, -bounds.MinY, -bounds.CenterZ)
			.Values
		);
	}

	/// <summary>
	/// Looks in MeshCache first; otherwise it builds from a "displayedShape" attribute (item
	/// attributes before collectible attributes), then from an IContainedMeshSource, then from the
	/// default mesh.
	/// </summary>
	protected override MeshData getOrCreateMesh(ItemSlot slot, int index)
	{
		MeshData cached = getMesh(slot);
		if (cached != null)
		{
			return cached;
		}

		ItemStack stack = slot.Itemstack;
		if (stack?.Collectible == null)
		{
			return base.getOrCreateMesh(slot, index);
		}

		CompositeShape customShape = stack.ItemAttributes?["displayedShape"].AsObject<CompositeShape>(null, stack.Collectible.Code.Domain);
		if (customShape == null)
		{
			customShape = stack.Collectible.Attributes?["displayedShape"].AsObject<CompositeShape>(null, stack.Collectible.Code.Domain);
		}

		MeshData mesh = null;
		if (customShape != null)
		{
			// Shape meshes are shared across shelves by a key built from the shape's text.
			string cacheKey = "displayedShape-" + customShape;
			mesh = ObjectCacheUtil.GetOrCreate(capi, cacheKey, () =>
			{
				return capi.TesselatorManager.CreateMesh("displayed item shape", customShape, new TextureSourceBuilder(delegate(Shape shape, string _)
				{
					return new ContainedTextureSource(capi, capi.BlockTextureAtlas, shape.Textures, "For displayed item " + stack.Collectible.Code);
				}), null);
			});
		}
		else
		{
			IContainedMeshSource containedMeshSource = stack.Collectible.GetCollectibleInterface<IContainedMeshSource>();
			if (containedMeshSource != null)
			{
				mesh = containedMeshSource.GenMesh(slot, capi.BlockTextureAtlas, Pos);
			}
		}

		// Cloning keeps the shared or default mesh unchanged by the adjustments below.
		mesh = (mesh ?? getDefaultMesh(stack)).Clone();
		ApplyGemShelfBaseAdjustments(stack, mesh);
		string meshCacheKey = getMeshCacheKey(slot);
		MeshCache[meshCacheKey] = mesh;
		return mesh;
	}

	/// <summary>
	/// Returns the largest uniform scale that fits the mesh within 0.09 x 0.07 x 0.09 blocks.
	/// Example: bounds 0.3 x 0.1 x 0.2 give ratios 0.3, 0.7, 0.45, so 0.3. Sizes are floored at
	/// 0.001 to avoid dividing by zero.
	/// </summary>
	private static float GetBaseScale(DisplayMeshBounds bounds)
	{
		float width = Math.Max(bounds.Width, 0.001f);
		float height = Math.Max(bounds.Height, 0.001f);
		float depth = Math.Max(bounds.Depth, 0.001f);

		float targetWidth = 0.09f;
		float targetHeight = 0.07f;
		float targetDepth = 0.09f;

		return Math.Min(targetWidth / width, Math.Min(targetHeight / height, targetDepth / depth));
	}

	/// <summary>
	/// Each anchor is the X/Z centre of the matching selection box in BlockGemShelf, e.g. (0.03125
	/// + 0.234375) / 2 ≈ 0.133. There are three shelf heights, and the slots within a row are not
	/// ordered left to right.
	/// </summary>
	private static Vec3f[] BuildNorthAnchors()
	{
		return
		[
			new Vec3f(0.133f, 0.6875f, 0.297f),
			new Vec3f(0.367f, 0.6875f, 0.297f),
			new Vec3f(0.867f, 0.6875f, 0.297f),
			new Vec3f(0.633f, 0.6875f, 0.297f),
			new Vec3f(0.633f, 0.4075f, 0.297f),
			new Vec3f(0.133f, 0.4075f, 0.297f),
			new Vec3f(0.367f, 0.4075f, 0.297f),
			new Vec3f(0.867f, 0.4075f, 0.297f),
			new Vec3f(0.867f, 0.1125f, 0.297f),
			new Vec3f(0.367f, 0.1125f, 0.297f),
			new Vec3f(0.133f, 0.1125f, 0.297f),
			new Vec3f(0.633f, 0.1125f, 0.297f)
		];
	}

	/// <summary>
	/// Items with no shape or a voxelized texture are laid flat, shrunk to a third and lowered.
	/// </summary>
	private static void ApplyGemShelfBaseAdjustments(ItemStack stack, MeshData mesh)
	{
		if (stack.Class == EnumItemClass.Item && (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture))
		{
			mesh.Rotate(GameMath.PIHALF, 0f, 0f);
			mesh.Scale(0.33f, 0.33f, 0.33f);
			mesh.Translate(0f, -0.46875f, 0f);
		}
	}

	private static void ApplyGemShelfDisplayTransform(MeshData mesh)
	{
		var transform = GetGemShelfTransform();
		transform.EnsureDefaultValues();
		mesh.ModelTransform(transform);
	}

	private static ModelTransform GetGemShelfTransform()
	{
		return new ModelTransform
		{
			Translation = new FastVec3f(0f, -0.04f, -0.2f),
			Rotation = new FastVec3f(0f, 41f, 0f),
			ScaleXYZ = new FastVec3f(1.64f, 1.64f, 1.64f)
		};
	}

	private void EnsureInventory()
	{
		InventoryLifecycleHelper.Ensure(ref inventory, () => new InventoryGeneric(SlotCount, "gemshelf-0", null));
	}

	private static int GetSlotCapacity()
	{
		return Math.Max(1, CoreModSystem.ServerConfig.GemShelfSlotCapacity);
	}

	private void MarkVisualDirty()
	{
		meshesDirty = true;
		MarkDirty(true);
	}

	public override void OnBlockRemoved()
	{
		UnregisterEventListener();
		base.OnBlockRemoved();
	}

	public override void OnBlockUnloaded()
	{
		UnregisterEventListener();
		base.OnBlockUnloaded();
	}

	private void UnregisterEventListener()
	{
		if (eventListenerRegistered && Api != null)
		{
			Api.Event.UnregisterEventBusListener(OnEventBusEvent);
			eventListenerRegistered = false;
		}
	}

	/// <summary>
	/// Transform editing changes how items are displayed, so nearby shelves (within 20 blocks of
	/// the player) drop their cached meshes and redraw.
	/// </summary>
	private void OnEventBusEvent(string eventName, ref EnumHandling handling, IAttribute data)
	{
		if (eventName != "genjsontransform" && eventName != "oncloseedittransforms" && eventName != "onapplytransforms")
		{
			return;
		}

		if (capi == null || inventory == null)
		{
			return;
		}

		if (Pos.DistanceTo(capi.World.Player.Entity.Pos.XYZ) > 20)
		{
			return;
		}

		MeshCache.Clear();
		meshesDirty = true;
		Api?.World.BlockAccessor.MarkBlockDirty(Pos);
	}
}
