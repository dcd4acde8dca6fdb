// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>The rift activity pattern in force and the total hour it lasts until.</summary>
    [ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
    public class CurrentPattern
    {
        public string Code;
        public double UntilTotalHours;
    }
}
