/*
 * Feeds a tailor bench's drawer layout to the shared drawer item renderer. The base class reads
 * twelve slots from index 18 at six sections per drawer, and it pulls slots, meshes, drawer
 * travel, boxes and facing from the bench entity. The item scale combines the bench fit with a
 * user scale read from item transform attributes.
 */
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Features.TailorBench;

public sealed class TailorBenchDrawerItemRenderer : DrawerItemRendererBase
{
    private readonly BlockEntityTailorBench blockEntity;

    public TailorBenchDrawerItemRenderer(ICoreClientAPI capi, BlockEntityTailorBench blockEntity)
        : base(capi)
    {
        this.blockEntity = blockEntity;
    }

    protected override BlockPos Pos => blockEntity.Pos;
    /// <summary>
    /// With SlotCount 12, the drawer slots are indices 18 through 29 of the bench inventory.
    /// </summary>
    protected override int FirstSlotIndex => 18;
    protected override int SlotCount => 12;
    protected override int DrawerSectionsPerDrawer => 6;

    protected override bool HasVisibleDrawerContents() => blockEntity.HasVisibleDrawerContents();
    protected override void EnsureUploadedMeshes() => blockEntity.EnsureUploadedDrawerMeshes();
    protected override ItemSlot GetSlot(int slotIndex) => blockEntity.GetInventorySlot(slotIndex);
    protected override float GetDrawerTravel(int drawerIndex) => blockEntity.GetDrawerTravel(drawerIndex);
    protected override MultiTextureMeshRef GetMeshRef(int slotIndex) => blockEntity.GetUploadedDrawerMeshRef(slotIndex);
    protected override Cuboidf GetSlotBox(int slotIndex) => BlockTailorBench.GetNorthDrawerSectionBox(slotIndex);
    protected override float GetFacingRotationRad() => blockEntity.GetFacingRotationRad();
    protected override int GetVisiblePieces(ItemSlot slot) => DrawerItemRendererBase.GetStackVisiblePieces(slot);

    protected override DrawerMeshBounds GetAlignmentBounds(int slotIndex)
    {
        var bounds = blockEntity.GetDrawerAlignmentBounds(slotIndex);
        // Repacks the bench's bounds into the renderer's own bounds type, in the order centre X,
        // minimum Y, centre Z, then width, height and depth.
        return new DrawerMeshBounds(bounds.CenterX, bounds.MinY, bounds.CenterZ, bounds.Width, bounds.Height, bounds.Depth);
    }

    protected override float GetScale(ItemSlot slot, DrawerMeshBounds bounds, Cuboidf box)
    {
        // The tailor-bench transform key is listed ahead of the generic workbench key.
        string[] transformKeys = new[] { "onTailorBenchDrawerTransform", "onWorkbenchDrawerTransform" };
        return DrawerItemRendererBase.GetBenchScale(bounds, box) * DrawerTransformResolver.GetUserUniformScale(slot, transformKeys);
    }
}
