// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Firewood.</summary>
    public class ItemFirewood : Item
    {
    }
}
