// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A block entity holding liquid in its inventory.</summary>
    public abstract class BlockEntityLiquidContainer : BlockEntityContainer
    {
        protected InventoryGeneric inventory;
        public override InventoryBase Inventory => inventory;
        /// <summary>The placed container's turn about Y, in radians.</summary>
        public float MeshAngle;
    }
}
