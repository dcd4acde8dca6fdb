/*
 * Base for a buff timer record serialized with protobuf-net, with members tagged 1 to 5: id,
 * maximum and remaining duration, affected player id, and an expiration time in milliseconds.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

using ProtoBuf;
using System;
using Vintagestory.API.Server;

// https://wiki.vintagestory.at/Protobuf


namespace dravolor.src.system.interfaces
{
    public abstract class ABuffTimersRM : IBuffTimers
    {

        [ProtoMember(1)]
        public String Id { get; set; }

        [ProtoMember(2)]
        public float MaxDuration { get; set; }

        [ProtoMember(3)]
        public float RemainingDuration { get; set; }

        [ProtoMember(4)]
        public String EffectedPlayerID { get; set; }

        [ProtoMember(5)]
        public long ExpirationTimeMilliseconds { get; set; }

        protected ABuffTimersRM()
        {
            // Both ids start as a single space rather than empty. RemainingDuration copies
            // MaxDuration, so both start at 0.
            Id = " ";
            MaxDuration = 0f;
            RemainingDuration = MaxDuration;
            EffectedPlayerID = " ";
            ExpirationTimeMilliseconds = 0;
        }


    }
}
