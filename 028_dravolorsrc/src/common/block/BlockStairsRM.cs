/*
 * Stairs made of the add-on's stone; they behave as plain blocks (their shape comes from the
 * block type).
 */
using Vintagestory.API.Common;

namespace dravolor.src.common.block
{
    public class BlockStairsRM : Block
    {
        public static string NAME { get; } = "BlockStairsRM";
    }
}
