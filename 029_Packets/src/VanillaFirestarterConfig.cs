using System;
using System.IO;
using System.Text.Json;
using ProtoBuf;
using Vintagestory.API.Common;

/// <summary>
/// Settings for the vanilla fire-starter checks. Load and save work as in the torch config: a null
/// file is replaced with defaults, and a bad one is kept while defaults are used.
/// </summary>
public class VanillaFirestarterConfig
{
    // Minimum outside temperature in Celsius required to start a fire
    // Lower temperatures will block fire-starting if CheckTemperature is true
    public string MinTemperatureComment { get; set; } = "Minimum outside temperature (Celsius) required if CheckTemperature is true.";
    /// <summary>
    /// Used only when CheckTemperature is true. The default of 10 is higher than the torch default
    /// of 5 and the spyglass default of 7.
    /// </summary>
    public float MinTemperature { get; set; } = 10.0f;

    // Toggles whether rain conditions are checked before starting a fire
    // If true, rainfall will block fire-starting
    public string CheckRainComment { get; set; } = "If true, mod will check if its raining.";
    public bool CheckRain { get; set; } = true;

    // Toggles whether wind speed is checked before starting a fire
    // Wind speed must be low enough for fire to establish
    public string CheckWindComment { get; set; } = "If true, mod will check wind speed.";
    public bool CheckWind { get; set; } = true;

    // Toggles whether temperature conditions are checked
    // If true, temperature must be above MinTemperature
    public string CheckTemperatureComment { get; set; } = "If true, mod will check if the temperature is above MinTemperature.";
    public bool CheckTemperature { get; set; } = true;

    // Controls whether red error notifications are shown for failed fire-starting attempts
    // Notifications provide warnings if conditions are not met
    public string ShowRedNotificationComment { get; set; } = "Displays warning messages for failed attempts and reason.";
    public bool ShowRedNotification { get; set; } = true;

    // Toggles whether debug logs are enabled
    // This is useful for modders and troubleshooting
    public string EnableDebugLoggingComment { get; set; } = "If true, debug logs will be enabled for VanillaFirestarterHandler.";
    public bool EnableDebugLogging { get; set; } = false;

    // Loads the configuration or creates a default one if not found
    // Reads JSON file if it exists, otherwise creates new config and saves it
    public static VanillaFirestarterConfig LoadOrCreate(ICoreAPI api)
    {
        string path = ConfigPath(api);
        // A missing file or a JSON null end in new defaults being saved; a parse error returns
        // defaults without saving.
        if (File.Exists(path))
        {
            try
            {
                string json = File.ReadAllText(path);
                var loaded = JsonSerializer.Deserialize<VanillaFirestarterConfig>(json);
                // Deserialize yields null for the literal "null", which is treated like a failed
                // read.
                if (loaded != null)
                {
                    return loaded;
                }
            }
            catch (Exception ex)
            {
                // Logged; the user's file is kept and defaults are used for this session.
                api.World.Logger.Error($"Failed to load VanillaFirestarterConfig. Error: {ex.Message}");
                return new VanillaFirestarterConfig();
            }
        }

        // If no file or a JSON null, create a new config with defaults
        var newCfg = new VanillaFirestarterConfig();
        newCfg.Save(api);
        return newCfg;
    }

    // Saves the configuration to JSON on disk
    // Writes human-readable format so server owners can tweak settings
    public void Save(ICoreAPI api)
    {
        try
        {
            string path = ConfigPath(api);
            // ConfigPath already created this folder.
            Directory.CreateDirectory(Path.GetDirectoryName(path) ?? string.Empty);
            var options = new JsonSerializerOptions { WriteIndented = true };
            string json = JsonSerializer.Serialize(this, options);
            File.WriteAllText(path, json);
        }
        catch (Exception ex)
        {
            api.World.Logger.Error($"Failed to save VanillaFirestarterConfig: {ex.Message}");
        }
    }

    // Constructs the path to the config file
    // Stored in the ModConfig folder within the game's data directory
    private static string ConfigPath(ICoreAPI api)
    {
        string folder = Path.Combine(api.GetOrCreateDataPath("ModConfig"), "Firestarter");
        Directory.CreateDirectory(folder);
        // Gives <data>/ModConfig/Firestarter/VanillaFirestarterConfig.json.
        return Path.Combine(folder, "VanillaFirestarterConfig.json");
    }
}
