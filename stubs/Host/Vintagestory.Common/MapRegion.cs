// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.ServerMods;

namespace Vintagestory.Common
{
    /// <summary>The maps of one region as world generation fills them.</summary>
    public class MapRegion : IMapRegion
    {
        public IntDataMap2D ClimateMap { get; set; } = new IntDataMap2D();
        public IntDataMap2D ForestMap { get; set; } = new IntDataMap2D();
        public IntDataMap2D BeachMap { get; set; } = new IntDataMap2D();
        public IntDataMap2D BiomeMap { get; set; } = new IntDataMap2D();
        public bool DirtyForSaving { get; set; }
    }
}
