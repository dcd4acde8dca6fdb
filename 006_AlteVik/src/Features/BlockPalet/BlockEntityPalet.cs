/*
 * Stores one kind of full, solid block on a two-by-two pallet and draws scaled copies of it on
 * top. TryPut and TryTake move blocks in and out of the single slot, capped by the server config.
 * Each change sets meshesDirty and asks the client to redraw. OnTesselation then adds the pallet's
 * own mesh plus one copy of the stored block for each started group of BlocksPerVisibleStep
 * blocks. The copies go at placements read once from a shape asset, or from a built-in table, and
 * are cached for all pallets. GetContentCollisionBox uses the same placement count so collision
 * height follows the visible pile.
 */
using System;
using System.Linq;
using System.Text;
using AlteVik.Core;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.BlockPalet;

public sealed class BlockEntityPalet : BlockEntityDisplay
{
    private const int InventorySlotCount = 1;
    private static readonly AssetLocation StackShapeLocation = new("altevik:util/itemspecific/blockpaletstack");
    /// <summary>
    /// Built-in placements in block units over the two-by-two footprint: nine on the bottom layer,
    /// four on a second layer and one on top, used when the shape asset gives no usable elements.
    /// </summary>
    private static readonly VisiblePlacement[] FallbackPlacements =
    {
        new(order: 1, minX: 0.0625f, minY: 0.125f, minZ: 0.0625f, maxX: 0.5625f, maxY: 0.625f, maxZ: 0.5625f),
        new(order: 2, minX: 0.75f, minY: 0.125f, minZ: 0.0625f, maxX: 1.25f, maxY: 0.625f, maxZ: 0.5625f),
        new(order: 3, minX: 1.4375f, minY: 0.125f, minZ: 0.0625f, maxX: 1.9375f, maxY: 0.625f, maxZ: 0.5625f),
        new(order: 4, minX: 0.0625f, minY: 0.125f, minZ: 0.75f, maxX: 0.5625f, maxY: 0.625f, maxZ: 1.25f),
        new(order: 5, minX: 0.75f, minY: 0.125f, minZ: 0.75f, maxX: 1.25f, maxY: 0.625f, maxZ: 1.25f),
        new(order: 6, minX: 1.4375f, minY: 0.125f, minZ: 0.75f, maxX: 1.9375f, maxY: 0.625f, maxZ: 1.25f),
        new(order: 7, minX: 0.0625f, minY: 0.125f, minZ: 1.4375f, maxX: 0.5625f, maxY: 0.625f, maxZ: 1.9375f),
        new(order: 8, minX: 0.75f, minY: 0.125f, minZ: 1.4375f, maxX: 1.25f, maxY: 0.625f, maxZ: 1.9375f),
        new(order: 9, minX: 1.4375f, minY: 0.125f, minZ: 1.4375f, maxX: 1.9375f, maxY: 0.625f, maxZ: 1.9375f),
        new(order: 10, minX: 1.0625f, minY: 0.625f, minZ: 0.4375f, maxX: 1.5625f, maxY: 1.125f, maxZ: 0.9375f),
        new(order: 11, minX: 1.0625f, minY: 0.625f, minZ: 1.125f, maxX: 1.5625f, maxY: 1.125f, maxZ: 1.625f),
        new(order: 12, minX: 0.375f, minY: 0.625f, minZ: 0.4375f, maxX: 0.875f, maxY: 1.125f, maxZ: 0.9375f),
        new(order: 13, minX: 0.375f, minY: 0.625f, minZ: 1.125f, maxX: 0.875f, maxY: 1.125f, maxZ: 1.625f),
        new(order: 14, minX: 0.75f, minY: 1.125f, minZ: 0.8125f, maxX: 1.25f, maxY: 1.625f, maxZ: 1.3125f)
    };

    /// <summary>
    /// Shared by every pallet and filled on the first GetVisiblePlacements call; it is never reset,
    /// so the first result, even the built-in table, lasts for the process.
    /// </summary>
    private static VisiblePlacement[]? cachedPlacements;
    private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");
    private InventoryGeneric? inventory;
    private MeshData? baseMesh;
    /// <summary>
    /// Starts true so the first tesselation builds the pallet mesh; cleared only in OnTesselation
    /// after a rebuild.
    /// </summary>
    private bool meshesDirty = true;

