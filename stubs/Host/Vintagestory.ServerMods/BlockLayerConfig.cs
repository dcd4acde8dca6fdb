// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.ServerMods
{
    /// <summary>The world generator's block layer settings, one per world.</summary>
    public class BlockLayerConfig
    {
        public float blockLayerTransitionSize;
        public LakeBedLayerProperties LakeBedLayer = new LakeBedLayerProperties();

        public static BlockLayerConfig GetInstance(ICoreAPI api)
        {
            if (api.ObjectCache.TryGetValue("blockLayerConfig", out object o) && o is BlockLayerConfig c) return c;
            c = new BlockLayerConfig();
            api.ObjectCache["blockLayerConfig"] = c;
            return c;
        }
    }
}
