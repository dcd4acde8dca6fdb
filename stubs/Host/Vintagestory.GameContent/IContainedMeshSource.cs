// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A collectible that builds its own mesh when shown inside a container.</summary>
    public interface IContainedMeshSource
    {
        MeshData GenMesh(ItemSlot itemslot, ITextureAtlasAPI targetAtlas, BlockPos atBlockPos);
        string GetMeshCacheKey(ItemSlot itemslot);
    }
}
