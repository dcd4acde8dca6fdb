// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The properties of one fruit tree type: what its ripe foliage drops.</summary>
    public class BlockFruitTreeProperties
    {
        public BlockDropItemStack[] FruitStacks = new BlockDropItemStack[0];
    }
}
