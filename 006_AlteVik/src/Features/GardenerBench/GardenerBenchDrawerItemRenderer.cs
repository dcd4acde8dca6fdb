/*
 * Renders the items stored in the gardener bench's drawers on the client by supplying the shared
 * drawer renderer base with this bench's data. Each override forwards to the bench's block entity
 * or to the bench block class, which provide the position, slot contents, drawer travel, uploaded
 * meshes, alignment bounds and facing.
 */
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace AlteVik.Features.GardenerBench
{
    public sealed class GardenerBenchDrawerItemRenderer : DrawerItemRendererBase
    {
        private readonly BlockEntityGardenerBench blockEntity;

        public GardenerBenchDrawerItemRenderer(ICoreClientAPI capi, BlockEntityGardenerBench blockEntity)
            : base(capi)
        {
            this.blockEntity = blockEntity;
        }

        protected override Vintagestory.API.MathTools.BlockPos Pos => blockEntity.Pos;

        /// <summary>
        /// Drawer contents start at inventory slot 24; with 12 slots and six sections per drawer,
        /// these values span slots 24 through 35 across two drawers.
        /// </summary>
        protected override int FirstSlotIndex => 24;

        protected override int SlotCount => 12;

        protected override int DrawerSectionsPerDrawer => 6;

        protected override bool HasVisibleDrawerContents()
        {
            return blockEntity.HasVisibleDrawerContents();
        }

        protected override void EnsureUploadedMeshes()
        {
            blockEntity.EnsureUploadedDrawerMeshes();
        }

        protected override ItemSlot GetSlot(int slotIndex)
        {
            return blockEntity.GetInventorySlot(slotIndex);
        }

        protected override float GetDrawerTravel(int drawerIndex)
        {
            return blockEntity.GetDrawerTravel(drawerIndex);
        }

        protected override MultiTextureMeshRef GetMeshRef(int slotIndex)
        {
            return blockEntity.GetUploadedDrawerMeshRef(slotIndex);
        }

        protected override Vintagestory.API.MathTools.Cuboidf GetSlotBox(int slotIndex)
        {
            // Always uses the north-facing section layout; the bench's actual facing is supplied
            // separately through GetFacingRotationRad.
            return BlockGardenerBench.GetNorthDrawerSectionBox(slotIndex);
        }

        protected override float GetFacingRotationRad()
        {
            return blockEntity.GetFacingRotationRad();
        }

        protected override int GetVisiblePieces(ItemSlot slot)
        {
            return DrawerItemRendererBase.GetStackVisiblePieces(slot);
        }

        protected override DrawerMeshBounds GetAlignmentBounds(int slotIndex)
        {
            DisplayMeshBounds bounds = blockEntity.GetDrawerAlignmentBounds(slotIndex);
            // Copies the bounds field by field into the base class's type: X and Z are centres, Y
            // is the minimum.
            return new DrawerMeshBounds(
                bounds.CenterX,
                bounds.MinY,
                bounds.CenterZ,
                bounds.Width,
                bounds.Height,
                bounds.Depth);
        }

        protected override float GetScale(ItemSlot slot, DrawerMeshBounds bounds, Vintagestory.API.MathTools.Cuboidf box)
        {
            // The bench fit scale is multiplied by a uniform scale read from the slot using the
            // gardener-bench and workbench transform keys.
            return DrawerItemRendererBase.GetBenchScale(bounds, box) *
                DrawerTransformResolver.GetUserUniformScale(slot, "onGardenerBenchDrawerTransform", "onWorkbenchDrawerTransform");
        }
    }
}
