// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>A player's backpack inventory: the bag slots.</summary>
    public class InventoryPlayerBackpacks : InventoryGeneric
    {
        public InventoryPlayerBackpacks(string className, string playerUID, ICoreAPI api) : base(4, className, playerUID, api) { }
    }
}
