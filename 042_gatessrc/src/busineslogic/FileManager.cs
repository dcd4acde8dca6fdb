/*
 * Keeps the mod's two JSON config files in the server's ModConfig folder; GeneralConfig and
 * PowerData are the shapes that LoadModConfig and StoreModConfig serialize. FileManager is a
 * lazily created singleton bound to the server API passed on the first Instance call, and later
 * calls ignore their argument until Dispose clears it. Each CreateDefault method writes its file
 * only when loading it yields null. EnsureNewToggleKeys merges DefaultToggles into whatever
 * general config exists, so values the user has edited are kept.
 */
using System.Collections.Generic;
using Vintagestory.API.Server;

namespace medievalexpansion.src.busineslogic
{
    /// <summary>The mod's general config (feature toggles).</summary>
    public class GeneralConfig
    {
        public Dictionary<string, bool> Toggles { get; set; } = new();
    }

    /// <summary>Power values of the mechanical power producers.</summary>
    public class PowerData
    {
        public Dictionary<string, float> Power { get; set; } = new();
    }

    /// <summary>Server-side singleton that writes the mod's config files into ModConfig.</summary>
    public class FileManager
    {
        public const string GeneralConfigFile = "medievalexpansion-general.json";
        public const string PowerDataFile = "medievalexpansion-power.json";

        /// <summary>Every feature toggle with its default; new keys here are added to existing configs by EnsureNewToggleKeys.</summary>
        public static readonly Dictionary<string, bool> DefaultToggles = new()
        {
            ["gate"] = true,
            ["portcullis"] = true,
            ["drawbridge"] = true,
            ["floorplate"] = true,
            ["firebrazier"] = true,
            ["streetlight"] = true,
            ["waterwheel"] = true,
            ["grasicemixpile"] = true,
            ["repairkit"] = true
        };

        private static FileManager instance;
        private readonly ICoreServerAPI api;

        private FileManager(ICoreServerAPI api)
        {
            this.api = api;
        }

        public static FileManager Instance(ICoreServerAPI api)
        {
            return instance ??= new FileManager(api);
        }

        public static void Dispose()
        {
            instance = null;
        }

        public void CreateDefaultGeneralConfig()
        {
            if (api.LoadModConfig<GeneralConfig>(GeneralConfigFile) != null) return;
            // Stores a copy of DefaultToggles, so the saved config never shares the static
            // dictionary.
            api.StoreModConfig(new GeneralConfig { Toggles = new Dictionary<string, bool>(DefaultToggles) }, GeneralConfigFile);
        }

        public void EnsureNewToggleKeys()
        {
            var config = api.LoadModConfig<GeneralConfig>(GeneralConfigFile) ?? new GeneralConfig();
            // A file that loads with a null Toggles map gets an empty map before the merge.
            config.Toggles ??= new Dictionary<string, bool>();
            bool changed = false;
            foreach (var pair in DefaultToggles)
            {
                // TryAdd never overwrites. A stored gate value of false stays false, while a
                // missing repairkit key is added as true.
                if (config.Toggles.TryAdd(pair.Key, pair.Value)) changed = true;
            }
            // The file is rewritten only when at least one key was added.
            if (changed) api.StoreModConfig(config, GeneralConfigFile);
        }

        public void CreateDefaultPowerData()
        {
            if (api.LoadModConfig<PowerData>(PowerDataFile) != null) return;
            // A new power file starts with a single waterwheel value of 1.
            api.StoreModConfig(new PowerData { Power = new Dictionary<string, float> { ["waterwheel"] = 1f } }, PowerDataFile);
        }
    }
}
