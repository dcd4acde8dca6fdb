/*
 * Loads the mod's settings once, on the server only, before the regular start phase, and exposes
 * them through a static property that other code reads. A missing or unreadable file gives default
 * values instead of stopping startup.
 */
using System;
using Vintagestory.API.Common;

namespace SepiaLog.Config
{
    public class ConfigLoader : ModSystem
    {
        private const string ConfigName = "SepiaLog.json";
        public static ModConfig Config { get; private set; }

        public override bool ShouldLoad(EnumAppSide side)
        {
            return side == EnumAppSide.Server;
        }

        public override void StartPre(ICoreAPI api)
        {
            try
            {
                Config = api.LoadModConfig<ModConfig>(ConfigName);

                if (Config == null)
                {
                    Config = new ModConfig();
                    this.Mod.Logger.VerboseDebug("Config file not found, creating a new one...");
                }

                // Writing the settings back after each successful load creates the file on first
                // run and fills in any properties missing from an older file with their defaults.
                api.StoreModConfig(Config, ConfigName);
            }
            catch (Exception e)
            {
                this.Mod.Logger.Error("Failed to load config, you probably made a typo: {0}", e);
                Config = new ModConfig();
            }
        }

        public override void Dispose()
        {
            // Cleared on unload, so readers of Config see null until StartPre runs again.
            Config = null;
            base.Dispose();
        }
    }

    public class ModConfig
    {
        // General
        public int LogRetentionDays { get; set; } = 30;

        // Logging Settings
        public bool LogBlockBreaking { get; set; } = true;
        public bool LogBlockPlacing { get; set; } = true;
        public bool LogContainerInteractions { get; set; } = true;
        public bool LogEntityDamage { get; set; } = true;
        public bool LogEntityKills { get; set; } = true;
    }
}
