// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>The survival game's core system; parts read its earth axial tilt (radians).</summary>
    public class SurvivalCoreSystem : ModSystem
    {
        public float EarthAxialTilt = 23.44f * GameMath.DEG2RAD;
    }
}
