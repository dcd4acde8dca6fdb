/*
 * The wall holder of a mana torch; a plain block whose look comes from the block type.
 */
using Vintagestory.API.Common;

namespace dravolor.src.common.block
{
    public class BlockManatorchHolderRM : Block
    {
        public static string NAME { get; } = "BlockManatorchHolderRM";
    }
}
