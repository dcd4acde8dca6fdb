using System.Collections.Generic;
using Coinage.BlockEntities;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace Coinage.Blocks;

/// <summary>
/// Coin display stand. Its attributes give per stand type the usable slots ("usableSlots"), the number of leading selection
/// boxes that belong to the stand itself ("selectionBoxOffsets") and the selection boxes ("selectionBoxes", the stand's first).
/// </summary>
internal class BlockDisplayStand : Block
{
    public const string Identifier = "displaystand";

    public Dictionary<string, int> UsableSlotsByType { get; private set; } = [];
    public Dictionary<string, int> SelectionBoxOffsetsByType { get; private set; } = [];
    public Dictionary<string, Cuboidf[]> SelectionBoxesByType { get; private set; } = [];

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        UsableSlotsByType = Attributes?["usableSlots"].AsObject<Dictionary<string, int>>() ?? [];
        SelectionBoxOffsetsByType = Attributes?["selectionBoxOffsets"].AsObject<Dictionary<string, int>>() ?? [];
        SelectionBoxesByType = Attributes?["selectionBoxes"].AsObject<Dictionary<string, Cuboidf[]>>() ?? [];
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        var type = blockAccessor.GetBlockEntity<BEDisplayStand>(pos)?.Type;
        return type != null && SelectionBoxesByType.TryGetValue(type, out var boxes) ? boxes : base.GetSelectionBoxes(blockAccessor, pos);
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BEDisplayStand be)
        {
            return be.OnInteract(byPlayer, blockSel);
        }

        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }

    /// <summary>
    /// The stand's mesh for a type and material (client side), made once from the type's shape in the "shapes" attribute, else
    /// the block's own shape, and kept per type and material.
    /// </summary>
    public MeshData GetOrCreateMesh(string type, string material)
    {
        var capi = (ICoreClientAPI)api;
        var meshes = ObjectCacheUtil.GetOrCreate(api, "coinage-displaystand-meshes", () => new Dictionary<string, MeshData>());
        var key = $"{Code}-{type}-{material}";
        if (meshes.TryGetValue(key, out var mesh)) return mesh;

        var shapePath = Attributes?["shapes"][type].AsString();
        var shape = shapePath == null ? null : Vintagestory.API.Common.Shape.TryGet(api, AssetLocation.Create(shapePath, Code.Domain).WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json"));
        if (shape != null) capi.Tesselator.TesselateShape(this, shape, out mesh);
        else capi.Tesselator.TesselateBlock(this, out mesh);
        return meshes[key] = mesh;
    }
}
