/*
 * Runs a four-drawer storage block with 24 item slots. The server side handles putting, taking and
 * dropping items. The client side draws the block in one of two ways: an animated shape while any
 * drawer is open or still closing, or a static tesselated mesh once every drawer is shut. The
 * drawers' open flags are saved as drawerOpen0 to drawerOpen3. When new tree attributes arrive,
 * the client compares them with the previous flags to start or stop drawer animations, or snaps to
 * the saved state on first load. Every change to contents or drawer state goes through
 * MarkStorageDirty, which invalidates meshes, syncs the entity and refreshes the item renderer.
 * Client resources are released on break, removal and unload, and later rebuilt lazily.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlteVik.Shared.Util;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.StorageDrawers;

public sealed class BlockEntityStorageDrawers : BlockEntityDisplay
{
    /// <summary>
    /// Travel reported for an open drawer when no animation says otherwise. It is also the distance
    /// each slot selection box of an open drawer is shifted.
    /// </summary>
    private const float MaxDrawerTravel = 0.75f;
    /// <summary>
    /// After a drawer opens, CanCloseDrawerNow returns false until this many milliseconds have
    /// passed.
    /// </summary>
    private const int OpenAnimationDurationMs = 734;
    /// <summary>
    /// Texture keys in the shape mapped to templates whose {material} part is filled in by the
    /// variant mesh cache. Both the animated mesh and the static mesh use this map.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> MaterialTextureTemplates = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["oak.png"] = "game:block/wood/debarked/{material}",
        ["texture"] = "game:block/wood/debarked/{material}"
    };
    /// <summary>
    /// Indexed by drawer index 0 to 3, parallel to DrawerElementNames and to the four-entry drawer
    /// arrays.
    /// </summary>
    private static readonly string[] DrawerOpenAnimationCodes =
    {
        "drawer1open",
        "drawer2open",
        "drawer3open",
        "drawer4open"
    };
    private static readonly string[] DrawerElementNames =
    {
        "drawer1",
        "drawer2",
        "drawer3",
        "drawer4"
    };

    /// <summary>
    /// Not readonly because EnsureInventory may replace it through a ref.
    /// </summary>
    private InventoryGeneric inventory;
    /// <summary>
    /// Persisted per-drawer flags. Client animations follow these, never the other way round.
    /// </summary>
    private readonly bool[] drawerOpen = new bool[4];
    /// <summary>
    /// Tick-count deadlines in milliseconds, 0 for closed drawers. They are not persisted.
    /// </summary>
    private readonly long[] drawerCanCloseAtMs = new long[4];
    /// <summary>
    /// Starts with the oak material until tree attributes or the placed item stack change it.
    /// </summary>
    private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");
    private BlockEntityAnimationUtil animationUtil;
    private StorageDrawersItemRenderer itemRenderer;
    private MeshData staticBlockMesh;
    /// <summary>
    /// Cleared by ResetAnimationSystem and DisposeClientResources so the next EnsureAnimationSystem
    /// builds a fresh animator.
    /// </summary>
    private bool animationReady;
    private bool staticBlockMeshDirty = true;
    private bool uploadedMeshesDirty = true;
    /// <summary>
    /// One uploaded mesh per inventory slot, at the same index as the slot. Entries stay null for
    /// empty slots.
    /// </summary>
    private readonly MultiTextureMeshRef[] uploadedMeshRefs = new MultiTextureMeshRef[24];
    private readonly DisplayMeshBounds[] uploadedMeshBounds = new DisplayMeshBounds[24];

    public BlockEntityStorageDrawers()
    {
        // The inventory exists from construction, so the Inventory property is never null before
        // Initialize.
        inventory = CreateInventory();
    }

    public override InventoryBase Inventory => inventory;
    public override string InventoryClassName => "storagedrawers";
    public override string AttributeTransformCode => "inDrawerTransform";
    public override int DisplayedItems => 24;

    public override void Initialize(ICoreAPI api)
    {
        // The inventory is ensured before base.Initialize, which works through the Inventory
        // property.
        EnsureInventory();
        base.Initialize(api);
        InventoryLifecycleHelper.AttachTransitionSpeed(inventory, Inventory_OnAcquireTransitionSpeed);

        // Everything below is client-only visual setup.
        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        EnsureAnimationSystem();
        EnsureItemRenderer();
        // Null previous states with snapping means every drawer jumps straight to its saved state
        // without playing an animation.
        SyncDrawerAnimations(null, true);
        UpdateClientVisualState();
        SyncDisplayMeshAngle();
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        EnsureInventory();
        // Api is still null before Initialize. This marks a first load, where drawers should snap
        // rather than animate.
        var wasNew = Api == null;
        // Copied before the base and the loop below overwrite the flags, so the client can tell
        // which drawers changed.
        var previousDrawerStates = (bool[])drawerOpen.Clone();
        base.FromTreeAttributes(tree, worldForResolving);

        // A material change invalidates both the animator, whose shape path includes the material
        // suffix, and the static mesh.
        if (blockVariantMesh.UpdateFromTreeAttributes(tree))
        {
            ResetAnimationSystem();
            staticBlockMeshDirty = true;
        }

        for (var i = 0; i < drawerOpen.Length; i++)
        {
            // Every drawer takes its saved open flag, on first load as well as on later updates.
            drawerOpen[i] = tree.GetBool($"drawerOpen{i}");
        }

        if (worldForResolving.Side == EnumAppSide.Client)
        {
            staticBlockMeshDirty = true;
            EnsureAnimationSystem();
            EnsureItemRenderer();
            // Example: on a later update drawer 2 goes from closed to open while the others are
            // unchanged. Only drawer 2 starts its opening animation.
            SyncDrawerAnimations(wasNew ? null : previousDrawerStates, wasNew);
            UpdateClientVisualState();
            SyncDisplayMeshAngle();
        }

        RedrawAfterReceivingTreeAttributes(worldForResolving);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        // Writes the material data so clients can resolve the same variant.
        blockVariantMesh.EnsureTreeAttributes(tree);
        for (var i = 0; i < drawerOpen.Length; i++)
        {
            tree.SetBool($"drawerOpen{i}", drawerOpen[i]);
        }
    }

    public override void OnBlockPlaced(ItemStack byItemStack = null)
    {
        base.OnBlockPlaced(byItemStack);
        // Nothing else is rebuilt when the placed stack leaves the variant unchanged.
        if (!blockVariantMesh.UpdateFromItemStack(byItemStack))
        {
            return;
        }

        ResetAnimationSystem();
        staticBlockMeshDirty = true;
        MarkDirty(true);
    }

    /// <summary>
    /// Dropping the uploaded refs here means the next EnsureUploadedMeshes rebuilds every slot's
    /// mesh.
    /// </summary>
    public override void MarkMeshesDirty()
    {
        base.MarkMeshesDirty();
        uploadedMeshesDirty = true;
        staticBlockMeshDirty = true;
        DisposeUploadedMeshRefs();
    }

    public override void DropContents(Vec3d atPos)
    {
        StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
    }

    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
        // Only the server spawns drops, at the block centre.
        if (Api?.Side == EnumAppSide.Server)
        {
            DropContents(Pos.ToVec3d().Add(0.5, 0.5, 0.5));
        }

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

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        if (inventory == null)
        {
            return;
        }

        // Nothing is added unless the player looks at a slot inside an open drawer.
        if (!TryGetHoveredSlotIndex(forPlayer, out var slotIndex))
        {
            return;
        }

        var slot = inventory[slotIndex];
        if (slot.Empty || slot.Itemstack == null)
        {
            sb.AppendLine(Lang.Get("Empty"));
            return;
        }

        sb.AppendLine($"{slot.StackSize}x {slot.Itemstack.GetName()}");
        FoodStorageUtil.TryAppendTooltip(Api, Pos, slot, sb);
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        // Returning true tells the tesselator that this entity supplies the block mesh itself.
        if (Api?.Side != EnumAppSide.Client)
        {
            return false;
        }

        EnsureAnimationSystem();
        EnsureItemRenderer();
        UpdateClientVisualState();
        // While any drawer is open or still closing, the animator draws the block and the static
        // mesh is left out. Once all drawers are shut and settled, the static mesh is added
        // without the placement-surface elements.
        if (!HasDynamicDrawerVisuals())
        {
            if (staticBlockMeshDirty || staticBlockMesh == null)
            {
                RebuildStaticBlockMesh();
            }

            if (staticBlockMesh != null)
            {
                mesher.AddMeshData(staticBlockMesh, GetStaticBlockMeshMatrix());
            }
        }

        // Item meshes are added through the display behaviour in both cases.
        GetBehavior<BEBehaviorStorageDrawersDisplay>()?.OnTesselation(mesher, tessThreadTesselator);
        return true;
    }

    public bool CanAcceptInSlot(ItemStack stack, int slotIndex)
    {
        if (inventory == null || Api == null)
        {
            return false;
        }

        if (slotIndex < 0 || slotIndex >= inventory.Count)
        {
            return false;
        }

        if (!IsAcceptedContent(stack))
        {
            return false;
        }

        var slot = inventory[slotIndex];
        // Capacity depends on the stack being inserted, so it is set before the fullness check
        // below.
        slot.MaxSlotStackSize = ConfiguredStorageCapacity.DrawerSlot(stack);
        if (slot.Empty || slot.Itemstack == null)
        {
            return true;
        }

        // Example: a slot holding 10 of the same item with capacity 16 gives true. At 16 it gives
        // false, and a different item always gives false.
        return slot.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes) &&
               slot.StackSize < slot.MaxSlotStackSize;
    }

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

        var targetSlot = inventory[slotIndex];
        // A quantity of 0 or less is treated as 1.
        var requested = Math.Max(1, quantity);
        targetSlot.MaxSlotStackSize = ConfiguredStorageCapacity.DrawerSlot(sourceSlot.Itemstack);
        // Example: requested 64, source holds 20, capacity 32 with 25 stored. The first minimum
        // gives 20, then min(20, 32 - 25) gives 7 moved.
        var moved = Math.Min(Math.Min(requested, sourceSlot.StackSize), targetSlot.MaxSlotStackSize - targetSlot.StackSize);
        if (moved <= 0)
        {
            return false;
        }

        // TryPutInto may move fewer items than asked. Any positive amount counts as success.
        var transferred = sourceSlot.TryPutInto(Api.World, targetSlot, moved);
        if (transferred <= 0)
        {
            return false;
        }

        sourceSlot.MarkDirty();
        targetSlot.MarkDirty();
        MarkStorageDirty();
        return true;
    }

    public bool TryTake(IPlayer byPlayer, int slotIndex, int quantity)
    {
        if (Api == null || inventory == null)
        {
            return false;
        }

        if (slotIndex < 0 || slotIndex >= inventory.Count)
        {
            return false;
        }

        var slot = inventory[slotIndex];
        if (slot.Empty)
        {
            return false;
        }

        // int.MaxValue means the whole stack. Other values are clamped to at least 1, and TakeOut
        // may return fewer.
        var requested = quantity == int.MaxValue ? slot.StackSize : Math.Max(1, quantity);
        var taken = slot.TakeOut(requested);
        if (taken == null || taken.StackSize <= 0)
        {
            return false;
        }

        // Items the player cannot hold are dropped at the block centre.
        if (!byPlayer.InventoryManager.TryGiveItemstack(taken))
        {
            Api.World.SpawnItemEntity(taken, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
        }

        slot.MarkDirty();
        MarkStorageDirty();
        return true;
    }

    /// <summary>
    /// Gives the stored collectible's maximum stack size. Out-of-range or empty slots give 1.
    /// </summary>
    public int GetTakeStackSize(int slotIndex)
    {
        if (inventory == null || slotIndex < 0 || slotIndex >= inventory.Count)
        {
            return 1;
        }

        var stack = inventory[slotIndex].Itemstack;
        return Math.Max(1, stack?.Collectible?.MaxStackSize ?? 1);
    }

    public bool ToggleDrawer(int drawerIndex)
    {
        if (drawerIndex < 0 || drawerIndex >= drawerOpen.Length)
        {
            return false;
        }

        drawerOpen[drawerIndex] = !drawerOpen[drawerIndex];
        // Closing resets the deadline to 0, so CanCloseDrawerNow becomes true immediately.
        drawerCanCloseAtMs[drawerIndex] = drawerOpen[drawerIndex] ? GetNowMs() + OpenAnimationDurationMs : 0;
        // The flag change is saved and synced. The client then finds the difference in
        // FromTreeAttributes and animates it.
        MarkStorageDirty();
        return true;
    }

    public bool CanCloseDrawerNow(int drawerIndex)
    {
        // Out-of-range and closed drawers give true. An open drawer gives true only once its
        // deadline has passed on the tick clock.
        return drawerIndex < 0 ||
               drawerIndex >= drawerOpen.Length ||
               !drawerOpen[drawerIndex] ||
               GetNowMs() >= drawerCanCloseAtMs[drawerIndex];
    }

    public bool IsDrawerOpen(int drawerIndex)
    {
        return drawerIndex >= 0 && drawerIndex < drawerOpen.Length && drawerOpen[drawerIndex];
    }

    public float GetDrawerFrontSelectionOffset(int drawerIndex)
    {
        return GetDrawerSelectionTravel(drawerIndex);
    }

    /// <summary>
    /// Uses only the logical flag, giving full travel or zero, whatever the animation progress.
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

    public bool ShouldExposeDrawerSlots(int drawerIndex)
    {
        return IsDrawerOpen(drawerIndex);
    }

    /// <summary>
    /// Uses animated travel, so a drawer that is still sliding shut counts as visible until its
    /// travel drops to 0.01 or below.
    /// </summary>
    public bool HasVisibleDrawerContents()
    {
        if (inventory == null || inventory.Empty)
        {
            return false;
        }

        for (var i = 0; i < inventory.Count; i++)
        {
            var drawerIndex = BlockStorageDrawers.GetDrawerIndexForSlot(i);
            if (GetDrawerTravel(drawerIndex) <= 0.01f || inventory[i].Empty)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Without a ready animator, as on the server or before initialisation, the logical travel is
    /// reported. While the drawer's animation state is relevant, the visual travel of its element
    /// is used instead.
    /// </summary>
    public float GetDrawerTravel(int drawerIndex)
    {
        if (drawerIndex < 0 || drawerIndex >= drawerOpen.Length)
        {
            return 0f;
        }

        if (!animationReady || animationUtil?.animator == null)
        {
            return drawerOpen[drawerIndex] ? MaxDrawerTravel : 0f;
        }

        var animation = animationUtil.animator.GetAnimationState(DrawerOpenAnimationCodes[drawerIndex]);
        if (DrawerAnimationUtil.IsRelevant(animation))
        {
            return DrawerAnimationUtil.GetVisualTravel(animation, DrawerElementNames[drawerIndex], MaxDrawerTravel);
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

    /// <summary>
    /// No bounds check: callers must pass an index from 0 to 23.
    /// </summary>
    public ItemSlot GetDisplaySlot(int slotIndex)
    {
        return inventory[slotIndex];
    }

    public MultiTextureMeshRef GetUploadedMeshRef(int slotIndex)
    {
        return slotIndex < 0 || slotIndex >= uploadedMeshRefs.Length ? null : uploadedMeshRefs[slotIndex];
    }

    public DisplayMeshBounds GetUploadedMeshBounds(int slotIndex)
    {
        return slotIndex < 0 || slotIndex >= uploadedMeshBounds.Length ? DisplayMeshBounds.Empty : uploadedMeshBounds[slotIndex];
    }

    /// <summary>
    /// Runs only on the client while the meshes are marked dirty, and rebuilds all slots at once.
    /// </summary>
    public void EnsureUploadedMeshes()
    {
        if (Api?.Side != EnumAppSide.Client || capi == null || inventory == null || !uploadedMeshesDirty)
        {
            return;
        }

        DisposeUploadedMeshRefs();

        for (var i = 0; i < inventory.Count; i++)
        {
            var slot = inventory[i];
            if (slot.Empty || slot.Itemstack == null)
            {
                continue;
            }

            var mesh = getOrCreateMesh(slot, i);
            uploadedMeshRefs[i] = capi.Render.UploadMultiTextureMesh(mesh);
            uploadedMeshBounds[i] = DisplayMeshLayout.Measure(mesh);
        }

        uploadedMeshesDirty = false;
    }

    /// <summary>
    /// Gives the base display logic no per-slot matrices.
    /// </summary>
    protected override float[][] genTransformationMatrices()
    {
        return Array.Empty<float[]>();
    }

    private static InventoryGeneric CreateInventory()
    {
        return new InventoryGeneric(24, "storagedrawers-0", null, null);
    }

    /// <summary>
    /// Only stacks that have displayable attributes for the "shelf" category are accepted.
    /// </summary>
    public static bool IsAcceptedContent(ItemStack stack)
    {
        return stack?.Collectible != null &&
               BlockBehaviorDisplay.GetDisplayableAttributes(new DummySlot(stack), "shelf") != null;
    }

    private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType transType, ItemStack stack, float baseMul)
    {
        return FoodStorageUtil.GetTransitionSpeedMultiplier(Api, Pos, transType, stack, baseMul);
    }

    private void EnsureInventory()
    {
        InventoryLifecycleHelper.Ensure(ref inventory, CreateInventory);
    }

    /// <summary>
    /// Built once per animator lifetime. It needs the client API and a resolved Block.
    /// </summary>
    private void EnsureAnimationSystem()
    {
        if (capi == null || animationReady || Block == null)
        {
            return;
        }

        animationUtil ??= new BlockEntityAnimationUtil(Api, this);
        // The key includes the block code and material suffix, so each material gets its own
        // animator shape.
        var shapePath = "storagedrawers-" + Block.Code + "-" + blockVariantMesh.GetCacheKeySuffix();
        var debarkedMesh = animationUtil.CreateMesh(shapePath, null, out var debarkedShape, blockVariantMesh.CreateTextureSource(capi, Block, MaterialTextureTemplates));
        animationUtil.InitializeAnimator(
            shapePath,
            debarkedMesh,
            debarkedShape,
            new Vec3f(0f, Block.Shape.rotateY, 0f),
            EnumRenderStage.Opaque);
        animationReady = true;
    }

    private void RebuildStaticBlockMesh()
    {
        if (capi == null || Block == null)
        {
            staticBlockMesh = null;
            staticBlockMeshDirty = false;
            return;
        }

        // The static mesh uses the block's cached base shape with textures swapped for the
        // material.
        var shape = capi.TesselatorManager.GetCachedShape(Block.Shape.Base);
        var ignoreElements = GetStaticMeshIgnoreElements();
        capi.Tesselator.TesselateShape(new TesselationMetaData
        {
            IgnoreElements = ignoreElements.Length == 0 ? null : ignoreElements,
            TexSource = blockVariantMesh.CreateTextureSource(capi, Block, MaterialTextureTemplates),
        }, shape, out staticBlockMesh);
        staticBlockMeshDirty = false;
    }

    /// <summary>
    /// Collects the placement-surface element names and the shape's own ignored elements, without
    /// blanks or duplicates and keeping first-seen order. These elements are left out of the static
    /// mesh.
    /// </summary>
    private string[] GetStaticMeshIgnoreElements()
    {
        var ignoreElements = new List<string>();
        var displayBehavior = Block?.GetBehavior<BlockBehaviorDisplay>();
        foreach (var surface in displayBehavior?.PlacementSurfaces ?? Array.Empty<PlacementSurface>())
        {
            if (!string.IsNullOrWhiteSpace(surface.ElementName) && !ignoreElements.Contains(surface.ElementName))
            {
                ignoreElements.Add(surface.ElementName);
            }
        }

        var shapeIgnoreElements = Block?.Shape?.IgnoreElements;
        if (shapeIgnoreElements != null)
        {
            foreach (var elementName in shapeIgnoreElements)
            {
                if (!string.IsNullOrWhiteSpace(elementName) && !ignoreElements.Contains(elementName))
                {
                    ignoreElements.Add(elementName);
                }
            }
        }

        return ignoreElements.ToArray();
    }

    private float[] GetStaticBlockMeshMatrix()
    {
        // Rotates about the block centre on Y, using the facing rotation when the shape is
        // missing.
        var rotAngle = Block?.Shape?.rotateY ?? GetFacingRotationDeg();
        return new Matrixf()
            .Translate(0.5f, 0f, 0.5f)
            .RotateYDeg(rotAngle)
            .Translate(-0.5f, 0f, -0.5f)
            .Values;
    }

    private void EnsureItemRenderer()
    {
        if (capi == null || itemRenderer != null)
        {
            return;
        }

        itemRenderer = new StorageDrawersItemRenderer(capi, this);
    }

    /// <summary>
    /// With snapping, each drawer is reset and, if open, started and pushed to its end so it looks
    /// open with no motion. Without snapping, only drawers whose flag changed are started or
    /// stopped, so a close eases out from the current pose.
    /// </summary>
    private void SyncDrawerAnimations(bool[] previousDrawerStates, bool snapToState)
    {
        if (!animationReady || animationUtil?.animator == null)
        {
            return;
        }

        for (var i = 0; i < drawerOpen.Length; i++)
        {
            var isOpen = drawerOpen[i];
            var stateChanged = previousDrawerStates == null || previousDrawerStates[i] != isOpen;

            if (snapToState)
            {
                StopAndResetAnimation(DrawerOpenAnimationCodes[i]);
                if (isOpen)
                {
                    StartDrawerAnimation(DrawerOpenAnimationCodes[i]);
                    SnapAnimation(DrawerOpenAnimationCodes[i], true);
                }
                continue;
            }

            if (!stateChanged)
            {
                continue;
            }

            if (isOpen)
            {
                StartDrawerAnimation(DrawerOpenAnimationCodes[i]);
            }
            else
            {
                animationUtil.StopAnimation(DrawerOpenAnimationCodes[i]);
            }
        }
    }

    private void StopAndResetAnimation(string animationCode)
    {
        var animation = animationUtil?.animator?.GetAnimationState(animationCode);
        if (animation == null)
        {
            return;
        }

        animation.Stop();
        animationUtil?.StopAnimation(animationCode);
    }

    /// <summary>
    /// Both ease speeds are 6 and playback runs at normal speed.
    /// </summary>
    private void StartDrawerAnimation(string animationCode)
    {
        animationUtil?.StartAnimation(new AnimationMetaData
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
        var animation = animationUtil?.animator?.GetAnimationState(animationCode);
        if (animation == null)
        {
            return;
        }

        DrawerAnimationUtil.SnapToState(animation, toEnd);
    }

    /// <summary>
    /// Order: invalidate the item meshes, mark the entity dirty for saving and syncing, redraw the
    /// block, then refresh the client item renderer.
    /// </summary>
    private void MarkStorageDirty()
    {
        MarkMeshesDirty();
        MarkDirty(true);
        Api?.World.BlockAccessor.MarkBlockDirty(Pos);
        if (Api?.Side == EnumAppSide.Client)
        {
            UpdateClientVisualState();
        }
    }

    private void UpdateClientVisualState()
    {
        itemRenderer?.RefreshState();
    }

    /// <summary>
    /// Sets the display behaviour's mesh angle to zero whenever the block has a shape.
    /// </summary>
    private void SyncDisplayMeshAngle()
    {
        if (Api?.Side != EnumAppSide.Client || Block?.Shape == null)
        {
            return;
        }

        var behavior = GetBehavior<BEBehaviorStorageDrawersDisplay>();
        if (behavior != null)
        {
            behavior.MeshAngleRad = 0f;
        }
    }

    /// <summary>
    /// True when any drawer is open, or a closed one still has animated travel.
    /// </summary>
    private bool HasDynamicDrawerVisuals()
    {
        if (Array.Exists(drawerOpen, static isOpen => isOpen))
        {
            return true;
        }

        return IsAnyAnimationRunning();
    }

    /// <summary>
    /// Only closed drawers are checked here. Open drawers are already covered by the caller.
    /// </summary>
    private bool IsAnyAnimationRunning()
    {
        for (var i = 0; i < drawerOpen.Length; i++)
        {
            if (!drawerOpen[i] && GetDrawerTravel(i) > 0.01f)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Milliseconds since system start, which only ever increase.
    /// </summary>
    private static long GetNowMs()
    {
        return Environment.TickCount64;
    }

    private bool TryGetHoveredSlotIndex(IPlayer forPlayer, out int slotIndex)
    {
        slotIndex = -1;
        // The player must be looking at this block with no named selection box.
        if (forPlayer?.CurrentBlockSelection is not { } blockSel || !blockSel.Position.Equals(Pos))
        {
            return false;
        }

        if (!string.IsNullOrWhiteSpace(blockSel.SelectionBoxId) || blockSel.HitPosition == null)
        {
            return false;
        }

        if (Block is not BlockStorageDrawers drawers)
        {
            return false;
        }

        // The hit point is turned into the north-facing frame using the block code's last variant,
        // so slot boxes only need defining for north.
        var northHit = BlockBoxUtil.RotatePointToNorth(
            blockSel.HitPosition,
            BlockBoxUtil.FacingQuarterTurnsClockwise(drawers.Code.EndVariant()));

        for (var drawerIndex = 0; drawerIndex < 4; drawerIndex++)
        {
            if (!ShouldExposeDrawerSlots(drawerIndex))
            {
                continue;
            }

            // Each drawer owns six consecutive slots: drawer 2 covers slots 12 to 17.
            var start = drawerIndex * 6;
            for (var drawerSlot = 0; drawerSlot < 6; drawerSlot++)
            {
                var index = start + drawerSlot;
                // Each box is shifted by the drawer's selection travel so it follows the
                // pulled-out drawer.
                if (BlockBoxUtil.Contains(
                        BlockBoxUtil.ShiftNorthBox(BlockStorageDrawers.GetNorthSlotBox(index), GetDrawerSelectionTravel(drawerIndex)),
                        northHit))
                {
                    slotIndex = index;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Resets all client-side state so renderer, animator and meshes are rebuilt lazily when needed
    /// again.
    /// </summary>
    private void DisposeClientResources()
    {
        itemRenderer?.Dispose();
        itemRenderer = null;
        animationUtil?.Dispose();
        animationUtil = null;
        animationReady = false;
        DisposeUploadedMeshRefs();
        staticBlockMesh = null;
        staticBlockMeshDirty = true;
    }

    /// <summary>
    /// Drops only the animator. Uploaded item meshes are kept.
    /// </summary>
    private void ResetAnimationSystem()
    {
        animationUtil?.Dispose();
        animationUtil = null;
        animationReady = false;
    }

    /// <summary>
    /// Empties the bounds as well, so no slot keeps bounds for a mesh that no longer exists.
    /// </summary>
    private void DisposeUploadedMeshRefs()
    {
        for (var i = 0; i < uploadedMeshRefs.Length; i++)
        {
            uploadedMeshRefs[i]?.Dispose();
            uploadedMeshRefs[i] = null;
            uploadedMeshBounds[i] = DisplayMeshBounds.Empty;
        }
    }
}
