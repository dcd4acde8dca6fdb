/*
 * Adapts the shared drawer item renderer to the basic workbench by forwarding each hook to the
 * block entity or to the block's static section geometry. The overrides describe slots 0 to 11
 * grouped six per drawer, and they supply the meshes, drawer travel, facing rotation, alignment
 * bounds and scale that the base renderer draws with.
 */
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Features.BasicBench;

/// <summary>
/// Draws the item stacks held in the basic workbench's drawers: 12 slots, 6 sections per drawer,
/// positioned using the drawer section boxes from `BlockBasicBench`.
/// </summary>
public sealed class BasicBenchDrawerItemRenderer : DrawerItemRendererBase
{
    private readonly BlockEntityBasicBench blockEntity;

    public BasicBenchDrawerItemRenderer(ICoreClientAPI capi, BlockEntityBasicBench blockEntity)
        : base(capi)
    {
        this.blockEntity = blockEntity;
    }

    protected override BlockPos Pos => blockEntity.Pos;
    protected override int FirstSlotIndex => 0;
    /// <summary>
    /// Twelve slots at six sections per drawer gives two drawers.
    /// </summary>
    protected override int SlotCount => 12;
    protected override int DrawerSectionsPerDrawer => 6;

    protected override bool HasVisibleDrawerContents() => blockEntity.HasVisibleDrawerContents();

    protected override void EnsureUploadedMeshes() => blockEntity.EnsureUploadedDrawerMeshes();

    protected override ItemSlot GetSlot(int slotIndex) => blockEntity.GetInventorySlot(slotIndex);

    protected override float GetDrawerTravel(int drawerIndex) => blockEntity.GetDrawerTravel(drawerIndex);

    protected override MultiTextureMeshRef GetMeshRef(int slotIndex) =>
        blockEntity.GetUploadedDrawerMeshRef(slotIndex);

    /// <summary>
    /// The box comes from north-facing geometry, and the bench's actual facing is supplied
    /// separately as a rotation.
    /// </summary>
    protected override Cuboidf GetSlotBox(int slotIndex) =>
        BlockBasicBench.GetNorthDrawerSectionBox(slotIndex);

    protected override float GetFacingRotationRad() => blockEntity.GetFacingRotationRad();

    protected override int GetVisiblePieces(ItemSlot slot) => DrawerItemRendererBase.GetStackVisiblePieces(slot);

    protected override DrawerMeshBounds GetAlignmentBounds(int slotIndex)
    {
        DisplayMeshBounds alignmentBounds = blockEntity.GetDrawerAlignmentBounds(slotIndex);
        // Copies the display bounds field by field, keeping the centre on X and Z but the minimum
        // on Y.
        return new DrawerMeshBounds(
            alignmentBounds.CenterX,
            alignmentBounds.MinY,
            alignmentBounds.CenterZ,
            alignmentBounds.Width,
            alignmentBounds.Height,
            alignmentBounds.Depth);
    }

    /// <summary>
    /// The bench fit factor is multiplied by a user uniform scale looked up with the basic-bench
    /// and tailor-bench drawer transform keys, passed in that order.
    /// </summary>
    protected override float GetScale(ItemSlot slot, DrawerMeshBounds bounds, Cuboidf box) =>
        GetBenchScale(bounds, box) * DrawerTransformResolver.GetUserUniformScale(
            slot,
            "onBasicBenchDrawerTransform",
            "onTailorBenchDrawerTransform");
}
