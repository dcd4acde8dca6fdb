// Stand-in for the host game's API.
namespace Vintagestory.API.Common.Entities
{
    public enum EnumStatBlendType { FlatSum, WeightedSum, FlatMultiply, WeightedOverlay }
}
