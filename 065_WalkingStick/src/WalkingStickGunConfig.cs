/*
 * Holds two flintlock slot switches at the walkingstick-flintlock mod config path. LoadOrCreate
 * returns the loaded file, or stores and returns a new instance with both switches false when
 * nothing loads; no sanitizing step runs here.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace WalkingStick
{
    public sealed class WalkingStickGunConfig
    {
        public bool DisableWaddingSlot { get; set; } = false;
        public bool DisablePrimingSlot { get; set; } = false;

        public static WalkingStickGunConfig LoadOrCreate(ICoreServerAPI sapi)
        {
            string path = StickConfigHelper.BuildPath("walkingstick-flintlock");
            var config = sapi.LoadModConfig<WalkingStickGunConfig>(path);
            if (config == null)
            {
                config = new WalkingStickGunConfig();
                sapi.StoreModConfig(config, path);
            }
            return config;
        }
    }
}
