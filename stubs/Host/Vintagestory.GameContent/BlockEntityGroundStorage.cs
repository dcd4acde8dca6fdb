// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Items laid on the ground: four slots, shown on the block (on the client each stack's mesh is made and uploaded).</summary>
    public class BlockEntityGroundStorage : BlockEntityDisplay
    {
        readonly InventoryGeneric inventory = new InventoryGeneric(4, "groundstorage-0", null);
        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "groundstorage";
        /// <summary>The y rotation (radians) the stored stacks are drawn with.</summary>
        public float MeshAngle;

        /// <summary>True when a renderer draws the stacks instead of the chunk mesh.</summary>
        public bool UseRenderer;
        /// <summary>The uploaded mesh of each slot.</summary>
        public MultiTextureMeshRef[] MeshRefs = new MultiTextureMeshRef[4];
        Dictionary<string, MultiTextureMeshRef> UploadedMeshCache { get; } = new Dictionary<string, MultiTextureMeshRef>();

        public override void Initialize(ICoreAPI api) => base.Initialize(api);

        /// <summary>The slot under the selection: its selection box index, else the quarter of the block that was hit.</summary>
        public ItemSlot GetSlotAt(BlockSelection bs)
        {
            if (bs == null) return null;
            int index = bs.SelectionBoxIndex;
            if (index <= 0 && bs.HitPosition != null) index = (bs.HitPosition.X >= 0.5 ? 1 : 0) + (bs.HitPosition.Z >= 0.5 ? 2 : 0);
            return index >= 0 && index < inventory.Count ? inventory[index] : null;
        }

        /// <summary>A click on the stored stacks: a stored collectible (or its behaviour) that handles clicks while contained
        /// gets it first; else with something held one item is laid into the clicked slot (onto the same kind), and with an
        /// empty hand the slot's stack is taken.</summary>
        public virtual bool OnPlayerInteractStart(IPlayer player, BlockSelection bs)
        {
            var held = player.InventoryManager.ActiveHotbarSlot;
            var slot = GetSlotAt(bs) ?? inventory[0];
            var contained = slot.Itemstack?.Collectible.GetCollectibleInterface<IContainedInteractable>();
            if (contained != null && contained.OnContainedInteractStart(this, slot, player, bs)) return true;
            if (held == null || held.Empty)
            {
                if (slot.Empty || !player.InventoryManager.TryGiveItemstack(slot.Itemstack.Clone())) return false;
                slot.Itemstack = null;
            }
            else if (held.TryPutInto(Api.World, slot, 1) == 0) return false;
            slot.MarkDirty();
            MarkDirty(true);
            return true;
        }

        protected override string getMeshCacheKey(ItemStack stack) => "groundstorage-" + base.getMeshCacheKey(stack);

        public override void updateMeshes()
        {
            for (int i = 0; i < inventory.Count; i++)
            {
                MeshRefs[i] = null;
                if (!inventory[i].Empty) getOrCreateMesh(inventory[i].Itemstack, i);
            }
            base.updateMeshes();
        }

        protected override MeshData getOrCreateMesh(ItemStack stack, int index)
        {
            var mesh = base.getOrCreateMesh(stack, index);
            var key = getMeshCacheKey(stack);
            if (mesh != null && !UploadedMeshCache.ContainsKey(key)) UploadedMeshCache[key] = capi.Render.UploadMultiTextureMesh(mesh);
            if (UploadedMeshCache.TryGetValue(key, out var meshRef)) MeshRefs[index] = meshRef;
            return mesh;
        }

        protected override float[][] genTransformationMatrices()
        {
            var matrices = new float[inventory.Count][];
            for (int i = 0; i < matrices.Length; i++) matrices[i] = new Vintagestory.API.MathTools.Matrixf().Translate(i % 2 * 0.5f, 0, i / 2 * 0.5f).Values;
            return matrices;
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            for (int i = 0; i < inventory.Count; i++)
            {
                if (!inventory[i].Empty && getMesh(inventory[i].Itemstack) is MeshData mesh) mesher.AddMeshData(mesh);
            }
            return true;
        }

        /// <summary>Frees the uploaded meshes (when the block is removed or unloaded).</summary>
        public virtual void Dispose()
        {
            foreach (var meshRef in UploadedMeshCache.Values) meshRef?.Dispose();
            UploadedMeshCache.Clear();
            MeshRefs = new MultiTextureMeshRef[4];
        }

        public override void OnBlockRemoved() { base.OnBlockRemoved(); Dispose(); }
        public override void OnBlockUnloaded() { base.OnBlockUnloaded(); Dispose(); }
    }
}
