/*
 * Reads and writes JSON mod configs through the game's mod config API. Every write goes through
 * CloneConfig, which builds a new instance with the type's (ICoreAPI, previous) constructor.
 * Passing null therefore stores defaults, and passing a loaded config stores a copy normalized by
 * that constructor.
 */
using System;
using Vintagestory.API.Common;

namespace Footprints.src.Config
{
    public static class ModConfig
    {
        public static T ReadConfig<T>(ICoreAPI api, string jsonConfig) where T : class, IModConfig
        {
            T config;

            try
            {
                config = LoadConfig<T>(api, jsonConfig);

                // A null load means there is no file, so a defaults file is stored and then loaded
                // back.
                if (config == null)
                {
                    GenerateConfig<T>(api, jsonConfig);
                    config = LoadConfig<T>(api, jsonConfig);
                }
                else
                {
                    // An existing config is stored again through the clone. For example, a
                    // ConfigServer with an empty SurfaceMaterials list is written out with the
                    // default list.
                    GenerateConfig(api, jsonConfig, config);
                }
            } 
            catch
            {
                // Any failure, such as unreadable JSON, replaces the file with defaults and
                // returns those defaults.
                GenerateConfig<T>(api, jsonConfig);
                config = LoadConfig<T>(api, jsonConfig);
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

        private static void GenerateConfig<T>(ICoreAPI api, string jsonConfig, T? previousConfig = null) where T : class, IModConfig
        {
            api.StoreModConfig(CloneConfig(api, previousConfig), jsonConfig);
        }

        private static T CloneConfig<T>(ICoreAPI api, T? config = null) where T : class, IModConfig
        {
            // T needs a public constructor taking (ICoreAPI, T); otherwise CreateInstance throws.
            return (T)Activator.CreateInstance(typeof(T), api, config);
        }
    }
}
