/*
 * Runs a claymaker's bench whose 16-slot inventory holds three clay stacks (slots 0–2, up to 512
 * each), one flint stack (slot 3, up to 128) and twelve single-mold slots (4–15). The Try* methods
 * take a slot index from the block, check the item, move stacks between the player's slot and the
 * bench, and then call MarkVisualDirty so the next client tesselation rebuilds meshes. On the
 * client, OnTesselation combines a cached block mesh with clay fill cubes sized by stack count,
 * scatters flint pieces over a jittered grid, and stretches mold meshes into per-slot boxes. Every
 * box comes from RenderFillBoundsDebugState, and static debug poses shared by all benches in the
 * process adjust the flint placement.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlteVik.Features.Debug;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.ClaymakersBench;

public sealed class BlockEntityClaymakersBench : BlockEntityDisplay
{
    /// <summary>
    /// Matched ordinally against the item code path alone, so the domain is ignored and no other
    /// flint variant is accepted.
    /// </summary>
    public const string AcceptedFlintCode = "flint";
    /// <summary>
    /// Slot limits: clay slots take 512 each, the flint slot 128 and each mold slot one; both the
    /// nested slot classes and the Try* quantity math read these.
    /// </summary>
    private const int ClaySlotCapacity = 512;
    private const int FlintSlotCapacity = 128;
    private const int MoldSlotCapacity = 1;
    /// <summary>
    /// Smallest fraction of the fill box a clay cube is drawn at, so a few items still show: 20
    /// clay gives 20/512 ≈ 0.039, raised to 0.08.
    /// </summary>
    private const float MinVisibleFillRatio = 0.08f;
    /// <summary>
    /// Upper bound on drawn flint pieces, and also the number of per-piece debug pose entries and
    /// of cells in the 8×4 placement grid.
    /// </summary>
    private const int MaxVisibleFlintPieces = 32;
    public static readonly string[] AcceptedClayCodes = { "clay-blue", "clay-red", "clay-fire" };
    /// <summary>
    /// Static, so one tuning pose is shared by every bench instance; the accessors hand out and
    /// store clones, never this object itself.
    /// </summary>
    private static FillMeshDebugPose flintFillDebugPose = CreateDefaultFlintFillPose();
    /// <summary>
    /// Per-piece pose overrides keyed by the clamped piece index 0–31; pieces without an entry get
    /// a fresh FillMeshDebugPose.
    /// </summary>
    private static readonly Dictionary<int, FillMeshDebugPose> FlintPieceDebugOverrides = new();
    private InventoryGeneric inventory;
    /// <summary>
    /// Block mesh with the clay fill cubes baked in; rebuilt only while meshesDirty is set and
    /// reused on later tesselations.
    /// </summary>
    private MeshData blockMesh;
    private bool meshesDirty = true;
    /// <summary>
    /// Supplies the bench's own block mesh for the oak material and syncs its variant data through
    /// the tree attributes.
    /// </summary>
    private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");

    public override InventoryBase Inventory => inventory;
    public override string InventoryClassName => "claymakersbench";
    public override string AttributeTransformCode => "onmoldrackTransform";
    /// <summary>
    /// Equals the inventory size; the base display logic and the index checks in this class treat
    /// it as the slot count.
    /// </summary>
    public override int DisplayedItems => 16;

    public BlockEntityClaymakersBench()
    {
        // Created here and again in EnsureInventory if needed, so a slot array exists before
        // Initialize or FromTreeAttributes touch it.
        inventory = CreateInventory();
    }

    public override void Initialize(ICoreAPI api)
    {
        EnsureInventory();
        base.Initialize(api);
        // Makes the first client tesselation build the block mesh and fill cubes.
        meshesDirty = true;
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        // The base call reads slot contents into the inventory, and this can run before
        // Initialize, so the inventory must exist first.
        EnsureInventory();
        base.FromTreeAttributes(tree, worldForResolving);
        blockVariantMesh.UpdateFromTreeAttributes(tree);
        meshesDirty = true;
        // meshesDirty is set before the redraw so fill levels are rebuilt from the stack sizes
        // just received.
        RedrawAfterReceivingTreeAttributes(worldForResolving);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        // Written after the base data so the variant mesh cache's entries accompany every save or
        // sync.
        blockVariantMesh.EnsureTreeAttributes(tree);
    }

    public override void OnBlockBroken(IPlayer? byPlayer = null)
    {
        // Only the server spawns the contents; the drop point is offset one block on X, the same
        // point the take methods fall back to.
        if (inventory != null && Api?.Side == EnumAppSide.Server)
            DropContents(Pos.ToVec3d().Add(1.0, 0.5, 0.5));

        base.OnBlockBroken(byPlayer);
    }

    public override void DropContents(Vec3d atPos)
    {
        // Hands the whole inventory to the shared helper, which spawns it at atPos.
        StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
    }

    public bool TryPutClay(ItemSlot sourceSlot, int slotIndex, int quantity)
    {
        if (Api == null || inventory == null) return false;
        // Only clay slots 0–2 are valid targets; CanAcceptClayInSlot does no range check of its
        // own.
        if (slotIndex < 0 || slotIndex >= 3) return false;
        if (sourceSlot.Empty || sourceSlot.Itemstack == null) return false;
        if (!CanAcceptClayInSlot(sourceSlot.Itemstack, slotIndex)) return false;

        ItemSlot targetSlot = inventory[slotIndex];
        targetSlot.MaxSlotStackSize = ClaySlotCapacity;

        // Amount is the request (at least 1), capped by what the source holds and by the room left
        // under 512. Example: asking 64 while holding 40 with 500 stored gives min(min(64, 40),
        // 12) = 12.
        int desired = System.Math.Min(
            System.Math.Min(System.Math.Max(quantity, 1), sourceSlot.StackSize),
            ClaySlotCapacity - targetSlot.StackSize
        );
        // Zero here means the slot is already full.
        if (desired <= 0) return false;

        int moved = StorageTransferUtil.MoveIntoSlot(sourceSlot, targetSlot, desired);
        // Only a real transfer marks both slots dirty and triggers a mesh rebuild.
        if (moved <= 0) return false;

        sourceSlot.MarkDirty();
        targetSlot.MarkDirty();
        MarkVisualDirty();
        return true;
    }

    public bool TryPutFlint(ItemSlot sourceSlot, int quantity)
    {
        if (Api == null || inventory == null) return false;
        if (sourceSlot.Empty || sourceSlot.Itemstack == null) return false;
        if (!CanAcceptFlint(sourceSlot.Itemstack)) return false;

        // Flint always goes to slot 3, so no slot index is taken.
        ItemSlot targetSlot = inventory[3];
        targetSlot.MaxSlotStackSize = FlintSlotCapacity;

        // Same rule as clay with the 128 cap: asking 10 while holding 3 with 127 stored moves
        // min(3, 1) = 1.
        int desired = System.Math.Min(
            System.Math.Min(System.Math.Max(quantity, 1), sourceSlot.StackSize),
            FlintSlotCapacity - targetSlot.StackSize
        );
        if (desired <= 0) return false;

        int moved = StorageTransferUtil.MoveIntoSlot(sourceSlot, targetSlot, desired);
        if (moved <= 0) return false;

        sourceSlot.MarkDirty();
        targetSlot.MarkDirty();
        MarkVisualDirty();
        return true;
    }

    public bool TryTakeClay(IPlayer byPlayer, int slotIndex, int quantity)
    {
        if (Api == null || inventory == null) return false;
        if (slotIndex < 0 || slotIndex >= 3) return false;

        ItemSlot sourceSlot = inventory[slotIndex];
        if (sourceSlot.Empty) return false;

        // int.MaxValue asks for the whole stack; any other value is clamped to 1..stack size, so 0
        // or a negative request takes one item.
        int desired = quantity == int.MaxValue
            ? sourceSlot.StackSize
            : System.Math.Min(System.Math.Max(quantity, 1), sourceSlot.StackSize);

        ItemStack taken = sourceSlot.TakeOut(desired);
        if (taken == null || taken.StackSize <= 0) return false;

        // A stack the player cannot hold is spawned in the world at the same offset used when the
        // block breaks.
        if (!byPlayer.InventoryManager.TryGiveItemstack(taken, false)) Api.World.SpawnItemEntity(taken, Pos.ToVec3d().Add(1.0, 0.5, 0.5));
        sourceSlot.MarkDirty();
        MarkVisualDirty();
        return true;
    }

    public bool TryTakeFlint(IPlayer byPlayer, int quantity)
    {
        if (Api == null || inventory == null) return false;

        ItemSlot sourceSlot = inventory[3];
        if (sourceSlot.Empty) return false;

        // Same quantity rule as TryTakeClay, applied to flint slot 3.
        int desired = quantity == int.MaxValue
            ? sourceSlot.StackSize
            : System.Math.Min(System.Math.Max(quantity, 1), sourceSlot.StackSize);

        ItemStack taken = sourceSlot.TakeOut(desired);
        if (taken == null || taken.StackSize <= 0) return false;

        if (!byPlayer.InventoryManager.TryGiveItemstack(taken, false)) Api.World.SpawnItemEntity(taken, Pos.ToVec3d().Add(1.0, 0.5, 0.5));
        sourceSlot.MarkDirty();
        MarkVisualDirty();
        return true;
    }

    public int GetTakeStackSize(int slotIndex)
    {
        if (inventory == null || slotIndex < 0 || slotIndex >= DisplayedItems) return 1;
        // Gives the item type's stack limit, at least 1; empty or out-of-range slots give 1, so
        // the result can always be passed on as a take quantity.
        return System.Math.Max(1, inventory[slotIndex].Itemstack?.Collectible?.MaxStackSize ?? 1);
    }

    public bool OnMoldRackInteract(IPlayer byPlayer, int slotIndex, ItemSlot activeSlot)
    {
        if (Api == null || inventory == null) return false;

        if (!BlockClaymakersBench.IsMoldSlot(slotIndex))
            return false;

        // A held item whose collectible attribute moldrackable is true gets placed; anything else,
        // an empty hand included, tries to take from the clicked slot.
        bool canPutMold = activeSlot?.Itemstack?.Collectible?.Attributes?["moldrackable"].AsBool(false) == true;
        if (canPutMold) return TryPutMold(activeSlot, slotIndex);

        return TryTakeMold(byPlayer, slotIndex);
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        // The selection box index is used directly as the inventory slot index, and is -1 when
        // nothing is selected.
        int slotIndex = forPlayer?.CurrentBlockSelection?.SelectionBoxIndex ?? -1;
        if (inventory == null || slotIndex < 0 || slotIndex >= DisplayedItems)
        {
            base.GetBlockInfo(forPlayer, sb);
            return;
        }

        ItemSlot slot = inventory[slotIndex];
        if (slot.Empty || slot.Itemstack == null)
        {
            sb.AppendLine(Lang.Get("Empty"));
            return;
        }

        // Clay and flint show a count; molds show only a name, since each mold slot holds one.
        if (BlockClaymakersBench.IsClaySlot(slotIndex) || BlockClaymakersBench.IsFlintSlot(slotIndex))
            sb.AppendLine($"{slot.StackSize}x {slot.Itemstack.GetName()}");
        else
            sb.AppendLine(slot.Itemstack.GetName());
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
    {
        // Returning true tells the tesselator this entity supplied the mesh, so the block's
        // default mesh is not added.
        if (Api?.Side != EnumAppSide.Client) return true;
        if (Api is not ICoreClientAPI capi || Block == null || inventory == null) return true;

        // Resolves item references after loading or syncing so the stacks can be meshed.
        inventory.ResolveBlocksOrItems();

        if (meshesDirty || blockMesh == null)
        {
            // Cloned because the clay fill cubes are appended to it next, which keeps the cache's
            // own mesh free of them; forceRebuild passes the dirty flag on.
            blockMesh = blockVariantMesh.GetOrCreateBlockMesh(capi, Block, Pos, forceRebuild: meshesDirty)?.Clone();
            if (blockMesh != null)
                AddContainerFillMeshes(capi, blockMesh);
            meshesDirty = false;
        }

        if (blockMesh != null)
            mesher.AddMeshData(blockMesh);

        // Flint pieces are re-added on every tesselation rather than cached with the block mesh.
        AddFlintMeshes(mesher);

        // Builds the base class's per-slot matrices on first use; the mold loop below needs them.
        if (tfMatrices == null)
            updateMeshes();

        if (tfMatrices != null)
        {
            // Slots 4–15 are molds; clay and flint were drawn above.
            for (int i = 4; i < DisplayedItems; i++)
            {
                ItemSlot slot = inventory[i];
                if (!slot.Empty && slot.Itemstack?.Collectible?.Code != null)
                    AddMoldMesh(mesher, slot, i);
            }
        }

        return true;
    }

    protected override float[][] genTransformationMatrices()
    {
        // Clay and flint slots get zero-scale matrices, collapsing any base-class display drawing
        // of them; mold slots get identity because AddMoldMesh places them itself.
        float[][] matrices = new float[DisplayedItems][];
        for (int i = 0; i < 4; i++)
        {
            matrices[i] = new Matrixf()
                .Scale(0f, 0f, 0f)
                .Values;
        }

        for (int i = 4; i < DisplayedItems; i++)
        {
            matrices[i] = new Matrixf()
                .Values;
        }

        return matrices;
    }

    protected override void updateMesh(int index)
    {
        // Ignores base-class mesh updates for slots 0–3, whose visuals come from GenClayFillMesh
        // and AddFlintMeshes.
        if (index < 4)
            return;

        base.updateMesh(index);
    }

    public static bool IsAcceptedClay(ItemStack? stack)
    {
        // Compares only the code path, ordinally and case-sensitively, so the domain is ignored; a
        // null or blank code is refused.
        string? code = stack?.Collectible?.Code?.Path;
        if (string.IsNullOrWhiteSpace(code)) return false;
        return Array.Exists(AcceptedClayCodes, candidate => string.Equals(candidate, code, StringComparison.Ordinal));
    }

    public static bool IsAcceptedFlint(ItemStack? stack)
    {
        return string.Equals(stack?.Collectible?.Code?.Path, AcceptedFlintCode, StringComparison.Ordinal);
    }

    internal static RenderFillBoundsTarget CreateRenderBoundsTarget(Block? block, Vintagestory.API.MathTools.BlockPos position)
    {
        // Facing is the last variant part of the block code, north when missing; it becomes part
        // of the debug target key.
        string facing = block?.Code?.EndVariant() ?? "north";
        string blockCode = block?.Code?.ToString() ?? "claymakersbench";
        return new RenderFillBoundsTarget
        {
            Kind = RenderFillBoundsTargetKind.ClaymakersBench,
            Key = $"claymakersbench:{facing}",
            Label = string.IsNullOrWhiteSpace(blockCode) ? "Claymakers bench" : blockCode,
            ProfileKey = "claymakersbench",
            SlotCount = 16,
            Facing = facing,
            BlockCode = blockCode,
            Position = position?.Copy()
        };
    }

    internal static RenderFillBoundsPose GetDefaultRenderPose(int slotIndex, string facing)
    {
        // Clay slot 1 uses a fixed box in block units instead of its slot box.
        if (slotIndex == 1)
        {
            return RenderFillBoundsPose.FromBox(new Cuboidf(0.743f, 17.4f / 16f, 1.625f / 16f, 1.251f, 20.9f / 16f, 11.375f / 16f));
        }

        // Boxes are always taken in the north frame; the facing rotation is applied later when
        // meshes are placed.
        Cuboidf box = BlockClaymakersBench.GetSlotBoxForFacing(slotIndex, "north");
        if (BlockClaymakersBench.IsMoldSlot(slotIndex))
            return RenderFillBoundsPose.FromBox(box);

        // Clay and flint boxes shrink by 0.125/16 of a block on both sides of X and Z, height
        // unchanged: an X range of 0.1–0.4 becomes 0.1078125–0.3921875.
        float inset = 0.125f / 16f;
        return RenderFillBoundsPose.FromBox(new Cuboidf(
            box.X1 + inset,
            box.Y1,
            box.Z1 + inset,
            box.X2 - inset,
            box.Y2,
            box.Z2 - inset
        ));
    }

    /// <summary>
    /// An empty slot accepts any accepted clay; a filled one only a stack equal to it, ignoring the
    /// global ignored attributes, while under 512. slotIndex is not range-checked here.
    /// </summary>
    public bool CanAcceptClayInSlot(ItemStack stack, int slotIndex)
    {
        if (inventory == null || Api == null) return false;
        if (!IsAcceptedClay(stack)) return false;

        ItemSlot slot = inventory[slotIndex];
        if (slot.Empty || slot.Itemstack == null) return true;

        return slot.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes)
            && slot.StackSize < ClaySlotCapacity;
    }

    /// <summary>
    /// Same rule as clay, fixed to slot 3 with the 128 cap.
    /// </summary>
    public bool CanAcceptFlint(ItemStack? stack)
    {
        if (inventory == null || Api == null) return false;
        if (!IsAcceptedFlint(stack)) return false;

        ItemSlot slot = inventory[3];
        if (slot.Empty || slot.Itemstack == null) return true;

        return slot.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes)
            && slot.StackSize < FlintSlotCapacity;
    }

    private bool TryPutMold(ItemSlot sourceSlot, int slotIndex)
    {
        if (Api == null || inventory == null) return false;
        if (sourceSlot.Empty || sourceSlot.Itemstack == null) return false;
        if (sourceSlot.Itemstack.Collectible.Attributes?["moldrackable"].AsBool(false) != true) return false;

        // Searches only the six-slot rack that holds the clicked slot, starting at the clicked
        // position and wrapping: position 4 tries 4, 5, 0, 1, 2, 3.
        int rackIndex = BlockClaymakersBench.GetMoldRackIndexForSlot(slotIndex);
        int preferredSlot = BlockClaymakersBench.GetMoldSlotIndexInRack(slotIndex);
        for (int offset = 0; offset < 6; offset++)
        {
            int rackSlot = (preferredSlot + offset) % 6;
            int globalSlot = BlockClaymakersBench.GetMoldSlotGlobalIndex(rackIndex, rackSlot);
            if (!inventory[globalSlot].Empty) continue;

            int moved = sourceSlot.TryPutInto(Api.World, inventory[globalSlot], MoldSlotCapacity);
            // A failed move into the first empty slot ends the search instead of trying the next
            // one.
            if (moved <= 0) return false;

            sourceSlot.MarkDirty();
            inventory[globalSlot].MarkDirty();
            MarkVisualDirty();
            return true;
        }

        return false;
    }

    private bool TryTakeMold(IPlayer byPlayer, int slotIndex)
    {
        if (Api == null || inventory == null) return false;
        if (!BlockClaymakersBench.IsMoldSlot(slotIndex)) return false;

        ItemSlot sourceSlot = inventory[slotIndex];
        if (sourceSlot.Empty) return false;

        // Takes exactly one from the clicked slot; unlike placing, no other slot in the rack is
        // searched.
        ItemStack taken = sourceSlot.TakeOut(1);
        if (taken == null || taken.StackSize <= 0) return false;

        if (!byPlayer.InventoryManager.TryGiveItemstack(taken, false))
            Api.World.SpawnItemEntity(taken, Pos.ToVec3d().Add(1.0, 0.5, 0.5));

        sourceSlot.MarkDirty();
        MarkVisualDirty();
        return true;
    }

    private void AddContainerFillMeshes(ICoreClientAPI capi, MeshData targetMesh)
    {
        // Only clay slots get fill cubes; a null mesh from an empty slot or a missing shape is
        // skipped.
        for (int slotIndex = 0; slotIndex < 3; slotIndex++)
        {
            MeshData fillMesh = GenClayFillMesh(capi, slotIndex);
            if (fillMesh != null) targetMesh.AddMeshData(fillMesh);
        }
    }

    private MeshData GenClayFillMesh(ICoreClientAPI capi, int slotIndex)
    {
        if (inventory == null) return null;

        ItemStack stack = inventory[slotIndex].Itemstack;
        if (stack == null || stack.StackSize <= 0) return null;

        // Tries the shape under the block's asset domain, then the legacy path; with neither
        // present no fill is drawn.
        Shape fillShape = Shape.TryGet(capi, ModAssetDomain.GetAssetLocation(Block, "shapes/util/powderjars/powderfillcube.json"))
            ?? Shape.TryGet(capi, ModAssetDomain.GetLegacyAssetLocation("shapes/util/powderfillcube.json"));
        if (fillShape == null) return null;

        // Fill ratio is stack size over 512, clamped to 0–1 and raised to at least 0.08: 256 clay
        // gives 0.5, 10 clay gives 0.08.
        float fillRatio = GameMath.Clamp(stack.StackSize / (float)ClaySlotCapacity, 0f, 1f);
        fillRatio = System.Math.Max(fillRatio, MinVisibleFillRatio);

        Shape shapeCopy = fillShape.Clone();
        // The cube is built at full height; the stack-dependent height comes from the Y scale
        // below.
        FillShapeLoader.ApplyFillHeight(shapeCopy, 1f, false);
        ITexPositionSource textureSource = GetClayFillTextureSource(capi, stack);
        capi.Tesselator.TesselateShape("claymakersbench-fill", shapeCopy, out MeshData mesh, textureSource, null, 0, 0, 0);

        RenderFillBoundsPose boundsPose = RenderFillBoundsDebugState.GetPose(CreateRenderBoundsTarget(Block, Pos), slotIndex);
        Cuboidf box = boundsPose.Box;
        float width = System.Math.Max(0.001f, box.X2 - box.X1);
        float depth = System.Math.Max(0.001f, box.Z2 - box.Z1);
        // Only height follows the fill ratio: a box 0.25 tall at ratio 0.5 gives a 0.125 cube. The
        // 0.001 floors keep the scale factors finite and nonzero.
        float height = System.Math.Max(0.001f, (box.Y2 - box.Y1) * fillRatio);

        DisplayMeshBounds fillBounds = DisplayMeshLayout.Measure(mesh);
        // The cube's bottom centre is anchored at the centre of the box floor, and each axis is
        // scaled by target size over the measured mesh size.
        Matrixf matrix = BuildAnchoredNonUniformSurfaceMatrix(
            fillBounds,
            BlockBoxUtil.GetFacingYRotationDeg(Block),
            (box.X1 + box.X2) * 0.5f,
            box.Y1,
            (box.Z1 + box.Z2) * 0.5f,
            0f,
            0f,
            0f,
            boundsPose.SurfacePitchDeg,
            boundsPose.RotY,
            boundsPose.RotX,
            boundsPose.RotZ,
            width / System.Math.Max(fillBounds.Width, 0.001f),
            height / System.Math.Max(fillBounds.Height, 0.001f),
            depth / System.Math.Max(fillBounds.Depth, 0.001f));
        mesh.MatrixTransform(matrix.Values);
        return mesh;
    }

    /// <summary>
    /// Stretches the mold's display mesh to fill its slot box on every axis independently, bottom
    /// centre on the box floor; the matrix is handed to the mesher rather than baked into the copy.
    /// </summary>
    private void AddMoldMesh(ITerrainMeshPool mesher, ItemSlot slot, int slotIndex)
    {
        MeshData mesh = getOrCreateMesh(slot, slotIndex);
        if (mesh == null) return;

        MeshData transformedMesh = mesh.Clone();
        RenderFillBoundsPose boundsPose = RenderFillBoundsDebugState.GetPose(CreateRenderBoundsTarget(Block, Pos), slotIndex);
        Cuboidf box = boundsPose.Box;
        float width = System.Math.Max(0.001f, box.X2 - box.X1);
        float height = System.Math.Max(0.001f, box.Y2 - box.Y1);
        float depth = System.Math.Max(0.001f, box.Z2 - box.Z1);

        DisplayMeshBounds bounds = DisplayMeshLayout.Measure(transformedMesh);
        Matrixf matrix = BuildAnchoredNonUniformSurfaceMatrix(
            bounds,
            BlockBoxUtil.GetFacingYRotationDeg(Block),
            (box.X1 + box.X2) * 0.5f,
            box.Y1,
            (box.Z1 + box.Z2) * 0.5f,
            0f,
            0f,
            0f,
            boundsPose.SurfacePitchDeg,
            boundsPose.RotY,
            boundsPose.RotX,
            boundsPose.RotZ,
            width / System.Math.Max(bounds.Width, 0.001f),
            height / System.Math.Max(bounds.Height, 0.001f),
            depth / System.Math.Max(bounds.Depth, 0.001f));
        mesher.AddMeshData(transformedMesh, matrix.Values);
    }

    private static Matrixf BuildAnchoredNonUniformSurfaceMatrix(
        DisplayMeshBounds alignmentBounds,
        float facingRotationDeg,
        float anchorX,
        float anchorY,
        float anchorZ,
        float offsetX,
        float offsetY,
        float offsetZ,
        float surfacePitchDeg,
        float yawDeg,
        float pitchDeg,
        float rollDeg,
        float scaleX,
        float scaleY,
        float scaleZ)
    {
        // Read right to left: move the mesh so its bottom centre is at the origin, scale, roll,
        // pitch, yaw, apply the surface pitch, move to the anchor measured from the block centre,
        // then turn about (0.5, 0, 0.5) by the facing angle. An anchor at x = z = 0.5 thus stays
        // on the block's centre axis for every facing.
        return new Matrixf()
            .Translate(0.5f, 0f, 0.5f)
            .RotateYDeg(facingRotationDeg)
            .Translate(anchorX - 0.5f + offsetX, anchorY + offsetY, anchorZ - 0.5f + offsetZ)
            .RotateXDeg(surfacePitchDeg)
            .RotateYDeg(yawDeg)
            .RotateXDeg(pitchDeg)
            .RotateZDeg(rollDeg)
            .Scale(scaleX, scaleY, scaleZ)
            .Translate(-alignmentBounds.CenterX, -alignmentBounds.MinY, -alignmentBounds.CenterZ);
    }

    private ITexPositionSource GetClayFillTextureSource(ICoreClientAPI capi, ItemStack stack)
    {
        // Picks the vanilla soil texture from the clay code path; any other path, clay-blue
        // included, uses blue clay.
        AssetLocation textureLocation = stack.Collectible.Code.Path switch
        {
            "clay-red" => new AssetLocation("game:block/soil/redclay"),
            "clay-fire" => new AssetLocation("game:block/soil/fireclay"),
            _ => new AssetLocation("game:block/soil/blueclay")
        };

        // Falls back to the atlas's unknown-texture position when the texture is not in the block
        // atlas.
        TextureAtlasPosition texturePos = capi.BlockTextureAtlas[textureLocation] ?? capi.BlockTextureAtlas.UnknownTexturePosition;
        return new FixedTextureSource(capi.BlockTextureAtlas.Size, texturePos);
    }

    private void AddFlintMeshes(ITerrainMeshPool mesher)
    {
        if (inventory == null) return;

        ItemSlot slot = inventory[3];
        ItemStack stack = slot.Itemstack;
        if (slot.Empty || stack == null || stack.StackSize <= 0) return;

        // The flint mesh gets its ground-storage or ground transform first and is measured once;
        // every piece reuses this mesh and these bounds.
        MeshData baseMesh = getOrCreateMesh(slot, 3).Clone();
        ModelTransform scatterTransform = DisplayMeshLayout.GetGroundStorageOrGroundTransform(stack);
        DisplayMeshLayout.ApplyModelTransform(baseMesh, scatterTransform);
        DisplayMeshBounds bounds = DisplayMeshLayout.Measure(baseMesh);

        RenderFillBoundsPose boundsPose = RenderFillBoundsDebugState.GetPose(CreateRenderBoundsTarget(Block, Pos), 3);
        FillMeshDebugPose fillMeshPose = GetFlintFillDebugPose();
        Cuboidf box = boundsPose.Box;
        float width = System.Math.Max(0.001f, box.X2 - box.X1);
        float depth = System.Math.Max(0.001f, box.Z2 - box.Z1);
        float height = System.Math.Max(0.001f, box.Y2 - box.Y1);
        float centerX = (box.X1 + box.X2) * 0.5f;
        float surfaceY = box.Y1;
        float centerZ = (box.Z1 + box.Z2) * 0.5f;
        // One uniform scale fits a piece into 22% of the box width, 65% of its height and 34% of
        // its depth, then the shared pose scale multiplies it.
        float surfaceScale = DisplayMeshLayout.UniformScaleToFit(bounds, width * 0.22f, height * 0.65f, depth * 0.34f) * fillMeshPose.Scale;

        int visibleCount = GetVisibleFlintPieceCount(stack.StackSize);
        int pieceIndex = 0;
        foreach (Vec3f offset in GetFlintPieceOffsets(visibleCount, width, depth))
        {
            FillMeshDebugPose pieceMeshPose = GetFlintPieceDebugPose(pieceIndex);
            // Fixed per-index jitter keeps pieces looking scattered yet identical across rebuilds:
            // yaw spans -20..20 and the value added to roll -12..12, so piece 1 gets 37 − 20 = 17
            // and 23 − 12 = 11.
            float jitterYawDeg = ((pieceIndex * 37) % 41) - 20f;
            float jitterPitchDeg = ((pieceIndex * 23) % 25) - 12f;
            // Each group of eight pieces, one grid row, sits a step higher, the step being 12% of
            // box height capped at 0.012: in a 0.25-tall box pieces 8–15 rise 0.012 and 16–23 rise
            // 0.024.
            float layerLift = (pieceIndex / 8) * System.Math.Min(height * 0.12f, 0.012f);
            DisplayMeshLayout.AddAnchoredMeshOnSurface(
                mesher,
                baseMesh,
                bounds,
                BlockBoxUtil.GetFacingYRotationDeg(Block),
                centerX,
                surfaceY,
                centerZ,
                offset.X + fillMeshPose.OffsetX + pieceMeshPose.OffsetX,
                offset.Y + fillMeshPose.OffsetY + pieceMeshPose.OffsetY + layerLift,
                offset.Z + fillMeshPose.OffsetZ + pieceMeshPose.OffsetZ,
                boundsPose.SurfacePitchDeg,
                boundsPose.RotY + fillMeshPose.RotY + pieceMeshPose.RotY + jitterYawDeg,
                boundsPose.RotX + fillMeshPose.RotX + pieceMeshPose.RotX,
                boundsPose.RotZ + fillMeshPose.RotZ + pieceMeshPose.RotZ + jitterPitchDeg,
                surfaceScale * pieceMeshPose.Scale);
            pieceIndex++;
        }
    }

    private void EnsureInventory()
    {
        // Recreates the inventory through the helper when needed, using the same factory as the
        // constructor.
        InventoryLifecycleHelper.Ensure(ref inventory, CreateInventory);
    }

    private void MarkVisualDirty()
    {
        // Flags the cached block mesh for rebuild before MarkDirty(true) asks for the block to be
        // redrawn.
        meshesDirty = true;
        MarkDirty(true);
    }

    private static InventoryGeneric CreateInventory()
    {
        // Slot type, and with it capacity, follows the index: 0–2 clay, 3 flint, 4–15 mold.
        return new InventoryGeneric(16, "claymakersbench-0", null, (slotId, inv) =>
        {
            ItemSlot slot = slotId switch
            {
                < 3 => new ItemSlotClay(inv),
                3 => new ItemSlotFlint(inv),
                _ => new ItemSlotMold(inv)
            };
            return slot;
        });
    }

    private static int GetVisibleFlintPieceCount(int stackSize)
    {
        if (stackSize <= 0) return 0;

        // One piece per four flint, rounded up and kept in 1..32: 1 flint gives 1, 5 flint
        // ceil(1.25) = 2, 128 gives 32.
        float ratio = GameMath.Clamp(stackSize / 128f, 0f, 1f);
        return GameMath.Clamp((int)System.Math.Ceiling(ratio * MaxVisibleFlintPieces), 1, MaxVisibleFlintPieces);
    }

    private static IEnumerable<Vec3f> GetFlintPieceOffsets(int visibleCount, float width, float depth)
    {
        if (visibleCount <= 0) yield break;

        // Pieces fill a centred grid of 8 columns by 4 rows across the box, row by row; the row
        // index wraps after 32 pieces.
        float xSpacing = width / 8f;
        float zSpacing = depth / 4f;
        float xStart = -width * 0.5f + xSpacing * 0.5f;
        float zStart = -depth * 0.5f + zSpacing * 0.5f;

        for (int i = 0; i < visibleCount; i++)
        {
            int col = i % 8;
            int row = (i / 8) % 4;
            // Small fixed jitter of at most ±0.0075 per axis: piece 2 gives (34 mod 7) − 3 = 3, so
            // +0.0075 on X.
            float jitterX = (((i * 17) % 7) - 3) * 0.0025f;
            float jitterZ = (((i * 29) % 7) - 3) * 0.0025f;
            yield return new Vec3f(
                xStart + col * xSpacing + jitterX,
                0f,
                zStart + row * zSpacing + jitterZ);
        }
    }

    /// <summary>
    /// Returns a copy, so edits take effect only through SetFlintFillDebugPose.
    /// </summary>
    internal static FillMeshDebugPose GetFlintFillDebugPose() => flintFillDebugPose.Clone();

    internal static void SetFlintFillDebugPose(FillMeshDebugPose pose)
    {
        // Stores a normalized copy, leaving the caller's object unlinked from the shared pose.
        FillMeshDebugPose normalized = pose.Clone();
        normalized.Normalize();
        flintFillDebugPose = normalized;
    }

    internal static void ResetFlintFillDebugPose() => flintFillDebugPose = CreateDefaultFlintFillPose();

    /// <summary>
    /// Formats one field per line with up to six decimals, each ending in f like a float literal.
    /// </summary>
    internal static string ExportFlintFillDebugPose()
    {
        FillMeshDebugPose pose = GetFlintFillDebugPose();
        return $"Claymakers bench flint fill transform\n" +
               $"offsetX: {pose.OffsetX:0.######}f\n" +
               $"offsetY: {pose.OffsetY:0.######}f\n" +
               $"offsetZ: {pose.OffsetZ:0.######}f\n" +
               $"rotX: {pose.RotX:0.######}f\n" +
               $"rotY: {pose.RotY:0.######}f\n" +
               $"rotZ: {pose.RotZ:0.######}f\n" +
               $"scale: {pose.Scale:0.######}f";
    }

    private static FillMeshDebugPose CreateDefaultFlintFillPose()
    {
        return new FillMeshDebugPose
        {
            OffsetX = 0f,
            OffsetY = 0.066f,
            OffsetZ = -0.026f,
            RotX = -1f,
            RotY = 82f,
            RotZ = 88f,
            Scale = 1.72f
        };
    }

    internal static int GetFlintDebugPieceCount() => MaxVisibleFlintPieces;

    internal static FillMeshDebugPose GetFlintPieceDebugPose(int pieceIndex)
    {
        // Out-of-range indices fold to 0 or 31, so index 40 reads piece 31's override.
        pieceIndex = ClampFlintPieceIndex(pieceIndex);
        return FlintPieceDebugOverrides.TryGetValue(pieceIndex, out FillMeshDebugPose pose)
            ? pose.Clone()
            : new FillMeshDebugPose();
    }

    internal static void SetFlintPieceDebugPose(int pieceIndex, FillMeshDebugPose pose)
    {
        pieceIndex = ClampFlintPieceIndex(pieceIndex);
        FillMeshDebugPose normalized = pose.Clone();
        normalized.Normalize();
        // Replaces any earlier override for the same piece.
        FlintPieceDebugOverrides[pieceIndex] = normalized;
    }

    internal static void ResetFlintPieceDebugPose(int pieceIndex)
    {
        FlintPieceDebugOverrides.Remove(ClampFlintPieceIndex(pieceIndex));
    }

    internal static void ResetAllFlintPieceDebugPoses() => FlintPieceDebugOverrides.Clear();

    internal static string ExportFlintPieceDebugPose(int pieceIndex)
    {
        pieceIndex = ClampFlintPieceIndex(pieceIndex);
        FillMeshDebugPose pose = GetFlintPieceDebugPose(pieceIndex);
        return $"Claymakers bench flint piece transform\n" +
               $"pieceIndex: {pieceIndex}\n" +
               $"offsetX: {pose.OffsetX:0.######}f\n" +
               $"offsetY: {pose.OffsetY:0.######}f\n" +
               $"offsetZ: {pose.OffsetZ:0.######}f\n" +
               $"rotX: {pose.RotX:0.######}f\n" +
               $"rotY: {pose.RotY:0.######}f\n" +
               $"rotZ: {pose.RotZ:0.######}f\n" +
               $"scale: {pose.Scale:0.######}f";
    }

    internal static string ExportAllFlintPieceDebugPoses()
    {
        StringBuilder builder = new();
        // Exports all 32 pieces whether overridden or not, separated by a blank line.
        for (int i = 0; i < MaxVisibleFlintPieces; i++)
        {
            if (i > 0) builder.AppendLine().AppendLine();
            builder.Append(ExportFlintPieceDebugPose(i));
        }

        return builder.ToString();
    }

    private static int ClampFlintPieceIndex(int pieceIndex)
    {
        return GameMath.Clamp(pieceIndex, 0, MaxVisibleFlintPieces - 1);
    }

    /// <summary>
    /// Slot capacity is fixed by slot type and matches the constants above.
    /// </summary>
    private sealed class ItemSlotClay : ItemSlot
    {
        public override int MaxSlotStackSize => ClaySlotCapacity;
        public ItemSlotClay(InventoryBase inventory) : base(inventory) { }
    }

    private sealed class ItemSlotFlint : ItemSlot
    {
        public override int MaxSlotStackSize => FlintSlotCapacity;
        public ItemSlotFlint(InventoryBase inventory) : base(inventory) { }
    }

    private sealed class ItemSlotMold : ItemSlot
    {
        public override int MaxSlotStackSize => MoldSlotCapacity;
        public ItemSlotMold(InventoryBase inventory) : base(inventory) { }
    }

}
