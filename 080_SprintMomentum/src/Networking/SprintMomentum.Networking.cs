/*
 * Wire types for sending the server's momentum table to clients with protobuf-net. SurfaceTausDto
 * mirrors SurfaceTaus as a contract class and converts in both directions. ConfigSyncPacket
 * carries the material entries keyed by enum number, plus the fallback, and ConfigHello is the
 * client's request for one.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SprintMomentum.Networking
{
    // ProtoContract required for RegisterMessageType(T)
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class SurfaceTausDto
    {
        public double WalkUp;
        public double WalkDown;
        public double SprintUp;
        public double SprintDown;
        public double NoInputDown;
        public double TurnStrength;

        public static SurfaceTausDto From(SurfaceTaus s) => new SurfaceTausDto
        {
            WalkUp = s.WalkUp, WalkDown = s.WalkDown,
            SprintUp = s.SprintUp, SprintDown = s.SprintDown,
            NoInputDown = s.NoInputDown,
            TurnStrength = s.TurnStrength
        };

        public SurfaceTaus ToStruct() => new SurfaceTaus(WalkUp, WalkDown, SprintUp, SprintDown, NoInputDown, TurnStrength);
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class ConfigSyncPacket
    {
        [ProtoMember(1)]
        public Dictionary<int, SurfaceTausDto> Materials { get; set; } = new Dictionary<int, SurfaceTausDto>();

        [ProtoMember(2)]
        public SurfaceTausDto Default { get; set; } = new SurfaceTausDto();
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class ConfigHello
    {
        // empty hello; client can announce with no payload
    }
}
