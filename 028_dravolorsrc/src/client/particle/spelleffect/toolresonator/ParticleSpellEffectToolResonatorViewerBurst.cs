/*
 * Emits a burst of golden-yellow particles from anywhere in the box from BasePos to BasePos plus
 * AddPos. They fly upward and outward for half a second, unaffected by gravity or liquid.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.spelleffect.toolresonator
{
    public class ParticleSpellEffectToolResonatorViewerBurst : ParticlesProviderBase
    {
        /// <summary>
        /// Scales Quantity. It stays 0, and nothing spawns, until a caller sets it.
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
        /// Each read of Pos yields a fresh random point in the box, so every spawned particle gets
        /// its own start position.
        /// </summary>
        public override Vec3d Pos =>
            new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X,
                      BasePos.Y + rand.NextDouble() * AddPos.Y,
                      BasePos.Z + rand.NextDouble() * AddPos.Z);

        /// <summary>
        /// 30 particles per unit of QuantityMul; for example, 2 gives 60.
        /// </summary>
        public override float Quantity => 30f * QuantityMul;
        /// <summary>
        /// Larger than the 0.5 used by the area variant.
        /// </summary>
        public override float Size => 0.75f;
        public override EvolvingNatFloat SizeEvolve => new(EnumTransformFunction.LINEARDOWNSLOW, -1f);
        public override EvolvingNatFloat OpacityEvolve => new(EnumTransformFunction.QUADRATICREVERSE, -16f);
        public override int VertexFlags => 250;

        public Vec3f AddVelocity = new Vec3f();

        /// <summary>
        /// Uses the world's shared Rand. Red is 230 to 254, green 190 to 214, blue 0 to 24 and
        /// alpha 220 to 254, passed to ToRgba alpha first.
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
        /// Y is 0.5 to 0.6 plus AddVelocity.Y. X and Z span -0.5 to 0.5 plus AddVelocity, so with
        /// zero AddVelocity the particles fan out evenly while rising.
        /// </summary>
        public override Vec3f GetVelocity(Vec3d pos)
        {
            return new Vec3f(
                (float)(1f * rand.NextDouble() - 0.5) + AddVelocity.X,
                (float)(0.1 * rand.NextDouble() + 0.5) + AddVelocity.Y,
                (float)(1f * rand.NextDouble() - 0.5) + AddVelocity.Z
            );
        }
    }
}
