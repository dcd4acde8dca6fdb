// Stand-in for the host game's API.
namespace Vintagestory.ServerMods
{
    /// <summary>World generation settings the host's own generators read.</summary>
    public static class TerraGenConfig
    {
        /// <summary>How many of the host's own caves start per chunk column on average.</summary>
        public static double CavesPerChunkColumn = 0.4;
        public static int seaLevel = 110;
    }
}
