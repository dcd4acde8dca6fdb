/*
 * Abstract buff timer base whose id, maximum and remaining duration, and affected player id are
 * serialized by protobuf-net as fields 1 to 4.
 */
using ProtoBuf;

namespace dravolor.src.system.interfaces
{
    public abstract class ABuffTimersRM : IBuffTimers
    {

        [ProtoMember(1)]
        public string Id { get; set; }

        [ProtoMember(2)]
        public float MaxDuration { get; set; }

        [ProtoMember(3)]
        public float RemainingDuration { get; set; }

        [ProtoMember(4)]
        public string EffectedPlayerID { get; set; }


        protected ABuffTimersRM()
        {
            Id = " ";
            MaxDuration = 0f;
            // Remaining copies maximum, so a new timer starts full; both stay 0 until a subclass
            // sets them.
            RemainingDuration = MaxDuration;
            EffectedPlayerID = " ";
        }
    }
}
