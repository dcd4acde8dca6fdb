/*
 * Supplies rising particles spread across a horizontal rectangle, all in a pale, random palette.
 * Callers set BasePos, AddPos, AddVelocity and QuantityMul before use, and the getters read these
 * fields on every call. The private rand jitters position and upward speed, and the client world's
 * random source picks the color.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

namespace dravolor.src.client.particle.block.magicstation
{
    public class ParticleRitualAltarArea : ParticlesProviderBase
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

        public override Vec3d Pos
        {
            get
            {
                // X and Z take a random fraction of AddPos, while Y stays at BasePos.Y, so the
                // spawn area is flat. Example: AddPos (2, 0, 2) covers a 2 by 2 patch.
                return new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X, BasePos.Y, BasePos.Z + rand.NextDouble() * AddPos.Z);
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
                // The lifetime is fixed at 0.35; this class has no LifeLengthModifier.
                return 0.35f;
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
                // Each channel is drawn separately in 130..254, so colors range from grey tints to
                // near white. Opacity is 220..254.
                red = 0 + 130 + capi.World.Rand.Next(125);
                green = 0 + 130 + capi.World.Rand.Next(125);
                blue = 0 + 130 + capi.World.Rand.Next(125);
                opacity = 220 + capi.World.Rand.Next(35);
            }

            return ColorUtil.ToRgba(opacity, red, green, blue);
        }
        public override Vec3f GetVelocity(Vec3d pos)
        {
            // Motion is straight up: X and Z are 0, and Y is 0.5..0.6 plus AddVelocity.Y. An
            // AddVelocity.Y below -0.6 makes every particle sink.
            return new Vec3f(0, (0.1f * (float)rand.NextDouble()) + 0.5f + AddVelocity.Y, 0);
        }
    }
}
