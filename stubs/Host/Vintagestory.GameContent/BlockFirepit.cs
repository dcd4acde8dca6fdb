// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The firepit block.</summary>
    public class BlockFirepit : Block
    {
    }
}
