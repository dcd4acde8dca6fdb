/*
 * Describes what is placed in and on the stream bed: clay deposits, boulders, stones and six
 * aquatic plants. Each entry gives a spawn weight, patch size and spread, and a climate window,
 * and aquatic plants add water-depth and height ranges. The per-entry values come from object
 * initializers. Because System.Text.Json replaces a nested object it finds in the JSON, any field
 * left out of that object takes the nested class's default instead. For the boulder, stone and
 * aquatic classes that default is mostly 0.
 */
using System.Text.Json.Serialization;

namespace Watersheds.Config;

public class StreamBedDecorationConfig {
    [JsonPropertyName("Description")]
    public string Description { get; } = "Settings for blocks in the stream bed and aquatic plants on the stream bed.";
    public bool Enabled { get; set; } = true;
    public int MaxHeightAboveWater { get; set; } = 10;
    /// <summary>
    /// Clay uses its class defaults directly, so a JSON object for it only needs the fields being
    /// changed.
    /// </summary>
    public StreamBedClayConfig StreamBedClay { get; set; } = new StreamBedClayConfig();

    /// <summary>
    /// The −80 to 80 temperature window is much wider than any plant's, leaving rainfall of at
    /// least 0.1 as the main climate limit.
    /// </summary>
    public BoulderTypeConfig BouldersConfig { get; set; } = new BoulderTypeConfig
    {
        Enabled = true,
        SpawnWeight = 0.009f,
        MinPatchSize = 1,
        MaxPatchSize = 3,
        PatchSpreadRadius = 6,
        MinTemperature = -80.0f,
        MaxTemperature = 80.0f,
        MinRainfall = 0.1f,
        MaxRainfall = 1.0f
    };

    /// <summary>
    /// Stones spawn at eight times the boulder weight: 0.072 against 0.009.
    /// </summary>
    public StoneTypeConfig StonesConfig { get; set; } = new StoneTypeConfig
    {
        Enabled = true,
        SpawnWeight = 0.072f,
        MinPatchSize = 1,
        MaxPatchSize = 3,
        PatchSpreadRadius = 3,
        MinTemperature = -80.0f,
        MaxTemperature = 80.0f,
        MinRainfall = 0.1f,
        MaxRainfall = 1.0f,
        FlintConversionChance = 0.2f
    };

    /// <summary>
    /// Hornwort and muskgrass share identical settings, including a water depth of 2 to 8.
    /// </summary>
    public AquaticPlantConfig HornwortConfig { get; set; } = new AquaticPlantConfig
    {
        Enabled = true,
        SpawnWeight = 0.00275f,
        MinPatchSize = 5,
        MaxPatchSize = 10,
        PatchSpreadRadius = 8,
        MinTemperature = -10.0f,
        MaxTemperature = 40.0f,
        MinRainfall = 0.0f,
        MaxRainfall = 1.0f,
        MinWaterDepth = 2,
        MaxWaterDepth = 8,
        AverageHeight = 2f,
        HeightVariation = 2f,
    };

    /// <summary>
    /// Northern and spiked milfoil share identical settings, including a water depth of 1 to 6,
    /// which reaches shallower than hornwort.
    /// </summary>
    public AquaticPlantConfig NorthernMilfoilConfig { get; set; } = new AquaticPlantConfig
    {
        Enabled = true,
        SpawnWeight = 0.00275f,
        MinPatchSize = 5,
        MaxPatchSize = 10,
        PatchSpreadRadius = 8,
        MinTemperature = -10.0f,
        MaxTemperature = 40.0f,
        MinRainfall = 0.0f,
        MaxRainfall = 1.0f,
        MinWaterDepth = 1,
        MaxWaterDepth = 6,
        AverageHeight = 2f,
        HeightVariation = 2f,
    };

    public AquaticPlantConfig SpikedMilfoilConfig { get; set; } = new AquaticPlantConfig
    {
        Enabled = true,
        SpawnWeight = 0.00275f,
        MinPatchSize = 5,
        MaxPatchSize = 10,
        PatchSpreadRadius = 8,
        MinTemperature = -10.0f,
        MaxTemperature = 40.0f,
        MinRainfall = 0.0f,
        MaxRainfall = 1.0f,
        MinWaterDepth = 1,
        MaxWaterDepth = 6,
        AverageHeight = 2f,
        HeightVariation = 2f,
    };

    public AquaticPlantConfig MuskgrassConfig { get; set; } = new AquaticPlantConfig
    {
        Enabled = true,
        SpawnWeight = 0.00275f,
        MinPatchSize = 5,
        MaxPatchSize = 10,
        PatchSpreadRadius = 8,
        MinTemperature = -10.0f,
        MaxTemperature = 40.0f,
        MinRainfall = 0.0f,
        MaxRainfall = 1.0f,
        MinWaterDepth = 2,
        MaxWaterDepth = 8,
        AverageHeight = 2f,
        HeightVariation = 2f,
    };