    public BlockEntityPalet()
    {
        inventory = CreateInventory();
    }

    public override InventoryBase? Inventory => inventory;
    public override string InventoryClassName => "blockpalet";
    public override string AttributeTransformCode => string.Empty;
    /// <summary>
    /// The slot's whole pile counts as one displayed item, because the pile's copies are drawn by
    /// AddVisibleStackMeshes rather than by the base display.
    /// </summary>
    public override int DisplayedItems => inventory == null || inventory.Empty ? 0 : 1;

    public override void Initialize(ICoreAPI api)
    {
        // Makes sure the inventory exists and its slot cap follows the config before the base
        // class sets up.
        EnsureInventory();
        base.Initialize(api);
        meshesDirty = true;
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        EnsureInventory();
        base.FromTreeAttributes(tree, worldForResolving);
        // Lets the variant mesh cache read its own state from the same tree that held the
        // inventory.
        blockVariantMesh.UpdateFromTreeAttributes(tree);
        meshesDirty = true;
        RedrawAfterReceivingTreeAttributes(worldForResolving);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        blockVariantMesh.EnsureTreeAttributes(tree);
    }

    public override void OnBlockBroken(IPlayer? byPlayer = null)
    {
        if (inventory != null && Api?.Side == EnumAppSide.Server)
        {
            // Only the server spawns drops, half a block in and a quarter up from the origin
            // corner.
            DropContents(Pos.ToVec3d().Add(0.5, 0.25, 0.5));
        }

        base.OnBlockBroken(byPlayer);
    }

    public override void DropContents(Vec3d atPos)
    {
        if (inventory == null || Api == null)
        {
            return;
        }

        ItemSlot slot = inventory[0];
        if (slot.Empty || slot.Itemstack == null)
        {
            return;
        }

        // A missing collectible falls back to 64, and Math.Max keeps each chunk at least 1 so
        // TakeOut always asks for something.
        int maxStackSize = Math.Max(1, slot.Itemstack.Collectible?.MaxStackSize ?? 64);
        // Splits the pile into normal-size stacks, for example 150 blocks with a max of 64 drop as
        // 64, 64 and 22. The break stops the loop if TakeOut returns nothing.
        while (!slot.Empty && slot.Itemstack != null)
        {
            ItemStack? stack = slot.TakeOut(Math.Min(slot.StackSize, maxStackSize));
            if (stack == null || stack.StackSize <= 0)
            {
                break;
            }

            Api.World.SpawnItemEntity(stack, atPos);
        }
    }

    public bool CanAccept(ItemStack? stack)
    {
        if (stack == null || Api == null)
        {
            return false;
        }

        if (!IsAcceptedContent(stack))
        {
            return false;
        }

        // IsAcceptedContent has already passed and Api is set; the inventory itself is assumed to
        // exist here.
        ItemSlot slot = inventory![0];
        // A non-empty slot only takes more of the same stack, compared while skipping the
        // attributes in GlobalConstants.IgnoredStackAttributes.
        if (!slot.Empty && slot.Itemstack != null && !slot.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes))
        {
            return false;
        }

