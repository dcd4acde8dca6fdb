/*
 * Adds to the partial NetworkMessageRM class one static handler that receives a player and a
 * PCSyncSpellConfigsAtLoginSettingsIncantation message and returns without acting on either.
 */
using System.Collections.Concurrent;
using System.Reflection.Emit;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using Vintagestory.Common;
using Vintagestory.Client.NoObf;
using HarmonyLib;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {

        /// <summary>
        /// Neither argument is read, so a call with any sender or message, including null, changes
        /// no state.
        /// </summary>
        public static void ServerPacketSyncSpellConfigsAtLoginSettingsIncantation(IPlayer fromPlayer, PCSyncSpellConfigsAtLoginSettingsIncantation networkMessage)
        {
        }
    }
}
