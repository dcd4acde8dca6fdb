/*
 * Supplies short-lived particles that rise from a flat patch, with a randomly tinted cyan color.
 * Callers set BasePos, AddPos, AddVelocity and QuantityMul, and optionally LifeLengthModifier,
 * before the provider is used to spawn particles. Every property getter reads these fields again
 * on each call, so a change made between spawns affects the next spawn. Randomness comes from the
 * private rand and from the client world's random source.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

namespace dravolor.src.client.particle.block.magicstation
{
    public class ParticleNexusNeutralProcessing : ParticlesProviderBase
    {
        public bool Async
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Quantity is 30 times this value. Its default is 0, so Quantity stays 0 until a caller
        /// sets it; 0.5 gives 15.
        /// </summary>
        public float QuantityMul;

        private Random rand = new Random();

        /// <summary>
        /// Spawn origin. Pos adds a random fraction of AddPos on X and Z only, so every particle
        /// starts at exactly BasePos.Y.
        /// </summary>
        public Vec3d BasePos = new Vec3d();

        /// <summary>
        /// Extent of the spawn rectangle. A negative component spreads particles to the lower side
        /// of BasePos on that axis.
        /// </summary>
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

        /// <summary>
        /// Returned unchanged as LifeLength, so callers can set how long each particle lives; 0.7
        /// by default.
        /// </summary>
        public float LifeLengthModifier = 0.7f;

        public override Vec3d Pos
        {
            get
            {
                // Example: BasePos (10, 5, 10) and AddPos (1, 0, 1) give X and Z in [10, 11) and Y
                // exactly 5.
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
                return LifeLengthModifier;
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
        public bool TerrainCollision
        {
            get
            {
                return false;
            }
        }

        public override EvolvingNatFloat SizeEvolve
        {
            get
            {
                // A linear transform with a negative factor makes each particle shrink from Size
                // 0.75 over its life.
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

        /// <summary>
        /// Red is 0..124 from the private rand, and green and blue are 200..254, which gives the
        /// cyan tint. Opacity is 220..254. No channel can go above 254, so ToRgba only receives
        /// byte-range values.
        /// </summary>
        public override int GetRgbaColor(ICoreClientAPI capi)
        {
            int red = 0;
            int green = 0;
            int blue = 0;
            int opacity = 0;
            {
                red = 0 + rand.Next(125);
                green = 200 + capi.World.Rand.Next(55);
                blue = 200 + rand.Next(55);
                opacity = 220 + capi.World.Rand.Next(35);
            }

            return ColorUtil.ToRgba(opacity, red, green, blue);
        }
        public override Vec3f GetVelocity(Vec3d pos)
        {
            // Horizontal drift is half of AddVelocity. Upward speed is 0.5..0.6 plus
            // AddVelocity.Y. Example: AddVelocity (2, 0, -1) gives (1, 0.5..0.6, -0.5).
            return new Vec3f((AddVelocity.X * 0.5f), (0.1f * (float)rand.NextDouble()) + 0.5f + AddVelocity.Y, (AddVelocity.Z * 0.5f));
        }
    }
}
