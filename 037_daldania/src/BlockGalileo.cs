/*
 * Keeps one tessellated mesh per state index on the client, loading the shape "galileo-N" from the
 * block's own domain and falling back to the state-1 shape when that asset is missing. Interacting
 * with the block hands the state change to its BlockEntityGalileo. The meshByState cache is the
 * shared state: it is created on client load or on first request, and unloading disposes every
 * cached mesh and drops the cache.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace daldania;

public class BlockGalileo : Block
{
    /// <summary>
    /// Keyed by state index; null on the server and after OnUnloaded.
    /// </summary>
    Dictionary<int, MeshData>? meshByState;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        if (api.Side == EnumAppSide.Client)
        {
            meshByState = new Dictionary<int, MeshData>(10);
        }
    }

    public MeshData GetOrCreateMeshData(ICoreClientAPI capi, int stateIndex)
    {
        // Recreated here so mesh requests still work after OnUnloaded cleared the cache.
        if (meshByState == null)
        {
            meshByState = new Dictionary<int, MeshData>(10);
        }

        // Try to get existing mesh for this state index
        if (meshByState.TryGetValue(stateIndex, out MeshData? mesh) && mesh != null)
        {
            return mesh;
        }

        // Create new mesh for this state index
        MeshData newMesh = GenMeshForState(capi, stateIndex);
        // Stored so later requests for the same index reuse this mesh instead of tessellating
        // again.
        meshByState[stateIndex] = newMesh;

        return newMesh;
    }

    private MeshData GenMeshForState(ICoreClientAPI capi, int stateIndex)
    {
        // Load shape based on state index
        AssetLocation shapeLoc = new AssetLocation(Code.Domain, "shapes/block/galileo-1.json");
        // For example, stateIndex 3 turns the path into shapes/block/galileo-3.json.
        shapeLoc.Path = shapeLoc.Path.Replace("galileo-1", $"galileo-{stateIndex}");

        Shape shape = capi.Assets.TryGet(shapeLoc)?.ToObject<Shape>();
        if (shape == null)
        {
            // Fallback to state 1 if shape doesn't exist
            capi.World.Logger.Warning($"[Galileo] Missing shape: {shapeLoc}");
            // Turns the path back, e.g. galileo-3 to galileo-1, and retries once.
            shapeLoc.Path = shapeLoc.Path.Replace($"galileo-{stateIndex}", "galileo-1");
            shape = capi.Assets.TryGet(shapeLoc)?.ToObject<Shape>();
        }

        capi.Tesselator.TesselateShape(this, shape, out MeshData mesh);

        return mesh;
    }

    /// <summary>
    /// Each interaction moves the galileo to its next state.
    /// </summary>
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        // Acts only when a BlockEntityGalileo sits at the position, and returning true marks the
        // interaction as handled.
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityGalileo be)
        {
            be.NextState();
            return true;
        }

        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }

    public override void OnUnloaded(ICoreAPI api)
    {
        base.OnUnloaded(api);

        // Each mesh is disposed before the cache is cleared and set to null.
        if (api.Side == EnumAppSide.Client && meshByState != null)
        {
            foreach (var mesh in meshByState)
            {
                mesh.Value?.Dispose();
            }

            meshByState.Clear();
            meshByState = null;
        }
    }
}