    /// <summary>
    /// Feather milfoil has the narrowest depth range, 3 to 7, and the smallest height variation, 1,
    /// among the aquatic plants.
    /// </summary>
    public AquaticPlantConfig FeatherMilfoilConfig { get; set; } = new AquaticPlantConfig
    {
        Enabled = true,
        SpawnWeight = 0.00375f,
        MinPatchSize = 4,
        MaxPatchSize = 8,
        PatchSpreadRadius = 8,
        MinTemperature = -10.0f,
        MaxTemperature = 40.0f,
        MinRainfall = 0.3f,
        MaxRainfall = 1.0f,
        MinWaterDepth = 3,
        MaxWaterDepth = 7,
        AverageHeight = 3f,
        HeightVariation = 1f,
    };

    /// <summary>
    /// Water crowfoot needs rainfall of at least 0.5, the highest rainfall floor in this file.
    /// </summary>
    public AquaticPlantConfig WaterCrowfootConfig { get; set; } = new AquaticPlantConfig
    {
        Enabled = true,
        SpawnWeight = 0.0035f,
        MinPatchSize = 5,
        MaxPatchSize = 10,
        PatchSpreadRadius = 8,
        MinTemperature = -10.0f,
        MaxTemperature = 40.0f,
        MinRainfall = 0.5f,
        MaxRainfall = 1.0f,
        MinWaterDepth = 2,
        MaxWaterDepth = 6,
        AverageHeight = 3f,
        HeightVariation = 2f,
    };


    /// <summary>
    /// Clay has radius and thickness ranges in place of patch counts, and no temperature or
    /// rainfall bounds.
    /// </summary>
    public class StreamBedClayConfig {
        public float SpawnWeight { get; set; } = 0.00225f;
        public int MinRadius { get; set; } = 3;
        public int MaxRadius { get; set; } = 7;
        public int MinThickness { get; set; } = 2;
        public int MaxThickness { get; set; } = 4;
        public bool Enabled { get; set; } = true;
    }

    /// <summary>
    /// Only Enabled has a default, so a partial JSON object for boulders reads SpawnWeight, the
    /// patch sizes and all bounds as 0.
    /// </summary>
    public class BoulderTypeConfig
    {
        public bool Enabled { get; set; } = true;
        public float SpawnWeight { get; set; }
        public int MinPatchSize { get; set; }
        public int MaxPatchSize { get; set; }
        public int PatchSpreadRadius { get; set; }
        public float MinTemperature { get; set; }
        public float MaxTemperature { get; set; }
        public float MinRainfall { get; set; }
        public float MaxRainfall { get; set; }
    }

    /// <summary>
    /// FlintConversionChance defaults to 0.2 both here and in the StonesConfig initializer, so it
    /// keeps that value even when a JSON object omits it.
    /// </summary>
    public class StoneTypeConfig
    {
        public bool Enabled { get; set; } = true;
        public float SpawnWeight { get; set; }
        public int MinPatchSize { get; set; }
        public int MaxPatchSize { get; set; }
        public int PatchSpreadRadius { get; set; }
        public float MinTemperature { get; set; }
        public float MaxTemperature { get; set; }
        public float MinRainfall { get; set; }
        public float MaxRainfall { get; set; }
        public float FlintConversionChance { get; set; } = 0.2f;
    }

    /// <summary>
    /// Apart from Enabled, every field reads 0 unless an initializer or the JSON supplies it.
    /// </summary>
    public class AquaticPlantConfig
    {
        public bool Enabled { get; set; } = true;
        public float SpawnWeight { get; set; }
        public int MinPatchSize { get; set; }
        public int MaxPatchSize { get; set; }
        public int PatchSpreadRadius { get; set; }
        public float MinTemperature { get; set; }
        public float MaxTemperature { get; set; }
        public float MinRainfall { get; set; }
        public float MaxRainfall { get; set; }

        // Aquatic plant-specific properties
        public int MinWaterDepth { get; set; }
        /// <summary>
        /// MinWaterDepth and MaxWaterDepth form an inclusive-looking depth range that each entry
        /// above sets explicitly, from 1 up to 8.
        /// </summary>
        public int MaxWaterDepth { get; set; }
        /// <summary>
        /// Each entry pairs an average height of 2 or 3 with a variation of 1 or 2.
        /// </summary>
        public float AverageHeight { get; set; }
        public float HeightVariation { get; set; }
    }
}
