// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A collectible that builds its own mesh when shown inside a container.</summary>
    public interface IContainedMeshSource
    {
        MeshData GenMesh(ItemSlot itemslot, ITextureAtlasAPI targetAtlas, BlockPos atBlockPos) => GenMesh(itemslot.Itemstack, targetAtlas, atBlockPos);
        string GetMeshCacheKey(ItemSlot itemslot) => GetMeshCacheKey(itemslot.Itemstack);
        /// <summary>The same by the stack alone, as older collectibles implement it.</summary>
        MeshData GenMesh(ItemStack itemstack, ITextureAtlasAPI targetAtlas, BlockPos atBlockPos) => null;
        string GetMeshCacheKey(ItemStack itemstack) => itemstack?.Collectible?.Code?.ToString();
    }
}
