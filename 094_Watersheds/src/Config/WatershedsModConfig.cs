/*
 * Loads the mod's settings as one object made of separate category objects. Each category is read
 * from, and written back to, its own JSON file under the Watersheds config folder. Load reads
 * every file through LoadOrCreateConfig, which uses a default instance when a file is absent and
 * then stores the result so the file exists afterwards. It then removes duplicate erodable
 * landform entries and rewrites a README file describing the split.
 */
using System.Linq;
using Vintagestory.API.Common;
using Watersheds.WorldGen;

namespace Watersheds.Config;

public class WatershedsModConfig
{
    /// <summary>
    /// These initializers only give defaults to an instance built with new. Load replaces every one
    /// with the loaded or created object.
    /// </summary>
    public TerrainAnalysisConfig TerrainAnalysis { get; set; } = new TerrainAnalysisConfig();
    public FlowSimulationConfig FlowSimulation { get; set; } = new FlowSimulationConfig();
    public StreamGenerationConfig StreamGeneration { get; set; } = new StreamGenerationConfig();
    public StreamPathingConfig StreamPathing { get; set; } = new StreamPathingConfig();
    /// <summary>
    /// This property's name differs from its class and file name; the file path in Load decides
    /// which JSON fills it.
    /// </summary>
    public StreamMapConfig StreamShape { get; set; } = new StreamMapConfig();
    public StreamNoiseConfig StreamNoise { get; set; } = new StreamNoiseConfig();
    public MeanderingConfig Meandering { get; set; } = new MeanderingConfig();
    public BraidedConfig Braided { get; set; } = new BraidedConfig();
    public StreamDimensionsConfig StreamDimensions { get; set; } = new StreamDimensionsConfig();
    /// <summary>
    /// Filled from ExtraFeaturesConfig.json, as set in Load.
    /// </summary>
    public ExtraFeaturesConfig StreamBedBlockFeatures { get; set; } = new ExtraFeaturesConfig();
    public StreamWaterConfig StreamWater { get; set; } = new StreamWaterConfig();
    public StreamBankDecorationConfig StreamBankDecoration { get; set; } = new StreamBankDecorationConfig();
    public StreamBedDecorationConfig StreambedDecoration { get; set; } = new StreamBedDecorationConfig();
    public StreamSoundConfig StreamSound { get; set; } = new StreamSoundConfig();
    public RiversCompatibilityConfig RiversCompatibility { get; set; } = new RiversCompatibilityConfig();
    public TerrainErosionConfig TerrainErosion { get; set; } = new TerrainErosionConfig();
    public ErodableLandformsConfig ErodableLandforms { get; set; } = new ErodableLandformsConfig();

