/*
 * Mod settings serialized with protobuf so the server can send them to clients; the server also
 * keeps them in coinage.json.
 */
using ProtoBuf;
using Vintagestory.API.Server;

namespace Coinage
{
    [ProtoContract]
    class Config
    {
        /// <summary>
        /// Defaults to the useblock privilege; an empty string turns this check off in
        /// CanPlayerCreateCoin.
        /// </summary>
        [ProtoMember(1)]
        public string CreateCoinPrivilege { get; set; } = Privilege.useblock;

        [ProtoMember(2)]
        public string CreateCoinCharacterClass { get; set; } = "";

        [ProtoMember(3)]
        public string CreateCoinTrait { get; set; } = "";

        [ProtoMember(4)]
        public bool RequireCreateCoinPermissionToCraftCoinageItems { get; set; } = false;

        // Required: a 0 would not be sent, and the client would keep the default.
        [ProtoMember(5, IsRequired = true)]
        public int RequiredHammerToolTier { get; set; } = 3;

        [ProtoMember(6, IsRequired = true)]
        public int HammerCooldownMilliseconds { get; set; } = 1000;
    }
}
