// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>Splash particles around a base position; spawning them draws nothing in the stand-in.</summary>
    public class WaterSplashParticles : SimpleParticleProperties
    {
        public Vec3d BasePos = new Vec3d();
        public float QuantityMul = 1;
    }
}
