// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A loose stone that can be thrown or knapped.</summary>
    public class ItemStone : Item
    {
    }
}
