/*
 * Loads the bow drill settings from a JSON file in a Firestarter folder under the game's ModConfig
 * data path, and writes a default file when none exists. LoadOrCreate is the entry point. If the
 * file exists, it reads and deserializes it, and falls back to defaults if reading or parsing
 * fails, without overwriting the file. If the file is missing, it builds a default instance and
 * writes it through Save. Each setting has a companion string property that is serialized too, so
 * the written file carries its own explanations.
 */
using Vintagestory.API.Common;
using System;
using System.IO;
using System.Text.Json;

/// <summary>
/// Represents the configuration settings for the BowDrill firestarter behavior.
/// </summary>
public class BowDrillConfig
{
    /// <summary>
    /// Loads or creates the BowDrillConfig.json configuration file.
    /// </summary>
    public static BowDrillConfig LoadOrCreate(ICoreAPI api)
    {
        string configFilePath = ConfigPath(api);

        if (File.Exists(configFilePath))
        {
            try
            {
                string existingJson = File.ReadAllText(configFilePath);
                // Deserialize returns null for a JSON literal null, so the fallback covers that
                // case. Properties missing from the file keep their initializer values.
                return JsonSerializer.Deserialize<BowDrillConfig>(existingJson) ?? new BowDrillConfig();
            }
            catch (Exception ex)
            {
                api.World.Logger.Error("Failed to load BowDrillConfig. Using default configuration: {0}", ex.Message);
                // The unreadable file stays on disk unchanged, so the error repeats on each load
                // until the file is fixed or removed.
                return new BowDrillConfig();
            }
        }

        var defaultConfig = new BowDrillConfig();
        defaultConfig.Save(api);
        return defaultConfig;
    }

    /// <summary>
    /// Saves the configuration to the file system.
    /// </summary>
    public void Save(ICoreAPI api)
    {
        string configFilePath = ConfigPath(api);
        Directory.CreateDirectory(Path.GetDirectoryName(configFilePath) ?? string.Empty); // Ensure directory exists
        // WriteIndented puts each property on its own line, which keeps hand edits manageable.
        string json = JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(configFilePath, json);
    }

    /// <summary>
    /// Configuration fields for BowDrill.
    /// </summary>

    public string CheckTemperatureComment { get; set; } = "If true, the bowdrill will check for temperature conditions.";
    public bool CheckTemperature { get; set; } = true;

    public string MinTemperatureComment { get; set; } = "The minimum temperature required for the bowdrill to start a fire.";
    /// <summary>
    /// Compared with the current climate temperature at the target block. A reading below this
    /// value rejects the attempt, for example 3.2 against the default of 5.
    /// </summary>
    public float MinTemperature { get; set; } = 5f;

    public string CheckRainComment { get; set; } = "If true, bowdrill will check for rain conditions.";
    public bool CheckRain { get; set; } = true;

    public string CheckWindComment { get; set; } = "If true, bowdrill will check for wind conditions.";
    public bool CheckWind { get; set; } = true;

    public string ShowRedNotificationComment { get; set; } = "Displays warning messages for failed attempts.";
    public bool ShowRedNotification { get; set; } = true;

    public string EnableDebugLoggingComment { get; set; } = "If true, debug logs will be enabled.";
    public bool EnableDebugLogging { get; set; } = false;

    /// <summary>
    /// Retrieves the full path for the config file.
    /// </summary>
    private static string ConfigPath(ICoreAPI api)
    {
        // GetOrCreateDataPath supplies the ModConfig folder. The Firestarter subfolder is only
        // created when Save runs.
        string dataPath = Path.Combine(api.GetOrCreateDataPath("ModConfig"), "Firestarter");
        return Path.Combine(dataPath, "BowDrillConfig.json");
    }
}
