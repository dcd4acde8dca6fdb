// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>An ore nugget; it smelts into its metal.</summary>
    public class ItemNugget : Item
    {
    }
}
