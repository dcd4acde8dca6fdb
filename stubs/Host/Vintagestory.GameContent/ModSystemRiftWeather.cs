// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A rift activity pattern by code (e.g. "calm", "apocalyptic").</summary>
    public class SpawnPatternConfig
    {
        public string Code;
    }

    /// <summary>Rift activity: the stand-in keeps the current pattern, which the host or a test sets.</summary>
    public class ModSystemRiftWeather : ModSystem
    {
        public SpawnPatternConfig CurrentPattern;
        /// <summary>The active pattern with its end time, read and changed in place by reflection.</summary>
        private Vintagestory.GameContent.CurrentPattern curPattern = new Vintagestory.GameContent.CurrentPattern { Code = "calm" };

        /// <summary>The server tells clients a changed pattern on channel "riftWeather"; a client keeps the pattern it is told.</summary>
        public override void StartServerSide(Vintagestory.API.Server.ICoreServerAPI api) => api.Network.RegisterChannel("riftWeather").RegisterMessageType<SpawnPatternPacket>();
        public override void StartClientSide(Vintagestory.API.Client.ICoreClientAPI api) => api.Network.RegisterChannel("riftWeather").RegisterMessageType<SpawnPatternPacket>().SetMessageHandler<SpawnPatternPacket>(p => curPattern = p.Pattern);
    }
}
