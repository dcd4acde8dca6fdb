using Vintagestory.API.Common;

namespace WindowStorageLib
{
    /// <summary>
    /// Settings, kept in ModConfig/WindowStorageLibConfig.json; a missing or broken file is replaced
    /// by the defaults.
    /// </summary>
    public class WindowStorageLibConfig
    {
        public const string FileName = "WindowStorageLibConfig.json";

        /// <summary>The defaults until Load runs.</summary>
        public static WindowStorageLibConfig Current { get; private set; } = new WindowStorageLibConfig();

        /// <summary>Speed of the pane animations (1 = normal); at least 0.1.</summary>
        public float AnimationSpeed { get; set; } = 1f;
        /// <summary>How far alternate items stand forward, and the range of random depths (blocks).</summary>
        public float StaggerForwardOffset { get; set; } = 0.0625f;
        /// <summary>Degrees an item turns per wrench click.</summary>
        public float RotationStepDegrees { get; set; } = 90f;

        public static void Load(ICoreAPI api)
        {
            WindowStorageLibConfig config = null;
            try
            {
                config = api.LoadModConfig<WindowStorageLibConfig>(FileName);
            }
            catch
            {
                api.Logger.Warning("[WindowStorageLib] Failed to load config '{0}', using defaults.", FileName);
            }
            if (config == null)
            {
                config = new WindowStorageLibConfig();
                api.StoreModConfig(config, FileName);
            }
            if (config.AnimationSpeed < 0.1f) config.AnimationSpeed = 0.1f;
            Current = config;
        }
    }
}
