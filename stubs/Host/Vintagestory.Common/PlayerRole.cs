// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    public class PlayerRole : IPlayerRole
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public int PrivilegeLevel { get; set; }
        public List<string> Privileges { get; set; } = new List<string>();
        public EnumGameMode DefaultGameMode { get; set; } = EnumGameMode.Survival;
        public bool EqualLevel(IPlayerRole other) => other != null && PrivilegeLevel == other.PrivilegeLevel;
    }
}
