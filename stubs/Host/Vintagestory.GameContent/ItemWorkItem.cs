// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A partly smithed work item; its mesh is built from its voxels. The stand-in builds an empty mesh.</summary>
    public class ItemWorkItem : Item
    {
        public static MeshData GenMesh(ICoreClientAPI capi, ItemStack workitemStack, byte[,,] voxels)
        {
            return new MeshData(24, 36);
        }
    }
}
