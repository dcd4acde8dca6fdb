// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Flint: a plain item here (the host's knapping is not rebuilt).</summary>
    public class ItemFlint : Item
    {
    }
}
