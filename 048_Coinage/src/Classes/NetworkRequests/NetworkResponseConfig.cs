/*
 * Protobuf-serialized message carrying a single Config object as field 1.
 */
using ProtoBuf;

namespace Coinage.Classes.NetworkRequests
{
    [ProtoContract]
    internal class NetworkResponseConfig
    {
        [ProtoMember(1)]
        public Config Config { get; set; }
    }
}
