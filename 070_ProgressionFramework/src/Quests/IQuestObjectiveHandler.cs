using ProgressionFramework.Quests;
using Vintagestory.API.Server;

namespace ProgressionFramework.Quests
{
    /// <summary>
    /// Server-side handler for quest objective semantics.
    /// </summary>
    public interface IQuestObjectiveHandler
    {
        /// <summary>Called once when the objective first becomes active.</summary>
        void OnObjectiveStarted(IServerPlayer player, Quest quest, QuestObjective objective);

        /// <summary>Called when an event that matches this objective type fires.</summary>
        /// Parameter is the event data supplied by the caller.
        /// Returns true if progress advanced (the quest system then re-evaluates).
        bool TryProgress(IServerPlayer player, Quest quest, QuestObjective objective, object eventData);
    }
}
