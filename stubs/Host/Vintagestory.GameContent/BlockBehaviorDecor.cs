// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Marks a block as a decor that sits on the face of another block.</summary>
    public class BlockBehaviorDecor : BlockBehavior
    {
        public BlockBehaviorDecor(Block block) : base(block) { }
    }
}
