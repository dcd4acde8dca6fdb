// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A lantern block; its mesh is themed by material, lining and glass.</summary>
    public class BlockLantern : Block
    {
        /// <summary>The stand-in builds no meshes: null, so callers fall back to the plain block mesh.</summary>
        public virtual MeshData GenMesh(ICoreClientAPI capi, string material, string lining, string glass, Shape shape = null, ITesselatorAPI tesselator = null) => null;
    }
}
