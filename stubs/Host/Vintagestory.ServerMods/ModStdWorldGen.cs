// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.ServerMods
{
    /// <summary>Base of the world generator's own mod systems; they load on the server only.</summary>
    public abstract class ModStdWorldGen : ModSystem
    {
        public GlobalConfig gcfg;

        public override bool ShouldLoad(EnumAppSide side) => side == EnumAppSide.Server;

        /// <summary>Reads the block ids world generation places by default.</summary>
        public void LoadGlobalConfig(Vintagestory.API.Server.ICoreServerAPI api)
        {
            int Id(string code) => api.World.GetBlock(new AssetLocation(code))?.BlockId ?? 0;
            gcfg = new GlobalConfig
            {
                waterBlockId = Id("water-still-7"),
                waterRapidsBlockId = Id("water-still-7"),
                saltWaterBlockId = Id("saltwater-still-7"),
                lakeIceBlockId = Id("lakeice"),
                defaultRockId = Id("rock-granite"),
                mantleBlockId = Id("mantle"),
            };
        }
    }
}
