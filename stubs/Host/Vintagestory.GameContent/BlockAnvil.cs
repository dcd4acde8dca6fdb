// Stand-in for the host game's API.
using Vintagestory.API.Common;
namespace Vintagestory.GameContent
{
    /// <summary>A smithing anvil.</summary>
    public class BlockAnvil : Block
    {
    }
}
