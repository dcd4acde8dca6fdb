/*
 * Protobuf-serialized message carrying three arrays: coin type ids, found flags and coin type
 * objects, in fields 1 to 3.
 */
using Coinage.Database.Entities;
using ProtoBuf;

namespace Coinage.Classes.NetworkRequests
{
    [ProtoContract]
    internal class NetworkResponseCoinTypes
    {
        [ProtoMember(1)]
        public long[] CoinTypeIds { get; set; }
        [ProtoMember(2)]
        public bool[] Found { get; set; }
        [ProtoMember(3)]
        public CoinType[] CoinTypes { get; set; }
    }
}
