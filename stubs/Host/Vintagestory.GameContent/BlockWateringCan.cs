// Stand-in for the host game's API.
using Vintagestory.API.Common;
namespace Vintagestory.GameContent
{
    /// <summary>A watering can: holds water and waters farmland.</summary>
    public class BlockWateringCan : Block
    {
    }
}
