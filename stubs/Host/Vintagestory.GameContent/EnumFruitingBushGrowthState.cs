// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    public enum EnumFruitingBushGrowthState { Young, Mature, Flowering, Ripe, Dormant, NoBush, DeadBush, YoungBush, SaplingBush, Seed, Sapling, Growing, Unripe }
}
