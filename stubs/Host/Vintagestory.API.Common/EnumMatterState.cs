// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumMatterState { Gas = 0, Liquid = 1, Solid = 2, Plasma = 3, BoseEinsteinCondensate = 4 }
}
