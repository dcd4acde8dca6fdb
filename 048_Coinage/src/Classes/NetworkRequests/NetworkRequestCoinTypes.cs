using ProtoBuf;

namespace Coinage.Classes.NetworkRequests
{
    /// <summary>
    /// used by <see cref="Cache.EntityCacheClient{T}"/> to request new coin types from the server 
    /// created and sent by <see cref="Cache.EntityCacheClient{T}"/>
    /// handled by <see cref="Cache.EntityCacheServer{T}"/>
    /// </summary>
    [ProtoContract]
    internal class NetworkRequestCoinTypes
    {
        /// <summary>
        /// Ids of the coin types the client wants, in the order it asks for them.
        /// </summary>
        [ProtoMember(1)]
        public long[] CoinTypeIds { get; set; }
    }
}
