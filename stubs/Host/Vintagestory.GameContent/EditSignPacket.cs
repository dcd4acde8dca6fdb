// Stand-in for the host game's API.
using ProtoBuf;

namespace Vintagestory.GameContent
{
    /// <summary>The text a player wrote on a sign (or a block's name), sent to the server.</summary>
    [ProtoContract]
    public class EditSignPacket
    {
        [ProtoMember(1)] public string Text;
    }
}
