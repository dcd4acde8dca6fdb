/*
 * Holds the torch feature flags and stores them as indented JSON in a Firestarter folder under the
 * ModConfig data path. Each setting has a paired string property that is serialized beside it, so
 * the saved file explains itself. LoadOrCreate reads an existing file and falls back to defaults,
 * without rewriting the file, when reading or parsing fails. It writes defaults to disk only when
 * no file exists.
 */
using System;
using System.IO;
using Vintagestory.API.Common;

public class MiscellaneousConfig
{
    public string TorchExtinguishedByWindComment { get; set; } = "If true, torches will extinguish due to wind conditions.";
    public bool TorchExtinguishedByWind { get; set; } = true;

    public string TorchExtinguishedByInventoryComment { get; set; } = "If true, torches will extinguish when placed in inventory (e.g., backpack).";
    public bool TorchExtinguishedByInventory { get; set; } = true;

    public string EnableLogsComment { get; set; } = "If true, debug logs will be enabled for the miscellaneous system.";
    public bool EnableLogs { get; set; } = false;

    public string ShowWarningsComment { get; set; } = "If true, players will receive a warning message when their torch is extinguished by wind or inventory placement.";
    public bool ShowWarnings { get; set; } = true;

    public static MiscellaneousConfig LoadOrCreate(ICoreAPI api)
    {
        var configFilePath = ConfigPath(api);
        if (File.Exists(configFilePath))
        {
            try
            {
                var jsonString = File.ReadAllText(configFilePath);
                // A file whose content is just null deserializes to null, which also yields
                // defaults.
                return System.Text.Json.JsonSerializer.Deserialize<MiscellaneousConfig>(jsonString) ?? new MiscellaneousConfig();
            }
            catch (Exception ex)
            {
                api.World.Logger.Error($"Failed to load MiscellaneousConfig. Using default configuration. Error: {ex.Message}");
                return new MiscellaneousConfig();
            }
        }

        // Only a missing file causes defaults to be saved. A corrupt file stays on disk unchanged.
        var config = new MiscellaneousConfig();
        config.Save(api);
        return config;
    }

    public void Save(ICoreAPI api)
    {
        // Errors are logged and swallowed, so a failed write leaves the caller still using the
        // in-memory config.
        try
        {
            var configFilePath = ConfigPath(api);
            Directory.CreateDirectory(Path.GetDirectoryName(configFilePath) ?? string.Empty);

            var options = new System.Text.Json.JsonSerializerOptions { WriteIndented = true };
            var jsonString = System.Text.Json.JsonSerializer.Serialize(this, options);

            File.WriteAllText(configFilePath, jsonString);
        }
        catch (Exception ex)
        {
            api.World.Logger.Error($"Failed to save MiscellaneousConfig: {ex.Message}");
        }
    }

    private static string ConfigPath(ICoreAPI api)
    {
        var dataPath = api.GetOrCreateDataPath("ModConfig");
        var modFolder = Path.Combine(dataPath, "Firestarter");
        // Creating the folder here means even a load call creates the directory on disk.
        Directory.CreateDirectory(modFolder);
        return Path.Combine(modFolder, "MiscellaneousConfig.json");
    }
}
