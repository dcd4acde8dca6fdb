// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A rope or cloth; the stand-in keeps where its ends are pinned.</summary>
    public class ClothSystem
    {
        public int ClothId;
        public List<BlockPos> PinnedTo = new List<BlockPos>();
    }

    /// <summary>Keeps the world's ropes and cloths.</summary>
    public class ClothManager : ModSystem
    {
        public Dictionary<int, ClothSystem> clothSystems = new Dictionary<int, ClothSystem>();

        public ClothSystem GetClothSystemAttachedToBlock(BlockPos pos)
        {
            foreach (var cs in clothSystems.Values) if (cs.PinnedTo.Contains(pos)) return cs;
            return null;
        }
    }
}
