/*
 * Groups the optional extra features into one serializable settings object, with a nested class
 * for each larger feature: coastal terrain shaping, groundwater seepage and stream fish spawning.
 * Each setting is a settable auto-property with a default, paired with a getter-only description
 * string. Under System.Text.Json, the JsonPropertyName attributes key each description string as
 * the setting name plus "_Description", so the help text sits beside its value. Coastal terrain
 * and groundwater are both off by default, while stream fish spawning and streams moving
 * waterwheels are on.
 */
using System.Text.Json.Serialization;

namespace Watersheds.Config
{
    public class ExtraFeaturesConfig
    {
        /// <summary>
        /// Getter-only, so it is written out on serialization but has no setter for a loaded value
        /// to change. The same holds for every description property in this file.
        /// </summary>
        [JsonPropertyName("Description")]
        public string Description { get; } = "Various less complicated features.";
        
        /// <summary>
        /// The initializer turns the feature off here, although CoastalTerrainConfig itself
        /// defaults Enabled to true. An instance built any other way starts enabled.
        /// </summary>
        public CoastalTerrainConfig CoastalTerrain { get; set; } = new() { Enabled = false };
        
        [JsonPropertyName("CoastalTerrain_Description")]
        public string CoastalTerrainDescription { get; } = "Configuration for terrain modification effects that create coastal lowlands and inland highlands.";

        public GroundwaterConfig Groundwater { get; set; } = new();
        [JsonPropertyName("Groundwater_Description")]
        public string GroundwaterDescription { get; } = "Configuration for the groundwater system that creates seeping walls and water spawning when digging in areas with high water flow.";

        /// <summary>
        /// Defaults to false, so by its description wheel power varies along the stream unless this
        /// is switched on.
        /// </summary>
        public bool StreamWaterPowersWheelsLikeRapids { get; set; }
        [JsonPropertyName("StreamWaterPowersWheelsLikeRapids_Description")]
        public string StreamWaterPowersWheelsLikeRapidsDescription { get; }
            = "When false, the waterwheels have weak power on the sources/thin areas of streams, and have more power near the stream mouths/wide areas."
            + "<br>When this is true, all stream water powers wheels at the same power as rapids."
            + "<br>The rapids are still the best, by default they spawn on waterfalls (determined by another config).";

        public StreamFishSpawnConfig StreamFishSpawn { get; set; } = new();
        [JsonPropertyName("StreamFishSpawn_Description")]
        public string StreamFishSpawnDescription { get; } = "Configuration for spawning extra fish in streams.";

        public bool StreamsMoveWaterWheels { get; set; } = true;
        [JsonPropertyName("StreamsMoveWaterWheels_Description")]
        public string StreamsMoveWaterWheelsDescription { get; }
            = "When enabled, stream water blocks count as flowing water for powering waterwheels.";

        /// <summary>
        /// Several of its values are opacity percentiles of the blurred coastal map, each described
        /// as lying in 0–1.
        /// </summary>
        public class CoastalTerrainConfig
        {
            public bool Enabled { get; set; } = true;
            [JsonPropertyName("Enabled_Description")]
            public string EnabledDescription { get; }
                = "When enabled, creates a gradual terrain height transition from low coastal areas to higher inland areas."
                + "<br>This makes terrain near oceans lower, creating realistic coastal lowlands. Then it makes inland terrain higher, creating highlands and a subtle, realistic slope from coast to inland.";
            
            /// <summary>
            /// The default of 31 is over six times the basegame radius of 5 quoted in its
            /// description.
            /// </summary>
            public int BlurRadius { get; set; } = 31;
            [JsonPropertyName("BlurRadius_Description")]
            public string BlurRadiusDescription { get; }
                = "Blur radius for the coastal map."
                + "<br>A higher BlurRadius extends the effect further inland, creating smoother coastal-to-inland transitions."
                + "<br>The basegame ocean map blur radius is 5.";
                
