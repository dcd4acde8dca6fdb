// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A collectible that gives its own mesh (and firepit shape) while it sits in a firepit.</summary>
    public interface IInFirepitMeshSupplier
    {
        MeshData GetMeshWhenInFirepit(ItemStack stack, IWorldAccessor world, BlockPos pos, ref EnumFirepitModel firepitModel);
    }
}
