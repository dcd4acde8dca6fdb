// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Server;
using Vintagestory.Common;

namespace Vintagestory.Server
{
    /// <summary>Keeps the data of each player that joined, so it is found by uid or last known name after they leave too.</summary>
    public class PlayerDataManager : IPlayerDataManager
    {
        public readonly Dictionary<string, ServerPlayerData> PlayerDataByUid = new Dictionary<string, ServerPlayerData>();

        public PlayerDataManager(ServerEventAPI events)
        {
            events.PlayerCreate += p => { if (p is ServerPlayer sp) PlayerDataByUid[sp.PlayerUID] = sp.Data; };
        }

        public IServerPlayerData GetPlayerDataByUid(string playerUid)
            => playerUid != null && PlayerDataByUid.TryGetValue(playerUid, out var d) ? d : null;

        public IServerPlayerData GetPlayerDataByLastKnownName(string playerName)
            => PlayerDataByUid.Values.FirstOrDefault(d => d.LastKnownPlayername == playerName);
    }
}
