/*
 * Supplies a brief burst of particles scattered through a box and thrown out with a random
 * sideways spread. One of three element flags chooses the tint. Callers set BasePos, AddPos,
 * AddVelocity, QuantityMul and one flag before the provider is used. Each getter reads those
 * fields again, so later changes affect later spawns. Position and velocity jitter use the private
 * rand, and the color channels draw on both rand and the client world's random source.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

namespace dravolor.src.client.particle.block.magicstation
{
    public class ParticleOculusPedestalBurst : ParticlesProviderBase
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
        private Random rand1 = new Random();
        private Random rand2 = new Random();
        private Random rand3 = new Random();
        private Random rand4 = new Random();

        public Vec3d BasePos = new Vec3d();

        public Vec3d AddPos = new Vec3d();

        public Vec3f AddVelocity = new Vec3f();

        /// <summary>
        /// GetRgbaColor uses only the first true flag, in the order Neutral, Light, Dark. If none
        /// is set, every channel and the opacity stay 0.
        /// </summary>
        public bool IsElementNeutral = false;
        public bool IsElementLight = false;
        public bool IsElementDark = false;

        public override Vec3d Pos
        {
            get
            {
                // All three axes are randomized, so particles fill the box that runs from BasePos
                // toward BasePos + AddPos.
                return new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X, BasePos.Y + rand.NextDouble() * AddPos.Y, BasePos.Z + rand.NextDouble() * AddPos.Z);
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
                return 0.5f;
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

            // Neutral: red 0..124, green and blue 200..254, opacity 220..254.
            if(IsElementNeutral)
            {
                red = 0 + rand.Next(125);
                green = 200 + capi.World.Rand.Next(55);
                blue = 200 + rand.Next(55);
                opacity = 220 + capi.World.Rand.Next(35);
            }
            else if(IsElementLight)
            {
                // Light: each channel is drawn separately in 130..254, which gives pale,
                // near-white tones.
                red = 130 + capi.World.Rand.Next(125);
                green = 130 + capi.World.Rand.Next(125);
                blue = 130 + capi.World.Rand.Next(125);
                opacity = 220 + capi.World.Rand.Next(35);
            }
            else if(IsElementDark)
            {
                // Dark: red and blue are 140..194 and green is 0..24, which gives a purple tint.
                red = 140 + rand.Next(55);
                green = 0 + capi.World.Rand.Next(25);
                blue = 140 + rand.Next(55);
                opacity = 220 + capi.World.Rand.Next(35);
            }
            return ColorUtil.ToRgba(opacity, red, green, blue);
        }
        public override Vec3f GetVelocity(Vec3d pos)
        {
            // Each horizontal component is a uniform spread of -0.5..0.5 around AddVelocity, and
            // upward speed is 0.5..0.6 plus AddVelocity.Y. Example: with a zero AddVelocity, X and
            // Z fall in [-0.5, 0.5) and Y in [0.5, 0.6).
            return new Vec3f((1 * (float)rand.NextDouble() -0.5f) + AddVelocity.X, (0.1f * (float)rand.NextDouble()) + 0.5f + AddVelocity.Y, (1 * (float)rand.NextDouble()-0.5f) + AddVelocity.Z);
        }
    }
}
