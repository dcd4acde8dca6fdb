/*
 * Protobuf message that carries one entity id as field 1.
 */
using ProtoBuf;

namespace WalkingStick
{
    [ProtoContract]
    public class FlameStopPacket
    {
        [ProtoMember(1)] public long EntityId;
    }
}
