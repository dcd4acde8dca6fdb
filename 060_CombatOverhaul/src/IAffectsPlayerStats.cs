using System.Collections.Generic;
using Vintagestory.API.Common;

namespace CombatOverhaul
{
    /// <summary>An item whose wearer gets player stats from it.</summary>
    public interface IAffectsPlayerStats
    {
        /// <summary>Set when the stats the item gives have changed, so they are applied again.</summary>
        bool StatsChanged { get; set; }
        /// <summary>The stat values (by stat code) the item in the slot gives the player.</summary>
        Dictionary<string, float> PlayerStats(ItemSlot slot, EntityPlayer player);
    }
}
