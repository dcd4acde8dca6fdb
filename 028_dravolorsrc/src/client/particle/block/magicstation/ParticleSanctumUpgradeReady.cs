/*
 * Supplies rising particles across a horizontal rectangle, with fully random colors. Callers set
 * BasePos, AddPos, AddVelocity and QuantityMul before use, and each getter reads them on every
 * call. The private rand drives position, red, blue and the upward jitter. Green and opacity use
 * the client world's random source.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

namespace dravolor.src.client.particle.block.magicstation
{
    public class ParticleSanctumUpgradeReady : ParticlesProviderBase
    {
        public bool Async
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Quantity is 30 times this value. At its default of 0, Quantity is 0.
        /// </summary>
        public float QuantityMul;

        private Random rand = new Random();

        public Vec3d BasePos = new Vec3d();

        public Vec3d AddPos = new Vec3d();

        public Vec3f AddVelocity = new Vec3f();

        public override Vec3d Pos
        {
            get
            {
                // Y is fixed at BasePos.Y and AddPos.Y is never read, so particles spawn on a flat
                // rectangle.
                return new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X, BasePos.Y , BasePos.Z + rand.NextDouble() * AddPos.Z);
            }
        }
        public override float Quantity
        {
            get
            {
                return 30f * QuantityMul;
            }
        }
        public override float Size
        {
            get
            {
                return 0.75f;
            }
        }
        public override EnumParticleModel ParticleModel
        {
            get
            {
                return EnumParticleModel.Quad;
            }
        }
        public override float GravityEffect
        {
            get
            {
                return 0f;
            }
        }
        public override float LifeLength
        {
            get
            {
                // The lifetime is 0.4, between the 0.35 of the area effects and the 0.5 of the
                // pedestal burst.
                return 0.4f;
            }
        }
        public override bool DieInLiquid
        {
            get
            {
                return false;
            }
        }
        public override bool SwimOnLiquid
        {
            get
            {
                return true;
            }
        }

        public override EvolvingNatFloat SizeEvolve
        {
            get
            {
                return new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1f);
            }
        }

        public override EvolvingNatFloat OpacityEvolve
        {
            get
            {
                return new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16f);
            }
        }

        public override int VertexFlags
        {
            get
            {
                return 250;
            }
        }

        public override int GetRgbaColor(ICoreClientAPI capi)
        {
            int red = 0;
            int green = 0;
            int blue = 0;
            int opacity = 0;
            {
                // Next(255) yields 0..254, so each color channel covers almost its full range and
                // any hue can appear. Opacity stays within 220..254.
                red = 0 + rand.Next(255);
                green = 0 + capi.World.Rand.Next(255);
                blue = 0 + rand.Next(255);
                opacity = 220 + capi.World.Rand.Next(35);
            }

            return ColorUtil.ToRgba(opacity, red, green, blue);
        }
        public override Vec3f GetVelocity(Vec3d pos)
        {
            // This matches the nexus motion: half of AddVelocity on X and Z, and 0.5..0.6 plus
            // AddVelocity.Y upward. Example: AddVelocity (0, 1, 0) gives Y in 1.5..1.6.
            return new Vec3f((AddVelocity.X * 0.5f), (0.1f * (float)rand.NextDouble()) + 0.5f + AddVelocity.Y, (AddVelocity.Z * 0.5f));
        }
    }
}
