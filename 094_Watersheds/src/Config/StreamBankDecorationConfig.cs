/*
 * Lists streambank plants and debris, each with a climate window, a spawn weight and a patch
 * shape, plus switches shared by all entries. Plant and debris entries use two small option
 * classes whose own defaults differ from the per-species initializers. If the JSON gives an object
 * for, say, CattailsConfig, System.Text.Json builds a fresh PlantTypeConfig and fills only the
 * listed fields. A missing MinPatchSize then reads 3 instead of 6, and a missing MinTemperature
 * reads 0.
 */
using System.Text.Json.Serialization;

namespace Watersheds.Config;

public class StreamBankDecorationConfig {
    [JsonPropertyName("Description")]
    public string Description { get; } = "Streambank vegetation and debris.";
    public bool Enabled { get; set; } = true;
    /// <summary>
    /// The bank limit is 7 blocks, compared with 10 in the stream-bed settings.
    /// </summary>
    public int MaxHeightAboveWater { get; set; } = 7;

    /// <summary>
    /// The switch and the 0.55 multiplier below are separate settings, so the multiplier stays
    /// stored even while the boost is off.
    /// </summary>
    public bool ForestMapBoostEnabled { get; set; } = true;
    public float ForestMapBoostMultiplier { get; set; } = 0.55f;

    public PlantTypeConfig CattailsConfig { get; set; } = new PlantTypeConfig
    {
        Enabled = true,
        MinTemperature = -10.0f,
        MaxTemperature = 25.0f,
        MinRainfall = 0.3f,
        MaxRainfall = 1.0f,
        SpawnWeight = 0.0015f,
        MinPatchSize = 6,
        MaxPatchSize = 16,
        PatchSpreadRadius = 9,
        MaxUnderwaterDepth = 1
    };

    /// <summary>
    /// Papyrus starts at 25.0, exactly where the cattail window ends, so the two windows meet and
    /// together span −10 to 40.
    /// </summary>
    public PlantTypeConfig PapyrusConfig { get; set; } = new PlantTypeConfig
    {
        Enabled = true,
        MinTemperature = 25.0f,
        MaxTemperature = 40.0f,
        MinRainfall = 0.4f,
        MaxRainfall = 1.0f,
        SpawnWeight = 0.0015f,
        MinPatchSize = 6,
        MaxPatchSize = 16,
        PatchSpreadRadius = 9,
        MaxUnderwaterDepth = 1
    };

    /// <summary>
    /// Tule has the largest spawn weight of the four plants, three times that of cattails or
    /// papyrus.
    /// </summary>
    public PlantTypeConfig TuleConfig { get; set; } = new PlantTypeConfig
    {
        Enabled = true,
        MinTemperature = 0.0f,
        MaxTemperature = 35.0f,
        MinRainfall = 0.25f,
        MaxRainfall = 1.0f,
        SpawnWeight = 0.0045f,
        MinPatchSize = 6,
        MaxPatchSize = 16,
        PatchSpreadRadius = 9,
        MaxUnderwaterDepth = 1
    };

    /// <summary>
    /// Brown sedge is the only plant here with MaxUnderwaterDepth 0 rather than 1. It also has the
    /// coldest lower bound and the widest patch spread, 16.
    /// </summary>
    public PlantTypeConfig BrownSedgeConfig { get; set; } = new PlantTypeConfig
    {
        Enabled = true,
        MinTemperature = -15.0f,
        MaxTemperature = 35.0f,
        MinRainfall = 0.2f,
        MaxRainfall = 1.0f,
        SpawnWeight = 0.0035f,
        MinPatchSize = 4,
        MaxPatchSize = 10,
        PatchSpreadRadius = 16,
        MaxUnderwaterDepth = 0
    };

    /// <summary>
    /// Debris entries carry no underwater depth field, unlike the plant entries.
    /// </summary>
    public DebrisTypeConfig DriftwoodConfig { get; set; } = new DebrisTypeConfig
    {
        Enabled = true,
        SpawnWeight = 0.0009f,
        MinPatchSize = 1,
        MaxPatchSize = 2,
        PatchSpreadRadius = 6,
        MinTemperature = -10.0f,
        MaxTemperature = 40.0f,
        MinRainfall = 0.25f,
        MaxRainfall = 1.0f
    };

    public DebrisTypeConfig RottenLogConfig { get; set; } = new DebrisTypeConfig
    {
        Enabled = true,
        SpawnWeight = 0.0004f,
        MinPatchSize = 2,
        MaxPatchSize = 4,
        PatchSpreadRadius = 3,
        MinTemperature = -10.0f,
        MaxTemperature = 40.0f,
        MinRainfall = 0.25f,
        MaxRainfall = 1.0f
    };


    /// <summary>
    /// Fields without initializers, such as the temperature and rainfall bounds and
    /// MaxUnderwaterDepth, read 0 whenever a JSON object for a plant omits them.
    /// </summary>
    public class PlantTypeConfig {
        public bool Enabled { get; set; } = true;
        public float SpawnWeight { get; set; } = 0.1f;
        public int PatchSpreadRadius { get; set; } = 6;
        public int MinPatchSize { get; set; } = 3;
        public int MaxPatchSize { get; set; } = 8;
        public float MinTemperature { get; set; }
        public float MaxTemperature { get; set; }
        public float MinRainfall { get; set; }
        public float MaxRainfall { get; set; }
        public int MaxUnderwaterDepth { get; set; }
    }

    /// <summary>
    /// MinTemperature has no initializer, so a partial JSON object leaves it at 0 while
    /// MaxTemperature falls back to 35.0.
    /// </summary>
    public class DebrisTypeConfig {
        public bool Enabled { get; set; } = true;
        public float SpawnWeight { get; set; } = 0.1f;
        public int MinPatchSize { get; set; } = 2;
        public int MaxPatchSize { get; set; } = 5;
        public int PatchSpreadRadius { get; set; } = 8;
        public float MinTemperature { get; set; }
        public float MaxTemperature { get; set; } = 35.0f;
        public float MinRainfall { get; set; } = 0.25f;
        public float MaxRainfall { get; set; } = 1.0f;
    }
}
