// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.GameContent
{
    /// <summary>A fruit tree's branch block; it holds each tree type's properties (their fruit drops).</summary>
    public class BlockFruitTreeBranch : BlockFruitTreePart
    {
        public Dictionary<string, BlockFruitTreeProperties> TypeProps = new Dictionary<string, BlockFruitTreeProperties>();
    }
}