    public static WatershedsModConfig Load(ICoreAPI api)
    {
        // Each file is loaded on its own, so a missing one falls back to defaults without
        // affecting the others.
        var config = new WatershedsModConfig
        {
            TerrainAnalysis = LoadOrCreateConfig<TerrainAnalysisConfig>(api, "Watersheds/TerrainAnalysisConfig.json"),
            FlowSimulation = LoadOrCreateConfig<FlowSimulationConfig>(api, "Watersheds/FlowSimulationConfig.json"),
            StreamGeneration = LoadOrCreateConfig<StreamGenerationConfig>(api, "Watersheds/StreamGenerationConfig.json"),
            StreamPathing = LoadOrCreateConfig<StreamPathingConfig>(api, "Watersheds/StreamPathingConfig.json"),
            StreamShape = LoadOrCreateConfig<StreamMapConfig>(api, "Watersheds/StreamMapConfig.json"),
            StreamNoise = LoadOrCreateConfig<StreamNoiseConfig>(api, "Watersheds/StreamNoiseConfig.json"),
            Meandering = LoadOrCreateConfig<MeanderingConfig>(api, "Watersheds/MeanderingConfig.json"),
            Braided = LoadOrCreateConfig<BraidedConfig>(api, "Watersheds/BraidedConfig.json"),
            StreamDimensions = LoadOrCreateConfig<StreamDimensionsConfig>(api, "Watersheds/StreamDimensionsConfig.json"),
            StreamBedBlockFeatures = LoadOrCreateConfig<ExtraFeaturesConfig>(api, "Watersheds/ExtraFeaturesConfig.json"),
            StreamWater = LoadOrCreateConfig<StreamWaterConfig>(api, "Watersheds/StreamWaterConfig.json"),
            StreamBankDecoration = LoadOrCreateConfig<StreamBankDecorationConfig>(api, "Watersheds/StreamBankDecorationConfig.json"),
            StreambedDecoration = LoadOrCreateConfig<StreamBedDecorationConfig>(api, "Watersheds/StreambedDecorationConfig.json"),
            StreamSound = LoadOrCreateConfig<StreamSoundConfig>(api, "Watersheds/StreamSoundConfig.json"),
            RiversCompatibility = LoadOrCreateConfig<RiversCompatibilityConfig>(api, "Watersheds/RiversCompatibilityConfig.json"),
            TerrainErosion = LoadOrCreateConfig<TerrainErosionConfig>(api, "Watersheds/TerrainErosionConfig.json"),
            ErodableLandforms = LoadOrCreateConfig<ErodableLandformsConfig>(api, "Watersheds/ErodableLandformsConfig.json")
        };

        // Distinct uses the element type's default equality. Example: three entries with one
        // repeated give 3 before and 2 after, so the file is rewritten. Without duplicates nothing
        // more is saved, though LoadOrCreateConfig has already stored the file once.
        var landformsBeforeDedup = config.ErodableLandforms.ErodableLandforms.Count;
        config.ErodableLandforms.ErodableLandforms = config.ErodableLandforms.ErodableLandforms.Distinct().ToList();
        if (config.ErodableLandforms.ErodableLandforms.Count != landformsBeforeDedup)
        {
            api.StoreModConfig(config.ErodableLandforms, "Watersheds/ErodableLandformsConfig.json");
        }

        var configReadMe = new ConfigReadMe();
        // Written on every load, replacing any edits made to README.json.
        api.StoreModConfig(configReadMe, "Watersheds/README.json");

        return config;
    }


    /// <summary>
    /// The new() constraint allows a default instance when LoadModConfig returns null for a missing
    /// file. Storing on every call writes defaults for new files and saves loaded ones again, so
    /// each file follows the class's current public properties.
    /// </summary>
    private static T LoadOrCreateConfig<T>(ICoreAPI api, string filename) where T : new()
    {
        var config = api.LoadModConfig<T>(filename);
        if (config == null)
        {
            api.Logger.Notification($"No config found at {filename}. Creating default config...");
            config = new T();
        }
        api.StoreModConfig(config, filename);
        return config;
    }
}
/// <summary>
/// A data-only class serialized to README.json. Its text is information only and does not decide
/// which files Load reads.
/// </summary>
public class ConfigReadMe
{
    public string ReadMe { get; set; } = "The Watersheds mod configuration has been split into separate files for better organization. Each configuration file corresponds to a specific aspect of the Watersheds Mod. Many of these config values are very volatile, keep in mind you could cause errors, ruin performance, or ruin some edge cases of streams you miss while testing. Don't change things you don't understand and therefore can't test, unless you want to risk playing on a world with hidden issues that could come up halfway through your playthrough.";
    public string[] ConfigFiles { get; set; } = new string[]
    {
            "TerrainAnalysisConfig.json - Terrain sampling and analysis settings",
            "FlowSimulationConfig.json - Water flow simulation parameters",
            "StreamGenerationConfig.json - Stream generation settings",
            "StreamPathingConfig.json - Stream pathing algorithm settings",
            "StreamMapConfig.json - Stream shape and curve settings",
            "StreamNoiseConfig.json - Stream terrain noise and carving settings",
            "MeanderingConfig.json - The settings for the meandering on the streammap's streams",
            "BraidedConfig.json - Independent meandering settings for braided streams",
            "StreamDimensionsConfig.json - Stream width and depth dimensions",
            "StreamWaterConfig.json - Stream water placement, flow push, and upstream sampling",
            "ExtraFeaturesConfig.json - Coastal terrain effects, groundwater, and fish spawning",
            "StreamBankDecorationConfig.json - Streambank vegetation and debris",
            "StreambedDecorationConfig.json - Streambed decorations and aquatic plants",
            "StreamSoundConfig.json - Stream sound volume and distance settings",
            "PerformanceAndDebugConfig.json - Performance tuning and debug settings",
            "RiversCompatibilityConfig.json - Settings for compatability with the Rivers mod",
            "TerrainErosionConfig.json - Terrain erosion settings"
    };
}
