/*
 * Emits a short-lived sheet of particles from a flat rectangle at BasePos.Y that rise straight up,
 * dark brown by default or cyan-toned when UseOtherColor is set. Gravity and liquid do not act on
 * them, so their motion over the half-second lifetime comes only from GetVelocity.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect.world
{
    public class ParticleSpellEffectWorldRustArea : ParticlesProviderBase
    {
        /// <summary>
        /// Scales Quantity. The float default of 0 spawns nothing until a caller sets it; for
        /// example, 2 gives 60 particles.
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
        /// X and Z are random within AddPos. Y is fixed at BasePos.Y, so AddPos.Y is not read here.
        /// </summary>
        public override Vec3d Pos => new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X, BasePos.Y, BasePos.Z + rand.NextDouble() * AddPos.Z);
        public override float Quantity => 30f * QuantityMul;
        public override float Size => 0.5f;
        public override EvolvingNatFloat SizeEvolve => new EvolvingNatFloat(EnumTransformFunction.LINEARDOWNSLOW, -1f);
        public override EvolvingNatFloat OpacityEvolve => new EvolvingNatFloat(EnumTransformFunction.QUADRATICREVERSE, -16f);
        public override int VertexFlags => 250;
        public Vec3f AddVelocity = new Vec3f();
        public bool UseOtherColor = false;
        /// <summary>
        /// Random.Next(1) returns 0, so the default colour is always red 58, green 35, blue 10;
        /// only alpha varies, from 128 to 152.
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

            // ToRgba takes alpha first, then red, green and blue.
            return ColorUtil.ToRgba(alpha, red, green, blue);
        }

        /// <summary>
        /// Motion is purely vertical: 0.5 to 0.6 upward plus AddVelocity.Y. The X and Z of
        /// AddVelocity are not applied.
        /// </summary>
        public override Vec3f GetVelocity(Vec3d pos)
        {
            return new Vec3f(0.0f, (float)(0.1 * rand.NextDouble() + 0.5) + AddVelocity.Y, 0.0f);
        }
    }
}
