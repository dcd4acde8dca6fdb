/*
 * Protobuf message that carries two slot flags as fields 1 and 2, named like those in
 * WalkingStickGunConfig.
 */
using ProtoBuf;

namespace WalkingStick
{
    [ProtoContract]
    public class GunConfigSyncPacket
    {
        [ProtoMember(1)]
        public bool DisableWaddingSlot;

        [ProtoMember(2)]
        public bool DisablePrimingSlot;
    }
}
