// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>The creative inventory: every collectible to pick from.</summary>
    public class InventoryPlayerCreative : InventoryGeneric
    {
        public InventoryPlayerCreative(string className, string playerUID, ICoreAPI api) : base(0, className, playerUID, api) { }
    }
}
