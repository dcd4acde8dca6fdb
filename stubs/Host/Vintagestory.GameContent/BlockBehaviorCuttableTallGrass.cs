// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Marks tall grass that a blade cuts down to a shorter variant.</summary>
    public class BlockBehaviorCuttableTallGrass : BlockBehavior
    {
        public BlockBehaviorCuttableTallGrass(Block block) : base(block) { }
    }
}
