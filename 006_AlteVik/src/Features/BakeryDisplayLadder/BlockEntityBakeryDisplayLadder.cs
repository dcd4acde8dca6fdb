/*
 * Runs a bakery display ladder whose inventory has one slot per shelf, with each shelf's stack
 * limit taken from BlockBakeryDisplayLadder. TryPut and TryTake move items between player slots
 * and shelves and flag the meshes for rebuild. On the client, OnTesselation adds the block mesh
 * and then one mesh copy per stacked piece. Each piece's offset and rotation is the sum of a
 * generated layout slot, a per-content table entry and a debug override, and the scales are
 * multiplied. The debug overrides sit in one static dictionary shared by every instance and are
 * edited through the internal methods near the end. Perish speed is routed through a
 * transition-speed hook that combines a config multiplier with the vanilla container rate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlteVik.Core;
using AlteVik.Features.Debug;
using AlteVik.Shared.Config;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.BakeryDisplayLadder;

public sealed class BlockEntityBakeryDisplayLadder : BlockEntityDisplay
{
    /// <summary>
    /// Variant mesh helper fixed to the "oak" material. FromTreeAttributes reads its state and
    /// ToTreeAttributes writes it back, so those two methods must stay paired.
    /// </summary>
    private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");
    /// <summary>
    /// Created in the constructor and re-ensured in Initialize and FromTreeAttributes, so later
    /// code can usually rely on it being non-null.
    /// </summary>
    private InventoryGeneric inventory;
    private MeshData blockMesh;
    /// <summary>
    /// Starts true so the first tesselation builds the block mesh. OnTesselation clears it after a
    /// rebuild.
    /// </summary>
    private bool meshesDirty = true;
    /// <summary>
    /// Default shelf boxes in block space for a north-facing ladder, one per shelf, each with its
    /// surface pitch in degrees. GetDefaultRenderPose returns a clone of one entry, picked by the
    /// clamped shelf index. Its facing argument does not change which entry is used.
    /// </summary>
    private static readonly RenderFillBoundsPose[] NorthDefaultRenderPoses =
    {
        RenderFillBoundsPose.FromBox(new Cuboidf(0.0906250f, 0.1030f, 0.0687500f, 0.9093750f, 0.2187500f, 0.7875000f), 0f),
        RenderFillBoundsPose.FromBox(new Cuboidf(0.0906250f, 0.3470f, 0.0687500f, 0.9093750f, 0.4750000f, 0.6562500f), -18f),
        RenderFillBoundsPose.FromBox(new Cuboidf(0.0906250f, 0.5343750f, 0.0687500f, 0.9093750f, 0.7180000f, 0.5687500f), -18f),
        RenderFillBoundsPose.FromBox(new Cuboidf(0.0956250f, 0.8810000f, 0.0460000f, 0.9143750f, 0.9970000f, 0.4670000f), -13f)
    };
    /// <summary>
    /// Per-content piece adjustments for pie slices, indexed first by shelf and then by piece. The
    /// inner arrays hold eight entries for the first two shelves and four for the last two.
    /// GetContentPiecePose falls back to a fresh pose for any index outside a table.
    /// </summary>
    private static readonly BakeryPieceDebugPose[][] PieSlicePiecePoses =
    {
        new[]
        {
            new BakeryPieceDebugPose { OffsetX = 0.0260000f, OffsetY = -0.0070000f, OffsetZ = 0.0080000f, Scale = 1.4000000f },
            new BakeryPieceDebugPose { OffsetX = 0.0150000f, OffsetY = 0.0000000f, OffsetZ = 0.0080000f, Scale = 1.4000000f },
            new BakeryPieceDebugPose { OffsetX = -0.4150000f, OffsetY = 0.0000000f, OffsetZ = 0.3680000f, Scale = 1.4000000f },
            new BakeryPieceDebugPose { OffsetX = -0.4100000f, OffsetY = 0.0000000f, OffsetZ = 0.3740000f, Scale = 1.4000000f },
            new BakeryPieceDebugPose { OffsetX = 0.5780000f, OffsetY = 0.0060000f, OffsetZ = 0.0890000f, Scale = 1.4000000f },
            new BakeryPieceDebugPose { OffsetX = 0.1770000f, OffsetY = 0.0060000f, OffsetZ = 0.0890000f, Scale = 1.4000000f },
            new BakeryPieceDebugPose { OffsetX = 0.1940000f, OffsetY = 0.0060000f, OffsetZ = -0.2650000f, Scale = 1.4000000f },
            new BakeryPieceDebugPose { OffsetX = -0.1950000f, OffsetY = 0.0060000f, OffsetZ = -0.2650000f, Scale = 1.4000000f }
        },
        new[]
        {
            new BakeryPieceDebugPose { OffsetX = -0.0030000f, OffsetY = 0.0440000f, OffsetZ = -0.0380000f, RotX = 31f, Scale = 1.7810000f },
            new BakeryPieceDebugPose { OffsetX = -0.2000000f, OffsetY = -0.0260000f, OffsetZ = 0.2870000f, RotX = 30f, Scale = 1.6900000f },
            new BakeryPieceDebugPose { OffsetX = -0.1770000f, OffsetY = 0.0330000f, OffsetZ = -0.0030000f, RotX = 29f, RotY = -1f, Scale = 1.6900000f },
            new BakeryPieceDebugPose { OffsetX = -0.3920000f, OffsetY = -0.0250000f, OffsetZ = 0.2640000f, RotX = 28f, RotY = -3f, RotZ = -3f, Scale = 1.6900000f },
            new BakeryPieceDebugPose { OffsetX = 0.4320000f, OffsetY = 0.0260000f, OffsetZ = -0.2340000f, RotX = 31f, Scale = 1.6900000f },
            new BakeryPieceDebugPose { OffsetX = 0.2120000f, OffsetY = -0.0320000f, OffsetZ = 0.0510000f, RotX = 31f, Scale = 1.6900000f },
            new BakeryPieceDebugPose { OffsetX = 0.2120000f, OffsetY = -0.0240000f, OffsetZ = 0.0510000f, RotX = 29f, RotY = 1f, RotZ = -1f, Scale = 1.6900000f },
            new BakeryPieceDebugPose { OffsetX = 0.0140000f, OffsetY = 0.0160000f, OffsetZ = -0.1750000f, RotX = 29f, RotY = -5f, RotZ = -3f, Scale = 1.6900000f }
        },
        new[]
        {
            new BakeryPieceDebugPose { OffsetX = -0.1120000f, OffsetY = 0.0620000f, OffsetZ = 0.0570000f, RotX = 24f, Scale = 1.5762000f },
            new BakeryPieceDebugPose { OffsetX = 0.1150000f, OffsetY = 0.0620000f, OffsetZ = 0.0570000f, RotX = 24f, Scale = 1.5762000f },
            new BakeryPieceDebugPose { OffsetX = 0.0970000f, OffsetY = 0.0620000f, OffsetZ = 0.2060000f, RotX = 24f, Scale = 1.5762000f },
            new BakeryPieceDebugPose { OffsetX = -0.0900000f, OffsetY = 0.0620000f, OffsetZ = 0.1820000f, RotX = 24f, Scale = 1.5762000f }
        },
        new[]
        {
            new BakeryPieceDebugPose { OffsetX = -0.1120000f, OffsetZ = 0.0280000f, RotX = 30f, Scale = 1.8759000f },
            new BakeryPieceDebugPose { OffsetX = 0.0970000f, OffsetZ = 0.0220000f, RotX = 30f, Scale = 1.8759000f },
            new BakeryPieceDebugPose { OffsetX = 0.0810000f, OffsetZ = 0.1400000f, RotX = 30f, RotY = 1f, RotZ = -4f, Scale = 1.8252000f },
            new BakeryPieceDebugPose { OffsetX = -0.1130000f, OffsetZ = 0.1340000f, RotX = 30f, RotY = -1f, RotZ = -4f, Scale = 1.8252000f }
        }
    };
    /// <summary>
    /// Same layout as PieSlicePiecePoses but used for bread. The first shelf only enlarges each
    /// loaf, while the other shelves also tilt and shift the pieces.
    /// </summary>
    private static readonly BakeryPieceDebugPose[][] BreadPiecePoses =
    {
        new[]
        {
            new BakeryPieceDebugPose { Scale = 1.6900000f },
            new BakeryPieceDebugPose { Scale = 1.6900000f },
            new BakeryPieceDebugPose { Scale = 1.6900000f },
            new BakeryPieceDebugPose { Scale = 1.6900000f },
            new BakeryPieceDebugPose { Scale = 1.6900000f },
            new BakeryPieceDebugPose { Scale = 1.6900000f },
            new BakeryPieceDebugPose { Scale = 1.6900000f },
            new BakeryPieceDebugPose { Scale = 1.6900000f }
        },
        new[]
        {
            new BakeryPieceDebugPose { OffsetX = -0.0250000f, OffsetY = -0.0070000f, OffsetZ = 0.2660000f, RotX = 24f, Scale = 2.0900000f },
            new BakeryPieceDebugPose { OffsetX = 0.0040000f, OffsetY = 0.0450000f, OffsetZ = -0.0070000f, RotX = 34f, Scale = 2.0900000f },
            new BakeryPieceDebugPose { OffsetX = 0.0100000f, OffsetY = 0.0450000f, OffsetZ = -0.0070000f, RotX = 34f, RotY = 2f, RotZ = 2f, Scale = 2.0900000f },
            new BakeryPieceDebugPose { OffsetX = 0.0220000f, OffsetY = 0.0450000f, OffsetZ = -0.0070000f, RotX = 34f, RotY = -1f, Scale = 2.0900000f },
            new BakeryPieceDebugPose { OffsetX = 0.0160000f, OffsetY = 0.0450000f, OffsetZ = -0.2340000f, RotX = 34f, Scale = 2.0900000f },
            new BakeryPieceDebugPose { OffsetX = -0.0010000f, OffsetY = -0.0190000f, OffsetZ = 0.0450000f, RotX = 24f, Scale = 2.0900000f },
            new BakeryPieceDebugPose { OffsetX = 0.0160000f, OffsetY = -0.0190000f, OffsetZ = 0.0390000f, RotX = 24f, RotY = -1f, RotZ = 2f, Scale = 2.1000000f },
            new BakeryPieceDebugPose { OffsetX = 0.0220000f, OffsetY = -0.0190000f, OffsetZ = 0.0330000f, RotX = 23f, Scale = 2.0900000f }
        },
        new[]
        {
            new BakeryPieceDebugPose { OffsetX = -0.1230000f, OffsetY = 0.0860000f, OffsetZ = 0.0450000f, RotX = 31f, Scale = 1.8500000f },
            new BakeryPieceDebugPose { OffsetX = -0.3030000f, OffsetY = 0.0860000f, OffsetZ = 0.0390000f, RotX = 31f, Scale = 1.8500000f },
            new BakeryPieceDebugPose { OffsetX = 0.3000000f, OffsetY = 0.0860000f, OffsetZ = 0.1840000f, RotX = 31f, Scale = 1.8500000f },
            new BakeryPieceDebugPose { OffsetX = 0.1150000f, OffsetY = 0.0860000f, OffsetZ = 0.1730000f, RotX = 31f, Scale = 1.8500000f }
        },
        new[]
        {
            new BakeryPieceDebugPose { OffsetX = -0.1000000f, OffsetZ = 0.0280000f, RotX = 22f, Scale = 2.1000000f },
            new BakeryPieceDebugPose { OffsetX = 0.0970000f, OffsetZ = 0.0280000f, RotX = 22f, Scale = 2.1000000f },
            new BakeryPieceDebugPose { OffsetX = 0.0860000f, OffsetZ = 0.1380000f, RotX = 22f, Scale = 2.0500000f },
            new BakeryPieceDebugPose { OffsetX = -0.1120000f, OffsetZ = 0.1380000f, RotX = 22f, RotZ = 1f, Scale = 2.0700000f }
        }
    };
    /// <summary>
    /// Static map from shelf index to piece index to override pose, shared by all ladders in the
    /// process. AddShelfMeshes adds these values on top of the layout and content poses for every
    /// ladder.
    /// </summary>
    private static readonly Dictionary<int, Dictionary<int, BakeryPieceDebugPose>> PieceDebugOverrides = new();

    public override InventoryBase Inventory => inventory;
    public override string InventoryClassName => "bakerydisplayladder";
    /// <summary>
    /// Falls back to the block's shelf count while the inventory is still null.
    /// </summary>
    public override int DisplayedItems => inventory?.Count ?? BlockBakeryDisplayLadder.ShelfCount;

    public BlockEntityBakeryDisplayLadder()
    {
        // Built here so the inventory already exists when FromTreeAttributes runs before
        // Initialize.
        inventory = CreateInventory();
    }

    public override void Initialize(ICoreAPI api)
    {
        // The base initialization works with Inventory, so the inventory has to exist first.
        EnsureInventory();
        base.Initialize(api);
        // Reapplies each shelf's stack limit to its slot after base setup.
        RefreshSlotCapacities();
        // Hooks the perish-speed callback so stored goods use this ladder's rate instead of the
        // default.
        InventoryLifecycleHelper.AttachTransitionSpeed(
            inventory,
            Inventory_OnAcquireTransitionSpeed);
        meshesDirty = true;
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        EnsureInventory();
        // The base call loads slot contents. The variant mesh state and capacities are refreshed
        // only after that.
        base.FromTreeAttributes(tree, worldForResolving);
        blockVariantMesh.UpdateFromTreeAttributes(tree);
        RefreshSlotCapacities();
        meshesDirty = true;
        // Redraws the block after new attributes arrive, so synced contents become visible.
        RedrawAfterReceivingTreeAttributes(worldForResolving);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        // Writes the variant mesh data after the base writes the inventory.
        blockVariantMesh.EnsureTreeAttributes(tree);
    }

    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
        // Contents are dropped only on the server side, where item entities are spawned.
        if (inventory != null && Api?.Side == EnumAppSide.Server)
        {
            // Drops at the block centre.
            DropContents(Pos.ToVec3d().Add(0.5, 0.5, 0.5));
        }

        base.OnBlockBroken(byPlayer);
    }

    public override void DropContents(Vec3d atPos)
    {
        StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
    }

    /// <summary>
    /// Moves part of a held stack onto one shelf and returns true only if at least one item moved.
    /// The move is limited by the requested quantity (at least 1), by the source size, and by the
    /// room left. Example: capacity 4, one item already on the shelf and 10 held. A quantity of 0
    /// moves min(1, 10, 3) = 1, and a quantity of 5 moves min(5, 10, 3) = 3.
    /// </summary>
    public bool TryPut(ItemSlot sourceSlot, int shelfIndex, int quantity)
    {
        if (Api == null || inventory == null) return false;
        if (sourceSlot.Empty || sourceSlot.Itemstack == null) return false;
        if (shelfIndex < 0 || shelfIndex >= BlockBakeryDisplayLadder.ShelfCount) return false;
        // Rejects content that is not bread or a pie slice, a different item, or a full shelf.
        if (!CanAcceptOnShelf(sourceSlot.Itemstack, shelfIndex)) return false;

        ItemSlot slot = inventory[shelfIndex];
        int capacity = BlockBakeryDisplayLadder.GetShelfCapacity(shelfIndex);
        // Reasserted before the transfer so TryPutInto respects the shelf limit even if the slot's
        // limit was changed.
        slot.MaxSlotStackSize = capacity;
        int availableRoom = Math.Min(
            Math.Min(Math.Max(quantity, 1), sourceSlot.StackSize),
            capacity - slot.StackSize);
        if (availableRoom <= 0) return false;

        int movedCount = sourceSlot.TryPutInto(Api.World, slot, availableRoom);
        if (movedCount <= 0) return false;

        // Both slots are flagged so the player's inventory and the shelf sync. The mesh is flagged
        // too so the new piece count renders.
        sourceSlot.MarkDirty();
        slot.MarkDirty();
        MarkVisualDirty();
        return true;
    }

    /// <summary>
    /// Takes items from one shelf and gives them to the player. int.MaxValue means the whole stack.
    /// Any other quantity is raised to at least 1 and capped at the stack size. Example: a shelf
    /// holding 3 gives 3 for a request of 10 and 1 for a request of 0.
    /// </summary>
    public bool TryTake(IPlayer byPlayer, int shelfIndex, int quantity)
    {
        if (Api == null || inventory == null) return false;
        if (shelfIndex < 0 || shelfIndex >= BlockBakeryDisplayLadder.ShelfCount) return false;

        ItemSlot slot = inventory[shelfIndex];
        if (slot.Empty) return false;

        int takeQuantity = quantity == int.MaxValue
            ? slot.StackSize
            : Math.Min(Math.Max(quantity, 1), slot.StackSize);

        ItemStack takenStack = slot.TakeOut(takeQuantity);
        if (takenStack == null || takenStack.StackSize <= 0) return false;

        // Anything the player cannot receive is spawned at the block centre instead of staying on
        // the shelf.
        if (!byPlayer.InventoryManager.TryGiveItemstack(takenStack))
        {
            Api.World.SpawnItemEntity(takenStack, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
        }

        slot.MarkDirty();
        MarkVisualDirty();
        return true;
    }

    /// <summary>
    /// Reports how many items a full take would grab: the max stack size of the item on that shelf,
    /// never below 1. Invalid indices and empty shelves give 1.
    /// </summary>
    public int GetTakeStackSize(int shelfIndex)
    {
        if (inventory == null
            || shelfIndex < 0
            || shelfIndex >= BlockBakeryDisplayLadder.ShelfCount)
        {
            return 1;
        }

        return Math.Max(1, inventory[shelfIndex].Itemstack?.Collectible?.MaxStackSize ?? 1);
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        // The selection-box index doubles as the shelf index. It is -1 when nothing is selected,
        // which falls through to the base info.
        int shelfIndex = forPlayer?.CurrentBlockSelection?.SelectionBoxIndex ?? -1;
        if (inventory == null
            || shelfIndex < 0
            || shelfIndex >= BlockBakeryDisplayLadder.ShelfCount)
        {
            base.GetBlockInfo(forPlayer, sb);
            return;
        }

        ItemSlot slot = inventory[shelfIndex];
        if (slot.Empty || slot.Itemstack == null)
        {
            sb.AppendLine(Lang.Get("Empty"));
            return;
        }

        sb.AppendLine($"{slot.StackSize}x {slot.Itemstack.GetName()}");
        // The perish-rate line is appended only when freshness info was written, so
        // non-perishables show just the count and name.
        if (FoodStorageUtil.TryAppendFreshnessInfo(Api, slot, sb))
        {
            AppendPerishRateInfo(sb);
        }
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
    {
        // The server adds nothing. Returning true there skips the default mesher as well.
        if (Api?.Side != EnumAppSide.Client) return true;
        if (Api is not ICoreClientAPI capi || Block == null || inventory == null) return true;

        // Resolves stacks that were loaded from attributes so their collectibles are available
        // before meshing.
        inventory.ResolveBlocksOrItems();

        // Rebuilds when flagged or when no mesh is cached yet. Passing meshesDirty lets the helper
        // bypass its own cache after a change.
        if (meshesDirty || blockMesh == null)
        {
            blockMesh = blockVariantMesh.GetOrCreateBlockMesh(capi, Block, Pos, meshesDirty);
            meshesDirty = false;
        }

        if (blockMesh != null)
        {
            mesher.AddMeshData(blockMesh);
        }

        // If any shelf throws, the remaining shelves are skipped and only a warning is logged. The
        // block mesh has already been added, so the ladder itself still renders.
        try
        {
            for (int shelfIndex = 0; shelfIndex < BlockBakeryDisplayLadder.ShelfCount; shelfIndex++)
            {
                AddShelfMeshes(mesher, shelfIndex);
            }
        }
        catch (Exception ex)
        {
            Api.World.Logger.Warning("Bakery display ladder mesh skipped: {0}", ex.Message);
        }

        // Returning true tells the game not to run its default block tesselation, since the block
        // mesh was already added above.
        return true;
    }

    /// <summary>
    /// No per-slot matrices are produced, because this class's OnTesselation places every piece
    /// itself.
    /// </summary>
    protected override float[][] genTransformationMatrices()
    {
        return Array.Empty<float[]>();
    }

    /// <summary>
    /// Places one mesh copy per item on a shelf, up to the shelf capacity. The mesh is cloned
    /// because the transform is applied to it in place. The transform's scale is held back and
    /// folded into the uniform placement scale instead.
    /// </summary>
    private void AddShelfMeshes(ITerrainMeshPool mesher, int shelfIndex)
    {
        ItemSlot slot = inventory[shelfIndex];
        ItemStack stack = slot.Itemstack;
        if (slot.Empty || stack == null) return;

        int capacity = BlockBakeryDisplayLadder.GetShelfCapacity(shelfIndex);
        // At least one copy is drawn for a non-empty slot, and never more than the layout has
        // positions for.
        int count = Math.Clamp(slot.StackSize, 1, capacity);
        var mesh = getOrCreateMesh(slot, shelfIndex).Clone();
        var transform = GetAppliedTransform(stack);
        // Must run before GetBaseScale, which reads the transform's X scale that this call
        // restores.
        ApplyMeshTransformWithoutScale(mesh, transform, stack);

        var bounds = DisplayMeshLayout.Measure(mesh);
        // The shelf box and pitch come from RenderFillBoundsDebugState, keyed by a target built
        // from this block's code and position.
        RenderFillBoundsPose rackPose = RenderFillBoundsDebugState.GetPose(CreateRenderBoundsTarget(Block, Pos), shelfIndex);
        var box = rackPose.Box;
        float baseScale = GetBaseScale(bounds, shelfIndex, transform, box);
        float rackCenterX = (box.X1 + box.X2) * 0.5f;
        float shelfY = box.Y1;
        float rackCenterZ = (box.Z1 + box.Z2) * 0.5f;
        int placedCount = 0;
        // The layout is generated for the full capacity and cut off after count pieces. Early
        // pieces therefore keep their spots as more items are added.
        foreach (var pose in GetPieceLayout(capacity, box))
        {
            if (placedCount >= count) break;
            BakeryPieceDebugPose itemPiecePose = GetContentPiecePose(stack, shelfIndex, placedCount);
            BakeryPieceDebugPose piecePose = GetPieceDebugPose(shelfIndex, placedCount);

            // Offsets from the layout, content table and debug override are summed. Yaw also adds
            // the rack's RotY and is applied under the block's facing rotation. All four scales
            // are multiplied.
            DisplayMeshLayout.AddAnchoredMeshOnSurface(
                mesher,
                mesh,
                bounds,
                BlockBoxUtil.GetFacingYRotationDeg(Block),
                rackCenterX,
                shelfY,
                rackCenterZ,
                pose.OffsetX + itemPiecePose.OffsetX + piecePose.OffsetX,
                pose.OffsetY + itemPiecePose.OffsetY + piecePose.OffsetY,
                pose.OffsetZ + itemPiecePose.OffsetZ + piecePose.OffsetZ,
                rackPose.SurfacePitchDeg,
                pose.RotY + rackPose.RotY + itemPiecePose.RotY + piecePose.RotY,
                rackPose.RotX + itemPiecePose.RotX + piecePose.RotX,
                rackPose.RotZ + itemPiecePose.RotZ + piecePose.RotZ,
                baseScale * pose.Scale * itemPiecePose.Scale * piecePose.Scale);
            placedCount++;
        }
    }

    /// <summary>
    /// Fits the mesh bounds into a share of the shelf box. Shelves holding more than 4 items get
    /// 20% of width and depth, others 28% and 26%. Height is 82% of the box with a floor of 0.08.
    /// The result is multiplied by the item transform's scale. Example: a box 0.81875 wide on a
    /// capacity-8 shelf allows a width of 0.16375.
    /// </summary>
    private static float GetBaseScale(DisplayMeshBounds bounds, int shelfIndex, ModelTransform transform, Cuboidf box)
    {
        float width = box.X2 - box.X1;
        float depth = box.Z2 - box.Z1;
        float height = box.Y2 - box.Y1;
        int shelfCapacity = BlockBakeryDisplayLadder.GetShelfCapacity(shelfIndex);
        float maxWidth = shelfCapacity > 4 ? width * 0.20f : width * 0.28f;
        float maxDepth = shelfCapacity > 4 ? depth * 0.20f : depth * 0.26f;
        float maxHeight = Math.Max(height * 0.82f, 0.08f);
        float fitScale = DisplayMeshLayout.UniformScaleToFit(bounds, maxWidth, maxHeight, maxDepth);
        return fitScale * GetTransformUniformScale(transform);
    }

    /// <summary>
    /// An empty shelf takes any accepted content. An occupied one only takes the same item
    /// (ignoring GlobalConstants.IgnoredStackAttributes) while below capacity. shelfIndex is not
    /// range-checked here; TryPut checks it before calling.
    /// </summary>
    public bool CanAcceptOnShelf(ItemStack stack, int shelfIndex)
    {
        if (inventory == null || Api == null) return false;
        if (!IsAcceptedContent(stack)) return false;

        ItemSlot slot = inventory[shelfIndex];
        if (slot.Empty || slot.Itemstack == null) return true;

        return slot.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes) &&
               slot.StackSize < BlockBakeryDisplayLadder.GetShelfCapacity(shelfIndex);
    }

    public static bool IsAcceptedContent(ItemStack stack)
    {
        return IsAcceptedBread(stack) || IsAcceptedPieSlice(stack);
    }

    /// <summary>
    /// Accepts only item codes that start with "bread-" and end with "-perfect" or "-charred".
    /// "bread-x-perfect" passes, while "bread-x-partbaked" and any other ending fail.
    /// </summary>
    private static bool IsAcceptedBread(ItemStack stack)
    {
        string path = stack?.Collectible?.Code?.Path;
        if (string.IsNullOrWhiteSpace(path)) return false;
        if (!path.StartsWith("bread-", StringComparison.Ordinal)) return false;

        return path.EndsWith("-perfect", StringComparison.Ordinal) ||
               path.EndsWith("-charred", StringComparison.Ordinal);
    }

    /// <summary>
    /// Accepts pie blocks that are not in the "raw" state and whose pieSize attribute is exactly 1.
    /// </summary>
    private static bool IsAcceptedPieSlice(ItemStack stack)
    {
        if (stack?.Collectible is not BlockPie pie) return false;
        if (pie.State == "raw") return false;

        return stack.Attributes.GetAsInt("pieSize") == 1;
    }

    /// <summary>
    /// Tries each source in turn: the IShelvable interface, then onshelfTransform, then
    /// onDisplayTransform, reading the stack's item attributes before the collectible's attributes
    /// each time. The result is null when none is set.
    /// </summary>
    private static ModelTransform GetAppliedTransform(ItemStack stack)
    {
        return stack.Collectible.GetCollectibleInterface<IShelvable>()?.GetOnShelfTransform(stack)
            ?? stack.ItemAttributes?["onshelfTransform"].AsObject<ModelTransform>()
            ?? stack.Collectible.Attributes?["onshelfTransform"].AsObject<ModelTransform>()
            ?? stack.ItemAttributes?["onDisplayTransform"].AsObject<ModelTransform>()
            ?? stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>();
    }

    /// <summary>
    /// Only the X component is used as the uniform scale.
    /// </summary>
    private static float GetTransformUniformScale(ModelTransform transform)
    {
        if (transform == null) return 1.0f;

        transform.EnsureDefaultValues();
        return transform.ScaleXYZ.X;
    }

    /// <summary>
    /// Applies the item's transform with scale forced to 1, so the size is applied only once
    /// through the placement scale. The original scale is restored afterwards because GetBaseScale
    /// reads it next.
    /// </summary>
    private static void ApplyMeshTransformWithoutScale(MeshData mesh, ModelTransform transform, ItemStack stack)
    {
        if (transform != null)
        {
            transform.EnsureDefaultValues();
            FastVec3f originalScale = transform.ScaleXYZ.Clone();
            transform.ScaleXYZ.Set(1.0f, 1.0f, 1.0f);
            mesh.ModelTransform(transform);
            transform.ScaleXYZ = originalScale;
            return;
        }

        // With no transform, flat or voxelized items are turned 90 degrees about X, shrunk to a
        // third and lowered by 0.46875 so they lie on the surface.
        if (stack.Class == EnumItemClass.Item && (stack.Item?.Shape == null || stack.Item.Shape.VoxelizeTexture))
        {
            mesh.Rotate(GameMath.PIHALF, 0f, 0f);
            mesh.Scale(0.33f, 0.33f, 0.33f);
            mesh.Translate(0f, -0.46875f, 0f);
        }
    }

    /// <summary>
    /// Meshes are cached under getMeshCacheKey(slot) through DisplayMeshFactory. The string is the
    /// label that factory receives for this kind of item.
    /// </summary>
    protected override MeshData getOrCreateMesh(ItemSlot slot, int index)
    {
        string key = getMeshCacheKey(slot);
        return DisplayMeshFactory.GetOrCreate(
            capi,
            Block,
            Pos,
            MeshCache,
            slot,
            index,
            key,
            "bakery ladder displayed item",
            null,
            null,
            (_, _, _) => false);
    }

    /// <summary>
    /// Passes CreateInventory as the factory and a callback that reapplies shelf capacities.
    /// </summary>
    private void EnsureInventory()
    {
        InventoryLifecycleHelper.Ensure(
            ref inventory,
            CreateInventory,
            _ => RefreshSlotCapacities());
    }

    private void RefreshSlotCapacities()
    {
        if (inventory == null) return;

        for (int i = 0; i < inventory.Count; i++)
        {
            inventory[i].MaxSlotStackSize = BlockBakeryDisplayLadder.GetShelfCapacity(i);
        }
    }

    /// <summary>
    /// Sets the local rebuild flag and calls MarkDirty(true), so both the mesh cache and the block
    /// update are refreshed.
    /// </summary>
    private void MarkVisualDirty()
    {
        meshesDirty = true;
        MarkDirty(true);
    }

    /// <summary>
    /// Only perish transitions are changed. Every other transition type runs at the normal speed of
    /// 1.
    /// </summary>
    private float Inventory_OnAcquireTransitionSpeed(
        EnumTransitionType transType,
        ItemStack stack,
        float baseMul)
    {
        if (transType != EnumTransitionType.Perish)
        {
            return 1f;
        }

        return ProduceStoragePerishDefaults.AsFinalTransitionMultiplier(
            GetTargetPerishRate(),
            baseMul);
    }

    private void AppendPerishRateInfo(StringBuilder sb)
    {
        FoodStorageUtil.AppendPerishRateInfo(sb, GetTargetPerishRate());
    }

    /// <summary>
    /// Without an Api, the rate comes from the config multiplier alone. With one, the vanilla
    /// container perish rate at this position is scaled by the multiplier derived from config.
    /// </summary>
    private float GetTargetPerishRate()
    {
        float configuredMultiplier =
            CoreModSystem.ServerConfig.BakeryDisplayLadderPerishMultiplier;

        if (Api == null)
        {
            return ProduceStoragePerishDefaults
                .ToFinalPerishRateFromConfig(configuredMultiplier);
        }

        float targetMultiplier =
            ProduceStoragePerishDefaults.GetMultiplierFromConfig(configuredMultiplier);
        return VanillaContainerPerishRateUtil.GetPerishRate(Api, Pos) * targetMultiplier;
    }

    /// <summary>
    /// One slot per shelf under a fixed inventory id, with each slot's limit set at creation.
    /// </summary>
    private static InventoryGeneric CreateInventory()
    {
        var inventory = new InventoryGeneric(
            BlockBakeryDisplayLadder.ShelfCount,
            "bakerydisplayladder-0",
            null,
            null);
        for (int i = 0; i < inventory.Count; i++)
        {
            inventory[i].MaxSlotStackSize = BlockBakeryDisplayLadder.GetShelfCapacity(i);
        }

        return inventory;
    }

    /// <summary>
    /// Builds capacity-independent shelf positions relative to the box centre. Above 4 pieces it
    /// fills a grid with four columns spread over ±36% of width and rows spread over ±20% of depth.
    /// Example: count 8 gives 2 rows, and index 5 lands at column 1, row 1, which is X =
    /// -0.12·width and Z = +0.20·depth. For 2 or 3 pieces the spread is 24% of width and depth.
    /// </summary>
    private static IEnumerable<ShelfPiecePose> GetPieceLayout(int count, Cuboidf box)
    {
        // Floors the dimensions at 0.001 so a degenerate box still gives finite offsets.
        float width = Math.Max(box.X2 - box.X1, 0.001f);
        float depth = Math.Max(box.Z2 - box.Z1, 0.001f);
        float spreadX = width * 0.24f;
        float spreadZ = depth * 0.24f;

        if (count > 4)
        {
            const int columns = 4;
            int rows = (int)Math.Ceiling(count / (float)columns);
            float minX = -width * 0.36f;
            float maxX = width * 0.36f;
            float minZ = -depth * 0.20f;
            float maxZ = depth * 0.20f;
            var pieces = new List<ShelfPiecePose>(count);

            for (int index = 0; index < count; index++)
            {
                int column = index % columns;
                int row = index / columns;
                float offsetX = columns <= 1 ? 0f : GameMath.Lerp(minX, maxX, column / (float)(columns - 1));
                float offsetZ = rows <= 1 ? 0f : GameMath.Lerp(minZ, maxZ, row / (float)(rows - 1));
                pieces.Add(new ShelfPiecePose(offsetX, 0f, offsetZ, 0f));
            }

            return pieces;
        }

        // Any count other than 1, 2 or 3 (4 included) falls to the 2×2 arrangement.
        return count switch
        {
            1 => new[] { new ShelfPiecePose(0f, 0f, 0f, 0f) },
            2 => new[]
            {
                new ShelfPiecePose(-spreadX, 0f, 0f, 0f),
                new ShelfPiecePose(spreadX, 0f, 0f, 0f)
            },
            3 => new[]
            {
                new ShelfPiecePose(-spreadX, 0f, spreadZ * 0.35f, 0f),
                new ShelfPiecePose(spreadX, 0f, spreadZ * 0.35f, 0f),
                new ShelfPiecePose(0f, 0f, -spreadZ * 0.55f, 0f)
            },
            _ => new[]
            {
                new ShelfPiecePose(-spreadX, 0f, spreadZ * 0.55f, 0f),
                new ShelfPiecePose(spreadX, 0f, spreadZ * 0.55f, 0f),
                new ShelfPiecePose(-spreadX, 0f, -spreadZ * 0.55f, 0f),
                new ShelfPiecePose(spreadX, 0f, -spreadZ * 0.55f, 0f)
            }
        };
    }

    /// <summary>
    /// A layout slot. Every pose GetPieceLayout builds leaves Scale at 1 and RotY at 0.
    /// </summary>
    private readonly record struct ShelfPiecePose(
        float OffsetX,
        float OffsetY,
        float OffsetZ,
        float RotY = 0f,
        float Scale = 1f);

    /// <summary>
    /// Chooses the pie table before the bread table. Other content gets a fresh pose.
    /// </summary>
    private static BakeryPieceDebugPose GetContentPiecePose(ItemStack stack, int shelfIndex, int pieceIndex)
    {
        if (IsAcceptedPieSlice(stack))
        {
            return GetContentPiecePose(PieSlicePiecePoses, shelfIndex, pieceIndex);
        }

        if (IsAcceptedBread(stack))
        {
            return GetContentPiecePose(BreadPiecePoses, shelfIndex, pieceIndex);
        }

        return new BakeryPieceDebugPose();
    }

    /// <summary>
    /// Clamps both indices into the shelf's capacity range. It then checks the table bounds too,
    /// since a table row can be shorter than the capacity. The entry is cloned so callers cannot
    /// change the static table.
    /// </summary>
    private static BakeryPieceDebugPose GetContentPiecePose(
        BakeryPieceDebugPose[][] poses,
        int shelfIndex,
        int pieceIndex)
    {
        shelfIndex = ClampShelfIndex(shelfIndex);
        pieceIndex = ClampPieceIndex(shelfIndex, pieceIndex);
        if (shelfIndex >= poses.Length || pieceIndex >= poses[shelfIndex].Length)
        {
            return new BakeryPieceDebugPose();
        }

        return poses[shelfIndex][pieceIndex].Clone();
    }

    /// <summary>
    /// Returns a copy of the override for the clamped indices, or a fresh pose when none is stored.
    /// </summary>
    internal static BakeryPieceDebugPose GetPieceDebugPose(int shelfIndex, int pieceIndex)
    {
        shelfIndex = ClampShelfIndex(shelfIndex);
        pieceIndex = ClampPieceIndex(shelfIndex, pieceIndex);
        if (PieceDebugOverrides.TryGetValue(shelfIndex, out var shelfOverrides)
            && shelfOverrides.TryGetValue(pieceIndex, out BakeryPieceDebugPose pieceOverride))
        {
            return pieceOverride.Clone();
        }

        return new BakeryPieceDebugPose();
    }

    /// <summary>
    /// Out-of-range indices are clamped rather than rejected, so a piece index of 99 writes to the
    /// shelf's last piece. Offsets are limited to ±2, rotations to ±180 degrees and scale to 0.1–6.
    /// The stored copy is separate from the caller's object.
    /// </summary>
    internal static void SetPieceDebugPose(int shelfIndex, int pieceIndex, BakeryPieceDebugPose pose)
    {
        shelfIndex = ClampShelfIndex(shelfIndex);
        pieceIndex = ClampPieceIndex(shelfIndex, pieceIndex);
        BakeryPieceDebugPose clampedPose = pose.Clone();
        clampedPose.OffsetX = GameMath.Clamp(clampedPose.OffsetX, -2f, 2f);
        clampedPose.OffsetY = GameMath.Clamp(clampedPose.OffsetY, -2f, 2f);
        clampedPose.OffsetZ = GameMath.Clamp(clampedPose.OffsetZ, -2f, 2f);
        clampedPose.RotX = GameMath.Clamp(clampedPose.RotX, -180f, 180f);
        clampedPose.RotY = GameMath.Clamp(clampedPose.RotY, -180f, 180f);
        clampedPose.RotZ = GameMath.Clamp(clampedPose.RotZ, -180f, 180f);
        clampedPose.Scale = GameMath.Clamp(clampedPose.Scale, 0.1f, 6f);

        if (!PieceDebugOverrides.TryGetValue(shelfIndex, out var shelfOverrides))
        {
            shelfOverrides = new Dictionary<int, BakeryPieceDebugPose>();
            PieceDebugOverrides[shelfIndex] = shelfOverrides;
        }

        shelfOverrides[pieceIndex] = clampedPose;
    }

    /// <summary>
    /// Drops a shelf's inner map once it is empty, so the outer map only holds shelves that have
    /// overrides.
    /// </summary>
    internal static void ResetPieceDebugPose(int shelfIndex, int pieceIndex)
    {
        shelfIndex = ClampShelfIndex(shelfIndex);
        pieceIndex = ClampPieceIndex(shelfIndex, pieceIndex);
        if (!PieceDebugOverrides.TryGetValue(shelfIndex, out var shelfOverrides)) return;

        shelfOverrides.Remove(pieceIndex);
        if (shelfOverrides.Count == 0)
        {
            PieceDebugOverrides.Remove(shelfIndex);
        }
    }

    internal static void ResetShelfDebugPoses(int shelfIndex)
    {
        PieceDebugOverrides.Remove(ClampShelfIndex(shelfIndex));
    }

    /// <summary>
    /// Reports only the override layer, not the content table or layout. Values are printed with up
    /// to six decimals and an "f" suffix.
    /// </summary>
    internal static string ExportPieceDebugPose(int shelfIndex, int pieceIndex)
    {
        shelfIndex = ClampShelfIndex(shelfIndex);
        pieceIndex = ClampPieceIndex(shelfIndex, pieceIndex);
        var pose = GetPieceDebugPose(shelfIndex, pieceIndex);
        return $"Bakery display ladder piece transform\n" +
               $"shelfIndex: {shelfIndex}\n" +
               $"pieceIndex: {pieceIndex}\n" +
               $"offsetX: {pose.OffsetX:0.######}f\n" +
               $"offsetY: {pose.OffsetY:0.######}f\n" +
               $"offsetZ: {pose.OffsetZ:0.######}f\n" +
               $"rotX: {pose.RotX:0.######}f\n" +
               $"rotY: {pose.RotY:0.######}f\n" +
               $"rotZ: {pose.RotZ:0.######}f\n" +
               $"scale: {pose.Scale:0.######}f";
    }

    /// <summary>
    /// One block per piece up to the shelf capacity, separated by blank lines.
    /// </summary>
    internal static string ExportShelfDebugPoses(int shelfIndex)
    {
        shelfIndex = ClampShelfIndex(shelfIndex);
        var builder = new StringBuilder();
        int pieceCapacity = GetDebugPieceCapacity(shelfIndex);
        for (int pieceIndex = 0; pieceIndex < pieceCapacity; pieceIndex++)
        {
            if (builder.Length > 0) builder.AppendLine();
            builder.Append(ExportPieceDebugPose(shelfIndex, pieceIndex));
        }

        return builder.ToString();
    }

    internal static string ExportAllDebugPoses()
    {
        var builder = new StringBuilder();
        // Concatenates every shelf's export, separated by a blank line.
        for (int shelfIndex = 0; shelfIndex < BlockBakeryDisplayLadder.ShelfCount; shelfIndex++)
        {
            if (builder.Length > 0) builder.AppendLine();
            builder.Append(ExportShelfDebugPoses(shelfIndex));
        }

        return builder.ToString();
    }

    internal static int GetDebugShelfCount()
    {
        return BlockBakeryDisplayLadder.ShelfCount;
    }

    internal static int GetDebugPieceCapacity(int shelfIndex)
    {
        return BlockBakeryDisplayLadder.GetShelfCapacity(ClampShelfIndex(shelfIndex));
    }

    private static int ClampShelfIndex(int shelfIndex)
    {
        return GameMath.Clamp(shelfIndex, 0, BlockBakeryDisplayLadder.ShelfCount - 1);
    }

    private static int ClampPieceIndex(int shelfIndex, int pieceIndex)
    {
        return GameMath.Clamp(pieceIndex, 0, GetDebugPieceCapacity(shelfIndex) - 1);
    }

    /// <summary>
    /// The facing is the last variant part of the block code, or "north" when there is no block.
    /// The key combines the profile name with that facing, and the position is copied.
    /// </summary>
    internal static RenderFillBoundsTarget CreateRenderBoundsTarget(Block block, BlockPos position)
    {
        string facing = block?.Code?.EndVariant() ?? "north";
        string blockCode = block?.Code?.ToString() ?? "bakerydisplayladder";
        return new RenderFillBoundsTarget
        {
            Kind = RenderFillBoundsTargetKind.BakeryLadder,
            Key = "bakerydisplayladder:" + facing,
            Label = string.IsNullOrWhiteSpace(blockCode) ? "Bakery display ladder" : blockCode,
            ProfileKey = "bakerydisplayladder",
            SlotCount = BlockBakeryDisplayLadder.ShelfCount,
            Facing = facing,
            BlockCode = blockCode,
            Position = position?.Copy()
        };
    }

    internal static RenderFillBoundsPose GetDefaultRenderPose(int shelfIndex, string facing)
    {
        // Any index is clamped into the four-entry table.
        int clampedIndex = Math.Clamp(shelfIndex, 0, NorthDefaultRenderPoses.Length - 1);
        return NorthDefaultRenderPoses[clampedIndex].Clone();
    }
}
