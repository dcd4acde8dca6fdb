// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A crop that died: its one slot keeps the crop block it was.</summary>
    public class BlockEntityDeadCrop : BlockEntityContainer
    {
        readonly InventoryGeneric inv = new InventoryGeneric(1, null, null);
        public override InventoryBase Inventory => inv;
        public override string InventoryClassName => "deadcrop";
    }
}
