// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public interface ITesselatorManager
    {
        Shape GetCachedShape(AssetLocation location);
        /// <summary>Frees the calling worker thread's tesselator.</summary>
        void ThreadDispose() { }
        MeshData GetDefaultBlockMesh(Block block);
        /// <summary>Loads the shape and meshes it with the texture source the builder makes (the stand-in's mesh is empty).</summary>
        MeshData CreateMesh(string typeForLogging, CompositeShape cshape, TextureSourceBuilder texSource, ITexPositionSource overrideTexturesource = null)
        {
            var shape = cshape?.Base == null ? null : GetCachedShape(cshape.Base);
            if (shape != null) texSource?.Invoke(shape, typeForLogging);
            return new MeshData();
        }
    }
}
