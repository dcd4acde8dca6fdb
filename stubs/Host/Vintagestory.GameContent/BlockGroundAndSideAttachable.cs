// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A block placed on the ground or against a wall (torches, candles): a plain block here.</summary>
    public class BlockGroundAndSideAttachable : Block
    {
    }
}
