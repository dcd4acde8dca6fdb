// Stand-in for the host game's API.
using ProtoBuf;

namespace Vintagestory.GameContent
{
    public enum EnumTempStormStrength { Light, Medium, Heavy }

    /// <summary>The temporal storm's state the server keeps and sends to the clients.</summary>
    [ProtoContract]
    public class TemporalStormRunTimeData
    {
        [ProtoMember(1)] public bool nowStormActive;
        [ProtoMember(2)] public int stormDayNotify = 1;
        [ProtoMember(3)] public EnumTempStormStrength nextStormStrength;
        [ProtoMember(4)] public double nextStormTotalDays = 12;
        [ProtoMember(5)] public double stormActiveTotalDays;
    }
}
