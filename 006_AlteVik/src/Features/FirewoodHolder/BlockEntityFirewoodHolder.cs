/*
 * Stores one stack of firewood in a single-slot inventory and draws it as a pile that grows with
 * the stack size. The server config sets the capacity, and each visible log stands for up to seven
 * stored items. TryPut, TryTake and DropContents move items in and out, and each change calls
 * MarkVisualDirty, which clears the per-instance fill-mesh cache so the next tesselation rebuilds
 * it. On the client, OnTesselation adds the block's variant mesh and then a fill mesh. That fill
 * mesh is made by trimming a fill shape's element tree to the wanted number of renderable leaves,
 * spread across the shape's root elements. Static caches hold the piece count and the placements
 * taken from the fill shape, and all holders share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlteVik.Core;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace AlteVik.Features.FirewoodHolder
{
    public sealed class BlockEntityFirewoodHolder : BlockEntityDisplay
    {
        /// <summary>
        /// The display base class reports this as its slot count whenever the holder is not empty.
        /// </summary>
        private const int InventorySlotCount = 1;
        /// <summary>
        /// Fallback for the piece count when the fill shape cannot be loaded or has no renderable
        /// leaves. Multiplied by StoredLogsPerVisiblePiece, it also gives the default slot capacity
        /// of 686.
        /// </summary>
        private const int DefaultVisiblePieces = 98;
        /// <summary>
        /// Divisor from stack size to visible pieces, rounded up. For example, 50 stored logs give
        /// ceil(50 / 7) = 8 pieces.
        /// </summary>
        private const int StoredLogsPerVisiblePiece = 7;
        private static readonly AssetLocation FirewoodPlaceRemoveSound = new AssetLocation("sounds/block/planks");
        /// <summary>
        /// Candidate fill shapes, tried in order. GetOrCreateFillMesh uses the first one that
        /// builds, and TryGetFillShape uses the first one that has elements.
        /// </summary>
        private static readonly AssetLocation[] FillShapeLocations = new[]
        {
            new AssetLocation("altevik:util/itemspecific/firewoodfill")
        };
        /// <summary>
        /// A single placement used when no placements can be taken from the fill shape. Its
        /// coordinates are in block units, from sixteenths.
        /// </summary>
        private static readonly VisiblePlacement[] FallbackPlacements = new[]
        {
            new VisiblePlacement(order: 1, minX: 6f / 16f, minY: 2.1f / 16f, minZ: 8f / 16f, maxX: 26f / 16f, maxY: 6.1f / 16f, maxZ: 24f / 16f)
        };
        /// <summary>
        /// Default texture keys passed to the fill shape loader. A registry render entry that has
        /// texture keys replaces them.
        /// </summary>
        private static readonly string[] FillShapeTextureKeys = new[] { "north", "south", "side", "bark" };
        /// <summary>
        /// Static, so every holder shares it. It is filled on the first call to
        /// GetVisiblePieceCount and never recomputed.
        /// </summary>
        private static int? cachedVisiblePieceCount;
        /// <summary>
        /// Static cache for GetVisiblePlacements. It holds the fallback array if the shape was
        /// missing at the time of the first call.
        /// </summary>
        private static VisiblePlacement[] cachedVisiblePlacements;

        private InventoryGeneric inventory;
        /// <summary>
        /// Fill meshes keyed by GetFillMeshCacheKey. The cache is cleared on every content change,
        /// so it only holds meshes for the current contents.
        /// </summary>
        private readonly Dictionary<string, MeshData> fillMeshCache = new Dictionary<string, MeshData>();
        private MeshData baseMesh;
        /// <summary>
        /// Starts true so the first tesselation builds the base mesh. Initialize,
        /// FromTreeAttributes and MarkVisualDirty set it again.
        /// </summary>
        private bool meshesDirty = true;
        private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");

        /// <summary>
        /// Some dynamic block actions resolve targets from collision geometry rather than selection geometry.
        /// Expose the occupied slab boundary during use so those clicks can still land on the current stack.
        /// </summary>
        public Cuboidf[] GetContentCollisionBoxes()
        {
            // With no stored stack there is nothing to hit, so an empty array is returned instead
            // of a zero-height box.
            if (!HasStoredContents())
            {
                return Array.Empty<Cuboidf>();
            }

            ItemSlot slot = inventory[0];
            ItemStack stack = slot.Itemstack;
            if (stack == null)
            {
                return Array.Empty<Cuboidf>();
            }

            // Fill fraction against the configured capacity. For example, 343 of 686 gives 0.5 and
            // a box top at 1.5. The 0.125 floor keeps a nearly empty holder clickable: 10 of 686
            // still yields a top of 1.125. The box spans 0 to 2 on X and Z and starts at Y = 1,
            // directly above the block's own space.
            float fillFraction = Math.Clamp((float)slot.StackSize / GetMaxStoredFor(stack), 0f, 1f);
            float occupiedHeight = Math.Max(0.125f, fillFraction);
            float top = Math.Min(2f, 1f + occupiedHeight);
            return new[] { new Cuboidf(0f, 1f, 0f, 2f, top, 2f) };
        }

        /// <summary>
        /// Axis-aligned bounds of one fill piece after its element transforms, tagged with the
        /// order in which it was collected.
        /// </summary>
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
            /// Width, Height and Depth never drop below 0.001, even for a flat or inverted box.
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

            /// <summary>
            /// Returns a shifted copy with the same Order. GetVisiblePlacements uses it to move
            /// every piece by one shared offset.
            /// </summary>
            public VisiblePlacement Offset(float x, float y, float z)
            {
                return new VisiblePlacement(Order, MinX + x, MinY + y, MinZ + z, MaxX + x, MaxY + y, MaxZ + z);
            }
        }

        public BlockEntityFirewoodHolder()
        {
            // The inventory is created at construction time so it exists before Initialize or
            // FromTreeAttributes run. EnsureInventory later recreates it only when needed.
            inventory = CreateInventory();
        }

        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "firewoodholder";
        public override string AttributeTransformCode => "onFirewoodHolderTransform";
        /// <summary>
        /// Reports either zero or one displayed item, since the holder has a single slot.
        /// </summary>
        public override int DisplayedItems => inventory == null || inventory.Empty ? 0 : InventorySlotCount;

        public override void Initialize(ICoreAPI api)
        {
            // The inventory must exist before base.Initialize, which works with Inventory. The
            // capacity is set afterwards so it reflects the current config.
            EnsureInventory();
            base.Initialize(api);
            UpdateSlotCapacity();
            meshesDirty = true;
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            // EnsureInventory runs before the base reads saved slots into the inventory. The
            // capacity is then reset for whatever stack was loaded, and the mesh is flagged for a
            // rebuild.
            EnsureInventory();
            base.FromTreeAttributes(tree, worldForResolving);
            blockVariantMesh.UpdateFromTreeAttributes(tree);
            UpdateSlotCapacity();
            meshesDirty = true;
            RedrawAfterReceivingTreeAttributes(worldForResolving);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            // Lets the variant mesh cache write its own attributes alongside the inventory data
            // written by the base class.
            blockVariantMesh.EnsureTreeAttributes(tree);
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            // Only the server spawns drops. The offset (1, 0.25, 1) puts them at the center of the
            // 2x2 footprint used by the collision box.
            if (inventory != null && Api?.Side == EnumAppSide.Server)
            {
                DropContents(Pos.ToVec3d().Add(1d, 0.25, 1d));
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

            // Drops are split into stacks no larger than the item's own max stack size. For
            // example, 100 logs with a max stack of 32 drop as 32, 32, 32 and 4.
            int unit = GetStackUnit(slot.Itemstack);
            while (!slot.Empty && slot.Itemstack != null)
            {
                ItemStack spawnedStack = slot.TakeOut(Math.Min(slot.StackSize, unit));
                // Stops the loop if TakeOut yields nothing, so a slot that refuses to give items
                // cannot spin forever.
                if (spawnedStack == null || spawnedStack.StackSize <= 0)
                {
                    break;
                }

                Api.World.SpawnItemEntity(spawnedStack, atPos);
            }
        }

        public bool CanAccept(ItemStack stack)
        {
            if (stack == null || Api == null || !IsAcceptedContent(stack))
            {
                return false;
            }

            ItemSlot slot = inventory[0];
            // A different item is refused when the slot is occupied. Attributes listed in
            // GlobalConstants.IgnoredStackAttributes are ignored in this comparison.
            if (!slot.Empty && slot.Itemstack != null && !slot.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes))
            {
                return false;
            }

            // Accepts only while the stored count is below capacity. When the slot is empty, the
            // incoming stack stands in for the stored one.
            return slot.StackSize < GetMaxStoredFor(slot.Empty || slot.Itemstack == null ? stack : slot.Itemstack);
        }

        public bool TryPut(ItemSlot sourceSlot, int quantity)
        {
            if (Api == null || inventory == null || sourceSlot.Empty || sourceSlot.Itemstack == null || quantity <= 0 || !CanAccept(sourceSlot.Itemstack))
            {
                return false;
            }

            ItemSlot slot = inventory[0];
            // The slot limit is refreshed before the move, because it may still hold the default
            // or a value from before a config change.
            slot.MaxSlotStackSize = GetMaxStoredFor(slot.Empty || slot.Itemstack == null ? sourceSlot.Itemstack : slot.Itemstack);

            // Moves the smallest of the requested amount, what the source has, and the free space.
            // For example, asking for 5 from a source of 3 with 10 free moves 3.
            int moveLimit = Math.Min(Math.Min(quantity, sourceSlot.StackSize), slot.MaxSlotStackSize - slot.StackSize);
            if (moveLimit <= 0)
            {
                return false;
            }

            if (StorageTransferUtil.MoveIntoSlot(sourceSlot, slot, moveLimit) <= 0)
            {
                return false;
            }

            // The sound is played only on the server, and only after at least one item actually
            // moved.
            if (Api.Side == EnumAppSide.Server)
            {
                Api.World.PlaySoundAt(FirewoodPlaceRemoveSound, Pos, -.5, null, true);
            }

            // Both slots are marked dirty so the change is synced. MarkVisualDirty then drops
            // cached fill meshes, because the piece count may have changed.
            sourceSlot.MarkDirty();
            slot.MarkDirty();
            MarkVisualDirty();
            return true;
        }

        public bool TryTake(IPlayer byPlayer, int quantity)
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
            int unit = GetStackUnit(slot.Itemstack);
            // The transfer is delegated with the same drop offset as OnBlockBroken and with the
            // item's stack unit as the batch size.
            bool takenAny = StorageTransferUtil.TryTakeFromSlot(
                Api,
                Pos,
                byPlayer,
                slot,
                quantity,
                new Vec3d(1d, 0.25, 1d),
                unit);
            if (!takenAny)
            {
                return false;
            }

            if (Api.Side == EnumAppSide.Server)
            {
                Api.World.PlaySoundAt(FirewoodPlaceRemoveSound, Pos, -.5, null, true);
            }

            MarkVisualDirty();
            return true;
        }

        /// <summary>
        /// Returns the batch size that a take uses. It is 1 when empty, otherwise the stored item's
        /// max stack size.
        /// </summary>
        public int GetTakeStackSize()
        {
            if (inventory == null)
            {
                return 1;
            }

            ItemSlot slot = inventory[0];
            return slot.Empty || slot.Itemstack == null ? 1 : GetStackUnit(slot.Itemstack);
        }

        public bool HasStoredContents()
        {
            return inventory != null && !inventory[0].Empty && inventory[0].Itemstack != null;
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            if (inventory == null || inventory[0].Empty || inventory[0].Itemstack == null)
            {
                sb.AppendLine(Lang.Get("Empty"));
                return;
            }

            ItemStack stack = inventory[0].Itemstack;
            sb.AppendLine($"{inventory[0].StackSize}x {stack.GetName()}");
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            // Only the client builds meshes, so on the server this returns at once.
            if (Api?.Side != EnumAppSide.Client)
            {
                return true;
            }

            if (Api is not ICoreClientAPI capi || Block == null || inventory == null)
            {
                return true;
            }

            // Resolves the stored stack's collectible before it is used for meshes or cache keys.
            inventory.ResolveBlocksOrItems();
            if (meshesDirty || baseMesh == null)
            {
                // The variant mesh is rebuilt only when flagged. Passing meshesDirty lets the
                // cache know whether a rebuild was asked for.
                baseMesh = blockVariantMesh.GetOrCreateBlockMesh(capi, Block, Pos, meshesDirty);
                meshesDirty = false;
            }

            if (baseMesh != null)
            {
                mesher.AddMeshData(baseMesh);
            }

            // A failure while building the fill mesh is logged with the item code and skipped, so
            // the block still draws its base mesh.
            try
            {
                AddVisibleFillMesh(mesher);
            }
            catch (Exception ex)
            {
                string itemCode = inventory[0].Itemstack?.Collectible?.Code?.ToString() ?? "(empty)";
                Api.World.Logger.Warning("Firewood holder mesh skipped for stack {0}: {1}", itemCode, ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Returns no matrices. The stored wood is drawn by the fill mesh in OnTesselation, not per
        /// slot.
        /// </summary>
        protected override float[][] genTransformationMatrices()
        {
            return Array.Empty<float[]>();
        }

        /// <summary>
        /// Content is accepted when the restriction registry matches the "firewood" group, when the
        /// collectible is an ItemFirewood, or when its code path contains "firewood". A null stack
        /// or code gives an empty path, which never matches the text check.
        /// </summary>
        public static bool IsAcceptedContent(ItemStack stack)
        {
            string path = stack?.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
            if (PatchableRestrictionRegistry.Matches(stack, "firewood"))
            {
                return true;
            }

            return stack?.Collectible is ItemFirewood || path.Contains("firewood", StringComparison.Ordinal);
        }

        protected override MeshData getOrCreateMesh(ItemSlot slot, int index)
        {
            // A mesh already in the base cache is returned first, so item transforms are applied
            // only once per cached mesh.
            MeshData cached = base.getMesh(slot);
            if (cached != null)
            {
                return cached;
            }

            ItemStack stack = slot.Itemstack;
            if (stack?.Collectible == null)
            {
                return base.getOrCreateMesh(slot, index);
            }

            if (stack.Class == EnumItemClass.Block)
            {
                // The shared default block mesh is cloned so that ApplyItemTransforms does not
                // change the copy other renderers use.
                cached = capi.TesselatorManager.GetDefaultBlockMesh(stack.Block).Clone();
            }
            else
            {
                cached = base.getDefaultMesh(stack);
            }

            ApplyItemTransforms(stack, cached);

            // The result is stored under the base cache key, so the next call returns it from the
            // check above.
            base.MeshCache[getMeshCacheKey(slot)] = cached;
            return cached;
        }

        private void AddVisibleFillMesh(ITerrainMeshPool mesher)
        {
            if (inventory == null || Api == null)
            {
                return;
            }

            ItemSlot slot = inventory[0];
            ItemStack stack = slot.Itemstack;
            if (slot.Empty || stack == null)
            {
                return;
            }

            // The pile size comes from the stack size. Content changes clear fillMeshCache through
            // MarkVisualDirty, so the mesh built here always matches the current count.
            int visiblePieces = GetVisiblePieces(slot);
            MeshData meshData = GetOrCreateFillMesh(stack, visiblePieces);
            mesher.AddMeshData(meshData);
        }

        private MeshData GetOrCreateFillMesh(ItemStack stack, int visiblePieces)
        {
            // Without a client API the fill shape cannot be built, so the slot's plain item or
            // block mesh is used.
            if (capi == null)
            {
                return getOrCreateMesh(inventory[0], 0);
            }

            AssetLocation[] shapeLocations = FillShapeLocations;
            string[] textureKeys = FillShapeTextureKeys;
            // A registry render entry for the stack can replace the fill shape and the texture
            // keys. A shape that does not resolve leaves the default location in place.
            if (PatchableRestrictionRegistry.TryGetRenderInfo(stack, "firewood", out PatchableRestrictionRenderInfo restrictionRenderInfo))
            {
                AssetLocation resolvedShape = restrictionRenderInfo.ResolveShape(true);
                if (resolvedShape != null)
                {
                    shapeLocations = new[] { resolvedShape };
                }

                if (restrictionRenderInfo.HasTextureKeys)
                {
                    textureKeys = restrictionRenderInfo.TextureKeys;
                }
            }
            // The key is built from the first candidate shape even when a later one ends up being
            // used.
            string cacheKey = GetFillMeshCacheKey(stack, visiblePieces, shapeLocations[0], textureKeys);
            if (fillMeshCache.TryGetValue(cacheKey, out MeshData cachedMesh))
            {
                return cachedMesh;
            }

            // At least one piece is always kept, even though GetVisiblePieces already clamps to 1.
            int targetPieces = Math.Max(1, visiblePieces);
            AssetLocation resolvedShapeLocation = null;
            string errorMessage = null;
            MeshData filteredMesh = null;
            foreach (AssetLocation location in shapeLocations)
            {
                if (FillShapeLoader.TryBuild(
                    capi,
                    location,
                    stack,
                    textureKeys,
                    roots => FilterRootByVisiblePieces(roots, targetPieces),
                    out MeshData builtMesh,
                    out string builtError))
                {
                    filteredMesh = builtMesh;
                    resolvedShapeLocation = location;
                    break;
                }

                errorMessage = $"{location}: {builtError}";
            }
            // When no candidate builds, the plain slot mesh is cached under the same key, so the
            // failure is logged only once until contents change.
            if (filteredMesh == null)
            {
                Api.World.Logger.Warning("Firewood holder fill mesh fallback for {0}; reason: {1}", stack.Collectible?.Code, errorMessage ?? "no candidate fill shapes available");
                MeshData fallbackMesh = getOrCreateMesh(inventory[0], 0);
                fillMeshCache[cacheKey] = fallbackMesh;
                return fallbackMesh;
            }

            // The filtered mesh is rotated to the block's facing before caching. The cache key
            // does not include the facing.
            ApplyFacingRotation(filteredMesh);
            Api.World.Logger.VerboseDebug("Firewood holder fill mesh built via {0} for {1} ({2} vertices)", resolvedShapeLocation, stack.Collectible?.Code, filteredMesh.VerticesCount);
            fillMeshCache[cacheKey] = filteredMesh;
            return filteredMesh;
        }

        /// <summary>
        /// Trims a shape's element tree so that about visiblePieces renderable leaves remain,
        /// spread over the roots by DistributeVisiblePiecesAcrossRoots. It returns null when there
        /// are no roots.
        /// </summary>
        private static ShapeElement[] FilterRootByVisiblePieces(ShapeElement[] roots, int visiblePieces)
        {
            if (roots.Length == 0)
            {
                return null;
            }

            int[] rootAllocations = DistributeVisiblePiecesAcrossRoots(roots, visiblePieces);
            List<ShapeElement> filteredRoots = new();
            for (int rootIndex = 0; rootIndex < roots.Length; rootIndex++)
            {
                int remainingPieces = rootAllocations[rootIndex];
                if (remainingPieces <= 0)
                {
                    continue;
                }

                ShapeElement root = roots[rootIndex].Clone();
                // A root without children is kept whole once it has an allocation of at least one
                // piece.
                if (root.Children == null || root.Children.Length == 0)
                {
                    filteredRoots.Add(root);
                    continue;
                }

                int rootRemainingPieces = remainingPieces;
                // A copy of the allocation is passed by ref, so each root's leftover pieces do not
                // carry over to the next root.
                ShapeElement[] children = FilterChildrenByVisiblePieces(root.Children, ref rootRemainingPieces);
                if (children.Length > 0)
                {
                    root.Children = children;
                    filteredRoots.Add(root);
                }
            }

            // If trimming removes every root, clones of all roots are returned, so the full shape
            // is drawn instead of nothing.
            return filteredRoots.Count == 0 ? roots.Select(r => r.Clone()).ToArray() : filteredRoots.ToArray();
        }

        /// <summary>
        /// Deals pieces one at a time, round-robin, up to each root's renderable leaf count, moving
        /// the start index each round. For example, capacities 2, 5 and 5 with 7 pieces give
        /// allocations 2, 2 and 3.
        /// </summary>
        private static int[] DistributeVisiblePiecesAcrossRoots(ShapeElement[] roots, int visiblePieces)
        {
            int[] capacities = new int[roots.Length];
            int[] allocations = new int[roots.Length];
            for (int rootIndex = 0; rootIndex < roots.Length; rootIndex++)
            {
                capacities[rootIndex] = CountRenderablePieces(roots[rootIndex]);
            }

            int remainingPieces = Math.Max(0, visiblePieces);
            int startIndex = 0;
            while (remainingPieces > 0)
            {
                bool assignedAny = false;
                for (int offset = 0; offset < roots.Length && remainingPieces > 0; offset++)
                {
                    int rootIndex = (startIndex + offset) % roots.Length;
                    if (allocations[rootIndex] >= capacities[rootIndex])
                    {
                        continue;
                    }

                    allocations[rootIndex]++;
                    remainingPieces--;
                    assignedAny = true;
                }

                // Once every root is full, a round assigns nothing. The loop then stops and the
                // surplus is dropped.
                if (!assignedAny)
                {
                    break;
                }

                startIndex = (startIndex + 1) % Math.Max(roots.Length, 1);
            }

            return allocations;
        }

        /// <summary>
        /// Walks children in order and keeps clones until the shared budget reaches zero. Children
        /// after that point are cut off.
        /// </summary>
        private static ShapeElement[] FilterChildrenByVisiblePieces(ShapeElement[] children, ref int remainingPieces)
        {
            List<ShapeElement> filteredChildren = new();
            foreach (ShapeElement child in children)
            {
                ShapeElement clone = CloneWithVisiblePieces(child, ref remainingPieces);
                if (clone != null)
                {
                    filteredChildren.Add(clone);
                }

                if (remainingPieces <= 0)
                {
                    break;
                }
            }

            return filteredChildren.ToArray();
        }

        /// <summary>
        /// A group is kept only if some descendant survives. A leaf uses one unit of the budget,
        /// and only if it is renderable.
        /// </summary>
        private static ShapeElement CloneWithVisiblePieces(ShapeElement element, ref int remainingPieces)
        {
            if (element.Children != null && element.Children.Length > 0)
            {
                ShapeElement clone = element.Clone();
                clone.Children = FilterChildrenByVisiblePieces(element.Children, ref remainingPieces);
                return clone.Children.Length == 0 ? null : clone;
            }

            if (!IsRenderablePiece(element) || remainingPieces <= 0)
            {
                return null;
            }

            remainingPieces--;
            return element.Clone();
        }

        /// <summary>
        /// Counts as renderable when any resolved face exists or, failing that, any face in the
        /// Faces dictionary is enabled.
        /// </summary>
        private static bool IsRenderablePiece(ShapeElement element)
        {
            if (element.FacesResolved != null)
            {
                for (int i = 0; i < element.FacesResolved.Length; i++)
                {
                    if (element.FacesResolved[i] != null)
                    {
                        return true;
                    }
                }
            }

            if (element.Faces == null)
            {
                return false;
            }

            foreach (ShapeElementFace face in element.Faces.Values)
            {
                if (face != null && face.Enabled)
                {
                    return true;
                }
            }

            return false;
        }

        private static void ApplyItemTransforms(ItemStack stack, MeshData mesh)
        {
            ModelTransform transform = GetItemTransform(stack);
            if (transform == null)
            {
                return;
            }

            transform.EnsureDefaultValues();
            mesh.ModelTransform(transform);
        }

        /// <summary>
        /// Transforms are looked up in this order: the stack's holder transform, the stack's
        /// display transform, then the same two on the collectible. The first one found wins.
        /// </summary>
        private static ModelTransform GetItemTransform(ItemStack stack)
        {
            return stack.ItemAttributes?["onFirewoodHolderTransform"].AsObject<ModelTransform>()
                   ?? stack.ItemAttributes?["onDisplayTransform"].AsObject<ModelTransform>()
                   ?? stack.Collectible.Attributes?["onFirewoodHolderTransform"].AsObject<ModelTransform>()
                   ?? stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>();
        }

        /// <summary>
        /// Joins the shape, item code, piece count, side variant and texture tag with "|". A change
        /// to any of these gives a separate cached mesh.
        /// </summary>
        private static string GetFillMeshCacheKey(ItemStack stack, int visiblePieces, AssetLocation shapeLocation, string[] textureKeys)
        {
            return string.Join(
                "|",
                shapeLocation,
                stack.Collectible.Code,
                visiblePieces,
                stack.Collectible.Variant?["side"] ?? stack.Block?.Variant?["side"] ?? string.Empty,
                FillShapeLoader.GetTextureCacheTag(stack, textureKeys));
        }

        private void ApplyFacingRotation(MeshData mesh)
        {
            float meshAngleRad = GetMeshAngleRad();
            if (meshAngleRad == 0f)
            {
                return;
            }

            // Rotates about the Y axis through the block-local center point.
            mesh.Rotate(Vec3f.Half, 0f, meshAngleRad, 0f);
        }

        private float GetMeshAngleRad()
        {
            // The facing comes from the last variant part of the block code. Unknown values and a
            // missing code are treated as north, with no rotation.
            string facing = Block?.Code?.EndVariant() ?? "north";
            return facing switch
            {
                "east" => 270 * GameMath.DEG2RAD,
                "south" => 180 * GameMath.DEG2RAD,
                "west" => 90 * GameMath.DEG2RAD,
                _ => 0 * GameMath.DEG2RAD,
            };
        }

        private int GetVisiblePieces(ItemSlot slot)
        {
            if (slot.Itemstack == null || Api == null)
            {
                return 0;
            }

            int totalPieces = GetVisiblePieceCount(Api);
            // Always between 1 and the fill shape's leaf count. For example, with 98 pieces
            // available, 700 logs would need 100 and are capped at 98.
            return Math.Clamp((int)Math.Ceiling(slot.StackSize / (float)StoredLogsPerVisiblePiece), 1, totalPieces);
        }

        /// <summary>
        /// Capacity comes only from the server config, never below 1. The stack argument does not
        /// affect the result.
        /// </summary>
        private int GetMaxStoredFor(ItemStack stack)
        {
            return Math.Max(1, CoreModSystem.ServerConfig.FirewoodHolderCapacity);
        }

        private static int GetStackUnit(ItemStack stack)
        {
            // Falls back to 32 when the stack has no collectible, and never returns less than 1.
            return Math.Max(1, stack.Collectible?.MaxStackSize ?? 32);
        }

        private static int GetVisiblePieceCount(ICoreAPI api)
        {
            if (cachedVisiblePieceCount.HasValue)
            {
                return cachedVisiblePieceCount.Value;
            }

            if (!TryGetFillShape(api, out Shape shape, out _))
            {
                cachedVisiblePieceCount = DefaultVisiblePieces;
                return cachedVisiblePieceCount.Value;
            }

            int count = 0;
            if (shape?.Elements != null)
            {
                foreach (ShapeElement element in shape.Elements)
                {
                    count += CountRenderablePieces(element);
                }
            }

            // A shape whose elements have no renderable leaves falls back to DefaultVisiblePieces.
            cachedVisiblePieceCount = Math.Max(1, count == 0 ? DefaultVisiblePieces : count);
            return cachedVisiblePieceCount.Value;
        }

        /// <summary>
        /// Collects a box for every renderable leaf of the fill shape, interleaves them across
        /// roots and shifts the whole set into place. The result is cached statically on the first
        /// call.
        /// </summary>
        private static VisiblePlacement[] GetVisiblePlacements(ICoreAPI api)
        {
            if (cachedVisiblePlacements != null)
            {
                return cachedVisiblePlacements;
            }

            if (!TryGetFillShape(api, out Shape shape, out _))
            {
                cachedVisiblePlacements = FallbackPlacements;
                return cachedVisiblePlacements;
            }

            if (shape?.Elements == null || shape.Elements.Length == 0)
            {
                cachedVisiblePlacements = FallbackPlacements;
                return cachedVisiblePlacements;
            }

            var placementsByRoot = new List<VisiblePlacement>[shape.Elements.Length];
            int order = 0;
            for (int rootIndex = 0; rootIndex < shape.Elements.Length; rootIndex++)
            {
                placementsByRoot[rootIndex] = new List<VisiblePlacement>();
                // Each root starts from an identity matrix, and its children's transforms are
                // composed beneath it.
                float[] parentTransform = Mat4f.Create();
                CollectVisiblePlacements(shape.Elements[rootIndex], parentTransform, placementsByRoot[rootIndex], ref order);
            }

            List<VisiblePlacement> placements = InterleaveVisiblePlacements(placementsByRoot);

            if (placements.Count == 0)
            {
                cachedVisiblePlacements = FallbackPlacements;
                return cachedVisiblePlacements;
            }

            float meshMinX = float.MaxValue;
            float meshMinY = float.MaxValue;
            float meshMinZ = float.MaxValue;
            float meshMaxX = float.MinValue;
            float meshMaxY = float.MinValue;
            float meshMaxZ = float.MinValue;

            foreach (VisiblePlacement placement in placements)
            {
                meshMinX = Math.Min(meshMinX, placement.MinX);
                meshMinY = Math.Min(meshMinY, placement.MinY);
                meshMinZ = Math.Min(meshMinZ, placement.MinZ);
                meshMaxX = Math.Max(meshMaxX, placement.MaxX);
                meshMaxY = Math.Max(meshMaxY, placement.MaxY);
                meshMaxZ = Math.Max(meshMaxZ, placement.MaxZ);
            }

            float centerX = (meshMinX + meshMaxX) * 0.5f;
            float centerZ = (meshMinZ + meshMaxZ) * 0.5f;
            float offsetX = 1f - centerX;
            // The shift centers the set on X = 1 and Z = 1, the middle of the 2x2 footprint, and
            // moves the lowest point to Y = 8.4 / 64.
            float offsetY = (8.4f / 64f) - meshMinY;
            float offsetZ = 1f - centerZ;

            cachedVisiblePlacements = placements.Select(placement => placement.Offset(offsetX, offsetY, offsetZ)).ToArray();
            return cachedVisiblePlacements;
        }

        /// <summary>
        /// Takes the first entry from each root, then the second, and so on. For example, roots
        /// [a1, a2, a3] and [b1] give a1, b1, a2, a3.
        /// </summary>
        private static List<VisiblePlacement> InterleaveVisiblePlacements(IReadOnlyList<VisiblePlacement>[] placementsByRoot)
        {
            List<VisiblePlacement> interleaved = new();
            if (placementsByRoot.Length == 0)
            {
                return interleaved;
            }

            int index = 0;
            while (true)
            {
                bool addedAny = false;
                for (int rootIndex = 0; rootIndex < placementsByRoot.Length; rootIndex++)
                {
                    IReadOnlyList<VisiblePlacement> rootPlacements = placementsByRoot[rootIndex];
                    if (index >= rootPlacements.Count)
                    {
                        continue;
                    }

                    interleaved.Add(rootPlacements[index]);
                    addedAny = true;
                }

                if (!addedAny)
                {
                    break;
                }

                index++;
            }

            return interleaved;
        }

        private static void CollectVisiblePlacements(ShapeElement element, float[] parentTransform, List<VisiblePlacement> placements, ref int order)
        {
            // Composes this element's local matrix onto its parent's, so leaves get bounds in
            // whole-shape space.
            float[] localTransform = element.GetLocalTransformMatrix(0);
            float[] worldTransform = Mat4f.Mul(new float[16], parentTransform, localTransform);

            if (element.Children != null && element.Children.Length > 0)
            {
                foreach (ShapeElement child in element.Children)
                {
                    CollectVisiblePlacements(child, worldTransform, placements, ref order);
                }

                return;
            }

            // Groups only recurse. Leaves that are not renderable or have no valid size add
            // nothing and do not advance the order counter.
            if (!IsRenderablePiece(element) || !TryGetTransformedElementBounds(element, worldTransform, out Cuboidf bounds))
            {
                return;
            }

            order++;
            placements.Add(new VisiblePlacement(
                order,
                bounds.X1,
                bounds.Y1,
                bounds.Z1,
                bounds.X2,
                bounds.Y2,
                bounds.Z2));
        }

        private static bool TryGetTransformedElementBounds(ShapeElement element, float[] elementTransform, out Cuboidf bounds)
        {
            bounds = null;
            if (element.From == null || element.To == null || element.From.Length < 3 || element.To.Length < 3)
            {
                return false;
            }

            // Size is taken from From and To in sixteenths. The box starts at the origin and is
            // then moved by the element's full transform.
            float width = (float)Math.Abs(element.To[0] - element.From[0]) / 16f;
            float height = (float)Math.Abs(element.To[1] - element.From[1]) / 16f;
            float depth = (float)Math.Abs(element.To[2] - element.From[2]) / 16f;

            if (width <= 0f || height <= 0f || depth <= 0f)
            {
                return false;
            }

            bounds = new Cuboidf(0f, 0f, 0f, width, height, depth).TransformedCopy(elementTransform);
            return true;
        }

        /// <summary>
        /// Counts renderable leaves under an element, where a leaf element counts as itself. This
        /// is the same rule that trimming uses, so allocations match what can actually be kept.
        /// </summary>
        private static int CountRenderablePieces(ShapeElement element)
        {
            if (element == null)
            {
                return 0;
            }

            if (element.Children == null || element.Children.Length == 0)
            {
                return IsRenderablePiece(element) ? 1 : 0;
            }

            int count = 0;
            foreach (ShapeElement child in element.Children)
            {
                count += CountRenderablePieces(child);
            }

            return count;
        }

        private void EnsureInventory()
        {
            // The helper receives the factory and a callback that resets the slot capacity for a
            // new inventory.
            InventoryLifecycleHelper.Ensure(ref inventory, CreateInventory, _ => UpdateSlotCapacity());
        }

        private static InventoryGeneric CreateInventory()
        {
            InventoryGeneric inventory = new(InventorySlotCount, "firewoodholder-0", null, null);
            // The default capacity of 686 applies until a stack or the config sets the real limit.
            inventory[0].MaxSlotStackSize = DefaultVisiblePieces * StoredLogsPerVisiblePiece;
            return inventory;
        }

        private void UpdateSlotCapacity()
        {
            if (inventory == null)
            {
                return;
            }

            ItemStack stack = inventory[0].Itemstack;
            // An empty slot returns to the default instead of the config value. TryPut sets the
            // real limit again before its first move.
            inventory[0].MaxSlotStackSize = stack != null ? GetMaxStoredFor(stack) : DefaultVisiblePieces * StoredLogsPerVisiblePiece;
        }

        private void MarkVisualDirty()
        {
            meshesDirty = true;
            // Cached fill meshes are dropped because their keys include the piece count, and old
            // entries would never be hit again.
            fillMeshCache.Clear();
            MarkDirty(true);
        }

        protected override void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
        {
            // Redrawing applies only on the client, after the API is set.
            if (worldForResolving.Side != EnumAppSide.Client || Api == null)
            {
                return;
            }

            base.RedrawAfterReceivingTreeAttributes(worldForResolving);
            // Marks the block for a new tesselation so the received contents show up in the pile.
            Api.World.BlockAccessor.MarkBlockDirty(Pos);
        }

        private static bool TryGetFillShape(ICoreAPI api, out Shape shape, out AssetLocation shapeLocation)
        {
            foreach (AssetLocation location in FillShapeLocations)
            {
                Shape candidateShape = Shape.TryGet(api, location);
                if (candidateShape?.Elements != null && candidateShape.Elements.Length > 0)
                {
                    shape = candidateShape;
                    shapeLocation = location;
                    return true;
                }
            }

            shape = null;
            AssetLocation[] candidates = FillShapeLocations;
            // On failure, the last candidate location is reported along with a null shape.
            shapeLocation = candidates[candidates.Length - 1];
            return false;
        }
    }
}
