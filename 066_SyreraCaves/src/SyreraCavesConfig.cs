/*
 * Holds the settings read from and written to the mod's JSON config: vanilla cave scaling, the
 * per-chunk solid cluster chance and the list of fracture layers. Each layer is described by a
 * FractureLayerConfig.
 */
using System.Collections.Generic;

namespace SyreraCaves
{
    /// <summary>
    /// Serialized to SyreraCaves.json. _Instructions is written into the file so users see the
    /// help text; the code never reads it.
    /// </summary>
    public class SyreraCavesConfig
    {
        public List<string> _Instructions { get; set; } = new List<string>
        {
            "SyreraCaves Mod Config",
            "----------------------------------------",
            "VanillaCaveScaling: Scale vanilla cave density.",
            "  1.0 = full vanilla caves",
            "  0.15 = 15% density",
            "  0 = no vanilla caves",
            "",
            "GlobalSkipClusterFrequency:",
            "  Chance a solid rock cluster appears per chunk (0.0–1.0).",
            "  These clusters cut through ALL fracture layers.",
            "",
            "FractureLayers:",
            "  Define one or more fracture cave layers.",
            "  Each layer has:",
            "    Name: Descriptive name",
            "    FloorOffset: Vertical shift from mantle",
            "    AvgHeight: Average floor-to-ceiling spacing",
            "    MinHeight: Minimum spacing allowed floor to ceiling",
            "    MaxHeight: Maximum spacing allowed floor to ceiling",
            "    NoiseScale: Horizontal noise frequency multiplier (1.0 = default)"
        };

        /// <summary>
        /// Multiplies the game's CavesPerChunkColumn once at server start, so 0 removes vanilla
        /// caves.
        /// </summary>
        public double VanillaCaveScaling { get; set; } = 0.15;
        /// <summary>
        /// Compared against Random.NextDouble per chunk, so values at or above 1 always give a
        /// cluster.
        /// </summary>
        public double GlobalSkipClusterFrequency { get; set; } = 0.55;
        /// <summary>
        /// Empty by default; the three default layers are only added when no config file is loaded,
        /// so a file with an empty list gives no fracture caves.
        /// </summary>
        public List<FractureLayerConfig> FractureLayers { get; set; } = new List<FractureLayerConfig>();
    }

    /// <summary>
    /// FractureLayer copies these values in its constructor. FloorOffset is added straight to the
    /// noise-derived floor, so -85 sinks a layer 85 blocks.
    /// </summary>
    public class FractureLayerConfig
    {
        public string Name { get; set; } = "NewLayer";
        public int FloorOffset { get; set; } = -30 - 55;
        public int AvgHeight { get; set; } = 6 + 3;
        public int MinHeight { get; set; } = 0;
        public int MaxHeight { get; set; } = 30 + 5;
        public double NoiseScale { get; set; } = 1.0;
    }
}
