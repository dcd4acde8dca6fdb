// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Items stored on the ground: a plain block here.</summary>
    public class BlockGroundStorage : Block
    {
    }
}
