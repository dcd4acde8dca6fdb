// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A mushroom (a plant).</summary>
    public class BlockMushroom : BlockPlant
    {
    }
}
