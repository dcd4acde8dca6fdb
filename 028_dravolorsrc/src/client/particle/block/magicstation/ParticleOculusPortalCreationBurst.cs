/*
 * Supplies a very short burst of particles fired from one point with one velocity, set by the
 * caller. The color depends on portal state. Callers set BasePos, AddPos, AddVelocity, QuantityMul
 * and a flag before use. Position and velocity have no random term, so particles from one spawn
 * differ only in color unless the caller changes AddPos or AddVelocity. GetRgbaColor checks
 * IsPortalOn first, then the Neutral, Light and Dark essence flags.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

namespace dravolor.src.client.particle.block.magicstation
{
    public class ParticleOculusPortalCreationBurst : ParticlesProviderBase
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

        public bool IsPortalOn = false;
        public bool IsPortalOnRequiresEssenceNeutral = false;
        public bool IsPortalOnRequiresEssenceLight = false;
        public bool IsPortalOnRequiresEssenceDark = false;

        public override Vec3d Pos
        {
            get
            {
                // The exact spawn point is BasePos + AddPos, with no jitter.
                return new Vec3d(BasePos.X + AddPos.X, BasePos.Y + AddPos.Y, BasePos.Z + AddPos.Z);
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
                return 0.5f;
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
                // 0.15 is the shortest lifetime among these providers, so each particle appears
                // only as a brief flash.
                return 0.15f;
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

            // Portal on: red is 58..82. Next(1) always returns 0, so green is exactly 35 and blue
            // exactly 10.
            if (IsPortalOn)
            {
                red = 0 + 58 + capi.World.Rand.Next(25);
                green = 0 + 35 + capi.World.Rand.Next(1);
                blue = 0 + 10 + capi.World.Rand.Next(1);
                opacity = 220 + capi.World.Rand.Next(35);
            }
            else if(IsPortalOnRequiresEssenceNeutral)
            {
                red = 0 + 160 + capi.World.Rand.Next(25);
                green = 0 + 195 + capi.World.Rand.Next(25);
                blue = 0 + 230 + capi.World.Rand.Next(25);
                opacity = 220 + capi.World.Rand.Next(35);
            }
            else if (IsPortalOnRequiresEssenceLight)
            {
                red = 0 + 230 + capi.World.Rand.Next(25);
                green = 0 + 230 + capi.World.Rand.Next(25);
                blue = 0 + 230 + capi.World.Rand.Next(25);
                opacity = 220 + capi.World.Rand.Next(35);
            }
            else if(IsPortalOnRequiresEssenceDark)
            {
                red = 0 + 230 + capi.World.Rand.Next(25);
                green = 0 + 0 + capi.World.Rand.Next(25);
                blue = 0 + 230 + capi.World.Rand.Next(25);
                opacity = 220 + capi.World.Rand.Next(35);
            }

            return ColorUtil.ToRgba(opacity, red, green, blue);
        }
        public override Vec3f GetVelocity(Vec3d pos)
        {
            // Velocity is AddVelocity times 5, with no random part. Example: AddVelocity (0, 0.2,
            // 0.1) gives (0, 1, 0.5). A zero AddVelocity leaves the particles still.
            return new Vec3f(5f * AddVelocity.X, 5f * AddVelocity.Y, 5f*AddVelocity.Z);
        }
    }
}
