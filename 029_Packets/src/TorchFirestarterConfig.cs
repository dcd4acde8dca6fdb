using System;
using System.IO; 
using System.Text.Json;
using ProtoBuf;
using Vintagestory.API.Common;

/// <summary>
/// Settings for torch ignition. A read or parse failure falls back to defaults and leaves the
/// file untouched.
/// </summary>
public class TorchFirestarterConfig
{
    // Minimum outside temperature in Celsius required to start a fire
    // Values below this will block torch ignition
    public string MinTemperatureComment { get; set; } = "Minimum outside temperature (Celsius) required if CheckTemperature is true.";
    /// <summary>
    /// Used only when CheckTemperature is true; a temperature equal to this value passes.
    /// </summary>
    public float MinTemperature { get; set; } = 5.0f;

    // Toggles whether rain conditions are checked
    // If true, rainfall will block torch ignition
    public string CheckRainComment { get; set; } = "If true, mod will check if its raining.";
    public bool CheckRain { get; set; } = true;

    // Toggles whether wind speed is checked
    // If true, strong wind will block torch ignition
    public string CheckWindComment { get; set; } = "If true, mod will check wind speed.";
    public bool CheckWind { get; set; } = true;

    // Toggles whether temperature conditions are checked
    // If true, temperature must be above MinTemperature
    public string CheckTemperatureComment { get; set; } = "If true, mod will check if the temperature is above MinTemperature.";
    public bool CheckTemperature { get; set; } = true;

    // Controls whether red error notifications are shown for failed ignition attempts
    // Warnings will display the reason for failure
    public string ShowRedNotificationComment { get; set; } = "Displays warning messages for failed attempts and the reason.";
    public bool ShowRedNotification { get; set; } = true;

    // Toggles whether debug logs are enabled
    // This is for modders and troubleshooting, not for standard gameplay
    public string EnableDebugLoggingComment { get; set; } = "If true, debug logs will be enabled for TorchHandler.";
    public bool EnableDebugLogging { get; set; } = false;

    // Loads the configuration or creates a default one if not found
    // Reads JSON file if it exists, otherwise creates new config and saves it
    public static TorchFirestarterConfig LoadOrCreate(ICoreAPI api)
    {
        string path = ConfigPath(api);

        // A missing file or a literal null fall through to writing fresh defaults; unreadable
        // JSON returns defaults without saving.
        if (File.Exists(path))
        {
            try
            {
                string json = File.ReadAllText(path);
                var loaded = JsonSerializer.Deserialize<TorchFirestarterConfig>(json);
                // Deserialize returns null for JSON "null", so that case is handled like a failed
                // read.
                if (loaded != null)
                {
                    return loaded;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. Defaults are used for this session and the user's
                // file is kept.
                api.World.Logger.Error($"Failed to load TorchFirestarterConfig. Error: {ex.Message}");
                return new TorchFirestarterConfig();
            }
        }

        var newCfg = new TorchFirestarterConfig();
        newCfg.Save(api);
        return newCfg;
    }

    // Saves the configuration to JSON on disk
    public void Save(ICoreAPI api)
    {
        try
        {
            string path = ConfigPath(api);
            // ConfigPath has already created the folder; this repeats it.
            Directory.CreateDirectory(Path.GetDirectoryName(path) ?? string.Empty);
            var options = new JsonSerializerOptions { WriteIndented = true };
            string json = JsonSerializer.Serialize(this, options);
            File.WriteAllText(path, json);
        }
        catch (Exception ex)
        {
            api.World.Logger.Error($"Failed to save TorchFirestarterConfig: {ex.Message}");
        }
    }

    // Constructs the path to the config file
    // Stored in the ModConfig folder within the games data directory
    private static string ConfigPath(ICoreAPI api)
    {
        string folder = Path.Combine(api.GetOrCreateDataPath("ModConfig"), "Firestarter");
        Directory.CreateDirectory(folder);
        // Gives <data>/ModConfig/Firestarter/TorchFirestarterConfig.json.
        return Path.Combine(folder, "TorchFirestarterConfig.json");
    }
}
