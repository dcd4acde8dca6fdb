// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The host's item class of that name; the stand-in adds nothing to Item.</summary>
    public class ItemIngot : Item
    {
    }
}
