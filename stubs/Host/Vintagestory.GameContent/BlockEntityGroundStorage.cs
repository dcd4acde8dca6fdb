// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Items laid on the ground: four slots.</summary>
    public class BlockEntityGroundStorage : BlockEntityContainer
    {
        readonly InventoryGeneric inventory = new InventoryGeneric(4, "groundstorage-0", null);
        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "groundstorage";

        /// <summary>The slot under the selection: its selection box index, else the quarter of the block that was hit.</summary>
        public ItemSlot GetSlotAt(BlockSelection bs)
        {
            if (bs == null) return null;
            int index = bs.SelectionBoxIndex;
            if (index <= 0 && bs.HitPosition != null) index = (bs.HitPosition.X >= 0.5 ? 1 : 0) + (bs.HitPosition.Z >= 0.5 ? 2 : 0);
            return index >= 0 && index < inventory.Count ? inventory[index] : null;
        }
    }
}
