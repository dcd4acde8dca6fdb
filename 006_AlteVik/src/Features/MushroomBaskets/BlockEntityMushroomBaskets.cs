/*
 * Stores mushrooms in twenty basket slots of one block, each capped at 64, and draws a scattered
 * pile in every filled basket whose piece count grows with the stack size. TryPut and TryTake gate
 * all transfers through CanAcceptIntoBasket and the 0–19 index checks, then flag the visuals dirty
 * so the client re-tessellates. OnTesselation adds the cached block-variant mesh, then
 * AddBasketMeshes lays out each slot's pile from the basket box. Static debug state, the
 * per-basket fill poses and the clutter profile, is shared by every instance and layers offsets,
 * rotations and scales onto that layout. Perishing is slowed through a transition-speed callback
 * that combines the server config multiplier with the container perish rate at this position.
 */
using AlteVik.Features.Debug;
using AlteVik.Shared.Config;
using AlteVik.Shared.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.MushroomBaskets
{
    public sealed class BlockEntityMushroomBaskets : BlockEntityDisplay
    {
        /// <summary>
        /// Every slot's MaxSlotStackSize is set to this value, and it is also the full-basket
        /// denominator when converting a stack size into a visible piece count.
        /// </summary>
        public const int BasketCapacity = 64;
        /// <summary>
        /// Handed to the debug profile as its pile limit, and used as the floor of the clamp's
        /// upper bound when a piece-count override is applied.
        /// </summary>
        internal const int MaxDebugPiles = 12;
        /// <summary>
        /// Upper bound on pieces drawn from stack size alone, matching the twelve entries of
        /// DefaultPileOffsets.
        /// </summary>
        private const int MaxVisibleMushroomPieces = 12;
        /// <summary>
        /// Used as the per-item scale and separation factors when no editable clutter override
        /// exists, and returned by the profile's preset callbacks.
        /// </summary>
        private const float DefaultMushroomPileScaleMultiplier = 2.21f;
        private const float DefaultMushroomPileSeparationMultiplier = 1.13f;
        private InventoryGeneric? inventory;
        private MeshData? blockMesh;
        /// <summary>
        /// Starts true so the first tessellation builds the block mesh; every inventory or
        /// attribute change sets it again.
        /// </summary>
        private bool meshesDirty = true;
        /// <summary>
        /// Material is fixed at construction; the tree-attribute load and save calls below route
        /// through this cache.
        /// </summary>
        private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");
        /// <summary>
        /// X, Y, Z are offsets within the basket and W is a yaw in degrees; later entries sit
        /// slightly higher so the top layers rest above the lower ones.
        /// </summary>
        private static readonly Vec4f[] DefaultPileOffsets =
        [
            new Vec4f(-0.12f, 0f, -0.12f, -18f),
            new Vec4f(0f, 0f, -0.13f, 11f),
            new Vec4f(0.12f, 0f, -0.11f, 29f),
            new Vec4f(-0.10f, 0.006f, 0f, 37f),
            new Vec4f(0.02f, 0.006f, 0f, -24f),
            new Vec4f(0.13f, 0.006f, 0.02f, 8f),
            new Vec4f(-0.12f, 0.012f, 0.11f, 18f),
            new Vec4f(0f, 0.012f, 0.12f, -31f),
            new Vec4f(0.12f, 0.012f, 0.10f, 42f),
            new Vec4f(-0.045f, 0.018f, -0.055f, 63f),
            new Vec4f(0.060f, 0.018f, 0.050f, -47f),
            new Vec4f(0.005f, 0.024f, 0.005f, 0f),
        ];
        /// <summary>
        /// Static, so poses are shared across every basket block; keys are always clamped to 0–19.
        /// </summary>
        private static readonly Dictionary<int, FillMeshDebugPose> FillDebugOverrides = new Dictionary<int, FillMeshDebugPose>();

        internal static readonly ClutterDebugProfile DebugProfile = new ClutterDebugProfile
        {
            Key = "mushroombaskets",
            Title = "Mushroom Baskets",
            MaxDebugPiles = MaxDebugPiles,
            AllowUncappedVisiblePileCount = true,
            DefaultOffsets = DefaultPileOffsets,
            GetDefaultOffsetForIndex = GetDefaultPileOffsetForIndex,
            GetPresetExtraScaleMultiplier = _ => DefaultMushroomPileScaleMultiplier,
            GetPresetExtraSeparationMultiplier = _ => DefaultMushroomPileSeparationMultiplier,
        };

        /// <summary>
        /// Facing comes from the last variant segment of the block code, defaulting to "north", so
        /// a code ending in "-east" gives the key "mushroombaskets:east". Position is copied so the
        /// target does not share the caller's BlockPos.
        /// </summary>
        internal static RenderFillBoundsTarget CreateRenderBoundsTarget(Block? block, BlockPos? position)
        {
            var facing = block?.Code?.EndVariant() ?? "north";
            var blockCode = block?.Code?.ToString() ?? "mushroombaskets";
            return new RenderFillBoundsTarget
            {
                Kind = RenderFillBoundsTargetKind.MushroomBaskets,
                Key = $"mushroombaskets:{facing}",
                Label = string.IsNullOrWhiteSpace(blockCode) ? "Mushroom baskets" : blockCode,
                ProfileKey = DebugProfile.Key,
                SlotCount = 20,
                Facing = facing,
                BlockCode = blockCode,
                Position = position?.Copy(),
            };
        }

        /// <summary>
        /// Insets the basket box by 1/128 on each X and Z side while keeping its full height; for
        /// example, an X range of 0 to 0.25 becomes 0.0078125 to 0.2421875. Facing is ignored.
        /// </summary>
        internal static RenderFillBoundsPose GetDefaultRenderPose(int basketIndex, string? facing)
        {
            _ = facing;
            var box = BlockMushroomBaskets.GetBasketBox(basketIndex);
            return RenderFillBoundsPose.FromBox(
                new Cuboidf(
                    box.X1 + (1f / 128f),
                    box.Y1,
                    box.Z1 + (1f / 128f),
                    box.X2 - (1f / 128f),
                    box.Y2,
                    box.Z2 - (1f / 128f)),
                0f);
        }

        public override InventoryBase? Inventory => inventory;
        public override string InventoryClassName => "mushroombaskets";
        /// <summary>
        /// Falls back to 20 when no inventory exists, the same count CreateInventory allocates.
        /// </summary>
        public override int DisplayedItems => inventory?.Count ?? 20;

        public BlockEntityMushroomBaskets()
        {
            inventory = CreateInventory();
        }

        public override void Initialize(ICoreAPI api)
        {
            // Ensuring the inventory before base.Initialize lets the base class bind to it;
            // capacities are then reapplied so every slot holds up to 64.
            EnsureInventory();
            base.Initialize(api);
            RefreshSlotCapacities();
            InventoryLifecycleHelper.AttachTransitionSpeed(inventory, Inventory_OnAcquireTransitionSpeed);
            meshesDirty = true;
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            // Same order on load: the inventory must exist before the base class fills it from the
            // tree, and capacities are restored afterwards because loading can reset them.
            EnsureInventory();
            base.FromTreeAttributes(tree, worldForResolving);
            blockVariantMesh.UpdateFromTreeAttributes(tree);
            RefreshSlotCapacities();
            meshesDirty = true;
            RedrawAfterReceivingTreeAttributes(worldForResolving);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            // Writes the variant material after the base data so the saved tree always carries it.
            blockVariantMesh.EnsureTreeAttributes(tree);
        }

        public override void OnBlockBroken(IPlayer? byPlayer = null)
        {
            // Drops only on the server to avoid duplicate items, spawning them at the block
            // centre.
            if (inventory != null && Api?.Side == EnumAppSide.Server)
            {
                DropContents(Pos.ToVec3d().Add(0.5, 0.5, 0.5));
            }

            base.OnBlockBroken(byPlayer);
        }

        public override void DropContents(Vec3d atPos)
        {
            StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
        }

        /// <summary>
        /// Accepts only indexes 0–19 and accepted mushrooms, then allows an empty slot, or an equal
        /// stack (ignoring GlobalConstants.IgnoredStackAttributes) that is still below 64.
        /// </summary>
        public bool CanAcceptIntoBasket(ItemStack? stack, int basketIndex)
        {
            if (inventory == null || Api == null)
            {
                return false;
            }

            if (basketIndex < 0 || basketIndex >= 20)
            {
                return false;
            }

            if (!IsAcceptedMushroom(stack))
            {
                return false;
            }

            var slot = inventory[basketIndex];
            if (slot.Empty || slot.Itemstack == null)
            {
                return true;
            }

            // The null-forgiving operator holds because IsAcceptedMushroom already returned false
            // for a null stack.
            return slot.Itemstack.Equals(Api.World, stack!, GlobalConstants.IgnoredStackAttributes)
                && slot.StackSize < BasketCapacity;
        }

        public bool TryPut(ItemSlot sourceSlot, int basketIndex, int quantity)
        {
            if (Api == null || inventory == null)
            {
                return false;
            }

            if (sourceSlot.Empty || sourceSlot.Itemstack == null)
            {
                return false;
            }

            if (!CanAcceptIntoBasket(sourceSlot.Itemstack, basketIndex))
            {
                return false;
            }

            var targetSlot = inventory[basketIndex];
            // Capacity is reapplied before the transfer in case it was changed since load.
            targetSlot.MaxSlotStackSize = BasketCapacity;
            // Quantity is raised to at least 1 and then limited by the source and by the remaining
            // room: with quantity 10, a source of 10 and a target of 60, it moves min(10, 10, 4) =
            // 4.
            var moveAmount = Math.Min(Math.Min(Math.Max(quantity, 1), sourceSlot.StackSize), BasketCapacity - targetSlot.StackSize);
            if (moveAmount <= 0)
            {
                return false;
            }

            // TryPutInto may move fewer than requested; only a zero result counts as failure.
            var moved = sourceSlot.TryPutInto(Api.World, targetSlot, moveAmount);
            if (moved <= 0)
            {
                return false;
            }

            sourceSlot.MarkDirty();
            targetSlot.MarkDirty();
            MarkVisualDirty();
            return true;
        }

        public bool TryTake(IPlayer? byPlayer, int basketIndex, int quantity)
        {
            if (Api == null || inventory == null)
            {
                return false;
            }

            if (basketIndex < 0 || basketIndex >= 20)
            {
                return false;
            }

            var sourceSlot = inventory[basketIndex];
            if (sourceSlot.Empty || sourceSlot.Itemstack == null)
            {
                return false;
            }

            // int.MaxValue means take the whole stack; any other value is clamped to 1 through the
            // stack size.
            var moveAmount = quantity == int.MaxValue ? sourceSlot.StackSize : Math.Min(Math.Max(quantity, 1), sourceSlot.StackSize);
            // The helper handles giving the items to the player or dropping them, offset to the
            // block centre; a false return leaves the visuals untouched.
            if (!StorageTransferUtil.TryTakeFromSlot(
                    Api,
                    Pos,
                    byPlayer,
                    sourceSlot,
                    moveAmount,
                    new Vec3d(0.5, 0.5, 0.5)))
            {
                return false;
            }

            MarkVisualDirty();
            return true;
        }

        /// <summary>
        /// Reports the item's own max stack size, at least 1, and 1 for an invalid index or an
        /// empty slot.
        /// </summary>
        public int GetTakeStackSize(int basketIndex)
        {
            if (inventory == null || basketIndex < 0 || basketIndex >= 20)
            {
                return 1;
            }

            var stack = inventory[basketIndex].Itemstack;
            return Math.Max(1, stack?.Collectible?.MaxStackSize ?? 1);
        }

        public override void GetBlockInfo(IPlayer? forPlayer, StringBuilder sb)
        {
            // The selection box index doubles as the basket index; anything outside 0–19 falls
            // back to the base info.
            var basketIndex = forPlayer?.CurrentBlockSelection?.SelectionBoxIndex ?? -1;
            if (inventory == null || basketIndex < 0 || basketIndex >= 20)
            {
                base.GetBlockInfo(forPlayer, sb);
                return;
            }

            var slot = inventory[basketIndex];
            if (slot.Empty || slot.Itemstack == null)
            {
                sb.AppendLine(Lang.Get("Empty"));
                return;
            }

            sb.AppendLine($"{slot.StackSize}x {slot.Itemstack.GetName()}");
            // The perish-rate line is added only when freshness info was written, so
            // non-perishable stacks show just the count and name.
            if (FoodStorageUtil.TryAppendFreshnessInfo(Api, slot, sb))
            {
                AppendPerishRateInfo(sb);
            }
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            // Only the client draws; returning true on the server keeps the default block mesh.
            if (Api?.Side != EnumAppSide.Client)
            {
                return true;
            }

            var capi = Api as ICoreClientAPI;
            if (capi == null || Block == null || inventory == null)
            {
                return true;
            }

            // Stacks are resolved before any mesh is built from them.
            inventory.ResolveBlocksOrItems();
            // The block mesh is rebuilt only when flagged or missing; passing meshesDirty lets the
            // cache force a regeneration instead of reusing its copy.
            if (meshesDirty || blockMesh == null)
            {
                blockMesh = blockVariantMesh.GetOrCreateBlockMesh(capi, Block, Pos, meshesDirty);
                meshesDirty = false;
            }

            if (blockMesh != null)
            {
                mesher.AddMeshData(blockMesh);
            }

            // An exception in any slot skips every remaining slot for this pass and is only
            // logged, while the block mesh stays added.
            try
            {
                for (var slotIndex = 0; slotIndex < inventory.Count; slotIndex++)
                {
                    AddBasketMeshes(mesher, slotIndex);
                }
            }
            catch (Exception ex)
            {
                Api.World.Logger.Warning("Mushroom baskets mesh skipped: {0}", ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Returns no matrices because piles are positioned manually in AddBasketMeshes rather than
        /// by the display base class.
        /// </summary>
        protected override float[][] genTransformationMatrices()
        {
            return Array.Empty<float[]>();
        }

        private void AddBasketMeshes(ITerrainMeshPool mesher, int basketIndex)
        {
            var stack = inventory?[basketIndex].Itemstack;
            var slot = inventory?[basketIndex];
            if (slot == null || stack == null || stack.StackSize <= 0)
            {
                return;
            }

            // Cloned so the ground-storage transform does not alter the cached item mesh.
            var itemMesh = getOrCreateMesh(slot, basketIndex).Clone();
            var transform = DisplayMeshLayout.GetGroundStorageOrGroundTransform(stack);
            DisplayMeshLayout.ApplyModelTransform(itemMesh, transform);
            var baseBounds = DisplayMeshLayout.Measure(itemMesh);
            // The base pose comes from the debug state for this block's facing target, and falls
            // back to GetDefaultRenderPose-style boxes when nothing is edited.
            var basePose = RenderFillBoundsDebugState.GetPose(CreateRenderBoundsTarget(Block, Pos), basketIndex);
            var fillDebugPose = GetFillDebugPose(basketIndex);
            var box = basePose.Box;
            // Each dimension is clamped to at least 0.001 so fitting and spacing never work from a
            // zero-sized box.
            var width = Math.Max(0.001f, box.X2 - box.X1);
            var height = Math.Max(0.001f, box.Y2 - box.Y1);
            var depth = Math.Max(0.001f, box.Z2 - box.Z1);
            // Anchors the pile at the centre of the box floor.
            var surfaceX = (box.X1 + box.X2) * 0.5f;
            var surfaceY = box.Y1;
            var surfaceZ = (box.Z1 + box.Z2) * 0.5f;
            var itemCode = stack.Collectible?.Code?.ToString()?.ToLowerInvariant();
            var hasClutterOverride = ClutterDebugState.IsEditableOverride(DebugProfile, itemCode);
            var hasManualPileEdits = hasClutterOverride && ClutterDebugState.HasManualPileEdits(DebugProfile, itemCode);
            var pieceCount = GetVisibleMushroomPieceCount(stack.StackSize);
            if (hasClutterOverride)
            {
                var pieceCountOverride = ClutterDebugState.GetVisiblePileCountOverride(DebugProfile, itemCode);
                if (pieceCountOverride > 0)
                {
                    // The upper bound is max(override, 12), so a positive override is never
                    // reduced: 20 stays 20 and 5 stays 5.
                    pieceCount = Math.Clamp(pieceCountOverride, 1, Math.Max(pieceCountOverride, MaxDebugPiles));
                }
            }

            // A per-item shape-class override wins over the auto-resolved class, and the chosen
            // class is recorded for the debug tools.
            var shapeClass = ClutterDebugState.TryGetItemShapeClassOverride(DebugProfile, itemCode, out var shapeClassOverride)
                ? shapeClassOverride
                : DisplayItemAutoLayoutResolver.ResolveShapeClassForDebug(stack, Api, DebugProfile.Key);
            ClutterDebugState.RecordResolvedClass(DebugProfile, itemCode, shapeClass);
            var classScaleMultiplier = hasClutterOverride ? ClutterDebugState.GetExtraScaleMultiplier(DebugProfile, itemCode) : DefaultMushroomPileScaleMultiplier;
            var classSeparationMultiplier = hasClutterOverride ? ClutterDebugState.GetExtraSeparationMultiplier(DebugProfile, itemCode) : DefaultMushroomPileSeparationMultiplier;
            // Each pile piece is fitted into 34% of the box width and depth and 72% of its height
            // before the multipliers are applied.
            var pileExtentWidth = width * 0.34f;
            var pileExtentDepth = depth * 0.34f;
            // Final scale is the fit scale times the basket fill pose, the per-item factor and the
            // per-class factor.
            var minScale = DisplayMeshLayout.UniformScaleToFit(baseBounds, pileExtentWidth, height * 0.72f, pileExtentDepth) * fillDebugPose.Scale * classScaleMultiplier * ClutterDebugState.GetClassExtraScaleMultiplier(DebugProfile, shapeClass);
            var visualSide = BlockBoxUtil.GetFacingYRotationDeg(Block);
            var classSpacingMultiplier = classSeparationMultiplier * ClutterDebugState.GetClassExtraSeparationMultiplier(DebugProfile, shapeClass);
            // Pitch, offsets and rotations each sum three layers: base or fill pose, per-item
            // override (only when editable) and per-class value.
            var pileSurfacePitchDeg = basePose.SurfacePitchDeg
                + (hasClutterOverride ? ClutterDebugState.GetSurfacePitchDeg(DebugProfile, itemCode) : 0f)
                + ClutterDebugState.GetClassSurfacePitchDeg(DebugProfile, shapeClass);
            var scatterXOffset = fillDebugPose.OffsetX + (hasClutterOverride ? ClutterDebugState.GetWholePileXOffset(DebugProfile, itemCode) : 0f) + ClutterDebugState.GetClassWholePileXOffset(DebugProfile, shapeClass);
            var scatterYOffset = fillDebugPose.OffsetY + (hasClutterOverride ? ClutterDebugState.GetWholePileYOffset(DebugProfile, itemCode) : 0f) + ClutterDebugState.GetClassWholePileYOffset(DebugProfile, shapeClass);
            var scatterZOffset = fillDebugPose.OffsetZ + (hasClutterOverride ? ClutterDebugState.GetWholePileZOffset(DebugProfile, itemCode) : 0f) + ClutterDebugState.GetClassWholePileZOffset(DebugProfile, shapeClass);
            var wholePileRotX = basePose.RotX + fillDebugPose.RotX + (hasClutterOverride ? ClutterDebugState.GetWholePileRotationX(DebugProfile, itemCode) : 0f) + ClutterDebugState.GetClassWholePileRotationX(DebugProfile, shapeClass);
            var wholePileRotY = basePose.RotY + fillDebugPose.RotY + (hasClutterOverride ? ClutterDebugState.GetWholePileRotationY(DebugProfile, itemCode) : 0f) + ClutterDebugState.GetClassWholePileRotationY(DebugProfile, shapeClass);
            var wholePileRotZ = basePose.RotZ + fillDebugPose.RotZ + (hasClutterOverride ? ClutterDebugState.GetWholePileRotationZ(DebugProfile, itemCode) : 0f) + ClutterDebugState.GetClassWholePileRotationZ(DebugProfile, shapeClass);
            for (var pieceIndex = 0; pieceIndex < pieceCount; pieceIndex++)
            {
                // Manual per-piece edits replace the default scatter only when the item has both
                // an editable override and recorded pile edits.
                var perPieceOffset = hasManualPileEdits
                    ? ClutterDebugState.GetPileOffset(DebugProfile, itemCode, pieceIndex)
                    : GetDefaultPileOffsetForIndex(pieceIndex);
                var pieceScale = hasManualPileEdits ? ClutterDebugState.GetPileScale(DebugProfile, itemCode, pieceIndex) : 1f;
                var pieceRotX = hasManualPileEdits ? ClutterDebugState.GetPileRotationX(DebugProfile, itemCode, pieceIndex) : 0f;
                var pieceRotZ = hasManualPileEdits ? ClutterDebugState.GetPileRotationZ(DebugProfile, itemCode, pieceIndex) : 0f;
                // Integer division lifts pieces 9 and above one step: indexes 0–8 get 0, and 9–17
                // get min(height × 0.12, 0.012).
                var verticalLift = (pieceIndex / 9) * Math.Min(height * 0.12f, 0.012f);
                // Only X and Z are multiplied by the spacing factor; the offset's W yaw is added
                // to the whole-pile Y rotation.
                DisplayMeshLayout.AddAnchoredMeshOnSurface(
                    mesher,
                    itemMesh,
                    baseBounds,
                    visualSide,
                    surfaceX,
                    surfaceY,
                    surfaceZ,
                    (perPieceOffset.X * classSpacingMultiplier) + scatterXOffset,
                    perPieceOffset.Y + scatterYOffset + verticalLift,
                    (perPieceOffset.Z * classSpacingMultiplier) + scatterZOffset,
                    pileSurfacePitchDeg,
                    perPieceOffset.W + wholePileRotY,
                    pieceRotX + wholePileRotX,
                    pieceRotZ + wholePileRotZ,
                    minScale * pieceScale);
            }
        }

        /// <summary>
        /// The item path must start with "mushroom-" and contain "-normal", so "mushroom-x-normal"
        /// passes and "mushroom-x" does not.
        /// </summary>
        public static bool IsAcceptedMushroom(ItemStack? stack)
        {
            var path = stack?.Collectible?.Code?.Path;
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            if (!path.StartsWith("mushroom-", StringComparison.Ordinal))
            {
                return false;
            }

            return path.Contains("-normal", StringComparison.Ordinal);
        }

        private void EnsureInventory()
        {
            // Creates the inventory through CreateInventory when it is missing and reapplies the
            // 64 cap through the callback.
            InventoryLifecycleHelper.Ensure(ref inventory, CreateInventory, _ =>
            {
                RefreshSlotCapacities();
            });
        }

        private void RefreshSlotCapacities()
        {
            if (inventory == null)
            {
                return;
            }

            for (var index = 0; index < inventory.Count; index++)
            {
                inventory[index].MaxSlotStackSize = BasketCapacity;
            }
        }

        /// <summary>
        /// Flags the block mesh for rebuild and marks the entity dirty with a redraw so clients
        /// re-tessellate.
        /// </summary>
        private void MarkVisualDirty()
        {
            meshesDirty = true;
            this.MarkDirty(true);
        }

        internal void DebugRefreshVisuals()
        {
            meshesDirty = true;
            this.MarkDirty(true);
            // Also marks the block dirty in the world so a debug edit redraws even when no
            // inventory change happened.
            Api?.World.BlockAccessor.MarkBlockDirty(Pos);
        }

        /// <summary>
        /// Only perishing is adjusted; every other transition runs at speed 1.
        /// </summary>
        private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType transType, ItemStack stack, float baseMul)
        {
            if (transType != EnumTransitionType.Perish)
            {
                return 1f;
            }

            return ProduceStoragePerishDefaults.AsFinalTransitionMultiplier(GetTargetPerishRate(), baseMul);
        }

        private void AppendPerishRateInfo(StringBuilder sb)
        {
            FoodStorageUtil.AppendPerishRateInfo(sb, GetTargetPerishRate());
        }

        /// <summary>
        /// Without an Api the config value is converted directly; otherwise the container perish
        /// rate at this position is multiplied by the configured factor.
        /// </summary>
        private float GetTargetPerishRate()
        {
            var configured = AlteVik.Core.CoreModSystem.ServerConfig.MushroomBasketsPerishMultiplier;
            if (Api == null)
            {
                return ProduceStoragePerishDefaults.ToFinalPerishRateFromConfig(configured);
            }

            var configuredMultiplier = ProduceStoragePerishDefaults.GetMultiplierFromConfig(configured);
            return VanillaContainerPerishRateUtil.GetPerishRate(Api, Pos) * configuredMultiplier;
        }

        private static InventoryGeneric CreateInventory()
        {
            // Allocates 20 slots and caps each at 64 up front, so a fresh inventory already has
            // the basket capacity.
            var created = new InventoryGeneric(
                20,
                "mushroombaskets-0",
                null,
                null);
            for (var index = 0; index < created.Count; index++)
            {
                created[index].MaxSlotStackSize = BasketCapacity;
            }

            return created;
        }

        /// <summary>
        /// Maps the fill ratio onto 1–12 pieces, rounding up: 1 item gives ceil(0.1875) = 1, 32
        /// gives 6, and 64 or more gives 12.
        /// </summary>
        private static int GetVisibleMushroomPieceCount(int stackSize)
        {
            if (stackSize <= 0)
            {
                return 0;
            }

            var ratio = GameMath.Clamp(stackSize / (float)BasketCapacity, 0f, 1f);
            var pieceCount = (int)Math.Ceiling(ratio * MaxVisibleMushroomPieces);
            return GameMath.Clamp(pieceCount, 1, MaxVisibleMushroomPieces);
        }

        /// <summary>
        /// Indexes past the twelve table entries fall on a 4 × 3 grid. For index 13: column 1, row
        /// 0, x = -0.04, z = -0.12, raise 0.006, and yaw (481 % 81) − 40 = 36. Yaw always stays
        /// within −40 to 40.
        /// </summary>
        private static Vec4f GetDefaultPileOffsetForIndex(int index)
        {
            if (index < DefaultPileOffsets.Length)
            {
                return DefaultPileOffsets[index];
            }

            var column = index % 4;
            var row = (index / 4) % 3;
            var x = -0.12f + column * 0.08f;
            var z = -0.12f + row * 0.12f;
            var raise = 0.006f * (index / DefaultPileOffsets.Length);
            var yaw = (index * 37) % 81 - 40;
            return new Vec4f(x, raise, z, yaw);
        }

        /// <summary>
        /// Returns a clone so callers can edit it without changing the stored pose; baskets without
        /// an override get a default pose.
        /// </summary>
        internal static FillMeshDebugPose GetFillDebugPose(int basketIndex)
        {
            basketIndex = ClampBasketIndex(basketIndex);
            return FillDebugOverrides.TryGetValue(basketIndex, out var pose)
                ? pose.Clone()
                : new FillMeshDebugPose();
        }

        /// <summary>
        /// Stores a normalized clone, so later changes to the caller's object do not leak into the
        /// shared table.
        /// </summary>
        internal static void SetFillDebugPose(int basketIndex, FillMeshDebugPose pose)
        {
            basketIndex = ClampBasketIndex(basketIndex);
            var normalized = pose.Clone();
            normalized.Normalize();
            FillDebugOverrides[basketIndex] = normalized;
        }

        internal static void ResetFillDebugPose(int basketIndex)
        {
            FillDebugOverrides.Remove(ClampBasketIndex(basketIndex));
        }

        internal static void ResetAllFillDebugPoses()
        {
            FillDebugOverrides.Clear();
        }

        /// <summary>
        /// Formats every field with up to six decimals and an "f" suffix.
        /// </summary>
        internal static string ExportFillDebugPose(int basketIndex)
        {
            basketIndex = ClampBasketIndex(basketIndex);
            var pose = GetFillDebugPose(basketIndex);
            return $"Mushroom baskets fill transform\n" +
                   $"basketIndex: {basketIndex}\n" +
                   $"offsetX: {pose.OffsetX:0.######}f\n" +
                   $"offsetY: {pose.OffsetY:0.######}f\n" +
                   $"offsetZ: {pose.OffsetZ:0.######}f\n" +
                   $"rotX: {pose.RotX:0.######}f\n" +
                   $"rotY: {pose.RotY:0.######}f\n" +
                   $"rotZ: {pose.RotZ:0.######}f\n" +
                   $"scale: {pose.Scale:0.######}f";
        }

        /// <summary>
        /// Out-of-range indexes map to the end baskets, so 25 becomes 19 and −3 becomes 0.
        /// </summary>
        private static int ClampBasketIndex(int basketIndex)
        {
            return GameMath.Clamp(basketIndex, 0, 19);
        }

    }
}
