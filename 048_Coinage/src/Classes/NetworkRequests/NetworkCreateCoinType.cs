using Coinage.Database.Entities;
using ProtoBuf;

namespace Coinage.Classes.NetworkRequests
{
    /// <summary>
    /// for creating new coin types from the client
    /// created and sent by <see cref="Database.Service.CoinTypeService"/>
    /// handled by <see cref="Database.Server.CoinTypeServer"/>
    /// </summary>
    [ProtoContract]
    internal class NetworkCreateCoinType
    {
        /// <summary>
        /// Field numbers are part of the wire format, so they must stay the same on client and
        /// server.
        /// </summary>
        [ProtoMember(1)]
        public CoinType CoinType { get; set; }
    }
}
