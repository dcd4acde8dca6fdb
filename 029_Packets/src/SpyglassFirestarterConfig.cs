using System;
using System.IO;
using System.Text.Json;
using Vintagestory.API.Common;
using ProtoBuf;

using System.Text.Json.Serialization;  

/// <summary>
/// Settings for spyglass fire-starting, kept as JSON beside the torch and vanilla settings files.
/// Each "...Comment" string property is written next to its setting, so the file explains itself to
/// whoever edits it.
/// </summary>
public class SpyglassFirestarterConfig
{
    // Minimum temperature in Celsius required to start a fire.
    // Values below this threshold will block fire-starting.
    public string MinTemperatureComment { get; set; } = "Minimum temperature (Celsius) required to start a fire.";
    /// <summary>
    /// Compared with the current climate temperature at the targeted block. A reading exactly equal
    /// to this value still passes.
    /// </summary>
    public float MinTemperature { get; set; } = 7.0f;

    // Defines the allowed time range (24-hour format) for fire-starting.
    // Outside this range, fire-starting is disabled.
    public string StartHourComment { get; set; } = "The earliest and latest hour of the day (24-hour format) when firestarting is allowed.";
    /// <summary>
    /// Both bounds are inclusive and compared with the calendar hour as a float. With the defaults,
    /// 16.5 falls outside the 8 to 16 window. A StartHour above EndHour leaves no allowed hour at
    /// all.
    /// </summary>
    public float StartHour { get; set; } = 8.0f;
    public float EndHour { get; set; } = 16.0f;

    // Toggles whether sky clarity should be checked before starting a fire.
    // If enabled, the mod will verify that the sky is clear enough for fire-starting.
    public string CheckCloudsComment { get; set; } = "If true, mod will check cloud density and brightness to determine conditions for firestarting.";
    public bool CheckClouds { get; set; } = true;

    // Toggles whether rain conditions should be checked before starting a fire.
    // If enabled, rainfall near the spyglass will block fire-starting.
    public string CheckRainComment { get; set; } = "If true, mod will check if its raining.";
    public bool CheckRain { get; set; } = true;

    // Toggles whether wind speed should be checked before starting a fire.
    // Wind speed must be low enough for the fire to establish.
    public string CheckWindComment { get; set; } = "If true, mod will check wind speed and block firestarting if its too windy.";
    public bool CheckWind { get; set; } = true;

    // Controls whether in-game notifications are shown for firestarting failures.
    // Notifications provide warnings when conditions block fire-starting.
    public string EnableNotificationsComment { get; set; } = "Displays warning messages for failed attempts and reasons.";
    public bool EnableNotifications { get; set; } = true;

    // Toggles whether debug logs are printed to the console.
    // This is useful for modders and troubleshooting but should remain false in normal gameplay.
    public string EnableDebugLoggingComment { get; set; } = "If true, debug logs will be enabled for troubleshooting.";
    public bool EnableDebugLogging { get; set; } = false;
    
    // Loads the configuration or creates a default one if not found.
    // If the config file exists, it is read and deserialized.
    // Otherwise, a new config file is created with default values.
    public static SpyglassFirestarterConfig LoadOrCreate(ICoreAPI api)
    {
        string path = ConfigPath(api);

        // If the config file exists, load it.
        if (File.Exists(path))
        {
            try
            {
                // Reads with the game's JSON utility while Save writes with System.Text.Json, so
                // property names must stay readable by both.
                var loaded = JsonUtil.FromString<SpyglassFirestarterConfig>(File.ReadAllText(path));
                if (loaded != null) return loaded;
            }
            catch (Exception ex)
            {
                api.World.Logger.Error($"Failed to load SpyglassFirestarterConfig: {ex.Message}");
            }
            return new SpyglassFirestarterConfig();
        }

        // If no config file exists, create one with default values and save it.
        var newCfg = new SpyglassFirestarterConfig();
        // Defaults are written at once so there is a file to edit after the first run.
        newCfg.Save(api);
        return newCfg;
    }

    // Saves the configuration to disk as indented JSON, including the comment properties.
    public void Save(ICoreAPI api)
    {
        try
        {
            string path = ConfigPath(api);
            // ConfigPath already creates this folder; this call repeats it for the full file path.
            Directory.CreateDirectory(Path.GetDirectoryName(path) ?? string.Empty);
            var options = new JsonSerializerOptions { WriteIndented = true };
            string json = JsonSerializer.Serialize(this, options);
            File.WriteAllText(path, json);
        }
        catch (Exception ex)
        {
            // Logs an error if the config file saving fails.
            api.World.Logger.Error($"Failed to save SpyglassFirestarterConfig: {ex.Message}");
        }
    }

    // Constructs the path to the config file.
    // The config file is stored in the ModConfig folder within the game's data directory.
    private static string ConfigPath(ICoreAPI api)
    {
        // Gives <data>/ModConfig/Firestarter/SpyglassFirestarterConfig.json, a folder shared with
        // the other feature configs.
        string folder = Path.Combine(api.GetOrCreateDataPath("ModConfig"), "Firestarter");
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, "SpyglassFirestarterConfig.json");
    }
}
