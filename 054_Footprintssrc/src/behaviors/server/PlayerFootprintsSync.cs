/*
 * Holds the name and server-side handle of the network channel that broadcasts the server's
 * AffectPlayer setting, plus the protobuf message carrying that single bool.
 */
using ProtoBuf;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace Footprints.src.behaviors.server
{
    internal class PlayerFootprintsSync
    {
        public static readonly string FootprintsPlayerToggleChannel = "footprintsPlayerToggle";

        public static IServerNetworkChannel serverChannel;

        [ProtoContract]
        public class NetworkApiConfigAffectPlayerMsg
        {
            [ProtoMember(1)]
            public bool value;
        }
    }
}
