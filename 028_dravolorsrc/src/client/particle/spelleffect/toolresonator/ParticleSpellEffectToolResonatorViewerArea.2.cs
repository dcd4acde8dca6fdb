/*
 * Spawns a flat layer of warm particles, with high red, lower green and almost no blue, on an X/Z
 * rectangle at BasePos.Y. They rise straight up. A caller sets BasePos, AddPos, AddVelocity and
 * QuantityMul. Pos gives a new point on each read, and each colour is rolled per call from the
 * world's random source.
 */
using dravolor.src.client.particle.spelleffect;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect.toolresonator
{
    public class ParticleSpellEffectToolResonatorViewerArea : ParticlesProviderBase
    {
        private Random rand = new Random();
        private Random rand1 = new Random();
        private Random rand2 = new Random();
        private Random rand3 = new Random();
        private Random rand4 = new Random();

        public Vec3d BasePos = new Vec3d();
        public Vec3d AddPos = new Vec3d();
        public Vec3f AddVelocity = new Vec3f();
        public float QuantityMul;

        public bool Async => true;

        public override bool DieInLiquid => false;
        public override float GravityEffect => 0f;
        public override float LifeLength => 0.5f;
        public override bool SwimOnLiquid => true;
        /// <summary>
        /// AddPos.Y is not used, so every spawn sits exactly at height BasePos.Y.
        /// </summary>
        public override Vec3d Pos => new Vec3d(
    BasePos.X + rand.NextDouble() * AddPos.X,
    BasePos.Y,
    BasePos.Z + rand.NextDouble() * AddPos.Z
);

        /// <summary>
        /// Thirty particles per unit of QuantityMul, which starts at 0. For example, 0.5 gives 15.
        /// </summary>
        public override float Quantity => 30 * QuantityMul;
        public override float Size => 0.5f;

public override EvolvingNatFloat SizeEvolve
    => new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1);

public override EvolvingNatFloat OpacityEvolve
    => new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16);

        public override int VertexFlags => 0xFA;

        public override int GetRgbaColor(ICoreClientAPI capi)
        {
            int red = 0, green = 0, blue = 0, alpha = 0;
            // The ranges are red 230–254, green 190–214, blue 0–24 and alpha 220–254.
            red   = (230 + capi.World.Rand.Next(25));
            green = (190 + capi.World.Rand.Next(25));
            blue  = (0   + capi.World.Rand.Next(25));
            alpha = (220 + capi.World.Rand.Next(35));

            return ColorUtil.ToRgba(alpha, red, green, blue);
        }

/// <summary>
/// Upward speed is 0.5 to 0.6 plus AddVelocity.Y. AddVelocity X and Z are ignored.
/// </summary>
public override Vec3f GetVelocity(Vec3d pos)
    => new Vec3f(
        0f,
        0.100f * (float)rand.NextDouble() + 0.5f + AddVelocity.Y,
        0f
    );
    }
}
