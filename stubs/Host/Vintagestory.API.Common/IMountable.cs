// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Common
{
    /// <summary>Something with seats that entities mount.</summary>
    public interface IMountable
    {
        IMountableSeat[] Seats { get; }
        Entity Controller { get; }
        bool AnyMounted();
        /// <summary>Where the mountable is: its entity's position.</summary>
        EntityPos Position => (this as EntityBehavior)?.entity.SidedPos ?? (this as Entity)?.SidedPos;
    }
}
