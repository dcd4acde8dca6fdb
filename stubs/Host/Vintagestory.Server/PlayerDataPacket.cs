// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.Server
{
    /// <summary>What other players are sent about a player.</summary>
    public class PlayerDataPacket
    {
        public string PlayerUID;
        public string PlayerName;
        public List<string> InventoryIds = new List<string>();
    }
}
