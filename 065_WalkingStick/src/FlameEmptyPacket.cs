/*
 * Protobuf message that carries one entity id as field 1.
 */
using ProtoBuf;

namespace WalkingStick
{
    [ProtoContract]
    public class FlameEmptyPacket
    {
        [ProtoMember(1)] public long EntityId;
    }
}
