/*
 * These are the protobuf message structs carried on the channel. AnimCmd and PurgeLocomotion
 * number their members explicitly, while CfgSync serializes all of its public fields implicitly.
 */
using ProtoBuf;

namespace CatchingLedge
{
    [ProtoContract]
    public struct AnimCmd { [ProtoMember(1)] public long EntityId; [ProtoMember(2)] public string Code; [ProtoMember(3)] public bool Start; [ProtoMember(4)] public float Speed; }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public struct CfgSync
    {
        public bool RequireEmptyHands;
        public double LeapSideSpeed;
        public double LeapUpSpeed;
        public double LateralSpeed;
        public double GrabActionLockSec;
    }

    [ProtoContract]
    public struct PurgeLocomotion { [ProtoMember(1)] public long EntityId; }
}
