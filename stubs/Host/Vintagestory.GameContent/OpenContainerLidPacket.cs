// Stand-in for the host game's API.
using ProtoBuf;

namespace Vintagestory.GameContent
{
    /// <summary>Tells the clients near a container that an entity opened its lid and whether it was open already.</summary>
    [ProtoContract]
    public class OpenContainerLidPacket
    {
        [ProtoMember(1)]
        public long EntityId;
        [ProtoMember(2)]
        public bool Opened;

        public OpenContainerLidPacket() { }

        public OpenContainerLidPacket(long entityId, bool opened)
        {
            EntityId = entityId;
            Opened = opened;
        }
    }
}
