// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>Tells clients of the "riftWeather" channel the rift activity pattern now in force.</summary>
    [ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
    public class SpawnPatternPacket
    {
        public CurrentPattern Pattern;
    }
}
