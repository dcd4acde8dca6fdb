// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A pile of firewood; its one slot holds the stacked logs.</summary>
    public class BlockEntityFirewoodPile : BlockEntity
    {
        public InventoryGeneric inventory = new InventoryGeneric(1, null, null);
    }
}
