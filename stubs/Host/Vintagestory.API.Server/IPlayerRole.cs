// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    public interface IPlayerRole
    {
        string Code { get; }
        string Name { get; }
        int PrivilegeLevel { get; }
        List<string> Privileges { get; }
        EnumGameMode DefaultGameMode { get; }
        bool EqualLevel(IPlayerRole other);
    }
}
