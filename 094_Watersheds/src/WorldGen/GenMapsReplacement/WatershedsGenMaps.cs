using Vintagestory.API.Common;
using Vintagestory.ServerMods;

namespace Watersheds.WorldGen.GenMapsReplacement;

/// <summary>
/// The map-layer system that runs in place of the host's own: the GenMaps start patches let only
/// this subclass start. Its generators (climate, forest, bushes, landforms, ocean, upheaval,
/// coastal) are the ones the terrain generator and the stream decoration read through
/// WatershedsMod.
/// </summary>
public class WatershedsGenMaps : GenMaps
{
    public override bool ShouldLoad(EnumAppSide side) => true;

    public override double ExecuteOrder() => 0;

    /// <summary>Builds the region map generators; the Rivers compatibility patches this to mirror the ocean generator.</summary>
    public override void InitWorldGen()
    {
        base.InitWorldGen();
    }
}
