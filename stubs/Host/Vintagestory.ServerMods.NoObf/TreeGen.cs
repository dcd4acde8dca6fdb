// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.ServerMods.NoObf
{
    public class TreeGenParams
    {
        public float size = 1;
        public float vinesGrowthChance;
        public float mossGrowthChance;
        public int hemisphere;
        public float otherBlockChance;
        public bool skipForestFloor;
    }

    /// <summary>Grows one tree. The stand-in grows nothing.</summary>
    public class TreeGen
    {
        public void GrowTree(IBlockAccessor ba, BlockPos pos, TreeGenParams treeGenParams, IRandom random) { }
    }

    public class BlockPatchAttributes
    {
        public int MinWaterDepth;
        public int MaxWaterDepth;
    }

    /// <summary>A patch of plants placed by world generation. The stand-in places nothing.</summary>
    public class BlockPatch
    {
        public void Generate(IBlockAccessor blockAccessor, IRandom rnd, int posX, int posY, int posZ, int firstBlockId) { }
    }
}
