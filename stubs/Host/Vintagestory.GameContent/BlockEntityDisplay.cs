// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A container that shows its items on the block: on the client each slot gets a transform from genTransformationMatrices (nothing is drawn).</summary>
    public abstract class BlockEntityDisplay : BlockEntityContainer
    {
        protected ICoreClientAPI capi;
        /// <summary>The slots' transforms, made on the client when the entity is initialized.</summary>
        protected float[][] tfMatrices;

        public override void Initialize(ICoreAPI api)
        {
            capi = api as ICoreClientAPI;
            base.Initialize(api);
            if (capi != null) updateMeshes();
        }

        public virtual void updateMeshes() => tfMatrices = genTransformationMatrices();

        /// <summary>The shown items are meshed again (on the client).</summary>
        public virtual void MarkMeshesDirty()
        {
            if (capi == null) return;
            MeshCache.Clear();
            updateMeshes();
        }

        /// <summary>Redoes the shown item of one slot (the stand-in keeps only the transforms).</summary>
        protected virtual void updateMesh(int index) { if (capi != null) tfMatrices = genTransformationMatrices(); }

        protected abstract float[][] genTransformationMatrices();

        /// <summary>How many of the inventory's slots are shown.</summary>
        public virtual int DisplayedItems => Inventory.Count;

        /// <summary>The shown items' meshes by getMeshCacheKey (nothing is meshed in the stand-in, so it stays empty unless a part fills it).</summary>
        protected System.Collections.Generic.Dictionary<string, MeshData> MeshCache { get; } = new System.Collections.Generic.Dictionary<string, MeshData>();

        /// <summary>The collectible and shape being meshed right now (the texture source reads them).</summary>
        protected CollectibleObject nowTesselatingObj;
        protected Shape nowTesselatingShape;

        /// <summary>The cached mesh of a shown stack, or null.</summary>
        protected MeshData getMesh(ItemSlot slot) => slot?.Itemstack == null ? null : getMesh(slot.Itemstack);
        /// <summary>The stack's plain mesh: its item or block tesselated (client), not cached.</summary>
        protected MeshData getDefaultMesh(ItemStack stack)
        {
            if (capi == null || stack == null) return null;
            MeshData mesh;
            if (stack.Item != null) capi.Tesselator.TesselateItem(stack.Item, out mesh);
            else capi.Tesselator.TesselateBlock(stack.Block, out mesh);
            return mesh;
        }
        protected MeshData getMesh(ItemStack stack) => MeshCache.TryGetValue(getMeshCacheKey(stack), out var mesh) ? mesh : null;

        /// <summary>The mesh of the stack shown in that slot: cached, else the item's (client) tesselated and cached.</summary>
        protected virtual MeshData getOrCreateMesh(ItemStack stack, int index)
        {
            var mesh = getMesh(stack);
            if (mesh != null || capi == null) return mesh;
            nowTesselatingObj = stack.Collectible;
            if (stack.Item != null) capi.Tesselator.TesselateItem(stack.Item, out mesh);
            else capi.Tesselator.TesselateBlock(stack.Block, out mesh);
            return MeshCache[getMeshCacheKey(stack)] = mesh;
        }

        /// <summary>The mesh of the stack in that slot, or null for an empty slot.</summary>
        protected virtual MeshData getOrCreateMesh(ItemSlot slot, int index) => slot?.Itemstack == null ? null : getOrCreateMesh(slot.Itemstack, index);

        protected override void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
        {
            if (capi != null) updateMeshes();
            base.RedrawAfterReceivingTreeAttributes(worldForResolving);
        }

        protected virtual string getMeshCacheKey(ItemSlot slot) => slot?.Itemstack == null ? "empty" : getMeshCacheKey(slot.Itemstack);

        protected virtual string getMeshCacheKey(ItemStack stack) => stack.Collectible.Code + "-" + stack.StackSize;

        /// <summary>The item attribute that holds the transform of an item shown on this block.</summary>
        public virtual string AttributeTransformCode => "onDisplayTransform";
    }
}
