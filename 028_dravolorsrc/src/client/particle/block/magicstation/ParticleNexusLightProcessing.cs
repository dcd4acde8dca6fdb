/*
 * Spawns short-lived, gravity-free quad particles in pale, random light tints inside a box that
 * starts at BasePos and reaches to BasePos + AddPos. They drift at half of AddVelocity. A caller
 * sets BasePos, AddPos, AddVelocity and QuantityMul first. Each Pos read picks a new point, and
 * each colour call draws every channel on its own from the world's random source.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.particle.block.magicstation
{
    public class ParticleNexusLightProcessing : ParticlesProviderBase
    {
        private Random rand = new Random();

        public Vec3d BasePos = new Vec3d();
        public Vec3d AddPos = new Vec3d();
        public Vec3f AddVelocity = new Vec3f();
        /// <summary>
        /// This field starts at 0, so Quantity is 0 until a caller sets it. For example, 4 gives 4.
        /// </summary>
        public float QuantityMul;

        public bool Async => true;
        public bool IsElementFire = false;
        public bool IsElementWater = false;
        public bool IsElementWind = false;
        public bool IsElementEarth = false;
        public bool IsElementLightning = false;
        public bool IsElementIce = false;
        public bool IsElementNature = false;
        public bool IsElementArcane = false;
        public bool IsElementLight = false;
        public bool IsElementDark = false;
        public bool IsElementInnate = false;

        public override bool DieInLiquid => false;
        public float LifeLengthModifier = 0.7f;

        public override float GravityEffect => 0f;
        public override float LifeLength => LifeLengthModifier;
        public override bool SwimOnLiquid => true;
        /// <summary>
        /// The spread on each axis is random in [0, 1) times AddPos. For example, AddPos (2, 0, 2)
        /// covers a 2 by 2 square at height BasePos.Y.
        /// </summary>
        public override Vec3d Pos => new Vec3d(
            BasePos.X + rand.NextDouble() * AddPos.X,
            BasePos.Y + rand.NextDouble() * AddPos.Y,
            BasePos.Z + rand.NextDouble() * AddPos.Z
        );

        public override float Quantity => 1 * QuantityMul;
        public override float Size => 0.75f;
        public override EnumParticleModel ParticleModel => EnumParticleModel.Quad;
        public override EvolvingNatFloat SizeEvolve => new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1);
        public override EvolvingNatFloat OpacityEvolve => new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16);
        public override int VertexFlags => 0xFA;

        public override int GetRgbaColor(ICoreClientAPI capi)
        {
            int red = 0, green = 0, blue = 0, alpha = 0;

            // Each of red, green and blue is rolled on its own, from 130 to 254. This keeps every
            // particle light but lets it take a slight random tint. Alpha ranges from 220 to 254.
            red = (130 + capi.World.Rand.Next(125));
            green = (130 + capi.World.Rand.Next(125));
            blue = (130 + capi.World.Rand.Next(125));
            alpha = (220 + capi.World.Rand.Next(35));

            return ColorUtil.ToRgba(alpha, red, green, blue);
        }

        /// <summary>
        /// The velocity is half of AddVelocity on every axis. For example, (1, 0, -1) gives (0.5,
        /// 0, -0.5).
        /// </summary>
        public override Vec3f GetVelocity(Vec3d pos)
            => new Vec3f(
                AddVelocity.X * 0.5f,
                AddVelocity.Y * 0.5f,
                AddVelocity.Z * 0.5f
            );
    }
}
