/*
 * Emits a short-lived burst of particles from anywhere in the box from BasePos to BasePos plus
 * AddPos. The particles fly upward and outward, dark brown by default or cyan-toned when
 * UseOtherColor is set. Gravity and liquid do not act on them during their half-second life.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect.world
{
    public class ParticleSpellEffectWorldRustBurst : ParticlesProviderBase
    {
        /// <summary>
        /// Scales Quantity. It stays 0, and nothing spawns, until a caller sets it; for example,
        /// 1.5 gives 45 particles.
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
        public override Vec3d Pos => new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X, BasePos.Y + rand.NextDouble() * AddPos.Y, BasePos.Z + rand.NextDouble() * AddPos.Z);
        public override float Quantity => 30f * QuantityMul;
        /// <summary>
        /// Larger than the 0.5 used by the matching area provider.
        /// </summary>
        public override float Size => 0.75f;
        public override EvolvingNatFloat SizeEvolve => new EvolvingNatFloat(EnumTransformFunction.LINEARDOWNSLOW, -1f);
        public override EvolvingNatFloat OpacityEvolve => new EvolvingNatFloat(EnumTransformFunction.QUADRATICREVERSE, -16f);
        public override int VertexFlags => 250;
        public Vec3f AddVelocity = new Vec3f();
        public bool UseOtherColor = false;
        /// <summary>
        /// Random.Next(1) returns 0, so the default colour is fixed at red 58, green 35, blue 10;
        /// only alpha varies, from 128 to 152. Each channel draws from its own Random instance.
        /// </summary>
        public override int GetRgbaColor(ICoreClientAPI capi)
        {
            int red = 0;
            int green = 0;
            int blue = 0;
            int alpha = 0;
            red = (58 + rand1.Next(1));
            green = (35 + rand2.Next(1));
            blue = (10 + rand3.Next(1));
            alpha = (128 + rand4.Next(25));

            // The alternate tone sets red to 0 and green and blue each to 210 to 239, with the
            // same alpha range.
            if (UseOtherColor)
            {
                red = rand1.Next(1);
                green = (210 + rand2.Next(30));
                blue = (210 + rand3.Next(30));
                alpha = (128 + rand4.Next(25));
            }

            // Arguments go in the order alpha, red, green, blue.
            return ColorUtil.ToRgba(alpha, red, green, blue);
        }
        /// <summary>
        /// Y is 0.5 to 0.6 plus AddVelocity.Y. X and Z span -0.5 to 0.5 plus AddVelocity; for
        /// example, NextDouble 0.9 with AddVelocity.X 0 gives 0.4.
        /// </summary>
        public override Vec3f GetVelocity(Vec3d pos)
        {
            return new Vec3f(
                (float)(1f * rand.NextDouble() - 0.5) + AddVelocity.X,
                (float)(0.1 * rand.NextDouble() + 0.5) + AddVelocity.Y,
                (float)(1f * rand.NextDouble() - 0.5) + AddVelocity.Z);
        }
    }
}
