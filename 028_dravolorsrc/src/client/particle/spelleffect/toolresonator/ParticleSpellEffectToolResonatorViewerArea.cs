/*
 * Emits a flat sheet of golden-yellow particles from a rectangle at BasePos.Y. They rise straight
 * up for half a second, unaffected by gravity or liquid.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect.toolresonator
{
    public class ParticleSpellEffectToolResonatorViewerArea : ParticlesProviderBase
    {
        /// <summary>
        /// Scales Quantity. It stays 0, and nothing spawns, until it is set.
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
        /// Only X and Z are randomised within AddPos; every particle starts at BasePos.Y.
        /// </summary>
        public override Vec3d Pos => new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X, BasePos.Y, BasePos.Z + rand.NextDouble() * AddPos.Z);
        /// <summary>
        /// 30 particles per unit of QuantityMul; for example, 0.5 gives 15.
        /// </summary>
        public override float Quantity => 30f * QuantityMul;
        public override float Size => 0.5f;
        public override EvolvingNatFloat SizeEvolve => new EvolvingNatFloat(EnumTransformFunction.LINEARDOWNSLOW, -1f);
        public override EvolvingNatFloat OpacityEvolve => new EvolvingNatFloat(EnumTransformFunction.QUADRATICREVERSE, -16f);
        public override int VertexFlags => 250;
        public Vec3f AddVelocity = new Vec3f();

        /// <summary>
        /// Colour comes from the world's shared Rand rather than the private Random fields. Red is
        /// 230 to 254, green 190 to 214, blue 0 to 24 and alpha 220 to 254, packed alpha first.
        /// </summary>
        public override int GetRgbaColor(ICoreClientAPI capi)
        {
            int red = 0;
            int green = 0;
            int blue = 0;
            int alpha = 0;
            red = (230 + capi.World.Rand.Next(25));
            green = (190 + capi.World.Rand.Next(25));
            blue = (0 + capi.World.Rand.Next(25));
            alpha = (220 + capi.World.Rand.Next(35));
            return ColorUtil.ToRgba(alpha, red, green, blue);
        }

        /// <summary>
        /// Only Y moves: 0.5 to 0.6 plus AddVelocity.Y. The X and Z of AddVelocity are ignored.
        /// </summary>
        public override Vec3f GetVelocity(Vec3d pos)
        {
            return new Vec3f(0.0f, (float)(0.1 * rand.NextDouble() + 0.5) + AddVelocity.Y, 0.0f);
        }
    }
}
