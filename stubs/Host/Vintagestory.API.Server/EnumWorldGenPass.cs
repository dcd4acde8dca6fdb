// Stand-in for the host game's API.
namespace Vintagestory.API.Server
{
    public enum EnumWorldGenPass { None, Terrain, TerrainFeatures, Vegetation, NeighbourSunLightFlood, PreDone, Done }
}
