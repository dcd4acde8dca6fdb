// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The knife tool item: attacks and harvesting go through the collectible's own handling.</summary>
    public class ItemKnife : Item
    {
    }
}
