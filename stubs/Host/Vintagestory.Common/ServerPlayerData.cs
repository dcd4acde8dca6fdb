// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    public class ServerPlayerData : IServerPlayerData
    {
        public string PlayerUID { get; set; }
        public string RoleCode { get; set; }
        public string LastKnownPlayername { get; set; }
        public Dictionary<string, string> CustomPlayerData { get; } = new Dictionary<string, string>();
        public HashSet<string> PermaPrivileges { get; } = new HashSet<string>();
        public HashSet<string> DeniedPrivileges { get; } = new HashSet<string>();
        public bool AllowInvite { get; set; } = true;
        /// <summary>Called when SetRole changes the role; a joined player takes it on.</summary>
        public System.Action<PlayerRole> RoleChanged;

        public void SetRole(PlayerRole role)
        {
            RoleCode = role.Code;
            RoleChanged?.Invoke(role);
        }
    }
}
