using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using ProtoBuf;

namespace BarkCanoe
{
    /// <summary>
    /// Packet that travels from client to server when a passenger sends a paddle action.
    /// Server uses this to update the passenger's paddling state.
    /// </summary>
    [ProtoContract]
    public class PassengerPaddlingPacket
    {
        /// <summary>
        /// Protobuf member numbers identify fields on the wire; client and server must use the same
        /// numbers.
        /// </summary>
        [ProtoMember(1)]
        public long EntityId { get; set; }
        [ProtoMember(2)]
        public long PlayerId { get; set; }
        [ProtoMember(3)]
        public string Direction { get; set; }
    }

    /// <summary>
    /// Packet that travels from server to clients when passenger paddling states change.
    /// Clients pass it on to the canoe's behavior.
    /// </summary>
    [ProtoContract]
    public class PassengerPaddlingSyncPacket
    {
        [ProtoMember(1)]
        public long EntityId { get; set; }
        /// <summary>
        /// PlayerIds and Directions must have the same length and order, or receivers will pair the
        /// wrong entries.
        /// </summary>
        [ProtoMember(2)]
        public long[] PlayerIds { get; set; }  // Parallel arrays - player ID at index i maps to direction at index i
        [ProtoMember(3)]
        public string[] Directions { get; set; }
    }
}
