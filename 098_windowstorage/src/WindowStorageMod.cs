/*
 * Mod entry point. Start loads the configuration before anything reads it, logs the key values,
 * then registers the block class and the three block entity classes under their string names.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace windowstorage
{
    public class WindowStorageMod : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            
            // 加载并验证配置
            WindowStorageConfig.Load(api);
            
            api.Logger.Notification("[WindowStorage] Mod loaded successfully");
            api.Logger.Debug("[WindowStorage] Config values:");
            api.Logger.Debug("  Animation Speed: {0}", WindowStorageConfig.Current.AnimationSpeed);
            api.Logger.Debug("  Perish Rate Open: {0}", WindowStorageConfig.Current.PerishRateOpen);
            api.Logger.Debug("  Perish Rate Closed: {0}", WindowStorageConfig.Current.PerishRateClosed);
            api.Logger.Debug("  Rain Sound Enabled: {0}", WindowStorageConfig.Current.EnableRainSound);
            api.Logger.Debug("  Wind Sound Enabled: {0}", WindowStorageConfig.Current.EnableWindSound);
            
            // The registration names are the strings through which these classes are looked up, so
            // renaming a class here changes which name it answers to.
            api.RegisterBlockClass("BlockWindowStorage", typeof(BlockWindowStorage));
            api.RegisterBlockEntityClass("BEWindowStorageSliding", typeof(BEWindowStorageSliding));
            api.RegisterBlockEntityClass("BEWindowStorageHopper", typeof(BEWindowStorageHopper));
            api.RegisterBlockEntityClass("BEWindowStorageAwning", typeof(BEWindowStorageAwning));
        }
        
        /// <summary>
        /// Dispose only defers to the base class, and the static Current instance remains set
        /// afterwards.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
