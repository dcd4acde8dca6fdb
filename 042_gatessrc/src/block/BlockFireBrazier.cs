using Vintagestory.API.Common;

namespace medievalexpansion.src.block
{
    /// <summary>Fire brazier block.</summary>
    public class BlockFireBrazier : Block
    {
    }
}
