/*
 * Keeps a large-barrel block entity built on the bucket entity and adds a cached content mesh to
 * the chunk on the client. A perish speed multiplier from the server config is put on the
 * inventory at construction and again after initialization. Saved attributes pass through the
 * shared variant-mesh cache. The cached mesh and its key are cleared on placement and on every
 * attribute load. OnTesselation regenerates the mesh only when the block code, mesh angle or
 * content stack changes.
 */
using AlteVik.Core;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.LargeBarrelSpout;

public sealed class BlockEntityLargeBarrelSpout : BlockEntityBucket
{
    private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");
    /// <summary>
    /// Mesh for the current content, kept until GetMeshCacheKey returns a different string or a
    /// reset nulls it.
    /// </summary>
    private MeshData currentMellariaMesh;
    private string currentMellariaMeshKey;

    public BlockEntityLargeBarrelSpout()
    {
        this.ApplyPerishMultiplier();
    }

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        // Applied again after base initialization, so the inventory present at that point also
        // gets the multiplier.
        this.ApplyPerishMultiplier();
        if (this.Block is BlockLargeBarrelSpout barrelSpout)
        {
            barrelSpout.EnsureFootprint(api, this.Pos);
        }
    }

    public override void OnBlockPlaced(ItemStack byItemStack = null)
    {
        base.OnBlockPlaced(byItemStack);
        this.currentMellariaMesh = null;
        this.currentMellariaMeshKey = null;
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        base.FromTreeAttributes(tree, worldForResolving);
        // Clearing the cached mesh below makes the next tesselation rebuild it from the freshly
        // loaded content and variant data.
        this.blockVariantMesh.UpdateFromTreeAttributes(tree);
        this.currentMellariaMesh = null;
        this.currentMellariaMeshKey = null;
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        this.blockVariantMesh.EnsureTreeAttributes(tree);
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
    {
        // Mesh generation needs the client API, so the server adds nothing.
        if (this.Api?.Side != EnumAppSide.Client)
        {
            return true;
        }

        if (this.Api is not ICoreClientAPI capi || this.Block is not BlockLargeBarrelSpout barrelSpout)
        {
            return true;
        }

        var meshKey = this.GetMeshCacheKey();
        if (this.currentMellariaMesh == null || this.currentMellariaMeshKey != meshKey)
        {
            this.currentMellariaMesh = barrelSpout.GenMellariaMesh(capi, this.GetContent(), this.Pos, this.blockVariantMesh);
            this.currentMellariaMeshKey = meshKey;
        }

        if (this.currentMellariaMesh != null)
        {
            // A rotated clone is added, so the cached mesh stays unrotated and is not turned again
            // on the next tesselation.
            mesher.AddMeshData(this.currentMellariaMesh.Clone().Rotate(0f, this.MeshAngle, 0f));
        }

        return true;
    }

    private void ApplyPerishMultiplier()
    {
        var inventory = this.Inventory as InventoryGeneric;
        if (inventory == null)
        {
            return;
        }

        // A positive config value is used as given. Zero or a negative value falls back to 0.5, so
        // a setting of 0 still slows perishing rather than stopping it.
        var normalMul = CoreModSystem.ServerConfig.LargeBarrelPerishMultiplier;
        inventory.TransitionableSpeedMulByType = new()
        {
            [EnumTransitionType.Perish] = normalMul > 0f ? normalMul : 0.5f
        };
    }

    /// <summary>
    /// Builds "blockcode|angle|content". For example, 4 items of code X at angle 1.5 give
    /// "code|1.5|4xX", and a barrel without content gives "code|1.5|empty".
    /// </summary>
    private string GetMeshCacheKey()
    {
        var content = this.GetContent();
        var contentKey = content?.Collectible?.Code == null
            ? "empty"
            : $"{content.StackSize}x{content.Collectible.Code}";
        return $"{this.Block?.Code}|{this.MeshAngle}|{contentKey}";
    }
}
