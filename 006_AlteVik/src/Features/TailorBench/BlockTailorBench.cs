/*
 * Defines a tailor bench block that spans more than one block; its hit areas are laid out as
 * north-facing voxel boxes and rotated to the placed facing. Each bench box carries an id starting
 * with "tb", which TryResolveBySelectionId maps either to a drawer front or to one of the 30
 * inventory slots on BlockEntityTailorBench. Ids without that prefix belong to the display
 * behavior and are routed to DisplayInteractionRouter. Selection, collision and tooltip lookups
 * read drawer travel and open state from the block entity, so drawer boxes move with the drawers.
 * Multiblock part callbacks add their offset to reach the controller position, then reuse the same
 * logic or MultiblockInteractionRouter.
 */
using System;
using System.Collections.Generic;

using AlteVik.Shared.Util;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.TailorBench;

public sealed class BlockTailorBench : BlockGeneric, IMultiBlockColSelBoxes, IMultiBlockInteract, IMultiBlockBlockBreaking
{
    /// <summary>
    /// Hit boxes are written in north-facing voxel coordinates with a "tb" id. BuildSelectionBoxes
    /// rotates them to the placed facing, while hit tests instead rotate the hit point back to
    /// north and compare against these boxes unrotated. The single twine box resolves to slot
    /// TwineSlotOffset (0).
    /// </summary>
    internal static readonly CuboidfWithId[] NorthTwineBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("tbtwine0", 1f, 1f, 1f, 8f, 3f, 16f)
    ];

    /// <summary>
    /// The single fiber box sits beside the twine box along x (voxels 9–16) and resolves to slot
    /// FiberSlotOffset (1).
    /// </summary>
    internal static readonly CuboidfWithId[] NorthFiberBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("tbfiber0", 9f, 1f, 1f, 16f, 3f, 16f)
    ];

    /// <summary>
    /// Ids tbmaterial0–7 form the upper row (y 17–27) and resolve to slots 2–9, which
    /// IsLinenMaterialSlotIndex treats as linen. Ids tbmaterial8–15 form the lower row (y 12–14)
    /// and resolve to slots 10–17, which count as leather. The x range reaches 30 voxels, past one
    /// block's 16, so this shelf spans into the neighbouring part. Array order must match the id
    /// suffix, because GetNorthMaterialBox indexes by slotIndex - MaterialSlotOffset.
    /// </summary>
    internal static readonly CuboidfWithId[] NorthMaterialBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("tbmaterial0", 2f, 17f, 1f, 5f, 27f, 6f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial1", 6f, 17f, 1f, 8.5f, 27f, 6f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial2", 9.5f, 17f, 1f, 12f, 27f, 6f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial3", 13f, 17f, 1f, 15.5f, 27f, 6f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial4", 16.5f, 17f, 1f, 19f, 27f, 6f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial5", 20f, 17f, 1f, 22.5f, 27f, 6f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial6", 23.5f, 17f, 1f, 26f, 27f, 6f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial7", 27f, 17f, 1f, 30f, 27f, 6f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial8", 2f, 12f, 1f, 4.5f, 14f, 8f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial9", 5.5f, 12f, 1f, 8f, 14f, 8f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial10", 9f, 12f, 1f, 12f, 14f, 8f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial11", 13f, 12f, 1f, 15.5f, 14f, 8f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial12", 16.5f, 12f, 1f, 19f, 14f, 8f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial13", 20f, 12f, 1f, 22.5f, 14f, 8f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial14", 23.5f, 12f, 1f, 26f, 14f, 8f),
        BlockBoxUtil.VoxelBoxWithId("tbmaterial15", 27f, 12f, 1f, 30f, 14f, 8f)
    ];

    /// <summary>
    /// There are twelve drawer compartments, six per drawer, each drawer laid out as 2 columns in x
    /// by 3 rows in z (3–7, 7–11, 11–15). Entries 0–5 lie under drawer 0 (x 1.25–15.25) and entries
    /// 6–11 under drawer 1 (x 16.65–30.65). Entry n resolves to slot DrawerSlotOffset + n, so both
    /// BuildSelectionBoxes and EnumerateCustomBoxesForHitTest rely on this grouping of six per
    /// drawer.
    /// </summary>
    internal static readonly CuboidfWithId[] NorthDrawerSectionBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("tbdrawerslot0", 1.25f, 6.48f, 3f, 8.25f, 8.48f, 7f),
        BlockBoxUtil.VoxelBoxWithId("tbdrawerslot1", 8.25f, 6.48f, 3f, 15.25f, 8.48f, 7f),
        BlockBoxUtil.VoxelBoxWithId("tbdrawerslot2", 1.25f, 6.48f, 7f, 8.25f, 8.48f, 11f),
        BlockBoxUtil.VoxelBoxWithId("tbdrawerslot3", 8.25f, 6.48f, 7f, 15.25f, 8.48f, 11f),
        BlockBoxUtil.VoxelBoxWithId("tbdrawerslot4", 1.25f, 6.48f, 11f, 8.25f, 8.48f, 15f),
        BlockBoxUtil.VoxelBoxWithId("tbdrawerslot5", 8.25f, 6.48f, 11f, 15.25f, 8.48f, 15f),
        BlockBoxUtil.VoxelBoxWithId("tbdrawerslot6", 16.65f, 6.48f, 3f, 23.65f, 8.48f, 7f),
        BlockBoxUtil.VoxelBoxWithId("tbdrawerslot7", 23.65f, 6.48f, 3f, 30.65f, 8.48f, 7f),
        BlockBoxUtil.VoxelBoxWithId("tbdrawerslot8", 16.65f, 6.48f, 7f, 23.65f, 8.48f, 11f),
        BlockBoxUtil.VoxelBoxWithId("tbdrawerslot9", 23.65f, 6.48f, 7f, 30.65f, 8.48f, 11f),
        BlockBoxUtil.VoxelBoxWithId("tbdrawerslot10", 16.65f, 6.48f, 11f, 23.65f, 8.48f, 15f),
        BlockBoxUtil.VoxelBoxWithId("tbdrawerslot11", 23.65f, 6.48f, 11f, 30.65f, 8.48f, 15f)
    ];

    /// <summary>
    /// The two drawer fronts sit at the front edge (z 15.5–16): index 0 is the left half and index
    /// 1 the right half. The array index is the drawer index used by ToggleDrawer, by
    /// GetDrawerSelectionTravel and by the collision extension box.
    /// </summary>
    internal static readonly CuboidfWithId[] NorthDrawerFrontBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("tbdrawerfront0", 1.05f, 6f, 15.5f, 15.45f, 10.5f, 16f),
        BlockBoxUtil.VoxelBoxWithId("tbdrawerfront1", 16.55f, 6f, 15.5f, 30.95f, 10.5f, 16f)
    ];

    /// <summary>
    /// The slot layout is contiguous: twine 0, fiber 1, materials 2–17, drawer compartments 18–29,
    /// so SlotCount equals 1 + 1 + 16 + 12. Code elsewhere in this class tells areas apart by
    /// comparing slot indices against these offsets, so changing a count means shifting every later
    /// offset and SlotCount.
    /// </summary>
    public const int TwineSlotOffset = 0;
    public const int TwineSlotCount = 1;
    public const int FiberSlotOffset = 1;
    public const int FiberSlotCount = 1;
    public const int MaterialSlotOffset = 2;
    public const int MaterialSlotCount = 16;
    public const int DrawerSlotOffset = 18;
    public const int DrawerSlotCount = 12;
    public const int DrawerCount = 2;
    /// <summary>
    /// DrawerCount × DrawerSectionsPerDrawer (2 × 6) has to equal DrawerSlotCount (12), since slot
    /// indices are built as DrawerSlotOffset + drawerIndex × 6 + local index.
    /// </summary>
    public const int DrawerSectionsPerDrawer = 6;
    public const int SlotCount = 30;
    /// <summary>
    /// Drawer travel is measured in blocks; GetNorthDrawerExtensionBox multiplies it by 16 to get
    /// voxels, so 0.75 corresponds to 12 voxels.
    /// </summary>
    public const float MaxDrawerTravel = 0.75f;

    /// <summary>
    /// These help arrays are only assigned on the client. On the server they stay null, and
    /// GetPlacedBlockInteractionHelp then falls back to the base help.
    /// </summary>
    private WorldInteraction[] interactions;
    private WorldInteraction[] twineSlotInteractions;
    private WorldInteraction[] fiberSlotInteractions;
    private WorldInteraction[] linenSlotInteractions;
    private WorldInteraction[] leatherSlotInteractions;
    private WorldInteraction[] drawerFrontInteractions;
    private WorldInteraction[] drawerSlotInteractions;

    public override void OnLoaded( ICoreAPI api )
    {
        base.OnLoaded( api );

        // This is set before the side check so it holds on server and client alike.
        PlacedPriorityInteract = true;
        if ( api.Side != EnumAppSide.Client )
        {
            return;
        }

        // Each preview list scans every collectible, keeps those that pass a predicate, and is
        // capped: 40 for general storage, 12 for supplies and 16 for each material kind.
        var domain = ModAssetDomain.GetDomain( this );
        var previewStacks = BuildAcceptedPreviewStacks( api );
        var tailorSupplyStacks = BuildPreviewStacks( api, IsTailorSupplyPreview, DrawerSlotCount );
        var linenMaterialStacks = BuildPreviewStacks( api, IsLinenMaterialPreview, MaterialSlotCount );
        var leatherMaterialStacks = BuildPreviewStacks( api, IsLeatherMaterialPreview, MaterialSlotCount );
        // ObjectCacheUtil keys the array by domain and name, so the factory lambda only runs when
        // no cached entry exists for this api. The second entry documents the shift+ctrl add-all
        // action.
        this.interactions =
            ObjectCacheUtil.GetOrCreate<WorldInteraction[]>( api, domain + "-tailorbench-interactions", () =>
            [
                new WorldInteraction
                {
                    ActionLangCode = domain + ":blockhelp-tailorbench-store",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = previewStacks
                },
                new WorldInteraction
                {
                    ActionLangCode = ModAssetDomain.GetLangCode( this, "blockhelp-addall" ),
                    MouseButton = EnumMouseButton.Right,
                    HotKeyCodes = ["shift", "ctrl"]
                }
            ] );
        // Twine and fiber help both show tailorSupplyStacks, which matches either flax twine or
        // flax fiber.
        this.twineSlotInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "tailorbench-twine",
            tailorSupplyStacks,
            StorageInteractionHelpKinds.AddAndTake );
        this.fiberSlotInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "tailorbench-fiber",
            tailorSupplyStacks,
            StorageInteractionHelpKinds.AddAndTake );
        this.linenSlotInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "tailorbench-linen",
            linenMaterialStacks,
            StorageInteractionHelpKinds.AddAndTake );
        this.leatherSlotInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "tailorbench-leather",
            leatherMaterialStacks,
            StorageInteractionHelpKinds.AddAndTake );
        this.drawerFrontInteractions = StorageInteractionUtil.GetOrCreateOpenCloseInteraction(
            api,
            this,
            "tailorbench-drawer" );
        // Drawer compartments pass null for the preview stacks, so their help shows no example
        // items.
        this.drawerSlotInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "tailorbench-drawer-slot",
            null,
            StorageInteractionHelpKinds.AddAndTake );
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(
        IWorldAccessor world,
        BlockSelection selection,
        IPlayer forPlayer )
    {
        // When the display behavior owns the pointed box, the bench adds no help of its own.
        if ( selection != null && this.IsDisplaySelectionHit( selection ) )
        {
            return [];
        }

        if ( selection != null )
        {
            var target = this.ResolveInteractionHelpTarget( world, selection );
            // Drawer fronts return only the open/close entry and skip the base help, unlike the
            // slot cases below. The checks run in order, and the first matching area wins.
            if ( target.Kind == SelectionTargetKind.DrawerFront
                && this.drawerFrontInteractions != null )
            {
                return this.drawerFrontInteractions;
            }

            if ( target.Kind == SelectionTargetKind.Slot
                && target.SlotIndex == TwineSlotOffset
                && this.twineSlotInteractions != null )
            {
                return this.twineSlotInteractions.Append( base.GetPlacedBlockInteractionHelp( world, selection, forPlayer ) );
            }

            if ( target.Kind == SelectionTargetKind.Slot
                && target.SlotIndex == FiberSlotOffset
                && this.fiberSlotInteractions != null )
            {
                return this.fiberSlotInteractions.Append( base.GetPlacedBlockInteractionHelp( world, selection, forPlayer ) );
            }

            if ( target.Kind == SelectionTargetKind.Slot
                && IsLinenMaterialSlotIndex( target.SlotIndex )
                && this.linenSlotInteractions != null )
            {
                return this.linenSlotInteractions.Append( base.GetPlacedBlockInteractionHelp( world, selection, forPlayer ) );
            }

            if ( target.Kind == SelectionTargetKind.Slot
                && IsLeatherMaterialSlotIndex( target.SlotIndex )
                && this.leatherSlotInteractions != null )
            {
                return this.leatherSlotInteractions.Append( base.GetPlacedBlockInteractionHelp( world, selection, forPlayer ) );
            }

            // Any slot from DrawerSlotOffset (18) upwards counts as a drawer compartment here.
            // Lower slots were already claimed by the twine, fiber and material checks above.
            if ( target.Kind == SelectionTargetKind.Slot
                && target.SlotIndex >= DrawerSlotOffset
                && this.drawerSlotInteractions != null )
            {
                return this.drawerSlotInteractions.Append( base.GetPlacedBlockInteractionHelp( world, selection, forPlayer ) );
            }
        }

        // This is reached for no selection, for no resolved target, or when the matching
        // client-only array is null.
        return this.interactions == null
            ? base.GetPlacedBlockInteractionHelp( world, selection, forPlayer )
            : this.interactions.Append( base.GetPlacedBlockInteractionHelp( world, selection, forPlayer ) );
    }

    /// <summary>
    /// Returning true makes the engine report which individual selection box was hit
    /// (SelectionBoxIndex/SelectionBoxId). Every target lookup in this class depends on that.
    /// </summary>
    public override bool DoPartialSelection( IWorldAccessor world, BlockPos pos )
    {
        return true;
    }

    public override Cuboidf[] GetSelectionBoxes( IBlockAccessor blockAccessor, BlockPos pos )
    {
        // The block entity may be missing. BuildSelectionBoxes then treats both drawers as closed
        // and exposes no compartments.
        var be = blockAccessor.GetBlockEntity( pos ) as BlockEntityTailorBench;
        return this.BuildSelectionBoxes( pos, be );
    }

    public override Cuboidf[] GetCollisionBoxes( IBlockAccessor blockAccessor, BlockPos pos )
    {
        var be = blockAccessor.GetBlockEntity( pos ) as BlockEntityTailorBench;
        return this.BuildCollisionBoxes( be );
    }

    public Cuboidf[] MBGetCollisionBoxes( IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset )
    {
        // The offset leads from this part to the controller. Boxes are built in controller space
        // and then moved by the same offset, so they line up when seen from the part's own
        // position.
        var controllerPos = pos.AddCopy( offset );
        var be = blockAccessor.GetBlockEntity( controllerPos ) as BlockEntityTailorBench;
        return BlockBoxUtil.OffsetBoxes( this.BuildCollisionBoxes( be ), offset );
    }

    public Cuboidf[] MBGetSelectionBoxes( IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset )
    {
        var controllerPos = pos.AddCopy( offset );
        var be = blockAccessor.GetBlockEntity( controllerPos ) as BlockEntityTailorBench;
        return BlockBoxUtil.OffsetBoxes( this.BuildSelectionBoxes( controllerPos, be ), offset );
    }

    public bool MBDoPartialSelection( IWorldAccessor world, BlockPos pos, Vec3i offset )
    {
        return true;
    }

    public bool MBOnBlockInteractStart( IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset )
    {
        return MultiblockInteractionRouter.OnBlockInteractStart( this, world, byPlayer, blockSel, offset );
    }

    public bool MBOnBlockInteractStep( float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset )
    {
        return MultiblockInteractionRouter.OnBlockInteractStep( this, secondsUsed, world, byPlayer, blockSel, offset );
    }

    public void MBOnBlockInteractStop( float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset )
    {
        MultiblockInteractionRouter.OnBlockInteractStop( this, secondsUsed, world, byPlayer, blockSel, offset );
    }

    public bool MBOnBlockInteractCancel( float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason, Vec3i offset )
    {
        return MultiblockInteractionRouter.OnBlockInteractCancel( this, secondsUsed, world, byPlayer, blockSel, cancelReason, offset );
    }

    public ItemStack MBOnPickBlock( IWorldAccessor world, BlockPos pos, Vec3i offset )
    {
        return MultiblockInteractionRouter.OnPickBlock( this, world, pos, offset );
    }

    public WorldInteraction[] MBGetPlacedBlockInteractionHelp( IWorldAccessor world, BlockSelection blockSel, IPlayer forPlayer, Vec3i offset )
    {
        return MultiblockInteractionRouter.GetPlacedBlockInteractionHelp( this, world, blockSel, forPlayer, offset );
    }

    public BlockSounds MBGetSounds( IBlockAccessor blockAccessor, BlockSelection blockSel, ItemStack stack, Vec3i offset )
    {
        return MultiblockInteractionRouter.GetSounds( this, blockAccessor, blockSel, stack, offset );
    }

    public int MBGetRandomColor( ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex, Vec3i offsetInv )
    {
        // Color lookups run against the controller position, so every part shows the same color
        // source as the controller.
        return this.GetSafeMapColor( capi, pos.AddCopy( offsetInv ), rndIndex );
    }

    public void MBOnBlockBroken( IWorldAccessor world, BlockPos pos, Vec3i offsetInv, IPlayer byPlayer, float dropQuantityMultiplier = 1 )
    {
        // Breaking any part is redirected to the controller position, so OnBlockBroken's guard
        // sees one position for the whole structure.
        this.OnBlockBroken( world, pos.AddCopy( offsetInv ), byPlayer, dropQuantityMultiplier );
    }

    public int MBGetColorWithoutTint( ICoreClientAPI capi, BlockPos pos, Vec3i offsetInv )
    {
        return this.GetSafeMapColor( capi, pos.AddCopy( offsetInv ), 0 );
    }

    public float MBOnGettingBroken( IPlayer player, BlockSelection blockSel, ItemSlot itemslot, float remainingResistance, float dt, int counter, Vec3i offsetInv )
    {
        return MultiblockInteractionRouter.OnGettingBroken( this, player, blockSel, itemslot, remainingResistance, dt, counter, offsetInv );
    }

    public override int GetColorWithoutTint( ICoreClientAPI capi, BlockPos pos )
    {
        return this.GetSafeMapColor( capi, pos, 0 );
    }

    public override int GetRandomColor( ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex = -1 )
    {
        return this.GetSafeMapColor( capi, pos, rndIndex );
    }

    public override ItemStack[] GetDrops( IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1 )
    {
        // Drops consist only of the pick-block stack, so dropQuantityMultiplier does not change
        // the result. When that stack is null, nothing drops.
        var pickBlockStack = this.OnPickBlock( world, pos );
        return pickBlockStack == null ? [] : [pickBlockStack];
    }

    public override void OnBlockBroken( IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1 )
    {
        // MBOnBlockBroken forwards part breaks to this method at the controller position. If the
        // guard does not allow entry for that world and position, the break returns early instead
        // of running the base break again. The finally block releases the guard even when the base
        // break throws.
        if ( !MultiblockBreakGuard.TryEnter( world, pos ) )
        {
            return;
        }

        try
        {
            base.OnBlockBroken( world, pos, byPlayer, dropQuantityMultiplier );
        }
        finally
        {
            MultiblockBreakGuard.Exit( world, pos );
        }
    }

    public override bool OnBlockInteractStart( IWorldAccessor world, IPlayer player, BlockSelection blockSel )
    {
        if ( blockSel == null )
        {
            return false;
        }

        // A missing block entity is created on the server, marked dirty so it reaches clients, and
        // then read back. On the client nothing is spawned, and the click is consumed while the
        // entity is still absent.
        var be = world.BlockAccessor.GetBlockEntity( blockSel.Position ) as BlockEntityTailorBench;
        if ( be == null )
        {
            if ( this.api.Side == EnumAppSide.Server )
            {
                world.BlockAccessor.SpawnBlockEntity( nameof( BlockEntityTailorBench ), blockSel.Position, null );
                world.BlockAccessor.MarkBlockEntityDirty( blockSel.Position );
                be = world.BlockAccessor.GetBlockEntity( blockSel.Position ) as BlockEntityTailorBench;
            }

            if ( be == null )
            {
                return true;
            }
        }

        // The display behavior gets the first chance. Its own result is returned only when the
        // router reports that it handled the click.
        if ( this.IsDisplaySelectionHit( blockSel )
            && this.TryHandleDisplayInteraction( world, player, blockSel, out var displayConsumed ) )
        {
            return displayConsumed;
        }

        var target = this.ResolveSelectionTarget( blockSel, be );
        if ( target.Kind == SelectionTargetKind.None )
        {
            // Clicks that hit no bench box try the display once more before falling back to the
            // base block.
            return this.TryHandleDisplayInteraction( world, player, blockSel, out var fallbackConsumed )
                ? fallbackConsumed
                : base.OnBlockInteractStart( world, player, blockSel );
        }

        if ( target.Kind == SelectionTargetKind.DrawerFront )
        {
            // Drawer state changes only on the server. If CanCloseDrawerNow refuses for that
            // drawer, nothing toggles, yet the click is still consumed on both sides.
            if ( this.api.Side == EnumAppSide.Server )
            {
                if ( !be.CanCloseDrawerNow( target.DrawerIndex ) )
                {
                    return true;
                }

                be.ToggleDrawer( target.DrawerIndex );
            }

            return true;
        }

        // ForSlot always gives a non-negative index, so this check only guards targets built some
        // other way.
        if ( target.SlotIndex < 0 )
        {
            return true;
        }

        var inventoryManager = player.InventoryManager;
        var activeSlot = inventoryManager?.ActiveHotbarSlot;

        // Acceptance and insertion both pass the clicked slot through ResolveInsertSlot, so an
        // item may land in a slot other than the one clicked. Taking uses the clicked slot
        // directly. The stack size shown for taking comes from GetTakeStackSize for the clicked
        // slot.
        return StorageInteractionUtil.HandleAddTake(
                   this.api,
                   this,
                   player,
                   activeSlot,
                   stack => be.CanAcceptInSlot( stack, be.ResolveInsertSlot( stack, target.SlotIndex ) ),
                   ( slot, quantity ) => be.TryPut(
                       slot,
                       be.ResolveInsertSlot( slot.Itemstack, target.SlotIndex ),
                       quantity),
                   quantity => be.TryTake( player, target.SlotIndex, quantity ),
                   () => be.GetTakeStackSize( target.SlotIndex ) );
    }

    internal static Cuboidf GetNorthTwineBox()
    {
        return NorthTwineBoxes[0];
    }

    internal static Cuboidf GetNorthFiberBox()
    {
        return NorthFiberBoxes[0];
    }

    /// <summary>
    /// slotIndex must be 2–17; for example, slot 10 reads NorthMaterialBoxes[8], the first
    /// lower-row box. Any other value is outside the array.
    /// </summary>
    internal static Cuboidf GetNorthMaterialBox( int slotIndex )
    {
        return NorthMaterialBoxes[slotIndex - MaterialSlotOffset];
    }

    /// <summary>
    /// slotIndex must be 18–29; slot 24 reads entry 6, the first compartment of drawer 1.
    /// </summary>
    internal static Cuboidf GetNorthDrawerSectionBox( int slotIndex )
    {
        return NorthDrawerSectionBoxes[slotIndex - DrawerSlotOffset];
    }

    private Cuboidf[] BuildSelectionBoxes( BlockPos pos, BlockEntityTailorBench be )
    {
        // With a zero offset, the body boxes are rotated without being moved in z. Only drawer
        // boxes get a non-zero shift.
        const float bodyZOffset = 0f;

        var quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise( this.Code.EndVariant() );
        var boxes = new List<Cuboidf>();

        // Display boxes are added first so that they occupy the leading selection indices.
        // IsDisplaySelectionHit and ResolveDisplayInteractionSelectionId identify a display hit by
        // SelectionBoxIndex < display box count, so moving them later in the list would misroute
        // clicks.
        AddRotatedBoxes( boxes, this.GetDisplaySelectionBoxes( pos ), quarterTurns, bodyZOffset );
        AddRotatedBoxes( boxes, NorthTwineBoxes, quarterTurns, bodyZOffset );
        AddRotatedBoxes( boxes, NorthFiberBoxes, quarterTurns, bodyZOffset );
        AddRotatedBoxes( boxes, NorthMaterialBoxes, quarterTurns, bodyZOffset );

        for ( var drawerIndex = 0; drawerIndex < DrawerCount; drawerIndex++ )
        {
            var drawerTravel = be?.GetDrawerSelectionTravel( drawerIndex ) ?? 0f;
            // The drawer front is always selectable, even when closed. It moves outward by the
            // drawer's selection travel, shifted in north space and then rotated.
            boxes.Add( RotateAndShift( NorthDrawerFrontBoxes[drawerIndex], quarterTurns, drawerTravel ) );

            if ( be == null || !be.ShouldExposeDrawerSections( drawerIndex ) )
            {
                continue;
            }

            // This gives the first slot of the drawer, and subtracting DrawerSlotOffset in the
            // loop turns it back into an array index. For drawer 1, firstSlotIndex is 24, so
            // entries 6–11 are added.
            var firstSlotIndex = DrawerSlotOffset + ( drawerIndex * DrawerSectionsPerDrawer );
            for ( var localIndex = 0; localIndex < DrawerSectionsPerDrawer; localIndex++ )
            {
                boxes.Add( RotateAndShift(
                    NorthDrawerSectionBoxes[firstSlotIndex - DrawerSlotOffset + localIndex],
                    quarterTurns,
                    drawerTravel ) );
            }
        }

        return boxes.ToArray();
    }

    private Cuboidf[] BuildCollisionBoxes( BlockEntityTailorBench be )
    {
        var quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise( this.Code.EndVariant() );
        var boxes = new List<Cuboidf>();

        // The body collision boxes are turned to the facing with no shift, so they do not move
        // with the drawers.
        foreach ( var collisionBox in NorthBodyCollisionBoxes )
        {
            boxes.Add( BlockBoxUtil.RotateBox( collisionBox, quarterTurns ) );
        }

        for ( var drawerIndex = 0; drawerIndex < DrawerCount; drawerIndex++ )
        {
            // Negative travel is clamped to 0. A closed drawer still contributes its 16–17 voxel
            // extension box.
            var drawerTravel = Math.Max( 0f, be?.GetDrawerTravel( drawerIndex ) ?? 0f );
            boxes.Add( BlockBoxUtil.RotateBox(
                GetNorthDrawerExtensionBox( drawerIndex, drawerTravel ),
                quarterTurns ) );
        }

        return boxes.ToArray();
    }

    private SelectionTarget ResolveSelectionTarget( BlockSelection blockSel, BlockEntityTailorBench be )
    {
        // Display hits never resolve to a bench target, so OnBlockInteractStart leaves them to the
        // display router.
        if ( this.IsDisplaySelectionHit( blockSel ) )
        {
            return SelectionTarget.None;
        }

        if ( this.TryResolveBySelectionId( blockSel.SelectionBoxId, out var byId ) )
        {
            return byId;
        }

        // A non-empty id that is not a recognized bench id (for example a display box id) ends the
        // search. The point-based hit test only runs when the engine supplied no id.
        if ( !string.IsNullOrWhiteSpace( blockSel.SelectionBoxId ) )
        {
            return SelectionTarget.None;
        }

        if ( blockSel.HitPosition == null )
        {
            return SelectionTarget.None;
        }

        // The hit point is rotated back into north space, so the north boxes can be tested without
        // rotating each one.
        var localHit = BlockBoxUtil.RotatePointToNorth(
            blockSel.HitPosition,
            BlockBoxUtil.FacingQuarterTurnsClockwise( this.Code.EndVariant() ) );

        // The first box that contains the point wins. Twine, fiber and material boxes are tested
        // before a drawer front, and a drawer front before its compartments.
        foreach ( var box in EnumerateCustomBoxesForHitTest( be ) )
        {
            if ( BlockBoxUtil.Contains( box, localHit )
                && this.TryResolveBySelectionId( box.Id, out var target ) )
            {
                return target;
            }
        }

        return SelectionTarget.None;
    }

    private SelectionTarget ResolveInteractionHelpTarget( IWorldAccessor world, BlockSelection blockSel )
    {
        // If the id names a bench box, it is used even when no block entity exists. The point
        // fallback needs the block entity for drawer travel.
        if ( this.TryResolveBySelectionId( blockSel.SelectionBoxId, out var byFaceOrId ) )
        {
            return byFaceOrId;
        }

        return world.BlockAccessor.GetBlockEntity( blockSel.Position ) is BlockEntityTailorBench be
            ? this.ResolveSelectionTarget( blockSel, be )
            : SelectionTarget.None;
    }

    internal bool TryResolveTooltipSlotIndex(
        BlockSelection blockSel,
        BlockPos controllerPos,
        BlockEntityTailorBench be,
        out int slotIndex )
    {
        slotIndex = -1;

        // The selection is first expressed relative to the controller position. If that
        // normalization yields null, no slot is reported.
        var normalized = SelectionTargetResolver.NormalizeToController( blockSel, controllerPos, 1 );
        if ( normalized == null )
        {
            return false;
        }

        // Only slot targets count here. A drawer-front id falls through to the point test, so a
        // compartment under the pointer can still be found.
        if ( this.TryResolveBySelectionId( normalized.SelectionBoxId, out var byId )
            && byId.Kind == SelectionTargetKind.Slot )
        {
            slotIndex = byId.SlotIndex;
            return slotIndex >= 0 && slotIndex < SlotCount;
        }

        if ( normalized.HitPosition == null )
        {
            return false;
        }

        var localHit = BlockBoxUtil.RotatePointToNorth(
            normalized.HitPosition,
            BlockBoxUtil.FacingQuarterTurnsClockwise( this.Code.EndVariant() ) );

        foreach ( var box in EnumerateCustomBoxesForHitTest( be ) )
        {
            if ( !BlockBoxUtil.Contains( box, localHit ) )
            {
                continue;
            }

            // Unlike ResolveSelectionTarget, a containing box that is not a slot (a drawer front)
            // does not end the search. The loop goes on to the next box, which is how compartments
            // behind an open front are reached.
            if ( this.TryResolveBySelectionId( box.Id, out var target )
                && target.Kind == SelectionTargetKind.Slot )
            {
                slotIndex = target.SlotIndex;
                return slotIndex >= 0 && slotIndex < SlotCount;
            }
        }

        return false;
    }

    /// <summary>
    /// This yields unrotated north-space boxes in the same test order used by the resolvers. Drawer
    /// boxes are moved only by z travel, and compartments are included only while the block entity
    /// exposes them.
    /// </summary>
    private static IEnumerable<CuboidfWithId> EnumerateCustomBoxesForHitTest( BlockEntityTailorBench be )
    {
        foreach ( var box in NorthTwineBoxes )
        {
            yield return box;
        }

        foreach ( var box in NorthFiberBoxes )
        {
            yield return box;
        }

        foreach ( var box in NorthMaterialBoxes )
        {
            yield return box;
        }

        for ( var drawerIndex = 0; drawerIndex < DrawerCount; drawerIndex++ )
        {
            var drawerTravel = be.GetDrawerSelectionTravel( drawerIndex );
            yield return BlockBoxUtil.ShiftBox( NorthDrawerFrontBoxes[drawerIndex], drawerTravel );

            if ( !be.ShouldExposeDrawerSections( drawerIndex ) )
            {
                continue;
            }

            // Unlike in BuildSelectionBoxes, this is already an index into NorthDrawerSectionBoxes
            // rather than a slot index. Drawer 1 starts at entry 6.
            var firstSlotIndex = drawerIndex * DrawerSectionsPerDrawer;
            for ( var localIndex = 0; localIndex < DrawerSectionsPerDrawer; localIndex++ )
            {
                yield return BlockBoxUtil.ShiftBox(
                    NorthDrawerSectionBoxes[firstSlotIndex + localIndex],
                    drawerTravel );
            }
        }
    }

    private bool TryResolveBySelectionId( string selectionId, out SelectionTarget target )
    {
        target = SelectionTarget.None;
        // The "tb" prefix is what separates bench ids from display ids throughout this class.
        // Anything else, or a blank id, resolves to nothing.
        if ( string.IsNullOrWhiteSpace( selectionId ) || !selectionId.StartsWith( "tb", StringComparison.Ordinal ) )
        {
            return false;
        }

        // Each prefix is checked before its numeric suffix is parsed and range-checked. For
        // example, "tbdrawerfront1" gives drawer 1, while "tbdrawerfront2" fails because
        // DrawerCount is 2 and so resolves to nothing.
        if ( selectionId.StartsWith( "tbdrawerfront", StringComparison.Ordinal )
            && TryParseSuffix( selectionId, "tbdrawerfront", out var drawerIndex )
            && drawerIndex is >= 0 and < DrawerCount )
        {
            target = SelectionTarget.ForDrawer( drawerIndex );
            return true;
        }

        if ( string.Equals( selectionId, "tbtwine0", StringComparison.Ordinal ) )
        {
            target = SelectionTarget.ForSlot( TwineSlotOffset );
            return true;
        }

        if ( string.Equals( selectionId, "tbfiber0", StringComparison.Ordinal ) )
        {
            target = SelectionTarget.ForSlot( FiberSlotOffset );
            return true;
        }

        // The suffix is a local index. "tbmaterial12" parses to 12, which is below 16, so the
        // target is slot 2 + 12 = 14.
        if ( selectionId.StartsWith( "tbmaterial", StringComparison.Ordinal )
            && TryParseSuffix( selectionId, "tbmaterial", out var localIndex )
            && localIndex is >= 0 and < MaterialSlotCount )
        {
            target = SelectionTarget.ForSlot( MaterialSlotOffset + localIndex );
            return true;
        }

        // "tbdrawerslot5" becomes slot 18 + 5 = 23, the last compartment of drawer 0.
        if ( selectionId.StartsWith( "tbdrawerslot", StringComparison.Ordinal )
            && TryParseSuffix( selectionId, "tbdrawerslot", out var drawerSlotIndex )
            && drawerSlotIndex is >= 0 and < DrawerSlotCount )
        {
            target = SelectionTarget.ForSlot( DrawerSlotOffset + drawerSlotIndex );
            return true;
        }

        return false;
    }

    private CuboidfWithId[] GetDisplaySelectionBoxes( BlockPos pos )
    {
        // Only boxes from the display behavior that carry a non-blank id are kept. They stay in
        // north space and are rotated by the callers.
        var displayBehavior = this.GetBehavior<BlockBehaviorDisplay>();
        var sourceBoxes = displayBehavior?.SelectionBoxes;
        if ( sourceBoxes == null )
        {
            return [];
        }

        var boxes = new List<CuboidfWithId>();
        foreach ( var selectionBox in sourceBoxes )
        {
            if ( selectionBox is not CuboidfWithId idBox || string.IsNullOrWhiteSpace( idBox.Id ) )
            {
                continue;
            }

            boxes.Add( BlockBoxUtil.CloneBox( idBox ) );
        }

        return boxes.ToArray();
    }

    private bool IsDisplaySelectionHit( BlockSelection blockSel )
    {
        var selectionId = blockSel.SelectionBoxId;
        // With an id present, anything not starting with "tb" counts as the display's.
        if ( !string.IsNullOrWhiteSpace( selectionId ) )
        {
            return !selectionId.StartsWith( "tb", StringComparison.Ordinal );
        }

        // Without an id, the hit counts as the display's only when its index falls inside the
        // leading display boxes that BuildSelectionBoxes adds first.
        var selectionIndex = blockSel.SelectionBoxIndex;
        return selectionIndex >= 0 && selectionIndex < this.GetDisplaySelectionBoxes( blockSel.Position ).Length;
    }

    private bool TryHandleDisplayInteraction(
        IWorldAccessor world,
        IPlayer player,
        BlockSelection blockSel,
        out bool result )
    {
        return DisplayInteractionRouter.TryHandleDisplayInteraction(
            this.api,
            world,
            player,
            blockSel,
            this.ResolveDisplayInteractionSelectionId,
            out result,
            true );
    }

    private string ResolveDisplayInteractionSelectionId( BlockSelection blockSel )
    {
        var selectionId = blockSel.SelectionBoxId;
        if ( !string.IsNullOrWhiteSpace( selectionId ) )
        {
            // Bench ids return null, so the display router never handles bench boxes.
            return selectionId.StartsWith( "tb", StringComparison.Ordinal ) ? null : selectionId;
        }

        var displayBoxes = this.GetDisplaySelectionBoxes( blockSel.Position );
        var selectionIndex = blockSel.SelectionBoxIndex;
        if ( selectionIndex >= 0 && selectionIndex < displayBoxes.Length )
        {
            return displayBoxes[selectionIndex].Id;
        }

        // The last fallback tests the hit point against the display boxes after rotating them to
        // the facing. This is the reverse of the bench hit test, which rotates the point instead.
        return this.ResolveDisplaySelectionId( blockSel.Position, blockSel.HitPosition );
    }

    private string ResolveDisplaySelectionId( BlockPos pos, Vec3d hitPosition )
    {
        if ( hitPosition == null )
        {
            return null;
        }

        var quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise( this.Code.EndVariant() );

        foreach ( var displayBox in this.GetDisplaySelectionBoxes( pos ) )
        {
            // A zero shift means only the rotation is applied.
            var rotatedBox = RotateAndShift( displayBox, quarterTurns, 0f );
            if ( BlockBoxUtil.Contains( rotatedBox, hitPosition ) )
            {
                return rotatedBox.Id;
            }
        }

        return null;
    }

    private static ItemStack[] BuildAcceptedPreviewStacks( ICoreAPI api )
    {
        return BuildPreviewStacks( api, BlockEntityTailorBench.IsAcceptedTailorBenchItem, 40 );
    }

    private static ItemStack[] BuildPreviewStacks(
        ICoreAPI api,
        Func<ItemStack, bool> predicate,
        int maxPreviewStacks )
    {
        var preview = new List<ItemStack>();
        foreach ( var collectible in api.World.Collectibles )
        {
            // Each collectible becomes a one-item stack. Collectibles that are neither Item nor
            // Block are skipped.
            var stack = collectible switch
            {
                Item item => new ItemStack( item, 1 ),
                Block block => new ItemStack( block, 1 ),
                _ => null
            };
            if ( stack == null || !predicate( stack ) )
            {
                continue;
            }

            preview.Add( stack );
            // The scan stops once the cap is reached, so only the first matches in collectible
            // order appear.
            if ( preview.Count >= maxPreviewStacks )
            {
                break;
            }
        }

        return preview.ToArray();
    }

    private static bool IsFlaxTwinePreview( ItemStack stack )
    {
        // Code paths are compared in lower case with ordinal prefixes. A missing collectible, code
        // or path becomes an empty string and fails the test.
        return ( stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty )
            .StartsWith( "flaxtwine", StringComparison.Ordinal );
    }

    private static bool IsTailorSupplyPreview( ItemStack stack )
    {
        return IsFlaxTwinePreview( stack ) || IsFlaxFiberPreview( stack );
    }

    private static bool IsFlaxFiberPreview( ItemStack stack )
    {
        var path = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        return path.StartsWith( "flaxfibers", StringComparison.Ordinal ) || path.StartsWith( "flaxfiber", StringComparison.Ordinal );
    }

    private static bool IsLinenMaterialPreview( ItemStack stack )
    {
        var path = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        // Exact "cloth" or any "cloth-" variant matches, but longer names that merely start with
        // "cloth" do not.
        return path == "cloth" || path.StartsWith( "cloth-", StringComparison.Ordinal );
    }

    private static bool IsLeatherMaterialPreview( ItemStack stack )
    {
        var path = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        return path == "leather" || path.StartsWith( "leather-", StringComparison.Ordinal );
    }

    /// <summary>
    /// The first eight material slots (2–9), the upper row, count as linen. For example, slot 9
    /// gives local index 7, which is below 8.
    /// </summary>
    private static bool IsLinenMaterialSlotIndex( int slotIndex )
    {
        return slotIndex >= MaterialSlotOffset
            && slotIndex < DrawerSlotOffset
            && slotIndex - MaterialSlotOffset < 8;
    }

    /// <summary>
    /// The remaining material slots (10–17), the lower row, count as leather. Slot 11 gives local
    /// index 9, which is 8 or more.
    /// </summary>
    private static bool IsLeatherMaterialSlotIndex( int slotIndex )
    {
        return slotIndex >= MaterialSlotOffset
            && slotIndex < DrawerSlotOffset
            && slotIndex - MaterialSlotOffset >= 8;
    }

    private static void AddRotatedBoxes( List<Cuboidf> target, CuboidfWithId[] source, int quarterTurnsClockwise, float zOffset )
    {
        foreach ( var sourceBox in source )
        {
            target.Add( RotateAndShift( sourceBox, quarterTurnsClockwise, zOffset ) );
        }
    }

    private static CuboidfWithId RotateAndShift(
        CuboidfWithId source,
        int quarterTurnsClockwise,
        float zOffset )
    {
        // The shift comes before the rotation, so drawer travel is applied along north-space z and
        // then turned with the block. This makes drawers slide out along the facing direction.
        return BlockBoxUtil.RotateBox( BlockBoxUtil.ShiftBox( source, zOffset ), quarterTurnsClockwise );
    }

    /// <summary>
    /// This collision box covers the drawer front's x and y span in depth from 16 voxels up to 17 +
    /// travel × 16. Stored boxes are multiplied by 16 to give the voxel arguments VoxelBox takes.
    /// With travel 0.5 the depth reaches 25 voxels, and the cap of 32 is reached at travel 0.9375.
    /// </summary>
    private static Cuboidf GetNorthDrawerExtensionBox( int drawerIndex, float drawerTravel )
    {
        var frontBox = NorthDrawerFrontBoxes[drawerIndex];
        return BlockBoxUtil.VoxelBox(
            frontBox.X1 * 16f,
            frontBox.Y1 * 16f,
            16f,
            frontBox.X2 * 16f,
            frontBox.Y2 * 16f,
            Math.Min(
                32f,
                17f + ( drawerTravel * 16f ) ) );
    }

    private int GetSafeMapColor( ICoreClientAPI capi, BlockPos pos, int rndIndex )
    {
        // A display behavior at the position supplies the particle texture; otherwise the block's
        // own color texture is used. Forcing the top byte on makes the returned color fully
        // opaque. A negative rndIndex asks for the average color instead of a random sample.
        var display = this.GetBEBehavior<BEBehaviorDisplay>( pos );
        if ( display != null )
        {
            var subId = display.GetParticleColorTextureSubId();
            return rndIndex < 0
                ? capi.BlockTextureAtlas.GetAverageColor( subId ) | unchecked((int)0xff000000)
                : capi.BlockTextureAtlas.GetRandomColor( subId, rndIndex ) | unchecked((int)0xff000000);
        }

        if ( this.TextureSubIdForBlockColor >= 0 )
        {
            return rndIndex < 0
                ? capi.BlockTextureAtlas.GetAverageColor( this.TextureSubIdForBlockColor ) | unchecked((int)0xff000000)
                : capi.BlockTextureAtlas.GetRandomColor( this.TextureSubIdForBlockColor, rndIndex ) | unchecked((int)0xff000000);
        }

        // If neither texture source is available, -1 is returned.
        return -1;
    }

    private static bool TryParseSuffix( string value, string prefix, out int result )
    {
        // Everything after the prefix must parse as an int, so a suffix with letters fails.
        return int.TryParse( value[prefix.Length..], out result );
    }

    /// <summary>
    /// Slot targets carry DrawerIndex -1, drawer targets carry SlotIndex -1, and None has both at
    /// -1.
    /// </summary>
    private readonly struct SelectionTarget
    {
        private SelectionTarget( SelectionTargetKind kind, int drawerIndex, int slotIndex )
        {
            this.Kind = kind;
            this.DrawerIndex = drawerIndex;
            this.SlotIndex = slotIndex;
        }

        public SelectionTargetKind Kind { get; }

        public int DrawerIndex { get; }

        public int SlotIndex { get; }

        public static SelectionTarget ForDrawer( int drawerIndex )
        {
            return new SelectionTarget( SelectionTargetKind.DrawerFront, drawerIndex, -1 );
        }

        public static SelectionTarget ForSlot( int slotIndex )
        {
            return new SelectionTarget( SelectionTargetKind.Slot, -1, slotIndex );
        }

        public static readonly SelectionTarget None = new(SelectionTargetKind.None, -1, -1);
    }

    private enum SelectionTargetKind
    {
        /// <summary>
        /// Because None is 0, a default SelectionTarget also has Kind None.
        /// </summary>
        None = 0,
        DrawerFront = 1,
        Slot = 2
    }

    /// <summary>
    /// This is the bench body's collision, rotated by facing in BuildCollisionBoxes. The drawer
    /// extension boxes are added separately.
    /// </summary>
    private static readonly Cuboidf[] NorthBodyCollisionBoxes =
    [
        BlockBoxUtil.Box( 0, 0, 0, 2, 2, 1 )
    ];
}
