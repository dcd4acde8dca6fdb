using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;

namespace ProgressionFramework.Quests
{
    /// <summary>
    /// Server-side handler that grants a quest reward to a player.
    /// </summary>
    public interface IQuestRewardHandler
    {
        /// <summary>
        /// npc is the entity the reward comes from; api lets implementations reach world or server
        /// services.
        /// </summary>
        void Grant(QuestReward reward, IServerPlayer player, Entity npc, ICoreAPI api);
    }
}
