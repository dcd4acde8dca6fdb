/*
 * Handles, on the server, an evocation spell-config sync packet that a player sends at login.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using HarmonyLib;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {
        /// <summary>
        /// Takes the sending player and the packet, and returns without reading either.
        /// </summary>
        public static void ServerPacketSyncSpellConfigsAtLoginSettingsEvocation(IPlayer fromPlayer, PCSyncSpellConfigsAtLoginSettingsEvocation networkMessage)
        {
        }
    }
}
