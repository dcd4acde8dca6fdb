/*
 * Supplies faint, slowly drifting particles scattered through a box. The caller controls count,
 * size, lifetime and direction. Callers set BasePos, AddPos, AddVelocity, QuantityMul and SizeMul,
 * and optionally LifeLengthModifier, before use. Quantity and Size are both 0 until their
 * multipliers are set. Position jitter uses the private rand, and color uses the client world's
 * random source.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

namespace dravolor.src.client.particle.block.magicstation
{
    public class ParticleRiftWeaverReady : ParticlesProviderBase
    {
        public bool Async
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Quantity equals this value directly, not 30 times it as in the other providers. For
        /// example, 3 gives 3.
        /// </summary>
        public float QuantityMul;
        /// <summary>
        /// Returned unchanged as Size, so it is the particle's starting size. Its default is 0.
        /// </summary>
        public float SizeMul;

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

        /// <summary>
        /// Returned as LifeLength; 0.7 unless a caller changes it.
        /// </summary>
        public float LifeLengthModifier = 0.7f;

        public override Vec3d Pos
        {
            get
            {
                // All three axes are randomized, so particles fill the box from BasePos toward
                // BasePos + AddPos.
                return new Vec3d(BasePos.X + rand.NextDouble() * AddPos.X, BasePos.Y + rand.NextDouble() * AddPos.Y, BasePos.Z + rand.NextDouble() * AddPos.Z);
            }
        }
        public override float Quantity
        {
            get
            {
                return 1f * QuantityMul;
            }
        }
        public override float Size
        {
            get
            {
                return SizeMul;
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

        public override EvolvingNatFloat SizeEvolve
        {
            get
            {
                // A factor of -0.25 shrinks particles more gently than the -1 used by the area
                // providers.
                return new EvolvingNatFloat(EnumTransformFunction.LINEAR, -0.25f);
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
                // The channels are narrow and dim: red 58..67, green 35..44, blue 10..19. Opacity
                // is 120..167, well below the 220..254 used by the other providers, which keeps
                // these particles faint.
                red = 0 + 58 + capi.World.Rand.Next(10);
                green = 0 + 35 + capi.World.Rand.Next(10);
                blue = 0 + 10 + capi.World.Rand.Next(10);
                opacity = 120 + capi.World.Rand.Next(48);
            }

            return ColorUtil.ToRgba(opacity, red, green, blue);
        }
        public override Vec3f GetVelocity(Vec3d pos)
        {
            // Velocity is one eighth of AddVelocity, with no random part. Example: (8, 0, -4)
            // becomes (1, 0, -0.5).
            return new Vec3f((AddVelocity.X * 0.125f), (AddVelocity.Y * 0.125f), (AddVelocity.Z * 0.125f));
        }
    }
}
