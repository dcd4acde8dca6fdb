// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A hoe: a plain item here (the host's tilling is not rebuilt).</summary>
    public class ItemHoe : Item
    {
    }
}
