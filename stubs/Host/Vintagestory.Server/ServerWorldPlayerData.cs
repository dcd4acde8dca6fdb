// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.Common;

namespace Vintagestory.Server
{
    /// <summary>A player's world data on the server, and what other players are sent of it.</summary>
    public class ServerWorldPlayerData : WorldPlayerData
    {
        /// <summary>The data other players get about the owning player: the inventories they may see (worn gear and bags).</summary>
        public PlayerDataPacket ToPacketForOtherPlayers(ServerPlayer owningPlayer)
        {
            List<InventoryBasePlayer> shownInventories = new List<InventoryBasePlayer>();
            PlayerDataPacket packet = new PlayerDataPacket { PlayerUID = owningPlayer.PlayerUID, PlayerName = owningPlayer.PlayerName };
            string[] visibleClasses = { GlobalConstants.characterInvClassName, GlobalConstants.backpackInvClassName };
            foreach (IInventory inventory in owningPlayer.InventoryManager.Inventories.Values)
            {
                InventoryBasePlayer playerInventory = inventory as InventoryBasePlayer;
                bool visible = Array.IndexOf(visibleClasses, inventory.ClassName) >= 0;
                if (playerInventory != null && visible) shownInventories.Add(playerInventory);
                else if (visible) packet.InventoryIds.Add(inventory.InventoryID);
            }
            foreach (InventoryBasePlayer shown in shownInventories) packet.InventoryIds.Add(shown.InventoryID);
            return packet;
        }
    }
}
