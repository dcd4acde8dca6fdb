// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>The maps of one region (climate, forest, beach ...), 16x16 chunks.</summary>
    public interface IMapRegion
    {
        Vintagestory.ServerMods.IntDataMap2D ClimateMap { get; set; }
        Vintagestory.ServerMods.IntDataMap2D ForestMap { get; set; }
        Vintagestory.ServerMods.IntDataMap2D BeachMap { get; set; }
        Vintagestory.ServerMods.IntDataMap2D BiomeMap { get; set; }
        bool DirtyForSaving { get; set; }
    }
}
