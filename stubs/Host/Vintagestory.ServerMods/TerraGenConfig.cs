// Stand-in for the host game's API.
using System;

namespace Vintagestory.ServerMods
{
    /// <summary>World generation settings the host's own generators read.</summary>
    public static class TerraGenConfig
    {
        /// <summary>How many of the host's own caves start per chunk column on average.</summary>
        public static double CavesPerChunkColumn = 0.4;
        public static int seaLevel = 110;
        public static int climateMapScale = 32;
        public static int forestMapScale = 32;
        public static int shrubMapScale = 16;
        public static int oceanMapScale = 32;
        public static int geoUpheavelMapScale = 64;
        public static int landformMapScale = 16;
        public static int landformMapPadding = 4;
        public static int geologicMapScale = 16;
        public static double terrainNoiseVerticalScale = 2.0;
        public static int terrainGenOctaves = 9;
        /// <summary>Whether world generation runs its decoration passes.</summary>
        public static bool DoDecorationPass = true;

        /// <summary>One more octave per doubling of the map height above 256.</summary>
        public static int GetTerrainOctaveCount(int worldHeight) => terrainGenOctaves + Math.Max(0, (int)Math.Log2(worldHeight / 256.0));
    }
}
