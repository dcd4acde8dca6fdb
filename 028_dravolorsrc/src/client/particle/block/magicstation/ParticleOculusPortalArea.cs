/*
 * Supplies particles that rise from a single point, colored by portal state. An active portal uses
 * a dim, dark palette, and the flags that ask for a particular essence pick brighter palettes.
 * Callers set BasePos, AddPos, AddVelocity, QuantityMul and the flags before use. GetRgbaColor
 * tests the flags in a fixed order, so IsPortalOn overrides every essence flag. All color
 * randomness comes from the client world's random source; the private rand only jitters upward
 * speed.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

namespace dravolor.src.client.particle.block.magicstation
{
    public class ParticleOculusPortalArea : ParticlesProviderBase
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
        public bool IsPortalOnRequiresEssenceAnything = false;

        public override Vec3d Pos
        {
            get
            {
                // There is no random offset. Every particle starts at exactly BasePos + AddPos, so
                // AddPos works as a fixed shift, not as a spawn area.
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
                // The lifetime is fixed at 0.35. Unlike some of the other providers, this class
                // has no lifetime field for callers to change.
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
            // IsPortalOn is checked first and wins over every other flag: red 58..82, green
            // 35..44, blue 10..19, a dark, dim tone.
            if (IsPortalOn)
            {
                red = 0 + 58 + capi.World.Rand.Next(25);
                green = 0 + 35 + capi.World.Rand.Next(10);
                blue = 0 + 10 + capi.World.Rand.Next(10);
                opacity = 220 + capi.World.Rand.Next(35);
            }
            else if (IsPortalOnRequiresEssenceNeutral)
            {
                red = 0 + 130 + capi.World.Rand.Next(125);
                green = 0 + 130 + capi.World.Rand.Next(125);
                blue = 0 + 130 + capi.World.Rand.Next(125);
                opacity = 220 + capi.World.Rand.Next(35);
            }
            else if (IsPortalOnRequiresEssenceLight)
            {
                red = 0 + 130 + capi.World.Rand.Next(125);
                green = 0 + 130 + capi.World.Rand.Next(125);
                blue = 0 + 130 + capi.World.Rand.Next(125);
                opacity = 220 + capi.World.Rand.Next(35);
            }
            else if(IsPortalOnRequiresEssenceDark)
            {
                red = 0 + 130 + capi.World.Rand.Next(125);
                green = 0 + 30 + capi.World.Rand.Next(125);
                blue = 0 + 130 + capi.World.Rand.Next(125);
                opacity = 220 + capi.World.Rand.Next(35);
            }
            else if(IsPortalOnRequiresEssenceAnything)
            {
                red = 0 + 130 + capi.World.Rand.Next(125);
                green = 0 + 30 + capi.World.Rand.Next(125);
                blue = 0 + 130 + capi.World.Rand.Next(125);
                opacity = 220 + capi.World.Rand.Next(35);
            }
            else
            {
                red = 0 + 130 + capi.World.Rand.Next(125);
                green = 0 + 130 + capi.World.Rand.Next(125);
                blue = 0 + 130 + capi.World.Rand.Next(125);
                opacity = 220 + capi.World.Rand.Next(35);
            }

            return ColorUtil.ToRgba(opacity, red, green, blue);
        }
        public override Vec3f GetVelocity(Vec3d pos)
        {
            // Motion is straight up. X and Z are always 0, so AddVelocity.X and AddVelocity.Z have
            // no effect here. Vertical speed is 0.5..0.6 plus AddVelocity.Y.
            return new Vec3f(0, (0.1f * (float)rand.NextDouble()) + 0.5f + AddVelocity.Y, 0);
        }
    }
}
