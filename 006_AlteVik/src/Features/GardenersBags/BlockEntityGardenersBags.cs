/*
 * Keeps three storage slots, each drawn as a sack whose top shows the texture of what it holds.
 * TryPut checks CanAcceptInSlot, which asks GardenersBagStorageRules for the content kind and
 * capacity, before moving items in; TryTake gives items to the player or drops them at the block.
 * Each content change goes through MarkVisualDirty, which empties the sack-top mesh cache and
 * flags the body mesh. OnTesselation then rebuilds the body without the sack-top elements and adds
 * one separately built top per slot. A transition-speed hook replaces the perish speed of
 * perishable contents with a fixed target rate, which is lower in a small room.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlteVik.Shared.Util;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.GardenersBags
{
    public sealed class BlockEntityGardenersBags : BlockEntityDisplay
    {
        /// <summary>
        /// Indexed by slot number in GetOrCreateSackTopMesh, so this array needs at least as many
        /// entries as the inventory has slots (three). The body mesh leaves these elements out.
        /// </summary>
        private static readonly string[] SackTopElementNames = new[] { "sacktop1", "sacktop2", "sacktop3" };
        private static readonly AssetLocation DefaultSackTopTexture = new("game:block/cloth/burlap/sides");
        private InventoryGeneric inventory;
        private MeshData staticBlockMesh;
        /// <summary>
        /// Keyed by slot and texture path. It is cleared on every load, exchange, content change or
        /// unload.
        /// </summary>
        private readonly Dictionary<string, MeshData> sackTopMeshCache = new();
        private bool staticBlockMeshDirty = true;
        /// <summary>
        /// Target perish rates, not multipliers: Inventory_OnAcquireTransitionSpeed divides them by
        /// the container's own rate to get the multiplier.
        /// </summary>
        private const float DefaultPerishRate = 0.2f;
        private const float CellarPerishRate = 0.08f;

        public BlockEntityGardenersBags()
        {
            // Three slots, one per sack. EnsureInventory passes a factory that builds the same
            // inventory.
            inventory = new InventoryGeneric(3, "gardenersbags-0", null, null);
        }

        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "gardenersbags";
        public override string AttributeTransformCode => "onGardenersBagsTransform";
        public override int DisplayedItems => 0;

        public override void Initialize(ICoreAPI api)
        {
            // Makes sure the inventory exists before base initialization and before the perish
            // hook is attached to it.
            EnsureInventory();
            base.Initialize(api);
            InventoryLifecycleHelper.AttachTransitionSpeed(
                inventory,
                Inventory_OnAcquireTransitionSpeed);
            MultiblockFootprintRepair.EnsureMonolithicFootprint(api, Block, Pos);
            if (api.Side == EnumAppSide.Client)
            {
                // OnTesselation and both mesh builders do nothing unless capi is set.
                capi = api as ICoreClientAPI;
                staticBlockMeshDirty = true;
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            EnsureInventory();
            base.FromTreeAttributes(tree, worldForResolving);
            // Loaded contents may differ from what was drawn, so both meshes are invalidated. On
            // the client the block is then marked for re-tesselation.
            staticBlockMeshDirty = true;
            sackTopMeshCache.Clear();
            if (worldForResolving.Side == EnumAppSide.Client)
                worldForResolving.BlockAccessor.MarkBlockDirty(Pos);
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            // Contents are dropped only on the server, near the block's centre, slightly above its
            // floor.
            if (Api?.Side == EnumAppSide.Server)
                DropContents(Pos.ToVec3d().Add(0.5, 0.25, 0.5));
            base.OnBlockBroken(byPlayer);
        }

        public override void OnBlockRemoved()
        {
            DisposeClientResources();
            base.OnBlockRemoved();
        }

        public override void OnBlockUnloaded()
        {
            DisposeClientResources();
            base.OnBlockUnloaded();
        }

        public override void OnExchanged(Block block)
        {
            base.OnExchanged(block);
            staticBlockMeshDirty = true;
            sackTopMeshCache.Clear();
        }

        /// <summary>
        /// Returns true for an empty slot when the stack's kind is accepted and that kind's
        /// capacity is positive. It also returns true when the slot holds an equal stack, compared
        /// ignoring GlobalConstants.IgnoredStackAttributes, and is below capacity. If the capacity
        /// is 32, a slot holding 31 accepts and one holding 32 refuses.
        /// </summary>
        public bool CanAcceptInSlot(ItemStack stack, int slotIndex)
        {
            if (inventory == null || Api == null || stack == null)
                return false;
            if (slotIndex < 0 || slotIndex >= inventory.Count)
                return false;

            if (!GardenersBagStorageRules.TryGetAcceptedKind(Api.World, stack, out GardenersBagContentKind kind))
                return false;

            var slot = inventory[slotIndex];
            var capacity = GardenersBagStorageRules.GetCapacity(kind);
            if (capacity <= 0)
                return false;

            if (slot.Empty || slot.Itemstack == null)
                return true;

            return slot.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes)
                && slot.StackSize < capacity;
        }

        /// <summary>
        /// Moves up to quantity items from sourceSlot into the given sack. It returns true only if
        /// at least one item moved.
        /// </summary>
        public bool TryPut(ItemSlot sourceSlot, int slotIndex, int quantity)
        {
            if (Api == null || inventory == null || slotIndex < 0 || slotIndex >= inventory.Count)
                return false;
            if (sourceSlot.Empty || sourceSlot.Itemstack == null || quantity <= 0)
                return false;
            if (!GardenersBagStorageRules.TryGetAcceptedKind(Api.World, sourceSlot.Itemstack, out GardenersBagContentKind kind))
                return false;
            if (!CanAcceptInSlot(sourceSlot.Itemstack, slotIndex))
                return false;

            var targetSlot = inventory[slotIndex];
            var capacity = GardenersBagStorageRules.GetCapacity(kind);
            // Bounded by the request, the source size and the free space. For example, quantity
            // 64, source 20, capacity 32 and target holding 25 gives min(20, 7) = 7.
            var moveQty = Math.Min(Math.Min(quantity, sourceSlot.StackSize), capacity - targetSlot.StackSize);
            if (moveQty <= 0)
                return false;
            // MoveIntoSlot's count is used only to detect that nothing moved.
            if (StorageTransferUtil.MoveIntoSlot(sourceSlot, targetSlot, moveQty) <= 0)
                return false;

            sourceSlot.MarkDirty();
            targetSlot.MarkDirty();
            MarkVisualDirty();
            return true;
        }

        public bool TryTake(IPlayer byPlayer, int slotIndex, int quantity)
        {
            if (Api == null || inventory == null || slotIndex < 0 || slotIndex >= inventory.Count)
                return false;

            var slot = inventory[slotIndex];
            if (slot.Empty)
                return false;

            // int.MaxValue requests a full stack, capped by the collectible's MaxStackSize, or 64
            // if that cannot be resolved. For example, a slot of 100 with a max of 64 takes 64.
            // Any other request takes at least 1.
            int moveQty = quantity == int.MaxValue
                ? Math.Min(slot.StackSize, Math.Max(1, slot.Itemstack?.Collectible?.MaxStackSize ?? 64))
                : Math.Max(1, quantity);
            var taken = slot.TakeOut(moveQty);
            if (taken == null || taken.StackSize <= 0)
                return false;

            // Whatever the player inventory refuses is spawned as an item entity at the block, so
            // the removed items are not silently dropped from the world.
            if (!byPlayer.InventoryManager.TryGiveItemstack(taken))
                Api.World.SpawnItemEntity(taken, Pos.ToVec3d().Add(0.5, 0.25, 0.5));

            slot.MarkDirty();
            MarkVisualDirty();
            return true;
        }

        /// <summary>
        /// Gives the content's max stack size, or 1 for an invalid index, an empty slot or an
        /// unresolved collectible.
        /// </summary>
        public int GetTakeStackSize(int slotIndex)
        {
            if (inventory == null || slotIndex < 0 || slotIndex >= inventory.Count)
                return 1;

            return Math.Max(1, inventory[slotIndex].Itemstack?.Collectible?.MaxStackSize ?? 1);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            // The tooltip describes only the sack under the player's current selection. If no slot
            // can be resolved, it falls back to the base info.
            if (Block is not BlockGardenersBags gardenersBagsBlock ||
                inventory == null ||
                !gardenersBagsBlock.TryResolveTooltipSlotIndex(forPlayer.CurrentBlockSelection, Pos, out int slotIndex))
            {
                base.GetBlockInfo(forPlayer, sb);
                return;
            }

            var slot = inventory[slotIndex];
            if (slot.Empty || slot.Itemstack == null)
            {
                sb.AppendLine(Lang.Get("Empty"));
                return;
            }

            sb.AppendLine($"{slot.StackSize}x {slot.Itemstack.GetName()}");
            // Freshness and the perish rate line are shown only for perishable content kinds.
            if (GardenersBagStorageRules.TryGetAcceptedKind(Api?.World, slot.Itemstack, out GardenersBagContentKind kind) &&
                GardenersBagStorageRules.IsPerishableKind(kind))
            {
                AppendFreshnessInfo(sb, slot);
                AppendPerishRateInfo(sb);
            }
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            // Returns true on every path, including this early exit for the server or an
            // incomplete block.
            if (Api?.Side != EnumAppSide.Client ||
                capi == null ||
                Block?.Shape == null ||
                inventory == null)
            {
                return true;
            }

            // Resolves stacks to their collectibles so the sack-top texture lookup can read item
            // attributes.
            inventory.ResolveBlocksOrItems();

            if (staticBlockMeshDirty || staticBlockMesh == null)
                RebuildStaticBlockMesh();

            // The body and all tops share one matrix so they rotate together.
            var meshMat = GetStaticBlockMeshMatrix();
            if (staticBlockMesh != null)
                mesher.AddMeshData(staticBlockMesh, meshMat);

            // One top per slot. An empty slot still gets a top, with the default burlap texture.
            for (int i = 0; i < inventory.Count; i++)
            {
                var sackTopMesh = GetOrCreateSackTopMesh(i);
                if (sackTopMesh != null)
                    mesher.AddMeshData(sackTopMesh, meshMat);
            }

            return true;
        }

        protected override float[][] genTransformationMatrices()
        {
            // No display transforms are needed because DisplayedItems is 0.
            return Array.Empty<float[]>();
        }

        public override void DropContents(Vec3d atPos)
        {
            StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
        }

        private void RebuildStaticBlockMesh()
        {
            if (capi == null || Block?.Shape == null)
            {
                staticBlockMesh = null;
                staticBlockMeshDirty = false;
                return;
            }

            // Uses the cached block shape and skips the sack-top elements, which are drawn
            // separately with per-slot textures.
            var shape = capi.TesselatorManager.GetCachedShape(Block.Shape.Base);
            capi.Tesselator.TesselateShape(new TesselationMetaData
            {
                TexSource = capi.Tesselator.GetTextureSource(Block),
                IgnoreElements = SackTopElementNames
            }, shape, out staticBlockMesh);
            staticBlockMeshDirty = false;
        }

        private float[] GetStaticBlockMeshMatrix()
        {
            var rotationDeg = Block?.Shape?.rotateY ?? BlockBoxUtil.GetFacingYRotationDeg(Block);
            // Rotates around the block's vertical centre line at (0.5, 0.5), so a 90 degree turn
            // keeps the mesh inside the block.
            return new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(rotationDeg)
                .Translate(-0.5f, 0f, -0.5f)
                .Values;
        }

        private MeshData GetOrCreateSackTopMesh(int slotIndex)
        {
            if (Block?.Shape == null || capi == null)
                return null;

            var textureBase = ResolveSackTopTexture(slotIndex);
            // The texture is part of the key, so a slot whose content changes texture gets a new
            // mesh instead of a stale one.
            var cacheKey = $"gardenersbags-top:{slotIndex}:{textureBase}";
            if (sackTopMeshCache.TryGetValue(cacheKey, out var cachedMesh))
                return cachedMesh;

            // A freshly loaded shape is used because its Elements and Textures are replaced below.
            // Changing the cached shape would alter the body mesh as well.
            var shape = LoadFreshShape(Block.Shape.Base);
            if (shape?.Elements == null || shape.Elements.Length == 0)
                return null;

            // Keeps only this slot's top element, plus the parents that lead to it.
            var filteredElements = FilterElementsByName(shape.Elements, SackTopElementNames[slotIndex]);
            if (filteredElements == null || filteredElements.Length == 0)
                return null;

            shape.Elements = filteredElements;
            shape.Textures ??= new Dictionary<string, AssetLocation>();
            // Points each of these three texture codes at the content texture.
            shape.Textures["flax"] = textureBase;
            shape.Textures["sunflower"] = textureBase;
            shape.Textures["fertcompost"] = textureBase;
            shape.ResolveReferences(Api.World.Logger, Block.Shape.Base.ToString());

            capi.Tesselator.TesselateShape(
                $"gardenersbags-top-{slotIndex}",
                shape,
                out var mesh,
                new SafeShapeTextureSource(capi, shape.Textures)
            );

            // An empty mesh is not cached, so it is tried again on the next tesselation.
            if (mesh.VerticesCount <= 0)
                return null;

            sackTopMeshCache[cacheKey] = mesh;
            return mesh;
        }

        /// <summary>
        /// Tries the item's inContainerTexture attribute first, then FillShapeLoader's "all"
        /// texture, then burlap. An empty slot goes straight to burlap.
        /// </summary>
        private AssetLocation ResolveSackTopTexture(int slotIndex)
        {
            var slot = inventory?[slotIndex];
            var stack = slot?.Itemstack;
            if (stack == null)
                return DefaultSackTopTexture;

            var textureObj = stack.ItemAttributes?["inContainerTexture"];
            if (textureObj?.Exists == true)
            {
                var texture = textureObj.AsObject<CompositeTexture>(null, stack.Collectible.Code.Domain);
                if (texture?.Base != null)
                    return texture.Base;
            }

            return FillShapeLoader.GetTextureBase(stack, "all") ?? DefaultSackTopTexture;
        }

        private Shape LoadFreshShape(AssetLocation shapeLocation)
        {
            // Turns a shape location such as "game:block/x" into the asset path
            // "game:shapes/block/x.json". Working on a clone leaves the block's own location
            // unchanged.
            var assetLoc = shapeLocation.Clone().WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json");
            return Api?.Assets.TryGet(assetLoc, true)?.ToObject<Shape>();
        }

        /// <summary>
        /// Returns null rather than an empty array when nothing matches, and the callers check for
        /// that.
        /// </summary>
        private static ShapeElement[] FilterElementsByName(ShapeElement[] elements, string targetName)
        {
            var matches = new List<ShapeElement>();
            foreach (var element in elements)
            {
                var match = FilterElement(element, targetName);
                if (match != null)
                    matches.Add(match);
            }

            return matches.Count > 0 ? matches.ToArray() : null;
        }

        private static ShapeElement FilterElement(ShapeElement element, string targetName)
        {
            // Names are compared exactly and case-sensitively. A matching element is cloned whole,
            // with all of its children.
            if (string.Equals(element.Name, targetName, StringComparison.Ordinal))
                return element.Clone();

            if (element.Children == null || element.Children.Length == 0)
                return null;

            var matchingChildren = FilterElementsByName(element.Children, targetName);
            if (matchingChildren == null || matchingChildren.Length == 0)
                return null;

            // A parent is kept as a clone holding only its matching descendants, so its position
            // and rotation still apply to the kept top.
            var matchedElement = element.Clone();
            matchedElement.Children = matchingChildren;
            return matchedElement;
        }

        /// <summary>
        /// Affects only the Perish transition of accepted perishable kinds, and returns 1 for all
        /// others. The multiplier is the target rate divided by the container's rate. For example,
        /// a target of 0.2 over a container rate of 0.5 gives 0.4.
        /// </summary>
        private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType transType, ItemStack stack, float baseMul)
        {
            if (transType != EnumTransitionType.Perish)
                return 1f;
            if (!GardenersBagStorageRules.TryGetAcceptedKind(Api?.World, stack, out GardenersBagContentKind kind))
                return 1f;
            if (!GardenersBagStorageRules.IsPerishableKind(kind))
                return 1f;

            var baseRate = GetBaseContainerPerishRate();
            if (baseRate <= 0f)
                return 1f;

            return GetTargetPerishRate() / baseRate;
        }

        private void AppendPerishRateInfo(StringBuilder sb)
        {
            sb.AppendLine(Lang.Get("Stored food perish speed: {0}x", Math.Round(GetTargetPerishRate(), 2)));
        }

        private void AppendFreshnessInfo(StringBuilder sb, ItemSlot slot)
        {
            FoodStorageUtil.TryAppendFreshnessInfo(Api, slot, sb);
        }

        private float GetBaseContainerPerishRate()
        {
            // The room is reloaded first so the rate reflects the current room. The 0.001 floor
            // keeps the division above from dividing by zero.
            container.ReloadRoom();
            return Math.Max(container.GetPerishRate(), 0.001f);
        }

        private float GetTargetPerishRate()
        {
            container.ReloadRoom();
            // A small room gives the cellar rate of 0.08; anything else, including no room, gives
            // 0.2. The tooltip shows this value rounded to two decimals.
            return container.Room?.IsSmallRoom == true ? CellarPerishRate : DefaultPerishRate;
        }

        private void EnsureInventory()
        {
            InventoryLifecycleHelper.Ensure(
                ref inventory,
                () => new InventoryGeneric(3, "gardenersbags-0", null, null)
            );
        }

        private void MarkVisualDirty()
        {
            // Content changed: both meshes must be rebuilt, and MarkDirty(true) asks for the block
            // to be redrawn.
            sackTopMeshCache.Clear();
            staticBlockMeshDirty = true;
            MarkDirty(true);
        }


        private void DisposeClientResources()
        {
            // Drops the mesh references and flags a rebuild in case the entity is tesselated
            // again.
            staticBlockMesh = null;
            staticBlockMeshDirty = true;
            sackTopMeshCache.Clear();
        }

        /// <summary>
        /// Maps shape texture codes to block atlas positions. Codes in the given dictionary use
        /// their mapped path; any other code is read as an asset path.
        /// </summary>
        private sealed class SafeShapeTextureSource : ITexPositionSource
        {
            private readonly ICoreClientAPI capi;
            private readonly IDictionary<string, AssetLocation> textures;

            public SafeShapeTextureSource(ICoreClientAPI capi, IDictionary<string, AssetLocation> textures)
            {
                this.capi = capi;
                this.textures = textures;
            }

            public Size2i AtlasSize => capi.BlockTextureAtlas.Size;

            public TextureAtlasPosition this[string textureCode]
            {
                get
                {
                    var path = ResolveTexturePath(textureCode);
                    // A code that cannot be parsed as a location gives the unknown texture instead
                    // of failing the whole mesh.
                    if (path == null)
                        return capi.BlockTextureAtlas.UnknownTexturePosition;

                    var position = capi.BlockTextureAtlas[path];
                    if (position != null)
                        return position;

                    // Textures not yet in the atlas are inserted on demand. If insertion fails,
                    // the unknown texture is used.
                    if (capi.BlockTextureAtlas.GetOrInsertTexture(path, out _, out position))
                        return position;

                    return capi.BlockTextureAtlas.UnknownTexturePosition;
                }
            }

            private AssetLocation ResolveTexturePath(string textureCode)
            {
                if (textures.TryGetValue(textureCode, out var mappedTexture) && mappedTexture != null)
                    return mappedTexture;

                // The AssetLocation constructor may throw on a malformed code. Any exception is
                // turned into null here.
                try
                {
                    return new AssetLocation(textureCode);
                }
                catch
                {
                    return null;
                }
            }
        }

    }
}
