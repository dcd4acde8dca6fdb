// Stand-in for the host game's API.
using ProtoBuf;

namespace Vintagestory.GameContent
{
    /// <summary>The weather settings the server sends to its clients.</summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class WeatherConfigPacket
    {
        public float? OverridePrecipitation;
        public double RainCloudDaysOffset;
    }
}
