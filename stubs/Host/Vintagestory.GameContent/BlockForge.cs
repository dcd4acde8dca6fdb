// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A smith's forge block.</summary>
    public class BlockForge : Block { }
}
