// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.ServerMods
{
    /// <summary>The climate noise the climate map layer samples.</summary>
    public class NoiseClimate : NoiseBase
    {
        public NoiseClimate(long seed) : base(seed) { }
    }
}
