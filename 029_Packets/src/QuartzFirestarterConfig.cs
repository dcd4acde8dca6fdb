/*
 * Holds the quartz firestarter settings, stored as indented JSON at
 * ModConfig/Firestarter/QuartzFirestarterConfig.json under the game data path. LoadOrCreate reads
 * that file when it exists and writes a defaults file when it does not. Most settings have a
 * companion ...Comment string that is saved next to them as an explanation inside the file.
 */
using System;
using System.IO;
using System.Text.Json;
using Vintagestory.API.Common;

public class QuartzFirestarterConfig
{
    public static QuartzFirestarterConfig LoadOrCreate(ICoreAPI api)
    {
        var configPath = ConfigPath(api);
        if (File.Exists(configPath))
        {
            try
            {
                var loaded = JsonUtil.FromString<QuartzFirestarterConfig>(File.ReadAllText(configPath));
                if (loaded != null) return loaded;
            }
            catch (Exception ex)
            {
                api.World.Logger.Error("Failed to load QuartzFirestarterConfig: {0}", ex.Message);
            }
            // A file that cannot be read, or that reads as null, is left untouched, and defaults
            // are returned without being written over it.
            return new QuartzFirestarterConfig();
        }
        else
        {
            QuartzFirestarterConfig newConfig = new QuartzFirestarterConfig();
            newConfig.Save(api);
            return newConfig;
        }
    }
    public void Save(ICoreAPI api)
    {
        try
        {
            string path = ConfigPath(api);
            // ConfigPath has already created this folder, so this call does no harm when it
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path) ?? string.Empty);
            var options = new JsonSerializerOptions { WriteIndented = true };
            string json = JsonSerializer.Serialize(this, options);
            File.WriteAllText(path, json);
        }
        catch (Exception ex)
        {
            // A failed save is only logged, and the settings in memory stay as they are.
            api.World.Logger.Error("Failed to save QuartzFirestarterConfig: {0}", ex.Message);
        }
    }
    private static string ConfigPath(ICoreAPI api)
    {
        string configDir = Path.Combine(api.GetOrCreateDataPath("ModConfig"), "Firestarter");
        Directory.CreateDirectory(configDir);
        return Path.Combine(configDir, "QuartzFirestarterConfig.json");
    }
    //  Each property pairs with a "Comment" property for the JSON file.

    public string MinTemperatureComment { get; set; } = "Minimum temperature (Celsius) required to start a fire.";
    /// <summary>
    /// Compared with the current climate temperature. A null climate is also rejected.
    /// </summary>
    public float MinTemperature { get; set; } = 10f;

    public string StartHourComment { get; set; } = "The earliest and latest hour of the day (24-hour format) when firestarting is allowed.";
    /// <summary>
    /// The window is inclusive: with 9 and 15, hours 9.0 through 15.0 pass and 15.5 fails.
    /// </summary>
    public float StartHour { get; set; } = 9f;
    public float EndHour { get; set; } = 15f;

    public string CheckCloudsComment { get; set; } = "If true, mod will check cloud density and brightness to determine conditions for firestarting.";
    public bool CheckClouds { get; set; } = true;

    public string CheckRainComment { get; set; } = "If true, mod will check if its raining.";
    public bool CheckRain { get; set; } = true;

    public string CheckWindComment { get; set; } = "If true, mod will check wind speed and block firestarting if its too windy.";
    public bool CheckWind { get; set; } = true;

    public string EnableNotificationsComment { get; set; } = "Displays warning messages for failed attempts and reason.";
    public bool EnableNotifications { get; set; } = true;

    public string EnableDebugLoggingComment { get; set; } = "If true, debug logs will be enabled for troubleshooting.";
    public bool EnableDebugLogging { get; set; } = false;

}
