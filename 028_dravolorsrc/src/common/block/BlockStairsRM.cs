/*
 * Stairs made of the add-on's stone; they place as the host's stairs (up or down from the face
 * and hit height, facing from the player), so a gateway ring can get its corner stairs.
 */
using Vintagestory.GameContent;

namespace dravolor.src.common.block
{
    public class BlockStairsRM : BlockStairs
    {
        public static string NAME { get; } = "BlockStairsRM";
    }
}
