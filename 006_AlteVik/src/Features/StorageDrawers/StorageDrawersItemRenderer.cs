/*
 * Feeds the shared drawer renderer for the storage drawers block: 24 slots from index 0, six
 * sections per drawer, turned about the block center and lifted slightly off the floor. Slot
 * stacks, uploaded mesh refs, mesh bounds, drawer travel and facing all come from the block
 * entity, and slot boxes come from the north-facing layout.
 */
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Features.StorageDrawers;

public sealed class StorageDrawersItemRenderer : DrawerItemRendererBase
{
    private readonly BlockEntityStorageDrawers blockEntity;

    public StorageDrawersItemRenderer(ICoreClientAPI capi, BlockEntityStorageDrawers blockEntity) : base(capi)
    {
        this.blockEntity = blockEntity;
    }

    protected override BlockPos Pos => blockEntity.Pos;

    protected override int FirstSlotIndex => 0;
    protected override int SlotCount => 24;
    protected override int DrawerSectionsPerDrawer => 6;
    protected override bool RotateAroundBlockCenter => true;
    protected override float FloorYOffset => 0.005f;

    protected override bool HasVisibleDrawerContents() => blockEntity.HasVisibleDrawerContents();
    protected override void EnsureUploadedMeshes() => blockEntity.EnsureUploadedMeshes();
    protected override ItemSlot GetSlot(int slotIndex) => blockEntity.GetDisplaySlot(slotIndex);
    protected override float GetDrawerTravel(int drawerIndex) => blockEntity.GetDrawerTravel(drawerIndex);
    protected override MultiTextureMeshRef GetMeshRef(int slotIndex) => blockEntity.GetUploadedMeshRef(slotIndex);

    protected override Cuboidf GetSlotBox(int slotIndex) => BlockStorageDrawers.GetNorthSlotBox(slotIndex);
    protected override float GetFacingRotationRad() => blockEntity.GetFacingRotationRad();

    protected override DrawerMeshBounds GetAlignmentBounds(int slotIndex)
    {
        var bounds = blockEntity.GetUploadedMeshBounds(slotIndex);
        // Copies the block entity's bounds field by field into the base type.
        return new DrawerMeshBounds(bounds.CenterX, bounds.MinY, bounds.CenterZ, bounds.Width, bounds.Height, bounds.Depth);
    }

    /// <summary>
    /// The base drawer fit scale is multiplied by the slot's user uniform scale.
    /// </summary>
    protected override float GetScale(ItemSlot slot, DrawerMeshBounds bounds, Cuboidf box) =>
        GetDrawerScale(bounds, box) * DrawerTransformResolver.GetUserUniformScale(slot);
}
