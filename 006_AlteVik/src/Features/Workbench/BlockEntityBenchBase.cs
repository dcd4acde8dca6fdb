/*
 * Runs a workbench block entity whose inventory has a run of drawer slots, from DrawerSlotOffset
 * up to DrawerSlotEndExclusive, grouped into drawers of DrawerSectionsPerDrawer sections. Each
 * drawer's open flag is saved to and restored from tree attributes, and on the client drives
 * drawer animations, a static block mesh and uploaded per-slot item meshes. Item moves go through
 * CanAcceptInSlot, ResolveInsertSlot and TryPut or TryTake, and each successful move ends in
 * MarkStorageDirty, which flags both mesh caches, syncs the block and refreshes the drawer item
 * renderer. Rendering is lazy: state changes only set dirty flags, and OnTesselation and
 * EnsureUploadedDrawerMeshes rebuild what is flagged. Subclasses supply the counts, codes, item
 * meshes and hooks through the abstract and virtual members.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.Workbench
{
    public abstract class BlockEntityBenchBase : BlockEntityDisplay
    {
        /// <summary>
        /// Logical open state per drawer. Its length comes from the constructor's drawerCount and
        /// bounds every index check on drawers, while the tree attribute loops use DrawerCount, so
        /// the two must agree.
        /// </summary>
        private readonly bool[] drawerOpen;
        /// <summary>
        /// Per-drawer time in Environment.TickCount64 milliseconds before which an open drawer may
        /// not close; set to 0 when the drawer is closed.
        /// </summary>
        private readonly long[] drawerCanCloseAtMs;
        /// <summary>
        /// Uploaded item meshes indexed by local slot, which is slotIndex minus DrawerSlotOffset.
        /// The array is sized by the constructor's drawerSlotCount, and entries are disposed and
        /// nulled in DisposeUploadedDrawerMeshes.
        /// </summary>
        private readonly MultiTextureMeshRef[] uploadedDrawerMeshRefs;
        /// <summary>
        /// Bounds measured alongside each entry of uploadedDrawerMeshRefs; reset to
        /// DisplayMeshBounds.Empty whenever the refs are disposed.
        /// </summary>
        private readonly DisplayMeshBounds[] uploadedDrawerMeshBounds;
        private readonly string inventoryClassName;
        private readonly int initialSlotCount;

        protected InventoryGeneric inventory;
        protected MeshData staticBlockMesh;
        protected readonly Dictionary<string, MeshData> meshCache = new Dictionary<string, MeshData>();
        /// <summary>
        /// Both dirty flags start true, so the first tesselation and the first
        /// EnsureUploadedDrawerMeshes call build their meshes.
        /// </summary>
        protected bool staticBlockMeshDirty = true;
        protected bool uploadedDrawerMeshesDirty = true;

        /// <summary>
        /// True once EnsureAnimationSystem has built the animator; cleared by
        /// DisposeClientResources and ResetAnimationSystem so the next Ensure call rebuilds it.
        /// </summary>
        private bool animationReady;
        /// <summary>
        /// Guards against registering OnEventBusEvent twice when Initialize runs again;
        /// DisposeClientResources clears it after unregistering.
        /// </summary>
        private bool eventListenerRegistered;
        private BlockEntityAnimationUtil animationUtil;
        private DrawerItemRendererBase drawerItemRenderer;

        /// <summary>
        /// Variant state is read from and written to tree attributes; it supplies the texture
        /// source and the cache key suffix for both the static and the animated mesh.
        /// </summary>
        private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");

        /// <summary>
        /// Minimum time after opening before the same drawer may be closed. ToggleDrawer sets the
        /// deadline and CanCloseDrawerNow checks it.
        /// </summary>
        private const int OpenAnimationDurationMs = 734;

        /// <summary>
        /// Array sizes come from the arguments rather than the abstract properties. The inventory
        /// is created immediately, so Inventory is non-null from construction onward.
        /// </summary>
        protected BlockEntityBenchBase(int drawerCount, int drawerSlotCount, int slotCount, string inventoryClassName)
        {
            drawerOpen = new bool[drawerCount];
            drawerCanCloseAtMs = new long[drawerCount];
            uploadedDrawerMeshRefs = new MultiTextureMeshRef[drawerSlotCount];
            uploadedDrawerMeshBounds = new DisplayMeshBounds[drawerSlotCount];
            initialSlotCount = slotCount;
            this.inventoryClassName = inventoryClassName;
            inventory = CreateInventory();
        }

        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => inventoryClassName;
        /// <summary>
        /// All slots count as displayed items, not only the drawer slots.
        /// </summary>
        public override int DisplayedItems => SlotCount;
        public override string AttributeTransformCode => "inDrawerTransform";
        /// <summary>
        /// One past the last drawer slot; for example, an offset of 4 and 12 drawer slots give 16.
        /// </summary>
        protected virtual int DrawerSlotEndExclusive => DrawerSlotOffset + DrawerSlotCount;

        protected abstract int DrawerCount { get; }
        protected abstract int DrawerSlotOffset { get; }
        protected abstract int DrawerSlotCount { get; }
        protected abstract int DrawerSectionsPerDrawer { get; }
        protected abstract int SlotCount { get; }
        protected abstract float MaxDrawerTravel { get; }
        protected abstract string BenchCode { get; }
        protected abstract IReadOnlyDictionary<string, string> MaterialTextureTemplates { get; }
        protected abstract string[] DrawerOpenAnimationCodes { get; }
        protected abstract string[] DrawerElementNames { get; }

        protected abstract DrawerItemRendererBase CreateDrawerItemRenderer(ICoreClientAPI clientApi);

        protected virtual bool IsAcceptedForSlot(ItemStack stack, int slotIndex)
        {
            return true;
        }

        protected virtual void EnsureSlotCapacity(ItemSlot slot, int slotIndex, ItemStack sourceStack)
        {
            // Default capacity depends on the incoming stack. It is reapplied before every
            // acceptance check and move, so a slot's limit follows whatever item is being placed.
            slot.MaxSlotStackSize = ConfiguredStorageCapacity.DrawerSlot(sourceStack);
        }

        protected virtual int GetMoveBudget(ItemSlot sourceSlot, ItemSlot target, int slotIndex, int quantity)
        {
            // Takes the smallest of the requested amount, what the source holds and the free room
            // in the target. Example: quantity 10, source 6, target max 32 holding 30 gives
            // min(min(10, 6), 2) = 2.
            return Math.Min(
                Math.Min(quantity, sourceSlot.StackSize),
                target.MaxSlotStackSize - target.StackSize);
        }

        protected static bool ShouldUseOversizedSlotMerge(ItemSlot target, ItemStack sourceStack)
        {
            // Falls back to 64 when the collectible is unknown, and Max(1, …) keeps a zero stack
            // size from counting. The result is true when the slot holds more than one normal
            // stack, such as a limit of 256 against 64.
            int sourceMaxStackSize = Math.Max(1, sourceStack.Collectible?.MaxStackSize ?? 64);
            return target.MaxSlotStackSize > sourceMaxStackSize;
        }

        protected virtual int MoveIntoTargetSlot(ItemSlot sourceSlot, ItemSlot target, int slotIndex, int moveBudget, ItemStack sourceStack)
        {
            // The default move hands off to TryPutInto and returns the count it actually moved;
            // TryPut treats 0 as failure.
            return sourceSlot.TryPutInto(Api.World, target, moveBudget);
        }

        protected virtual void OnSlotPut(int slotIndex)
        {
        }

        protected virtual void OnSlotTaken(int slotIndex)
        {
        }

        protected abstract MeshData GetOrCreateMesh(ItemSlot slot, int slotIndex);

        protected virtual void RefreshStoredSlotCapacities()
        {
            // Reapplies EnsureSlotCapacity to every slot from 0 to Count. A null inventory gives a
            // count of 0, so nothing runs.
            InventoryLifecycleHelper.RefreshSlotCapacities(
                inventory,
                0,
                inventory?.Count ?? 0,
                EnsureSlotCapacity);
        }

        protected virtual float GetTransitionSpeedMultiplier(EnumTransitionType transType, ItemStack stack, float baseMul)
        {
            // Spoilage and other transition rates for stored stacks come from FoodStorageUtil,
            // based on this block's position.
            return FoodStorageUtil.GetTransitionSpeedMultiplier(Api, Pos, transType, stack, baseMul);
        }

        protected virtual void ClearAdditionalMeshCaches()
        {
        }

        protected virtual void OnStorageMarkedDirty()
        {
            ClearAdditionalMeshCaches();
        }

        protected virtual void OnTransformEdited()
        {
            // Cached slot meshes were built with the old transforms, so all of them are dropped.
            meshCache.Clear();
            ClearAdditionalMeshCaches();
        }

        protected virtual void OnBeforeRedrawAfterReceivingTreeAttributes()
        {
            ClearAdditionalMeshCaches();
        }

        protected virtual void OnDisposeClientResources()
        {
            ClearAdditionalMeshCaches();
        }

        protected virtual void AfterTesselateStaticBlockMesh(MeshData mesh)
        {
        }

        protected virtual void ConfigureAnimationUtil(BlockEntityAnimationUtil util)
        {
        }

        protected abstract bool TryResolveTooltipSlotIndex(BlockSelection selection, out int slotIndex);

        private InventoryGeneric CreateInventory()
        {
            // The inventory id is the class name plus "-0", and the slot count is the one captured
            // in the constructor.
            return new InventoryGeneric(initialSlotCount, inventoryClassName + "-0", null, null);
        }

        private void EnsureInventory()
        {
            // Recreates the inventory only if it has become null, so it is safe to call from both
            // Initialize and FromTreeAttributes.
            InventoryLifecycleHelper.Ensure(ref inventory, CreateInventory);
        }

        private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType transType, ItemStack stack, float baseMul)
        {
            return GetTransitionSpeedMultiplier(transType, stack, baseMul);
        }

        public override void Initialize(ICoreAPI api)
        {
            // The inventory must exist before base.Initialize binds it. Stacks are resolved before
            // capacities are refreshed, because EnsureSlotCapacity reads each stack's collectible.
            EnsureInventory();
            base.Initialize(api);
            inventory.ResolveBlocksOrItems();
            RefreshStoredSlotCapacities();
            InventoryLifecycleHelper.AttachTransitionSpeed(inventory, Inventory_OnAcquireTransitionSpeed);
            // Runs on both sides, before the client-only work.
            MultiblockFootprintRepair.EnsureMonolithicFootprint(api, Block, Pos);

            // The server stops here; the event listener, animator and renderer below exist only on
            // the client.
            if (api.Side != EnumAppSide.Client)
            {
                return;
            }

            if (!eventListenerRegistered)
            {
                api.Event.RegisterEventBusListener(OnEventBusEvent);
                eventListenerRegistered = true;
            }

            EnsureAnimationSystem();
            EnsureDrawerRenderer();
            // At load there is no earlier state to animate from, so every drawer snaps straight to
            // its stored position.
            SyncDrawerAnimations(previousDrawerStates: null, snapToState: true);
            RefreshClientVisuals();
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            EnsureInventory();
            // Api is still null while the entity arrives in a chunk packet before Initialize, so
            // the drawers then snap to their stored state instead of animating.
            bool clientSideReceive = Api == null;
            // Takes a copy before base.FromTreeAttributes and the loop below overwrite drawerOpen,
            // so changes can be detected afterwards.
            bool[] previousDrawerStates = (bool[])drawerOpen.Clone();

            base.FromTreeAttributes(tree, worldForResolving);
            // A changed variant makes the animator's textured mesh stale, so it is disposed and
            // rebuilt later by EnsureAnimationSystem.
            if (blockVariantMesh.UpdateFromTreeAttributes(tree))
            {
                ResetAnimationSystem();
            }

            // Resolving stacks needs Api. When the data arrives before Initialize, Initialize does
            // this step itself later.
            if (Api != null)
            {
                inventory.ResolveBlocksOrItems();
                RefreshStoredSlotCapacities();
            }

            for (int drawer = 0; drawer < DrawerCount; drawer++)
            {
                // A missing key reads as closed.
                drawerOpen[drawer] = tree.GetBool($"drawerOpen{drawer}", false);
            }

            staticBlockMeshDirty = true;
            uploadedDrawerMeshesDirty = true;

            if (worldForResolving.Side != EnumAppSide.Client)
            {
                return;
            }

            EnsureAnimationSystem();
            EnsureDrawerRenderer();
            // Once the entity is initialized, only drawers whose flag changed animate. For
            // example, drawer 1 going from false to true starts its opening animation while the
            // others stay put.
            SyncDrawerAnimations(clientSideReceive ? null : previousDrawerStates, clientSideReceive);
            RefreshClientVisuals();

            RedrawAfterReceivingTreeAttributes(worldForResolving);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            // Writes the variant attributes, so FromTreeAttributes on the client can detect a
            // variant change.
            blockVariantMesh.EnsureTreeAttributes(tree);

            for (int drawer = 0; drawer < DrawerCount; drawer++)
            {
                tree.SetBool($"drawerOpen{drawer}", drawerOpen[drawer]);
            }
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            // Contents are spawned only on the server side, at the block centre.
            if (Api?.Side == EnumAppSide.Server)
            {
                DropContents(Pos.ToVec3d().Add(0.5, 0.5, 0.5));
            }

            // Breaking, removing and unloading the block all release the animator, renderer, GPU
            // meshes and event listener.
            DisposeClientResources();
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
            // The new block may have a different shape or rotation, so the static mesh is rebuilt
            // on the next tesselation.
            staticBlockMeshDirty = true;
        }

        public override void DropContents(Vec3d atPos)
        {
            StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            // Falls back to the base tooltip when the player is not looking at a slot that
            // TryResolveTooltipSlotIndex can map.
            if (inventory == null || !TryGetHoveredCustomSlotIndex(forPlayer, out int slotIndex))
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

            // Writes a line such as "12x Name", then lets subclasses add per-slot details.
            sb.AppendLine($"{slot.StackSize}x {slot.Itemstack.GetName()}");
            AppendOccupiedSlotInfo(slotIndex, slot, sb);
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            if (Api?.Side != EnumAppSide.Client || capi == null || Block == null || inventory == null)
            {
                return true;
            }

            // Stacks are resolved again so their collectibles are available to the mesh builders
            // below.
            inventory.ResolveBlocksOrItems();

            // While any drawer is open or still moving, the static body is left out, and the
            // animated mesh set up in EnsureAnimationSystem stands in for it.
            if (!HasDynamicDrawerVisuals())
            {
                if (staticBlockMeshDirty || staticBlockMesh == null)
                {
                    RebuildStaticBlockMesh();
                }

                if (staticBlockMesh != null)
                {
                    // The matrix rotates the mesh about the block's vertical centre line.
                    mesher.AddMeshData(staticBlockMesh, GetStaticBlockMeshMatrix(), 1);
                }
            }

            // Slot meshes are added whether or not the drawers are moving.
            AddStaticSlotMeshes(mesher);

            // The display behavior contributes its own meshes, if the block has one.
            BEBehaviorWorkbenchDisplay displayBehavior = GetBehavior<BEBehaviorWorkbenchDisplay>();
            displayBehavior?.OnTesselation(mesher, tessThreadTesselator);
            return true;
        }

        protected virtual void AddStaticSlotMeshes(ITerrainMeshPool mesher)
        {
        }

        protected virtual void AppendOccupiedSlotInfo(int slotIndex, ItemSlot slot, StringBuilder sb)
        {
        }

        public virtual bool CanAcceptInSlot(ItemStack stack, int slotIndex)
        {
            // Rejects a missing API, inventory or stack, an out-of-range index and anything the
            // subclass refuses. An empty slot then accepts the stack, and an occupied one accepts
            // it only if it holds the same item and still has room.
            if (inventory == null || Api == null || stack == null)
            {
                return false;
            }

            if (slotIndex < 0 || slotIndex >= inventory.Count)
            {
                return false;
            }

            if (!IsAcceptedForSlot(stack, slotIndex))
            {
                return false;
            }

            ItemSlot target = inventory[slotIndex];
            // The capacity is set from the incoming stack before the room check, which also
            // updates the slot's limit when the stack is then rejected.
            EnsureSlotCapacity(target, slotIndex, stack);
            if (target.Empty || target.Itemstack == null)
            {
                return true;
            }

            // Stack equality ignores the attributes in GlobalConstants.IgnoredStackAttributes.
            return target.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes) &&
                target.StackSize < target.MaxSlotStackSize;
        }

        public virtual bool TryPut(ItemSlot sourceSlot, int slotIndex, int quantity)
        {
            if (Api == null || inventory == null || slotIndex < 0 || slotIndex >= inventory.Count)
            {
                return false;
            }

            if (sourceSlot.Empty || sourceSlot.Itemstack == null || quantity <= 0)
            {
                return false;
            }

            ItemStack sourceStack = sourceSlot.Itemstack;
            // Within a drawer the target may move to a section that already holds this item, or to
            // an empty one.
            slotIndex = ResolveInsertSlot(sourceStack, slotIndex);
            // The check runs again because ResolveInsertSlot returns the original slot when
            // nothing better exists.
            if (!CanAcceptInSlot(sourceStack, slotIndex))
            {
                return false;
            }

            ItemSlot target = inventory[slotIndex];
            EnsureSlotCapacity(target, slotIndex, sourceStack);
            int moveBudget = GetMoveBudget(sourceSlot, target, slotIndex, quantity);
            if (moveBudget <= 0)
            {
                return false;
            }

            int moved = MoveIntoTargetSlot(sourceSlot, target, slotIndex, moveBudget, sourceStack);
            if (moved <= 0)
            {
                return false;
            }

            // On success the subclass hook runs first, then both slots are marked dirty, then the
            // storage is resynced and redrawn.
            OnSlotPut(slotIndex);
            sourceSlot.MarkDirty();
            target.MarkDirty();
            MarkStorageDirty();
            return true;
        }

        public virtual int ResolveInsertSlot(ItemStack stack, int preferredSlotIndex)
        {
            if (inventory == null || stack == null)
            {
                return preferredSlotIndex;
            }

            // Slots outside the drawer range are never redirected.
            if (preferredSlotIndex < DrawerSlotOffset || preferredSlotIndex >= DrawerSlotEndExclusive)
            {
                return preferredSlotIndex;
            }

            if (CanAcceptInSlot(stack, preferredSlotIndex))
            {
                return preferredSlotIndex;
            }

            // Example: offset 4, 3 sections per drawer and preferred slot 9 give drawer (9-4)/3 =
            // 1 and firstSlot 7, so slots 7, 8 and 9 are scanned.
            int drawer = (preferredSlotIndex - DrawerSlotOffset) / DrawerSectionsPerDrawer;
            int firstSlot = DrawerSlotOffset + (drawer * DrawerSectionsPerDrawer);
            int emptySlot = -1;

            for (int offset = 0; offset < DrawerSectionsPerDrawer; offset++)
            {
                int slotIndex = firstSlot + offset;
                ItemSlot slot = inventory[slotIndex];
                if (!CanAcceptInSlot(stack, slotIndex))
                {
                    continue;
                }

                // A section already holding the same item wins at once; otherwise the first empty
                // acceptable section is remembered.
                if (!slot.Empty && slot.Itemstack != null &&
                    Api != null && slot.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes))
                {
                    return slotIndex;
                }

                if (emptySlot < 0 && slot.Empty)
                {
                    emptySlot = slotIndex;
                }
            }

            // With no match and no empty section, the preferred slot comes back and TryPut's
            // acceptance check rejects it.
            return emptySlot >= 0 ? emptySlot : preferredSlotIndex;
        }

        public virtual bool TryTake(IPlayer byPlayer, int slotIndex, int quantity)
        {
            if (Api == null || inventory == null || slotIndex < 0 || slotIndex >= inventory.Count)
            {
                return false;
            }

            ItemSlot slot = inventory[slotIndex];
            if (slot.Empty)
            {
                return false;
            }

            // int.MaxValue asks for the whole stack; any other request takes at least 1, and
            // TakeOut may return fewer than asked.
            int takeQuantity = quantity == int.MaxValue ? slot.StackSize : Math.Max(1, quantity);
            ItemStack taken = slot.TakeOut(takeQuantity);
            if (taken == null || taken.StackSize <= 0)
            {
                return false;
            }

            // Whatever the player's inventory cannot take is dropped at the block centre, so the
            // taken items are never lost.
            if (!byPlayer.InventoryManager.TryGiveItemstack(taken))
            {
                Api.World.SpawnItemEntity(taken, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
            }

            OnSlotTaken(slotIndex);
            slot.MarkDirty();
            MarkStorageDirty();
            return true;
        }

        public int GetTakeStackSize(int slotIndex)
        {
            if (inventory == null || slotIndex < 0 || slotIndex >= inventory.Count)
            {
                return 1;
            }

            ItemStack stack = inventory[slotIndex].Itemstack;
            // One full stack of the stored item, with a minimum of 1; an empty slot gives 1.
            return Math.Max(1, stack?.Collectible?.MaxStackSize ?? 1);
        }

        public bool ToggleDrawer(int drawerIndex)
        {
            if (drawerIndex < 0 || drawerIndex >= drawerOpen.Length)
            {
                return false;
            }

            drawerOpen[drawerIndex] = !drawerOpen[drawerIndex];
            // Opening sets the close deadline to now plus 734 ms; closing clears it.
            drawerCanCloseAtMs[drawerIndex] = drawerOpen[drawerIndex] ? GetNowMs() + OpenAnimationDurationMs : 0L;

            // Saves the flag and syncs it; clients then animate the change in FromTreeAttributes.
            MarkStorageDirty();
            return true;
        }

        public bool CanCloseDrawerNow(int drawerIndex)
        {
            // An out-of-range index or a closed drawer always returns true; an open drawer returns
            // true only once its deadline has passed.
            return drawerIndex < 0 || drawerIndex >= drawerOpen.Length ||
                !drawerOpen[drawerIndex] ||
                GetNowMs() >= drawerCanCloseAtMs[drawerIndex];
        }

        public bool ShouldExposeDrawerSections(int drawerIndex)
        {
            return IsDrawerOpen(drawerIndex);
        }

        public bool IsDrawerOpen(int drawerIndex)
        {
            return drawerIndex >= 0 && drawerIndex < drawerOpen.Length && drawerOpen[drawerIndex];
        }

        /// <summary>
        /// Uses the logical flag rather than the animation, so selection reaches full travel as
        /// soon as the drawer opens.
        /// </summary>
        public float GetDrawerSelectionTravel(int drawerIndex)
        {
            if (drawerIndex < 0 || drawerIndex >= drawerOpen.Length)
            {
                return 0f;
            }

            if (!drawerOpen[drawerIndex])
            {
                return 0f;
            }

            return MaxDrawerTravel;
        }

        public bool HasVisibleDrawerContents()
        {
            if (inventory == null)
            {
                return false;
            }

            for (int drawer = 0; drawer < DrawerCount; drawer++)
            {
                // Drawers that have moved no more than 0.01 count as shut, and their contents are
                // not checked.
                if (GetDrawerTravel(drawer) <= 0.01f)
                {
                    continue;
                }

                int firstSlot = DrawerSlotOffset + (drawer * DrawerSectionsPerDrawer);
                for (int offset = 0; offset < DrawerSectionsPerDrawer; offset++)
                {
                    if (!inventory[firstSlot + offset].Empty)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool HasDynamicDrawerVisuals()
        {
            for (int drawer = 0; drawer < drawerOpen.Length; drawer++)
            {
                if (drawerOpen[drawer] || GetDrawerTravel(drawer) > 0.01f)
                {
                    return true;
                }
            }

            return false;
        }

        public float GetDrawerTravel(int drawerIndex)
        {
            if (drawerIndex < 0 || drawerIndex >= drawerOpen.Length)
            {
                return 0f;
            }

            // Without a ready animator (on the server or before setup), travel follows the logical
            // flag: MaxDrawerTravel or 0.
            if (!animationReady || animationUtil?.animator == null)
            {
                return drawerOpen[drawerIndex] ? MaxDrawerTravel : 0f;
            }

            RunningAnimation anim = animationUtil.animator.GetAnimationState(DrawerOpenAnimationCodes[drawerIndex]);
            // While the open animation is relevant, travel is read from the drawer element's
            // animated position; otherwise it falls back to the flag.
            if (DrawerAnimationUtil.IsRelevant(anim))
            {
                return DrawerAnimationUtil.GetVisualTravel(anim, DrawerElementNames[drawerIndex], MaxDrawerTravel);
            }

            return drawerOpen[drawerIndex] ? MaxDrawerTravel : 0f;
        }

        public float GetFacingRotationDeg()
        {
            return BlockBoxUtil.GetFacingYRotationDeg(Block);
        }

        public float GetFacingRotationRad()
        {
            return GetFacingRotationDeg() * GameMath.DEG2RAD;
        }

        public ItemSlot GetInventorySlot(int slotIndex)
        {
            // No bounds check; callers must pass a valid index.
            return inventory[slotIndex];
        }

        public void EnsureUploadedDrawerMeshes()
        {
            // Rebuilds only on the client, and only while the drawer meshes are flagged dirty.
            if (Api?.Side != EnumAppSide.Client || capi == null || inventory == null || !uploadedDrawerMeshesDirty)
            {
                return;
            }

            // The previous GPU meshes are released before new ones are uploaded, so no refs leak.
            DisposeUploadedDrawerMeshes();

            for (int slotIndex = DrawerSlotOffset; slotIndex < DrawerSlotEndExclusive; slotIndex++)
            {
                ItemSlot slot = inventory[slotIndex];
                if (slot.Empty || slot.Itemstack == null)
                {
                    continue;
                }

                var mesh = GetOrCreateMesh(slot, slotIndex);
                // Empty sections keep a null ref and Empty bounds from the dispose pass.
                int localSlot = slotIndex - DrawerSlotOffset;
                uploadedDrawerMeshRefs[localSlot] = capi.Render.UploadMultiTextureMesh(mesh);
                uploadedDrawerMeshBounds[localSlot] = DisplayMeshLayout.Measure(mesh);
            }

            uploadedDrawerMeshesDirty = false;
        }

        public MultiTextureMeshRef GetUploadedDrawerMeshRef(int slotIndex)
        {
            int localSlot = slotIndex - DrawerSlotOffset;
            if (localSlot < 0 || localSlot >= uploadedDrawerMeshRefs.Length)
            {
                return null;
            }

            return uploadedDrawerMeshRefs[localSlot];
        }

        public DisplayMeshBounds GetUploadedDrawerMeshBounds(int slotIndex)
        {
            int localSlot = slotIndex - DrawerSlotOffset;
            if (localSlot < 0 || localSlot >= uploadedDrawerMeshBounds.Length)
            {
                return DisplayMeshBounds.Empty;
            }

            return uploadedDrawerMeshBounds[localSlot];
        }

        /// <summary>
        /// Flags both caches and frees the uploaded meshes immediately; EnsureUploadedDrawerMeshes
        /// re-uploads them on demand.
        /// </summary>
        public override void MarkMeshesDirty()
        {
            base.MarkMeshesDirty();
            staticBlockMeshDirty = true;
            uploadedDrawerMeshesDirty = true;
            DisposeUploadedDrawerMeshes();
        }

        private void RebuildStaticBlockMesh()
        {
            // With no client API or block there is nothing to build. The flag is cleared anyway,
            // so OnTesselation does not retry on every pass.
            if (capi == null || Block == null)
            {
                staticBlockMesh = null;
                staticBlockMeshDirty = false;
                return;
            }

            Shape shape = capi.TesselatorManager.GetCachedShape(Block.Shape.Base);
            // Placement surface elements and the shape's own ignored elements are left out of the
            // static body.
            string[] shapeElementsToIgnore = GetStaticMeshIgnoreElements();
            ITexPositionSource texSource = blockVariantMesh.CreateTextureSource(
                capi,
                Block,
                MaterialTextureTemplates);

            capi.Tesselator.TesselateShape(
                new TesselationMetaData
                {
                    TexSource = texSource,
                    IgnoreElements = shapeElementsToIgnore.Length == 0 ? null : shapeElementsToIgnore
                },
                shape,
                out MeshData tesselatedMesh);

            if (tesselatedMesh != null)
            {
                // The subclass hook runs only when tesselation produced a mesh.
                AfterTesselateStaticBlockMesh(tesselatedMesh);
            }

            staticBlockMesh = tesselatedMesh;
            staticBlockMeshDirty = false;
        }

        private string[] GetStaticMeshIgnoreElements()
        {
            // Returns the union of both sources, skipping blank names and duplicates, in
            // first-seen order.
            List<string> ignoredElements = new List<string>();

            BlockBehaviorDisplay blockDisplayBehavior = Block?.GetBehavior<BlockBehaviorDisplay>();
            if (blockDisplayBehavior?.PlacementSurfaces != null)
            {
                foreach (PlacementSurface surface in blockDisplayBehavior.PlacementSurfaces)
                {
                    if (!string.IsNullOrWhiteSpace(surface.ElementName) && !ignoredElements.Contains(surface.ElementName))
                    {
                        ignoredElements.Add(surface.ElementName);
                    }
                }
            }

            string[] shapeIgnoredElements = Block?.Shape?.IgnoreElements;
            if (shapeIgnoredElements != null)
            {
                foreach (string ignoredElement in shapeIgnoredElements)
                {
                    if (!string.IsNullOrWhiteSpace(ignoredElement) && !ignoredElements.Contains(ignoredElement))
                    {
                        ignoredElements.Add(ignoredElement);
                    }
                }
            }

            return ignoredElements.ToArray();
        }

        private float[] GetStaticBlockMeshMatrix()
        {
            // The shape's rotateY is used whenever Block and Shape exist; the facing angle is only
            // a fallback when either is null.
            float blockRotation = Block?.Shape?.rotateY ?? GetFacingRotationDeg();

            // Translate, rotate, then translate back, so the rotation turns about (0.5, 0.5) in x
            // and z rather than the block corner.
            return new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(blockRotation)
                .Translate(-0.5f, 0f, -0.5f)
                .Values;
        }

        private void EnsureAnimationSystem()
        {
            // Builds the animator at most once until animationReady is cleared.
            if (capi == null || animationReady || Block == null)
            {
                return;
            }

            if (animationUtil == null)
            {
                animationUtil = new BlockEntityAnimationUtil(Api, this);
            }

            ConfigureAnimationUtil(animationUtil);

            // The key combines bench code, block code and variant suffix, so different variants
            // never share one cached animated mesh.
            string shapeKey = $"{BenchCode}-{Block.Code}-{blockVariantMesh.GetCacheKeySuffix()}";

            MeshData animatedMesh = animationUtil.CreateMesh(
                shapeKey,
                null,
                out Shape animatedShape,
                blockVariantMesh.CreateTextureSource(capi, Block, MaterialTextureTemplates));
            animationUtil.InitializeAnimator(
                shapeKey,
                animatedMesh,
                animatedShape,
                new Vec3f(0f, Block.Shape.rotateY, 0f),
                EnumRenderStage.Opaque);

            animationReady = true;
        }

        private void EnsureDrawerRenderer()
        {
            if (capi == null || drawerItemRenderer != null)
            {
                return;
            }

            drawerItemRenderer = CreateDrawerItemRenderer(capi);
        }

        private void SyncDrawerAnimations(bool[] previousDrawerStates, bool snapToState)
        {
            if (!animationReady || animationUtil?.animator == null)
            {
                return;
            }

            for (int drawer = 0; drawer < drawerOpen.Length; drawer++)
            {
                bool shouldBeOpen = drawerOpen[drawer];
                // With no previous states, every drawer counts as changed.
                bool drawerChanged = previousDrawerStates == null || previousDrawerStates[drawer] != shouldBeOpen;

                if (snapToState)
                {
                    // Snapping stops any running animation first. An open drawer then restarts its
                    // animation and jumps it to the end, while a closed drawer stays at rest.
                    StopAndResetAnimation(DrawerOpenAnimationCodes[drawer]);

                    if (shouldBeOpen)
                    {
                        StartDrawerAnimation(DrawerOpenAnimationCodes[drawer]);
                        SnapAnimation(DrawerOpenAnimationCodes[drawer], toEnd: true);
                    }
                }
                else if (drawerChanged)
                {
                    if (shouldBeOpen)
                    {
                        StartDrawerAnimation(DrawerOpenAnimationCodes[drawer]);
                    }
                    else
                    {
                        // Closing simply stops the open animation, which eases out at the speed
                        // set in StartDrawerAnimation.
                        animationUtil.StopAnimation(DrawerOpenAnimationCodes[drawer]);
                    }
                }
            }
        }

        private void StopAndResetAnimation(string animationCode)
        {
            RunningAnimation anim = animationUtil?.animator?.GetAnimationState(animationCode);
            anim?.Stop();
            animationUtil?.StopAnimation(animationCode);
        }

        private void StartDrawerAnimation(string animationCode)
        {
            // Animation and code share the same name, so GetAnimationState and StopAnimation can
            // find it by that code.
            animationUtil?.StartAnimation(new AnimationMetaData()
            {
                Animation = animationCode,
                Code = animationCode,
                AnimationSpeed = 1f,
                EaseInSpeed = 6f,
                EaseOutSpeed = 6f
            });
        }

        private void SnapAnimation(string animationCode, bool toEnd)
        {
            RunningAnimation anim = animationUtil?.animator?.GetAnimationState(animationCode);
            if (anim == null)
            {
                return;
            }

            DrawerAnimationUtil.SnapToState(anim, toEnd);
        }

        protected void MarkStorageDirty()
        {
            // Both mesh caches are flagged before the subclass hook and the sync, so any redraw
            // triggered by them rebuilds fresh data.
            staticBlockMeshDirty = true;
            uploadedDrawerMeshesDirty = true;
            OnStorageMarkedDirty();
            // Marks the block entity for saving and client sync.
            MarkDirty(true);
            Api?.World.BlockAccessor.MarkBlockDirty(Pos);
            if (Api?.Side == EnumAppSide.Client)
            {
                // On the client, the drawer item renderer picks up the new state at once rather
                // than waiting for a sync.
                RefreshClientVisuals();
            }
        }

        private void RefreshClientVisuals()
        {
            drawerItemRenderer?.RefreshState();
        }

        private bool TryGetHoveredCustomSlotIndex(IPlayer forPlayer, out int slotIndex)
        {
            slotIndex = -1;
            BlockSelection selection = forPlayer?.CurrentBlockSelection;
            return selection != null && TryResolveTooltipSlotIndex(selection, out slotIndex);
        }

        private static long GetNowMs()
        {
            // TickCount64 is monotonic milliseconds and does not wrap, so the close deadlines stay
            // comparable.
            return Environment.TickCount64;
        }

        protected override void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
        {
            // Only an initialized client invalidates meshes and requests a redraw.
            if (worldForResolving.Side != EnumAppSide.Client || Api == null)
            {
                return;
            }

            OnBeforeRedrawAfterReceivingTreeAttributes();
            staticBlockMeshDirty = true;
            uploadedDrawerMeshesDirty = true;
            DisposeUploadedDrawerMeshes();
            Api.World.BlockAccessor.MarkBlockDirty(Pos);
        }

        /// <summary>
        /// Also unregisters the event bus listener, so a later Initialize registers it again from a
        /// clean state.
        /// </summary>
        private void DisposeClientResources()
        {
            drawerItemRenderer?.Dispose();
            drawerItemRenderer = null;
            animationUtil?.Dispose();
            animationUtil = null;
            animationReady = false;
            DisposeUploadedDrawerMeshes();
            OnDisposeClientResources();
            staticBlockMesh = null;
            staticBlockMeshDirty = true;
            if (eventListenerRegistered)
            {
                Api?.Event.UnregisterEventBusListener(OnEventBusEvent);
                eventListenerRegistered = false;
            }
        }

        /// <summary>
        /// Unlike DisposeClientResources, this keeps the renderer, the listener and the uploaded
        /// meshes; EnsureAnimationSystem rebuilds the animator on its next call.
        /// </summary>
        private void ResetAnimationSystem()
        {
            animationUtil?.Dispose();
            animationUtil = null;
            animationReady = false;
            staticBlockMeshDirty = true;
        }

        private void DisposeUploadedDrawerMeshes()
        {
            for (int i = 0; i < uploadedDrawerMeshRefs.Length; i++)
            {
                uploadedDrawerMeshRefs[i]?.Dispose();
                uploadedDrawerMeshRefs[i] = null;
                uploadedDrawerMeshBounds[i] = DisplayMeshBounds.Empty;
            }
        }

        protected override float[][] genTransformationMatrices()
        {
            // The display base receives no per-slot transformation matrices from this class.
            return Array.Empty<float[]>();
        }

        private void OnEventBusEvent(string eventName, ref EnumHandling handling, IAttribute data)
        {
            // Reacts only to these three transform editing events.
            if (eventName != "genjsontransform" && eventName != "oncloseedittransforms" && eventName != "onapplytransforms")
            {
                return;
            }

            if (capi == null || inventory == null)
            {
                return;
            }

            // Only benches within 20 blocks of the local player rebuild, so a transform edit does
            // not redraw every loaded bench.
            if (Pos.DistanceTo(capi.World.Player.Entity.Pos.XYZ) > 20f)
            {
                return;
            }

            // The subclass clears its caches first; then both mesh caches are flagged, the GPU
            // meshes freed and the block redrawn.
            OnTransformEdited();
            staticBlockMeshDirty = true;
            uploadedDrawerMeshesDirty = true;
            DisposeUploadedDrawerMeshes();
            RefreshClientVisuals();
            Api?.World.BlockAccessor.MarkBlockDirty(Pos);
        }
    }
}