        return slot.StackSize < GetMaxStoredBlocks();
    }

    public bool TryPut(ItemSlot sourceSlot, int quantity)
    {
        if (Api == null || inventory == null)
        {
            return false;
        }

        if (sourceSlot.Empty || sourceSlot.Itemstack == null || quantity <= 0 || !CanAccept(sourceSlot.Itemstack))
        {
            return false;
        }

        ItemSlot target = inventory[0];
        int maxStored = GetMaxStoredBlocks();
        // Applies the current config cap on every put, so a changed limit also holds for slots
        // that were created earlier.
        target.MaxSlotStackSize = maxStored;
        // Moves the smallest of the request, what the source holds and the free room, for example
        // a request of 64, a source of 40 and 680 of 700 stored gives 20.
        int moved = Math.Min(Math.Min(quantity, sourceSlot.StackSize), maxStored - target.StackSize);
        if (moved <= 0)
        {
            return false;
        }

        int transferred = StorageTransferUtil.MoveIntoSlot(sourceSlot, target, moved);
        if (transferred <= 0)
        {
            return false;
        }

        PlayStoredBlockSound(target.Itemstack);
        sourceSlot.MarkDirty();
        target.MarkDirty();
        MarkVisualDirty();
        return true;
    }

    public bool TryTake(IPlayer? byPlayer, int quantity)
    {
        if (Api == null || inventory == null)
        {
            return false;
        }

        ItemSlot slot = inventory[0];
        if (slot.Empty || slot.Itemstack == null)
        {
            return false;
        }

        // The callback keeps only the first stack it receives, so the sound matches that block;
        // null falls back to the default build sound.
        ItemStack? soundedStack = null;
        int maxStackSize = Math.Max(1, slot.Itemstack.Collectible?.MaxStackSize ?? 64);
        if (!StorageTransferUtil.TryTakeFromSlot(
            Api,
            Pos,
            byPlayer,
            slot,
            quantity,
            new Vec3d(0.5, 0.25, 0.5),
            maxStackSize,
            stack =>
            {
                soundedStack ??= stack;
            }))
        {
            return false;
        }

        PlayStoredBlockSound(soundedStack);
        MarkVisualDirty();
        return true;
    }

    public int GetTakeStackSize()
    {
        if (inventory == null)
        {
            return 1;
        }

        ItemSlot slot = inventory[0];
        if (slot.Empty || slot.Itemstack == null)
        {
            return 1;
        }

        // The take amount is the stored count capped at one normal stack and never below 1, for
        // example 30 stored gives 30 and 300 stone gives its max stack size.
        return Math.Max(1, Math.Min(slot.StackSize, slot.Itemstack.Collectible?.MaxStackSize ?? 64));
    }

    private void PlayStoredBlockSound(ItemStack? stack)
    {
        // Sounds play only from the server side.
        if (Api == null || Api.Side != EnumAppSide.Server)
        {
            return;
        }

        SoundAttributes sound = stack?.Block?.Sounds?.Place ?? GlobalConstants.DefaultBuildSound;
        Api.World.PlaySoundAt(sound, Pos, -0.25, null, 1f);
    }

    public bool HasStoredContents()
    {
        return inventory != null && !inventory[0].Empty && inventory[0].Itemstack != null;
    }

    public Cuboidf GetContentCollisionBox()
    {
        if (!HasStoredContents() || Api == null)
        {
            // With no stored blocks or no Api, the box spans almost the full two-block footprint
            // and height.
            return new Cuboidf(0.0625f, 0.125f, 0.0625f, 1.9375f, 1.875f, 1.9375f);
        }

        VisiblePlacement[] placements = GetVisiblePlacements(Api);
        // One visible copy per started group of 50 blocks, clamped to 1 through the placement
        // count and MaxVisibleBlocks. With the built-in table, 120 blocks give 3 copies, 500 give
        // 10 and 700 give 14.
        int visibleStacks = Math.Clamp((int)Math.Ceiling(inventory![0].StackSize / (float)BlockPalet.BlocksPerVisibleStep), 1, Math.Min(BlockPalet.MaxVisibleBlocks, placements.Length));
        float maxY = 0.125f;
        for (int i = 0; i < visibleStacks; i++)
        {
            // The top is the highest placement in use, so with the built-in table 3 copies reach
            // 0.625, 10 reach 1.125 and 14 reach 1.625.
            maxY = Math.Max(maxY, placements[i].MaxY);
        }

        // Never lower than 0.25.
        return new Cuboidf(0.0625f, 0.125f, 0.0625f, 1.9375f, Math.Max(0.25f, maxY), 1.9375f);
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        if (inventory == null || inventory[0].Empty || inventory[0].Itemstack == null)
        {
            sb.AppendLine(Lang.Get("Empty"));
            return;
        }

        ItemStack stored = inventory[0].Itemstack;
        sb.AppendLine($"{inventory[0].StackSize}x {stored.GetName()}");
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
    {
        // Only the client builds meshes; every path returns true.
        if (Api?.Side != EnumAppSide.Client || Api is not ICoreClientAPI capi || Block == null || inventory == null)
        {
            return true;
        }

        inventory.ResolveBlocksOrItems();
        // The pallet mesh is rebuilt only after a change and is reused otherwise.
        if (meshesDirty || baseMesh == null)
        {
            baseMesh = blockVariantMesh.GetOrCreateBlockMesh(capi, Block, Pos, meshesDirty);
            meshesDirty = false;
        }

        if (baseMesh != null)
        {
            mesher.AddMeshData(baseMesh);
        }

        // If the stored block's mesh fails, a warning is logged and the pallet is still drawn
        // without its contents.
        try
        {
            AddVisibleStackMeshes(mesher);
        }
        catch (Exception ex)
        {
            string stackCode = inventory[0].Itemstack?.Collectible?.Code?.ToString() ?? "(empty)";
            Api.World.Logger.Warning("Block pallet mesh skipped for stack {0}: {1}", stackCode, ex.Message);
        }

        return true;
    }

    protected override float[][] genTransformationMatrices()
    {
        // No per-slot transforms are produced; AddVisibleStackMeshes places each copy with its own
        // matrix instead.
        return Array.Empty<float[]>();
    }

    /// <summary>
    /// Accepts only plain full cubes: block-class stacks that are not liquids, have no block
    /// entity, have no partial selection, are solid on all sides, and have collision and selection
    /// boxes spanning the unit cube. BlockPalet also uses this to pick help previews.
    /// </summary>
    public static bool IsAcceptedContent(ItemStack? stack)
    {
        if (stack?.Block == null || stack.Class != EnumItemClass.Block)
        {
            return false;
        }

        Block block = stack.Block;
        if (block.ForFluidsLayer || !string.IsNullOrEmpty(block.LiquidCode))
        {
            return false;
        }

        if (block.EntityClass != null)
        {
            return false;
        }

        if (block.PartialSelection)
        {
            return false;
        }

        if (!block.SideSolid.All)
        {
            return false;
        }

        return HasFullBlockBounds(block.CollisionBoxes) && HasFullBlockBounds(block.SelectionBoxes);
    }

    protected override MeshData getOrCreateMesh(ItemSlot slot, int index)
    {
        // Looks in the display mesh cache first and stores any new mesh under the slot's key.
        MeshData? mesh = getMesh(slot);
        if (mesh != null)
        {
            return mesh;
        }

        ItemStack? itemstack = slot.Itemstack;
        if (itemstack?.Collectible == null)
        {
            return base.getOrCreateMesh(slot, index);
        }

        if (itemstack.Class == EnumItemClass.Block)
        {
            // Block stacks use a clone of the default block mesh, so the cached copy is separate
            // from the tesselator's.
            mesh = capi.TesselatorManager.GetDefaultBlockMesh(itemstack.Block).Clone();
        }
        else
        {
            mesh = getDefaultMesh(itemstack);
        }

        MeshCache[getMeshCacheKey(slot)] = mesh;
        return mesh;
    }

    private void AddVisibleStackMeshes(ITerrainMeshPool mesher)
    {
        if (inventory == null)
        {
            return;
        }

        ItemSlot slot = inventory[0];
        ItemStack? stack = slot.Itemstack;
        if (slot.Empty || stack == null)
        {
            return;
        }

        MeshData baseMesh = getOrCreateMesh(slot, 0);
        DisplayMeshBounds sourceBounds = DisplayMeshLayout.Measure(baseMesh);
        VisiblePlacement[] visiblePlacements = GetVisiblePlacements(Api!);
        // Same count as GetContentCollisionBox, so the drawn pile and the collision height agree.
        int visibleStacks = Math.Clamp((int)Math.Ceiling(slot.StackSize / (float)BlockPalet.BlocksPerVisibleStep), 1, Math.Min(BlockPalet.MaxVisibleBlocks, visiblePlacements.Length));
        float rotationDeg = BlockBoxUtil.GetFacingYRotationDeg(Block);

        for (int i = 0; i < visibleStacks; i++)
        {
            VisiblePlacement placement = visiblePlacements[i];
            // Scales are guarded against zero-size source meshes.
            float widthScale = placement.Width / Math.Max(sourceBounds.Width, 0.001f);
            float heightScale = placement.Height / Math.Max(sourceBounds.Height, 0.001f);
            float depthScale = placement.Depth / Math.Max(sourceBounds.Depth, 0.001f);
            // The smallest ratio fits the mesh inside the placement without stretching, for
            // example a 1×1×1 cube in a half-block placement gets 0.5.
            float uniformScale = Math.Min(widthScale, Math.Min(heightScale, depthScale));

            // Reading bottom to top, this moves the mesh so its bottom centre is at the origin,
            // scales it, moves it to the placement centre relative to the pallet centre at (1, 1),
            // rotates it by the block's facing, and moves it back. With the built-in table,
            // placement 1 sits at (−0.6875, 0.125, −0.6875) from the centre before rotation.
            Matrixf placementMatrix = new Matrixf()
                .Translate(1f, 0f, 1f)
                .RotateYDeg(rotationDeg)
                .Translate(placement.CenterX - 1f, placement.MinY, placement.CenterZ - 1f)
                .Scale(uniformScale, uniformScale, uniformScale)
                .Translate(-sourceBounds.CenterX, -sourceBounds.MinY, -sourceBounds.CenterZ);

            mesher.AddMeshData(baseMesh, placementMatrix.Values);
        }
    }

    private static bool HasFullBlockBounds(Cuboidf[]? boxes)
    {
        // Blocks without boxes count as full.
        if (!TryGetOverallBounds(boxes, out Cuboidf bounds))
        {
            return true;
        }

        // Allows float error: the union of all boxes must reach 0 and 1 on every axis.
        const float tolerance = 0.001f;
        return Math.Abs(bounds.X1) <= tolerance
            && Math.Abs(bounds.Y1) <= tolerance
            && Math.Abs(bounds.Z1) <= tolerance
            && Math.Abs(bounds.X2 - 1f) <= tolerance
            && Math.Abs(bounds.Y2 - 1f) <= tolerance
            && Math.Abs(bounds.Z2 - 1f) <= tolerance;
    }

    private static bool TryGetOverallBounds(Cuboidf[]? boxes, out Cuboidf bounds)
    {
        // The out value is only meaningful when the method returns true.
        bounds = null!;
        if (boxes == null || boxes.Length == 0)
        {
            return false;
        }

        float minX = float.MaxValue;
        float minY = float.MaxValue;
        float minZ = float.MaxValue;
        float maxX = float.MinValue;
        float maxY = float.MinValue;
        float maxZ = float.MinValue;

        // Builds the union of all boxes, the smallest cuboid that holds every one of them.
        foreach (Cuboidf box in boxes)
        {
            minX = Math.Min(minX, box.X1);
            minY = Math.Min(minY, box.Y1);
            minZ = Math.Min(minZ, box.Z1);
            maxX = Math.Max(maxX, box.X2);
            maxY = Math.Max(maxY, box.Y2);
            maxZ = Math.Max(maxZ, box.Z2);
        }

        bounds = new Cuboidf(minX, minY, minZ, maxX, maxY, maxZ);
        return true;
    }

    private static VisiblePlacement[] GetVisiblePlacements(ICoreAPI api)
    {
        if (cachedPlacements != null)
        {
            return cachedPlacements;
        }

        Shape? shape = Shape.TryGet(api, StackShapeLocation);
        // A missing or empty shape caches the built-in table, so the asset is not looked up again.
        if (shape?.Elements == null || shape.Elements.Length == 0)
        {
            cachedPlacements = FallbackPlacements;
            return cachedPlacements;
        }

        var discovered = new System.Collections.Generic.List<VisiblePlacement>();
        foreach (ShapeElement element in shape.Elements)
        {
            // Skips elements with short coordinate arrays and any element whose name is not
            // "block" followed by a number.
            if (element.From == null || element.To == null || element.From.Length < 3 || element.To.Length < 3)
            {
                continue;
            }

            if (!TryParsePlacementIndex(element.Name, out int order))
            {
                continue;
            }

            // Shape coordinates are in sixteenths of a block; min and max are taken per axis, so
            // reversed From/To pairs still work.
            discovered.Add(new VisiblePlacement(
                order,
                (float)Math.Min(element.From[0], element.To[0]) / 16f,
                (float)Math.Min(element.From[1], element.To[1]) / 16f,
                (float)Math.Min(element.From[2], element.To[2]) / 16f,
                (float)Math.Max(element.From[0], element.To[0]) / 16f,
                (float)Math.Max(element.From[1], element.To[1]) / 16f,
                (float)Math.Max(element.From[2], element.To[2]) / 16f));
        }

        // Sorted by the number in the element name, not file order, and cut to MaxVisibleBlocks;
        // if no element qualifies, the built-in table is used.
        cachedPlacements = discovered.Count > 0
            ? discovered.OrderBy(placement => placement.Order).Take(BlockPalet.MaxVisibleBlocks).ToArray()
            : FallbackPlacements;
        return cachedPlacements;
    }

    private static bool TryParsePlacementIndex(string? name, out int index)
    {
        index = -1;
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        // The prefix match ignores case and the rest must parse as an integer: "Block7" gives 7,
        // while "block" alone or "blockA" fails.
        if (!name.StartsWith("block", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        string suffix = name["block".Length..];
        return int.TryParse(suffix, out index);
    }

    private readonly struct VisiblePlacement
    {
        public int Order { get; }
        public float MinX { get; }
        public float MinY { get; }
        public float MinZ { get; }
        public float MaxX { get; }
        public float MaxY { get; }
        public float MaxZ { get; }
        public float CenterX => (MinX + MaxX) * 0.5f;
        public float CenterZ => (MinZ + MaxZ) * 0.5f;
        /// <summary>
        /// Width, height and depth are at least 0.001, so AddVisibleStackMeshes never builds a zero
        /// scale from a flat placement.
        /// </summary>
        public float Width => Math.Max(MaxX - MinX, 0.001f);
        public float Height => Math.Max(MaxY - MinY, 0.001f);
        public float Depth => Math.Max(MaxZ - MinZ, 0.001f);

        public VisiblePlacement(int order, float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            Order = order;
            MinX = minX;
            MinY = minY;
            MinZ = minZ;
            MaxX = maxX;
            MaxY = maxY;
            MaxZ = maxZ;
        }
    }

    private void EnsureInventory()
    {
        // Passes CreateInventory as the factory and a callback that sets slot 0's cap to the
        // configured maximum.
        InventoryLifecycleHelper.Ensure(ref inventory, CreateInventory, inv => inv[0].MaxSlotStackSize = GetMaxStoredBlocks());
    }

    private static InventoryGeneric CreateInventory()
    {
        var inventory = new InventoryGeneric(InventorySlotCount, "blockpalet-0", null);
        // Starting cap of 700, the same value as BlockPalet.MaxStoredBlocks; EnsureInventory and
        // TryPut replace it with the config value.
        inventory[0].MaxSlotStackSize = 700;
        return inventory;
    }

    private static int GetMaxStoredBlocks()
    {
        // A config value of zero or less still allows one block.
        return Math.Max(1, CoreModSystem.ServerConfig.BlockPaletMaxStoredBlocks);
    }

    private void MarkVisualDirty()
    {
        meshesDirty = true;
        // Sets the flag so the next tesselation rebuilds the pallet mesh, then marks the entity
        // dirty with a client redraw.
        MarkDirty(redrawOnClient: true);
    }

    protected override void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
    {
        // Redraws only on the client, once Api is set.
        if (worldForResolving.Side != EnumAppSide.Client || Api == null)
        {
            return;
        }

        base.RedrawAfterReceivingTreeAttributes(worldForResolving);
        // Marks the block dirty so it is tesselated again and OnTesselation picks up the new
        // contents.
        Api.World.BlockAccessor.MarkBlockDirty(Pos);
    }
}
