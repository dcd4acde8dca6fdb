// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The smithing hammer.</summary>
    public class ItemHammer : Item
    {
    }
}
