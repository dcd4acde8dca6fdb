// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    public enum EnumVoxelMaterial { Empty = 0, Metal = 1, Slag = 2 }
}
