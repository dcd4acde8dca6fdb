// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.ServerMods.NoObf;

namespace Vintagestory.GameContent
{
    /// <summary>Bamboo; world generation grows it like a tree. The stand-in grows nothing.</summary>
    public class BlockBamboo : Block
    {
        public void GrowTree(IBlockAccessor blockAccessor, BlockPos pos, TreeGenParams treegenParams, IRandom random) { }
    }

    /// <summary>Fern tree; world generation grows it like a tree. The stand-in grows nothing.</summary>
    public class BlockFernTree : Block
    {
        public void GrowTree(IBlockAccessor blockAccessor, BlockPos pos, TreeGenParams treeGenParams, IRandom rand) { }
    }
}
