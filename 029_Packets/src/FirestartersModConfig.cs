/*
 * Two JSON settings classes for the mod live here, each with its own file in the
 * ModConfig/Firestarter data folder and the same load, create and save cycle. LoadOrCreate reads
 * an existing file, falls back to defaults on a null result or any read or parse error, and writes
 * a default file only when none exists. Every setting is paired with a string property whose text
 * is serialized next to it, so the written file explains itself. Save writes indented JSON and
 * logs failures instead of throwing.
 */
using System.IO;
using System.Text.Json;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;

public class FirestartersModConfig
{
    public string EnableLogsComment { get; set; } = "If true, debug logs will be enabled for the Firestarters mod.";

    public bool EnableLogs { get; set; } = false;

    public static FirestartersModConfig LoadOrCreate(ICoreAPI api)
    {
        var path = ConfigPath(api);
        if (File.Exists(path))
        {
            try
            {
                var json = File.ReadAllText(path);
                // A file containing just null deserializes to null and becomes defaults; this case
                // does not log.
                return JsonSerializer.Deserialize<FirestartersModConfig>(json)
                       ?? new FirestartersModConfig();
            }
            catch (Exception e)
            {

                // A broken file is left on disk untouched, and only this run uses the defaults.
                api.World.Logger.Error("Failed to load FirestartersModConfig. Using default configuration. Error: " + e.Message);
                return new FirestartersModConfig();
            }
        }

        // Reached only when no file exists, so a first run writes the defaults for players to
        // edit.
        var cfg = new FirestartersModConfig();
        cfg.Save(api);
        return cfg;
    }

    public void Save(ICoreAPI api)
    {
        try
        {
            var path = ConfigPath(api);
            // ConfigPath already creates this folder; the extra call keeps Save working on its
            // own.
            Directory.CreateDirectory(Path.GetDirectoryName(path) ?? string.Empty);
            var opts = new JsonSerializerOptions { WriteIndented = true };
            var json = JsonSerializer.Serialize(this, opts);
            File.WriteAllText(path, json);
        }
        catch (Exception e)
        {

            api.World.Logger.Error("Failed to save FirestartersModConfig: " + e.Message);
        }
    }

    private static string ConfigPath(ICoreAPI api)
    {

        // GetOrCreateDataPath resolves the ModConfig folder, and the subfolder is created on every
        // lookup.
        var path = Path.Combine(api.GetOrCreateDataPath("ModConfig"), "Firestarter");
        Directory.CreateDirectory(path);
        return Path.Combine(path, "FirestartersModConfig.json");
    }
}

/// <summary>
/// Uses the same pattern as FirestartersModConfig but with its own file, FlintAndSteelConfig.json,
/// in the same folder. Its defaults enable the rain, wind and break-chance checks and the warnings,
/// and leave debug logging off.
/// </summary>
public class FlintAndSteelConfig
{
    public string CheckRainComment { get; set; } = "If true, flint and steel will check for rain conditions before starting a fire.";
    public bool CheckRain { get; set; } = true;

    public string CheckWindComment { get; set; } = "If true, flint and steel will check for wind conditions before starting a fire.";
    public bool CheckWind { get; set; } = true;

    public string ShowRedNotificationComment { get; set; } = "Displays warning messages for failed attempts and reason.";
    public bool ShowRedNotification { get; set; } = true;

    public string EnableDebugLoggingComment { get; set; } = "If true, debug logs will be enabled for FlintAndSteelHandler.";
    public bool EnableDebugLogging { get; set; } = false;

    public string BreakChanceEnabledComment { get; set; } = "If true, flint has a chance to break when used.";
    public bool BreakChanceEnabled { get; set; } = true;

    public string BreakChancePercentageComment { get; set; } = "The percentage chance for flint to break on use (0 to 100).";
    public float BreakChancePercentage { get; set; } = 10f;

    public static FlintAndSteelConfig LoadOrCreate(ICoreAPI api)
    {
        var path = ConfigPath(api);
        if (File.Exists(path))
        {
            try
            {
                var json = File.ReadAllText(path);
                return JsonSerializer.Deserialize<FlintAndSteelConfig>(json)
                       ?? new FlintAndSteelConfig();
            }
            catch (Exception e)
            {
                // Here the error text goes in as a format argument for the {0} placeholder,
                // instead of being concatenated.
                api.World.Logger.Error("Failed to load FlintAndSteelConfig. Using default configuration. Error: {0}", e.Message);
                return new FlintAndSteelConfig();
            }
        }

        var cfg = new FlintAndSteelConfig();
        cfg.Save(api);
        return cfg;
    }

    public void Save(ICoreAPI api)
    {
        try
        {
            var path = ConfigPath(api);
            Directory.CreateDirectory(Path.GetDirectoryName(path) ?? string.Empty);
            var opts = new JsonSerializerOptions { WriteIndented = true };
            var json = JsonSerializer.Serialize(this, opts);
            File.WriteAllText(path, json);
        }
        catch (Exception e)
        {

            api.World.Logger.Error("Failed to save FlintAndSteelConfig: {0}", e.Message);
        }
    }

    private static string ConfigPath(ICoreAPI api)
    {
        var path = Path.Combine(api.GetOrCreateDataPath("ModConfig"), "Firestarter");
        Directory.CreateDirectory(path);
        return Path.Combine(path, "FlintAndSteelConfig.json");
    }
}
