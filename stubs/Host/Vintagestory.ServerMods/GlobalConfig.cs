// Stand-in for the host game's API.
namespace Vintagestory.ServerMods
{
    /// <summary>Block ids world generation places by default.</summary>
    public class GlobalConfig
    {
        public int waterBlockId;
        public int waterRapidsBlockId;
        public int saltWaterBlockId;
        public int lakeIceBlockId;
        public int defaultRockId;
        public int mantleBlockId;
    }
}
