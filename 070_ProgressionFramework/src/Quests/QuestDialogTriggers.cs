/*
 * Static handlers that turn "questStart" and "questDeliver" dialog triggers into QuestSystem calls
 * for the player who triggered them. On the server they look up the IServerPlayer and either start
 * the quest or try a delivery. On the client they call the matching mirror method instead. The NPC
 * entity is passed in as a parameter, so the EntityEvolvingTrader switch calls them with itself.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace ProgressionFramework.Quests
{
    /// <summary>
    /// Shared dialog-trigger handlers for quest wiring, usable from any
    /// entity the dialog runs against.
    /// </summary>
    internal static class QuestDialogTriggers
    {
        /// <summary>
        /// Needs a player and a non-empty "code" value in data. The result is -1 on every path, the
        /// same as the trader's own handlers.
        /// </summary>
        public static int HandleQuestStart(Entity npc, EntityAgent triggeringEntity, JsonObject data)
        {
            if (triggeringEntity is not EntityPlayer player) return -1;
            string? code = data["code"]?.AsString();
            if (string.IsNullOrEmpty(code)) return -1;

            var questSys = npc.Api.ModLoader.GetModSystem<QuestSystem>(true);
            if (questSys == null) return -1;

            if (npc.World.Side == EnumAppSide.Server)
            {
                // On the server, a player who cannot be resolved to an IServerPlayer ends the call
                // without starting anything.
                if (npc.World.PlayerByUid(player.PlayerUID) is not IServerPlayer sp) return -1;
                questSys.StartQuest(sp, code);
            }
            else
            {
                questSys.MirrorStartOnClient(player, code);
            }
            return -1;
        }

        public static int HandleQuestDeliver(Entity npc, EntityAgent triggeringEntity, JsonObject data)
        {
            if (triggeringEntity is not EntityPlayer player) return -1;
            string? code = data["code"]?.AsString();
            string? objective = data["objective"]?.AsString();
            // Both "code" and "objective" must be non-empty. The NPC is passed on to TryDeliver
            // along with them.
            if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(objective)) return -1;

            var questSys = npc.Api.ModLoader.GetModSystem<QuestSystem>(true);
            if (questSys == null) return -1;

            if (npc.World.Side == EnumAppSide.Server)
            {
                if (npc.World.PlayerByUid(player.PlayerUID) is not IServerPlayer sp) return -1;
                questSys.TryDeliver(sp, code, objective, npc);
            }
            else
            {
                questSys.MirrorDeliveryOnClient(player, code, objective);
            }
            return -1;
        }
    }
}
