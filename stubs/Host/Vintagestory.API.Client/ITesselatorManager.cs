// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public interface ITesselatorManager
    {
        Shape GetCachedShape(AssetLocation location);
        MeshData GetDefaultBlockMesh(Block block);
    }
}
