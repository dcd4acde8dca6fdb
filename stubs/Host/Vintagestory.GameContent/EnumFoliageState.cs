// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    public enum EnumFoliageState { Flowering, Plain, Ripe, Dormant }
}
