// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A smoke burst around basePos; spawning it draws nothing in the stand-in.</summary>
    public class ExplosionSmokeParticles : IParticlePropertiesProvider
    {
        public Vec3d basePos = new Vec3d();
        public void Init(ICoreAPI api) { }
    }
}
