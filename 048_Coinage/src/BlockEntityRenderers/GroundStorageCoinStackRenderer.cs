/*
 * Keeps a set of ground storages and draws every registered storage's uploaded meshes each opaque
 * frame with the standard shader, placed relative to the camera. Storages join and leave the set
 * through RegisterStorage and UnregisterStorage. The constructor hooks the renderer into the
 * opaque stage, and Dispose unhooks it and empties the set.
 */
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Coinage.BlockEntityRenderers;

/// <summary>
/// Draws the ground storages that hold coin stacks (registered by the ground storage tesselation patch) from their uploaded
/// meshes, in the opaque pass, instead of the chunk mesh.
/// </summary>
internal class GroundStorageCoinStackRenderer : IRenderer
{
    public double RenderOrder => 0.5;
    public int RenderRange => 24;

    private readonly ICoreClientAPI _capi;
    /// <summary>
    /// A set, so registering a storage twice keeps one entry and removing an absent one does
    /// nothing.
    /// </summary>
    private readonly HashSet<BlockEntityGroundStorage> _storages = [];
    /// <summary>
    /// One matrix is reused for every storage each frame; Identity resets it before each
    /// translation.
    /// </summary>
    private readonly Matrixf _modelMat = new();

    public GroundStorageCoinStackRenderer(ICoreClientAPI capi)
    {
        _capi = capi;
        capi.Event.RegisterRenderer(this, EnumRenderStage.Opaque, "coinagegroundstorage");
    }

    public IReadOnlyCollection<BlockEntityGroundStorage> Storages => _storages;

    public void RegisterStorage(BlockEntityGroundStorage storage) => _storages.Add(storage);

    public void UnregisterStorage(BlockEntityGroundStorage storage) => _storages.Remove(storage);

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        var rpi = _capi.Render;
        var camPos = _capi.World.Player.Entity.CameraPos;

        foreach (var storage in _storages)
        {
            var pos = storage.Pos;
            var prog = rpi.PreparedStandardShader(pos.X, pos.Y, pos.Z);
            prog.ViewMatrix = rpi.CameraMatrixOriginf;
            prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;
            // Block position minus camera position, to match the camera-origin view matrix: a
            // storage at x 100 seen from x 98.5 is drawn at 1.5.
            prog.ModelMatrix = _modelMat.Identity().Translate(pos.X - camPos.X, pos.Y - camPos.Y, pos.Z - camPos.Z).Values;
            foreach (var meshRef in storage.MeshRefs)
            {
                // Null mesh refs are skipped.
                if (meshRef != null) rpi.RenderMultiTextureMesh(meshRef, "tex");
            }
            prog.Stop();
        }
    }

    public void Dispose()
    {
        _capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
        _storages.Clear();
    }
}
