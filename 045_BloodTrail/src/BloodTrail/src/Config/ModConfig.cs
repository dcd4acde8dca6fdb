/*
 * Reads and writes mod settings through the game API's mod config storage. Every write stores a
 * fresh instance built by the type's (api, previous) constructor, so the file lists every current
 * property. Reading loads the file, creates it from defaults when nothing loads, and rewrites it
 * when it does load.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace BloodTrail.src.Config;

public static class ModConfig
{
    public static T ReadConfig<T>(ICoreAPI api, string jsonConfig) where T : class, IModConfig
    {
        T config;
        try
        {
            config = LoadConfig<T>(api, jsonConfig);
            if (config == null)
            {
                // When nothing is loaded, a default file is written and then read back, so the
                // returned object matches what is on disk.
                GenerateConfig<T>(api, jsonConfig);
                config = LoadConfig<T>(api, jsonConfig);
            }
            else
            {
                // Rewriting an existing file passes its values through the copy constructor, which
                // adds any properties the file lacked with their default values.
                GenerateConfig(api, jsonConfig, config);
            }
        }
        catch (Exception e)
        {
            //Exeption was thrown Meaning the Config file could not be read, use defaults for now.
            api.Logger.Error("Could not load config {0}, using default values: {1}", jsonConfig, e);
            // A file that fails to load is left untouched so its values can be corrected.
            config = CloneConfig<T>(api);
        }
        return config;
    }
    public static void WriteConfig<T>(ICoreAPI api, string jsonConfig, T config) where T : class, IModConfig
    {
        GenerateConfig(api, jsonConfig, config);
    }

    private static T LoadConfig<T>(ICoreAPI api, string jsonConfig) where T : IModConfig
    {
        return api.LoadModConfig<T>(jsonConfig);
    }
    private static void GenerateConfig<T>(ICoreAPI api, string jsonConfig, T previousConfig = null) where T : class, IModConfig
    {
        api.StoreModConfig(CloneConfig(api, previousConfig), jsonConfig);
    }
    /// <summary>
    /// Requires T to have a public constructor taking (ICoreAPI, T). Passing null yields a default
    /// instance; passing an object yields a copy of its values.
    /// </summary>
    private static T CloneConfig<T>(ICoreAPI api, T config = null) where T : class, IModConfig
    {
        return (T)Activator.CreateInstance(typeof(T), new object[] { api, config });
    }
}
