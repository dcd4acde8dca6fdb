using Vintagestory.API.Client;
using Vintagestory.API.Server;

namespace CatchLivestock
{
    /// <summary>
    /// Client and server settings each live in a static Current instance, loaded from a JSON mod
    /// config file. Missing or unreadable files are replaced by defaults written back to disk, and
    /// out-of-range values are repaired and re-saved. The server value MinGenerationToCatch can
    /// also be pushed into Current through ApplyServerSnapshot, so client checks use the server's
    /// rule instead of local defaults.
    /// </summary>
    public sealed class CatchLivestockClientConfig
    {
        public static readonly string ConfigFilename = "CatchLivestockClientConfig.json";
        /// <summary>
        /// Holds defaults until LoadOrCreateClientConfig runs, so readers never see null.
        /// </summary>
        public static CatchLivestockClientConfig Current { get; private set; } = new CatchLivestockClientConfig();
        public int Version = 1;
        public bool EnableCatchHotkey = false;

        public static CatchLivestockClientConfig LoadOrCreateClientConfig(ICoreClientAPI capi)
        {
            CatchLivestockClientConfig? loaded = null;

            try
            {
                loaded = capi.LoadModConfig<CatchLivestockClientConfig>(ConfigFilename);
            }
            catch
            {
                loaded = null;
            }

            if (loaded == null)
            {
                loaded = new CatchLivestockClientConfig();
                capi.StoreModConfig(loaded, ConfigFilename);
                Current = loaded;
                return loaded;
            }

            bool changed = false;
            // A zero or negative version is reset to 1 and saved. Other fields are kept as read.
            if (loaded.Version <= 0)
            {
                loaded.Version = 1;
                changed = true;
            }

            if (changed)
            {
                capi.StoreModConfig(loaded, ConfigFilename);
            }

            Current = loaded;
            return loaded;
        }

        /// <summary>
        /// Replaces only the in-memory instance. The file on disk is left unchanged.
        /// </summary>
        public static void ResetToDefaults()
        {
            Current = new CatchLivestockClientConfig();
        }
    }

    public sealed class CatchLivestockConfig
    {
        public static readonly string ConfigFilename = "CatchLivestockConfig.json";
        public static CatchLivestockConfig Current { get; private set; } = new CatchLivestockConfig();
        public int Version = 1;
        public int MinGenerationToCatch = 1;

        public static CatchLivestockConfig LoadOrCreateServerConfig(ICoreServerAPI sapi)
        {
            CatchLivestockConfig? loaded = null;

            try
            {
                loaded = sapi.LoadModConfig<CatchLivestockConfig>(ConfigFilename);
            }
            catch
            {
                loaded = null;
            }

            if (loaded == null)
            {
                loaded = new CatchLivestockConfig();
                sapi.StoreModConfig(loaded, ConfigFilename);
                Current = loaded;
                return loaded;
            }

            bool changed = false;
            if (loaded.Version <= 0)
            {
                loaded.Version = 1;
                changed = true;
            }

            // Negative generations are clamped to 0, which lets every animal be caught; for
            // example, -2 is stored back as 0.
            if (loaded.MinGenerationToCatch < 0)
            {
                loaded.MinGenerationToCatch = 0;
                changed = true;
            }

            if (changed)
            {
                sapi.StoreModConfig(loaded, ConfigFilename);
            }

            Current = loaded;
            return loaded;
        }

        /// <summary>
        /// Sets the server's value on the local Current after the same clamp: a snapshot of -3
        /// becomes 0. Other fields of Current are left as they are.
        /// </summary>
        public static void ApplyServerSnapshot(int minGenerationToCatch)
        {
            if (minGenerationToCatch < 0) minGenerationToCatch = 0;
            if (Current == null) Current = new CatchLivestockConfig();
            Current.MinGenerationToCatch = minGenerationToCatch;
        }

        /// <summary>
        /// Discards any applied snapshot, returning MinGenerationToCatch to 1 in memory without
        /// touching the file.
        /// </summary>
        public static void ResetToDefaults()
        {
            Current = new CatchLivestockConfig();
        }
    }
}
