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
    }
}
