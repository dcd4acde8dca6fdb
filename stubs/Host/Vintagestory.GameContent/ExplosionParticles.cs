// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// The particle set-ups of an explosion. Each property hands out a new set, which the caller places (MinPos, basePos),
    /// scales and spawns; the trail's first secondary set is its smoke.
    /// </summary>
    public static class ExplosionParticles
    {
        public static SimpleParticleProperties ExplosionFireParticles => new SimpleParticleProperties(10, 20, ColorUtil.ToRgba(150, 255, 255, 0), new Vec3d(), new Vec3d(), new Vec3f(-3, -3, -3), new Vec3f(3, 3, 3), 0.12f, 0, 0.5f, 1.5f);

        public static AdvancedParticleProperties ExplosionFireTrailCubicles => new AdvancedParticleProperties
        {
            Velocity = new[] { NatFloat.createUniform(0, 1), NatFloat.createUniform(0, 1), NatFloat.createUniform(0, 1) },
            LifeLength = NatFloat.createUniform(1, 0.5f),
            Quantity = NatFloat.createUniform(5, 5),
            Size = NatFloat.createUniform(0.35f, 0.1f),
            GravityEffect = NatFloat.createUniform(0.5f, 0),
            SecondaryParticles = new[] { new AdvancedParticleProperties { Size = NatFloat.createUniform(0.15f, 0.015f) } }
        };
    }
}
