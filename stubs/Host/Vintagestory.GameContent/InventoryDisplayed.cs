// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The inventory of a block entity that shows its items on the block.</summary>
    public class InventoryDisplayed : InventoryGeneric
    {
        public BlockEntity Container;

        public InventoryDisplayed(BlockEntity be, int size, string invId, ICoreAPI api, NewSlotDelegate onNewSlot = null) : base(size, invId, api, onNewSlot)
        {
            Container = be;
        }
    }
}
