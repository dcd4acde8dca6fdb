// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A crop block; its growth stage is the last part of its code.</summary>
    public class BlockCrop : Block { }
}
