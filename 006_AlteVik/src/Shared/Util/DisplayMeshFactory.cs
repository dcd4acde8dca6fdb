/*
 * Builds, caches and returns the mesh drawn for an item held in a slot of a display block.
 * GetOrCreate first checks the caller's cache by key. On a miss it tries a caller-supplied
 * builder, then a displayedShape attribute, then the collectible's contained-mesh interface, and
 * finally the default block or item mesh. It then clones the result, runs default transforms
 * unless the predicate refuses, and stores the mesh under the key. The other overloads only adapt
 * their callbacks to that path, and StackTextureSource resolves texture codes to atlas positions
 * when an item is tesselated.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Shared.Util;

internal static class DisplayMeshFactory
{
    public static MeshData GetOrCreate(
        ICoreClientAPI capi,
        Block ownerBlock,
        BlockPos pos,
        IDictionary<string, MeshData> meshCache,
        ItemSlot slot,
        int slotIndex,
        string cacheKey,
        string displayedShapeLabel,
        CustomDisplayMeshBuilder? customMeshBuilder,
        Action<ItemSlot, MeshData> applyDefaultTransforms,
        DisplayMeshTransformPredicate? shouldApplyDefaultTransforms = null)
    {
        // A hit returns the cached instance itself, so a caller that changes the returned mesh
        // changes the cached one.
        if (meshCache.TryGetValue(cacheKey, out MeshData? cachedMesh))
            return cachedMesh;

        ItemStack? stack = slot.Itemstack;
        // An empty slot gets the owner block's mesh, which is never stored in the cache, so it is
        // rebuilt on every such call.
        if (stack?.Collectible == null)
            return GetDefaultMesh(capi, new ItemStack(ownerBlock), ownerBlock);

        // Recorded so the transform predicate can tell builder meshes from fallback meshes.
        bool usedCustomMesh = false;
        MeshData? meshData = customMeshBuilder?.Invoke(slot, slotIndex);
        if (meshData != null)
            usedCustomMesh = true;

        // Each fallback runs only when the step before it produced null; GetDefaultMesh is the
        // last one.
        meshData ??= TryCreateDisplayedShapeMesh(capi, stack, cacheKey, displayedShapeLabel);
        meshData ??= TryCreateContainedMesh(capi, pos, slot, stack);
        meshData ??= GetDefaultMesh(capi, stack, ownerBlock);

        // Cloned so the transforms below do not alter a mesh that is shared through the game's
        // object cache or held by another source.
        meshData = meshData.Clone();

        // With no predicate, the default transforms run whenever a callback is given.
        if ((shouldApplyDefaultTransforms?.Invoke(slot, slotIndex, usedCustomMesh) ?? true) && applyDefaultTransforms != null)
            applyDefaultTransforms(slot, meshData);

        meshCache[cacheKey] = meshData;
        return meshData;
    }

    /// <summary>
    /// With no custom builder; initializeMesh gets each new mesh.
    /// </summary>
    public static MeshData GetOrCreate(
        ICoreClientAPI capi,
        Block ownerBlock,
        BlockPos pos,
        IDictionary<string, MeshData> meshCache,
        ItemSlot slot,
        int slotIndex,
        string cacheKey,
        string contentLabel,
        Action<ItemSlot, MeshData> initializeMesh)
        => GetOrCreate(capi, ownerBlock, pos, meshCache, slot, slotIndex, cacheKey, contentLabel, null, initializeMesh);

    /// <summary>
    /// With no custom builder; each new mesh gets adjustRotationAndOrigin, then adjustMesh.
    /// </summary>
    public static MeshData GetOrCreate(
        ICoreClientAPI capi,
        Block ownerBlock,
        BlockPos pos,
        IDictionary<string, MeshData> meshCache,
        ItemSlot slot,
        int slotIndex,
        string cacheKey,
        string label,
        Action<ItemSlot, MeshData>? adjustRotationAndOrigin,
        Action<ItemSlot, MeshData>? adjustMesh)
        => GetOrCreate(capi, ownerBlock, pos, meshCache, slot, slotIndex, cacheKey, label, null, (itemSlot, mesh) =>
        {
            // Rotation and origin are applied first, so adjustMesh receives the mesh already
            // turned.
            adjustRotationAndOrigin?.Invoke(itemSlot, mesh);
            adjustMesh?.Invoke(itemSlot, mesh);
        });

    /// <summary>
    /// Tries the contained-mesh interface's own key first, then the collectible code, then
    /// fallback; an empty slot gets fallback.
    /// </summary>
    public static string GetContainedOrCollectibleCacheKey(ItemSlot slot, string fallback)
    {
        ItemStack? stack = slot.Itemstack;
        return stack?.Collectible?.GetCollectibleInterface<IContainedMeshSource>()?.GetMeshCacheKey(slot)
            ?? stack?.Collectible?.Code?.ToString()
            ?? fallback;
    }

    /// <summary>
    /// Block stacks use the tesselator's default block mesh, and stacks with neither a block nor an
    /// item fall back to the owner block. Items are tesselated fresh, with textures resolved
    /// through their base shape.
    /// </summary>
    public static MeshData GetDefaultMesh(ICoreClientAPI capi, ItemStack stack, Block ownerBlock)
    {
        // The default block mesh is shared tesselator data, so a copy is returned for callers to
        // transform.
        if (stack.Class == EnumItemClass.Block && stack.Block != null)
            return capi.TesselatorManager.GetDefaultBlockMesh(stack.Block).Clone();

        if (stack.Item == null)
            return capi.TesselatorManager.GetDefaultBlockMesh(ownerBlock).Clone();

        Shape? shape = null;
        if (stack.Item.Shape?.Base != null)
            shape = capi.TesselatorManager.GetCachedShape(stack.Item.Shape.Base);

        StackTextureSource textureSource = new(capi, stack, shape);
        capi.Tesselator.TesselateItem(stack.Item, out MeshData itemMesh, textureSource);
        // Marks every face for the BlendNoCull render pass.
        itemMesh.RenderPassesAndExtraBits?.Fill((short)EnumChunkRenderPass.BlendNoCull);
        return itemMesh;
    }

    private static MeshData? TryCreateDisplayedShapeMesh(ICoreClientAPI capi, ItemStack stack, string cacheKey, string label)
    {
        // The stack's own attributes win over the collectible's class attributes; the code's
        // domain is used to resolve shape paths that have no domain prefix.
        CompositeShape? customShape = stack.ItemAttributes?["displayedShape"].AsObject<CompositeShape>(null!, stack.Collectible.Code.Domain)
            ?? stack.Collectible.Attributes?["displayedShape"].AsObject<CompositeShape>(null!, stack.Collectible.Code.Domain);
        if (customShape == null)
            return null;

        // The shape's string form is part of the key, so different shapes under the same slot key
        // get separate entries in the game's object cache.
        string shapeCacheKey = $"{cacheKey}-displayedShape-{customShape}";
        return ObjectCacheUtil.GetOrCreate(capi, shapeCacheKey, () => capi.TesselatorManager.CreateMesh(
            label,
            customShape,
            new TextureSourceBuilder((Shape shape, string name) => new ContainedTextureSource(
                capi,
                capi.BlockTextureAtlas,
                shape.Textures,
                $"For displayed item {stack.Collectible.Code}")),
            null));
    }

    private static MeshData? TryCreateContainedMesh(ICoreClientAPI capi, BlockPos pos, ItemSlot slot, ItemStack stack)
    {
        // Null when the collectible lacks the interface, which lets the caller fall through to the
        // default mesh.
        return stack.Collectible.GetCollectibleInterface<IContainedMeshSource>()?.GenMesh(slot, capi.BlockTextureAtlas, pos);
    }

    /// <summary>
    /// Maps an item shape's texture codes to block-atlas positions and inserts missing textures on
    /// demand.
    /// </summary>
    private sealed class StackTextureSource : ITexPositionSource
    {
        private readonly ICoreClientAPI capi;
        private readonly ItemStack stack;
        private readonly Shape? shape;

        public StackTextureSource(ICoreClientAPI capi, ItemStack stack, Shape? shape)
        {
            this.capi = capi;
            this.stack = stack;
            this.shape = shape;
        }

        public Size2i AtlasSize => capi.BlockTextureAtlas.Size;

        public TextureAtlasPosition this[string textureCode]
        {
            get
            {
                AssetLocation? texturePath = ResolveTexturePath(textureCode);
                // A code that cannot be resolved is drawn with the atlas's unknown texture rather
                // than failing.
                if (texturePath == null)
                    return capi.BlockTextureAtlas.UnknownTexturePosition;

                TextureAtlasPosition texPos = capi.BlockTextureAtlas[texturePath];
                if (texPos != null)
                    return texPos;

                // A texture not yet in the atlas is inserted here; a warning is logged only if
                // that insertion fails.
                if (capi.BlockTextureAtlas.GetOrInsertTexture(texturePath, out _, out texPos))
                    return texPos;

                capi.World.Logger.Warning(
                    "For contained render of item {0}, texture {1} was not found.",
                    stack.Collectible?.Code,
                    texturePath);

                return capi.BlockTextureAtlas.UnknownTexturePosition;
            }
        }

        /// <summary>
        /// Lookup order is the stack's texture under that code, then its "all" texture, then the
        /// shape's texture entry, and last the code itself read as an asset location.
        /// </summary>
        private AssetLocation? ResolveTexturePath(string textureCode)
        {
            IDictionary<string, CompositeTexture>? textures = stack.Class == EnumItemClass.Block
                ? stack.Block?.Textures
                : stack.Item?.Textures;

            if (textures != null && textures.TryGetValue(textureCode, out CompositeTexture? texture))
                return GetTexturePath(texture);

            // The code != "all" check skips repeating the lookup that just missed.
            if (textures != null && textureCode != "all" && textures.TryGetValue("all", out texture))
                return GetTexturePath(texture);

            if (shape?.Textures != null && shape.Textures.TryGetValue(textureCode, out AssetLocation? shapeTexturePath))
                return shapeTexturePath;

            // A code that is not a valid asset location yields null, which the indexer turns into
            // the unknown texture.
            try
            {
                return new AssetLocation(textureCode);
            }
            catch
            {
                return null;
            }
        }

        private static AssetLocation? GetTexturePath(CompositeTexture texture)
        {
            return texture.Baked?.BakedName ?? texture.Base;
        }
    }
}
