// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>An axe. FindTree gathers the tree at a position: the blocks joined to it (sides, edges and corners) that share its "treeFellingGroupCode" attribute, and its leaves, whose code is the group's behind one leading character.</summary>
    public class ItemAxe : Item
    {
        public Stack<BlockPos> FindTree(IWorldAccessor world, BlockPos startPos, out int resistance, out int woodTier)
        {
            resistance = 0;
            woodTier = 0;
            var found = new Stack<BlockPos>();
            var group = world.BlockAccessor.GetBlock(startPos)?.Attributes?["treeFellingGroupCode"].AsString();
            if (group == null) return found;

            var queue = new Queue<BlockPos>();
            var seen = new HashSet<BlockPos> { startPos.Copy() };
            queue.Enqueue(startPos.Copy());
            while (queue.Count > 0 && found.Count < 2500)
            {
                var pos = queue.Dequeue();
                found.Push(pos);
                resistance++;
                for (int dx = -1; dx <= 1; dx++)
                    for (int dy = -1; dy <= 1; dy++)
                        for (int dz = -1; dz <= 1; dz++)
                        {
                            var npos = pos.AddCopy(dx, dy, dz);
                            if (seen.Contains(npos)) continue;
                            var nblock = world.BlockAccessor.GetBlock(npos);
                            var ngroup = nblock?.Attributes?["treeFellingGroupCode"].AsString();
                            // The tree's leaves carry its group code behind one leading character.
                            bool leaf = nblock?.BlockMaterial == EnumBlockMaterial.Leaves && ngroup != null && ngroup.Length == group.Length + 1 && ngroup.EndsWith(group);
                            if (ngroup != group && !leaf) continue;
                            seen.Add(npos);
                            queue.Enqueue(npos);
                        }
            }
            return found;
        }
    }
}
