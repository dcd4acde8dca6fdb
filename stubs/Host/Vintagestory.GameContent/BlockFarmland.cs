// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A farmland block; its block entity keeps nutrients and moisture.</summary>
    public class BlockFarmland : Block { }
}
