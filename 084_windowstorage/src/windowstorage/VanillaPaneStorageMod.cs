/*
 * Mod entry point, run on both client and server. It loads the config first, logs the loaded
 * values at debug level, then registers the pane's block and block entity classes under the names
 * used to look them up.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Common.Entities;
using System.Runtime.CompilerServices;

namespace windowstorage
{
    // ================ Mod entry point ================
    public class VanillaPaneStorageMod : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            // The config is loaded before the classes are registered, so Current is set before any
            // storage entity reads it.
            VanillaPaneStorage.src.block.VanillaPaneStorageConfig.Load(api);
            
            api.Logger.Notification("[VanillaPaneStorage] Mod loaded successfully");
            api.Logger.Debug("[VanillaPaneStorage] Config values:");
            api.Logger.Debug($"  Perish Rate: {VanillaPaneStorage.src.block.VanillaPaneStorageConfig.Current.PerishRate}");
            api.Logger.Debug($"  Rain Sound Enabled: {VanillaPaneStorage.src.block.VanillaPaneStorageConfig.Current.EnableRainSound}");
            api.Logger.Debug($"  Rain Sound Volume: {VanillaPaneStorage.src.block.VanillaPaneStorageConfig.Current.RainSoundVolume}");

            api.RegisterBlockClass("BlockVanillaPaneStorage", typeof(windowstorage.BlockVanillaPaneStorage));
            api.RegisterBlockEntityClass("BEVanillaPaneStorage", typeof(windowstorage.BEVanillaPaneStorage));
        }

        /// <summary>
        /// Adds nothing beyond the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
