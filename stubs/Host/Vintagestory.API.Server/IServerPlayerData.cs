// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Server
{
    public interface IServerPlayerData
    {
        string PlayerUID { get; }
        string RoleCode { get; set; }
        string LastKnownPlayername { get; }
        Dictionary<string, string> CustomPlayerData { get; }
        HashSet<string> PermaPrivileges { get; }
        HashSet<string> DeniedPrivileges { get; }
        bool AllowInvite { get; set; }
    }
}