            /// <summary>
            /// Both limits are in blocks. With the defaults, far-inland terrain can rise by up to
            /// 34 while coastal terrain drops by at most 1.
            /// </summary>
            public float InlandMaxRaising { get; set; } = 34.0f;
            [JsonPropertyName("InlandMaxRaising_Description")]
            public string InlandMaxRaisingDescription { get; }
                = "Maximum height lift in blocks for inland terrain, outside of the coastal map's influence (far inland)."
                + "<br>The lift fades to zero near and past coasts where the coastal map has full influence.";

            public float CoastalMaxLowering { get; set; } = 1.0f;
            [JsonPropertyName("CoastalMaxLowering_Description")]
            public string CoastalMaxLoweringDescription { get; }
                = "Maximum height lowering in blocks for coastal terrain near the ocean."
                + "<br>Combined with InlandMaxRaising, this creates coastal lowland/beach/marshy areas and higher inland areas.";

            /// <summary>
            /// With the defaults, opacities from 0.2 to 0.5 lie below the lift start but below full
            /// lowering too. That band gets partial lowering and no lift, which is the lowland zone
            /// the two descriptions pair up. Keeping this above InlandLiftPercentile keeps that
            /// band open.
            /// </summary>
            public float CoastlinePercentile { get; set; } = 0.5f;
            [JsonPropertyName("CoastlinePercentile_Description")]
            public string CoastlinePercentileDescription { get; }
                = "The opacity percentile (0-1) where coastal terrain lowering starts lowering."
                + "<br>Above this percentile is full terrain lowering, below this and the terrain lowering fades to zero."
                + "<br>Set this higher than InlandLiftPercentile to create a beach/lowland zone with lowering but no lift.";

            public float InlandLiftPercentile { get; set; } = 0.2f;
            [JsonPropertyName("InlandLiftPercentile_Description")]
            public string InlandLiftPercentileDescription { get; }
                = "The opacity percentile (0-1) where inland terrain lift begins."
                + "<br>Above this percentile is no lift, below this the lift fades in towards it's full effect inland."
                + "<br>Set lower than CoastlinePercentile to create a beach/lowland zone between lowering and lifting.";

            /// <summary>
            /// The default of 0.15 is below both the lift and coastline percentiles.
            /// </summary>
            public float SandThreshold { get; set; } = 0.15f;
            [JsonPropertyName("SandThreshold_Description")]
            public string SandThresholdDescription { get; }
                = "The opacity percentile (0-1) above which underwater areas get sand instead of muddy gravel."
                + "<br>This affects areas lowered below sea level by the coastal effect.";
        }

        /// <summary>
        /// Enabled has no initializer, so groundwater defaults to off. By its description, chunk
        /// data is still produced, so turning it on later works on existing chunks.
        /// </summary>
        public class GroundwaterConfig
        {
            public bool Enabled { get; set; }
            [JsonPropertyName("Enabled_Description")]
            public string EnabledDescription { get; }
                = "Enables or disables the groundwater."
                + "<br>When disabled, breaking blocks in groundwater zones will not trigger water spawning and dripping walls."
                + "<br>Groundwater data is still generated in chunks, so you can enable this later and it will work with existing chunks.";

            /// <summary>
            /// The depth counts below the top 3 blocks, so at or above FlowThreshold groundwater
            /// can reach 3 + 5 = 8 blocks under the surface.
            /// </summary>
            public int MaxDepth { get; set; } = 5;
            [JsonPropertyName("MaxDepth_Description")]
            public string MaxDepthDescription { get; }
                = "Maximum depth of groundwater below the surface (excluding the first 3 blocks which never contain groundwater)."
                + "<br>This is the maximum additional depth when flow is at or above the threshold.";

