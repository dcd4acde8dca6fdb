// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    /// <summary>A group of players (e.g. a team) and its members now online.</summary>
    public class PlayerGroup
    {
        public int Uid;
        public string Name;
        public string OwnerUID;
        public List<IPlayer> OnlinePlayers = new List<IPlayer>();
    }
}
