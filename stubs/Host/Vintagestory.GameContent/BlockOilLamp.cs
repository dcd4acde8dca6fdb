// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>An oil lamp block; its flame particles are the block's ParticleProperties.</summary>
    public class BlockOilLamp : Block
    {
    }
}
