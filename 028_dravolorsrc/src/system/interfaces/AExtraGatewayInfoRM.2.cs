/*
 * Abstract base serialized by protobuf-net, with fields 1 to 4 for an id, maximum and remaining
 * duration, and affected player id, exposed through IBuffTimers.
 */
using ProtoBuf;

namespace dravolor.src.system.interfaces
{
    public abstract class AExtraGatewayInfoRM : IBuffTimers
    {

        [ProtoMember(1)]
        public string Id { get; set; }

        [ProtoMember(2)]
        public float MaxDuration { get; set; }

        [ProtoMember(3)]
        public float RemainingDuration { get; set; }

        [ProtoMember(4)]
        public string EffectedPlayerID { get; set; }


        protected AExtraGatewayInfoRM()
        {
            Id = "";
            MaxDuration = 0f;
            // This copy follows the maximum assignment, so a new instance starts with remaining
            // equal to the maximum of 0.
            RemainingDuration = MaxDuration;
            EffectedPlayerID = "";
        }
    }
}