            /// <summary>
            /// A double compared against flow values. Its description ties it to the iteration
            /// count in FlowSimulationConfig, whose default is 4.
            /// </summary>
            public double FlowThreshold { get; set; } = 75;
            [JsonPropertyName("FlowThreshold_Description")]
            public string FlowThresholdDescription { get; }
                = "Flow value at which groundwater reaches maximum depth."
                + "<br>Areas with flow at or above this value will have full groundwater depth."
                + "<br>Lower flow values result in proportionally shallower groundwater zones."
                + "<br>If you change the number of waterflow iterations you'll need to adjust this accordingly";

            /// <summary>
            /// A taxicab radius of 6 on one Y level covers at most 2·6·7 + 1 = 85 positions,
            /// including the centre.
            /// </summary>
            public int ConnectivityRadius { get; set; } = 6;
            [JsonPropertyName("ConnectivityRadius_Description")]
            public string ConnectivityRadiusDescription { get; }
                = "Horizontal radius with taxicab distance to search for connected porous blocks when validating walls for groundwater."
                + "<br>Only blocks at the same Y level are considered.";

            /// <summary>
            /// With the defaults, 16 of those up to 85 positions must be porous and connected
            /// before a wall may seep.
            /// </summary>
            public int ConnectivityThreshold { get; set; } = 16;
            [JsonPropertyName("ConnectivityThreshold_Description")]
            public string ConnectivityThresholdDescription { get; }
                = "Minimum number of connected porous blocks (soil, gravel, or porous stone) required for a wall to be valid for groundwater seepage."
                + "<br>Walls with fewer connected blocks will not drip or spawn water.";

            /// <summary>
            /// Both timers are doubles in seconds. With the defaults, a wall seeps for 60 seconds
            /// before the full water block appears, and the spawn interval is 5 seconds.
            /// </summary>
            public double DripTimeSeconds { get; set; } = 60;
            [JsonPropertyName("DripTimeSeconds_Description")]
            public string DripTimeSecondsDescription { get; }
                = "Time in seconds that the walls around a broken block within groundwater spends seeping water."
                + "<br>After this time, a full water block spawns and the seeping stops.";

            public double SeepIntervalSeconds { get; set; } = 5;
            [JsonPropertyName("SeepIntervalSeconds_Description")]
            public string SeepIntervalSecondsDescription { get; }
                = "Time in seconds between each finite water spawn at the broken position."
                + "<br>After the initial drip time completes, water will continue to spawn at this interval.";
        }

        /// <summary>
        /// Unlike the other nested classes, this one defaults Enabled to true and declares it last.
        /// </summary>
        public class StreamFishSpawnConfig
        {
            public float ChunkGenBaseSpawnChance { get; set; } = 0.00125f;
            [JsonPropertyName("ChunkGenBaseSpawnChance_Description")]
            public string ChunkGenBaseSpawnChanceDescription { get; } 
                = "Base fish spawn chance per stream water block during world generation.";

            /// <summary>
            /// By the descriptions the bonus adds to the base chance. A fully narrow stream block
            /// gets 0.00125 + 0.002 = 0.00325 during generation, and a wide one stays at 0.00125.
            /// </summary>
            public float ChunkGenNarrowStreamBonus { get; set; } = 0.002f;
            [JsonPropertyName("ChunkGenNarrowStreamBonus_Description")]
            public string ChunkGenNarrowStreamBonusDescription { get; } 
                = "Additional spawn chance bonus for narrow streams during world generation."
                + "<br>Narrow streams get the full bonus, wide streams get none.";

            /// <summary>
            /// The default of 3.0 makes stream water spawn fish at three times the rate of normal
            /// water.
            /// </summary>
            public float RuntimeSpawnMultiplier { get; set; } = 3.0f;
            [JsonPropertyName("RuntimeSpawnMultiplier_Description")]
            public string RuntimeSpawnMultiplierDescription { get; } 
                = "Multiplier for runtime fish spawning in streams compared to normal water."
                + "<br>1.0 means stream water spawns fish at the same rate as normal water.";

            public bool Enabled { get; set; } = true;
            [JsonPropertyName("Enabled_Description")]
            public string EnabledDescription { get; }
                = "Toggle for the spawning extra fish in streams.";
        }
    }
}
