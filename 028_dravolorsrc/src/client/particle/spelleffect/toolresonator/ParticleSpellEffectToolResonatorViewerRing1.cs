/*
 * Places small, motionless golden particles at random points on a flat rectangle at BasePos.Y.
 * With zero velocity and no gravity, each stays where it appears and shrinks over its half-second
 * life.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect.toolresonator
{
    public class ParticleSpellEffectToolResonatorViewerRing1 : ParticlesProviderBase
    {
        /// <summary>
        /// Unlike the area and burst providers, this is the particle count itself, because the base
        /// quantity is 1; it spawns nothing until set.
        /// </summary>
        public float QuantityMul;

        private Random rand = new Random();
        private Random rand1 = new Random();
        private Random rand2 = new Random();
        private Random rand3 = new Random();
        private Random rand4 = new Random();

        public bool Async => true;
        public override bool DieInLiquid => false;
        public override float GravityEffect => 0.0f;
        public override float LifeLength => 0.5f;
        public override bool SwimOnLiquid => true;

        public Vec3d BasePos = new Vec3d();
        public Vec3d AddPos = new Vec3d();

        /// <summary>
        /// The provider itself spreads particles evenly over the rectangle spanned by AddPos X and
        /// Z; AddPos.Y is not read.
        /// </summary>
        public override Vec3d Pos =>
            new Vec3d(
                BasePos.X + rand.NextDouble() * AddPos.X,
                BasePos.Y,
                BasePos.Z + rand.NextDouble() * AddPos.Z
            );

        /// <summary>
        /// One particle per unit of QuantityMul; for example, 8 gives 8.
        /// </summary>
        public override float Quantity => 1f * QuantityMul;
        public override float Size => 0.25f;
        /// <summary>
        /// Smaller start size and a gentler shrink setting (-0.2) than the -1 used by the area and
        /// burst providers.
        /// </summary>
        public override EvolvingNatFloat SizeEvolve => new(EnumTransformFunction.LINEARDOWNSLOW, -0.2f);
        public override EvolvingNatFloat OpacityEvolve => new(EnumTransformFunction.QUADRATICREVERSE, -16f);
        public override int VertexFlags => 250;

        public Vec3f AddVelocity = new Vec3f();

        /// <summary>
        /// Draws from the world's shared Rand: red 230 to 254, green 190 to 214, blue 0 to 24,
        /// alpha 220 to 254.
        /// </summary>
        public override int GetRgbaColor(ICoreClientAPI capi)
        {
            int r = 230 + capi.World.Rand.Next(25);
            int g = 190 + capi.World.Rand.Next(25);
            int b = 0 + capi.World.Rand.Next(25);
            int a = 220 + capi.World.Rand.Next(35);

            return ColorUtil.ToRgba(a, r, g, b);
        }

        /// <summary>
        /// Always zero, so AddVelocity never affects these particles.
        /// </summary>
        public override Vec3f GetVelocity(Vec3d pos)
        {
            return new Vec3f(
                0f,
                0f,
                0f
            );
        }
    }
}
