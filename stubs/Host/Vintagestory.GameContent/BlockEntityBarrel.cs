// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A barrel: slot 0 the input, slot 1 the liquid; a sealed barrel is closed.</summary>
    public class BlockEntityBarrel : BlockEntityLiquidContainer
    {
        public bool Sealed;
        public BlockEntityBarrel() { inventory = new InventoryGeneric(2, null, null); }
    }
}
