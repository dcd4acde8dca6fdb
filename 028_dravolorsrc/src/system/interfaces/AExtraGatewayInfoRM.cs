/*
 * Has the same five protobuf-tagged members and defaults as the buff timer base and implements the
 * same timer interface, so instances can be handled through that interface alike.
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
    public abstract class AExtraGatewayInfoRM : IBuffTimers
    {

        /// <summary>
        /// Tags 1 to 5 are the wire keys; changing one makes previously serialized data land in the
        /// wrong member.
        /// </summary>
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

        protected AExtraGatewayInfoRM()
        {
            Id = " ";
            MaxDuration = 0f;
            RemainingDuration = MaxDuration;
            EffectedPlayerID = " ";
            ExpirationTimeMilliseconds = 0;
        }


    }
}
