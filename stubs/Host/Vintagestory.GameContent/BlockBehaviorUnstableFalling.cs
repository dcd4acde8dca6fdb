// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Marks a block that falls when unsupported (gravel, sand); the stand-in runs no physics.</summary>
    public class BlockBehaviorUnstableFalling : BlockBehavior
    {
        public BlockBehaviorUnstableFalling(Block block) : base(block) { }
    }
}
