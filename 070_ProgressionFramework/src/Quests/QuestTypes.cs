using ProgressionFramework.Quests;
using ProgressionFramework.Training;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace ProgressionFramework.Quests
{
    /// <summary>
    /// Per-player vs server-shared quest scope.
    /// </summary>
    public enum QuestScope { Player = 0, Server = 1 }

    /// <summary>
    /// Quest lifecycle state for a given (player, quest) pair.
    /// </summary>
    public enum QuestStatus
    {
        /// <summary>Not yet eligible.</summary>
        Unavailable = 0,
        /// <summary>Eligible and can be accepted.</summary>
        Available = 1,
        /// <summary>Player accepted the quest and is working on objectives.</summary>
        Active = 2,
        /// <summary>Completed.</summary>
        Completed = 3,
        /// <summary>Turned off.</summary>
        Disabled = 4
    }
}
