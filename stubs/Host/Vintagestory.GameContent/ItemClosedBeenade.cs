// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A sealed beenade (a throwable skep fragment); thrown, it releases bees. No throwing in the stand-in.</summary>
    public class ItemClosedBeenade : Item { }

    /// <summary>An opened beenade ready to throw.</summary>
    public class ItemOpenedBeenade : Item { }
}
