/*
 * Renders the items held in a storage drawer block's display slots. Initialize hooks the container
 * to the block, and tessellation places each filled slot's cached mesh at that slot's transform
 * matrix, after building the meshes on first use.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.StorageDrawers
{
    public sealed class BEBehaviorStorageDrawersDisplay : BEBehaviorDisplay
    {
        public BEBehaviorStorageDrawersDisplay(BlockEntity blockentity) : base(blockentity) { }
        public override string ClassCode => "storagedrawersdisplay";
        public override string AttributeTransformCode => "inDrawerTransform";

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);
            // The callbacks let the container read the current position and mark the block entity
            // dirty when its contents change.
            container.Init(api, () => Pos, () => Blockentity.MarkDirty());
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            if (!meshesGenerated) generateMeshes();
            foreach (var (slotId, slot) in inventory.SlotsByslotId)
            {
                // Skips any slot whose mesh lookup or matrix lookup would have nothing to work
                // with.
                if (slot.Empty || TfMatrices == null || slot.Itemstack?.Collectible?.Code == null) continue;
                mesher.AddMeshData(getCachedMesh(slot), TfMatrices[slotId], 1);
            }
            return false;
        }
    }
}
