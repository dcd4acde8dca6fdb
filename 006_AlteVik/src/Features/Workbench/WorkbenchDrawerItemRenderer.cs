/*
 * Adapts BlockEntityWorkbench to DrawerItemRendererBase, which draws the items stored in the
 * workbench drawers. Each override forwards to the workbench entity or to BlockWorkbench for
 * slots, uploaded meshes, drawer travel, boxes, facing and alignment bounds, and this class keeps
 * only the entity reference. The scale is the bench-fitting scale multiplied by a per-item uniform
 * scale read from the onWorkbenchDrawerTransform attribute.
 */
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Features.Workbench;

/// <summary>
/// Renders workbench drawer items using <see cref="DrawerItemRendererBase"/>.
/// </summary>
public sealed class WorkbenchDrawerItemRenderer : DrawerItemRendererBase
{
    private readonly BlockEntityWorkbench blockEntity;

    public WorkbenchDrawerItemRenderer(ICoreClientAPI capi, BlockEntityWorkbench blockEntity)
        : base(capi)
    {
        this.blockEntity = blockEntity;
    }

    protected override BlockPos Pos => blockEntity.Pos;

    /// <summary>
    /// The drawer slots begin at inventory index 9; 18 slots from there end at index 26.
    /// </summary>
    protected override int FirstSlotIndex => 9;

    protected override int SlotCount => 18;

    protected override int DrawerSectionsPerDrawer => 6;

    protected override bool HasVisibleDrawerContents()
    {
        return blockEntity.HasVisibleDrawerContents();
    }

    protected override void EnsureUploadedMeshes()
    {
        blockEntity.EnsureUploadedDrawerMeshes();
    }

    protected override ItemSlot? GetSlot(int slotIndex)
    {
        return blockEntity.GetInventorySlot(slotIndex);
    }

    protected override float GetDrawerTravel(int drawerIndex)
    {
        return blockEntity.GetDrawerTravel(drawerIndex);
    }

    protected override MultiTextureMeshRef? GetMeshRef(int slotIndex)
    {
        return blockEntity.GetUploadedDrawerMeshRef(slotIndex);
    }

    protected override Cuboidf GetSlotBox(int slotIndex)
    {
        // Always returns the north-facing box, because facing is supplied separately through
        // GetFacingRotationRad.
        return BlockWorkbench.GetNorthDrawerSectionBox(slotIndex);
    }

    protected override float GetFacingRotationRad()
    {
        return blockEntity.GetFacingRotationRad();
    }

    protected override int GetVisiblePieces(ItemSlot slot)
    {
        return GetStackVisiblePieces(slot);
    }

    protected override DrawerMeshBounds GetAlignmentBounds(int slotIndex)
    {
        var bounds = blockEntity.GetDrawerAlignmentBounds(slotIndex);
        // Repacks the workbench bounds into DrawerMeshBounds, anchored at centre X, minimum Y and
        // centre Z.
        return new DrawerMeshBounds(
            bounds.CenterX,
            bounds.MinY,
            bounds.CenterZ,
            bounds.Width,
            bounds.Height,
            bounds.Depth);
    }

    protected override float GetScale(ItemSlot slot, DrawerMeshBounds bounds, Cuboidf box)
    {
        // The bench fit is multiplied by the item's own uniform scale: a fit of 0.5 and a user
        // scale of 1.2 give 0.6.
        float benchScale = GetBenchScale(bounds, box);
        float userScale = DrawerTransformResolver.GetUserUniformScale(
            slot,
            "onWorkbenchDrawerTransform");

        return benchScale * userScale;
    }
}
