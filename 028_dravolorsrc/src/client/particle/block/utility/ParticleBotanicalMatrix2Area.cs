/*
 * Describes a slow, fine particle effect for the game client: tiny quads that keep their size,
 * live one second and drift upward. The engine reads these ParticlesProviderBase overrides, and
 * the caller places the spawn point with BasePos plus AddPos and sets the count directly through
 * QuantityMul. GetRgbaColor picks a color range from the first true state flag, and GetVelocity
 * adds a small random rise on top of AddVelocity.Y. Unlike the other area effects, the default
 * branch is cyan rather than near white.
 */
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using System;
using Vintagestory.API.Client;
using System.Collections.Concurrent;
using dravolor.src.client.particle.block.utility;

namespace dravolor.src.client.particle.block.utility
{
	public class ParticleBotanicalMatrix2Area : ParticlesProviderBase
	{
		public bool Async
		{
			get
			{
				return true;
			}
		}

		public override bool DieInLiquid
		{
			get
			{
				return false;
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
				return 1f;
			}
		}

        public override bool SwimOnLiquid
        {
            get
            {
                return true;
            }
        }

        public override Vec3d Pos
		{
			get
			{
				// Each read returns a new vector equal to BasePos plus AddPos; a base of (0, 64,
				// 0) with an offset of (0.5, 0.5, 0.5) yields (0.5, 64.5, 0.5).
				return new Vec3d(this.BasePos.X + this.AddPos.X, this.BasePos.Y + this.AddPos.Y, this.BasePos.Z + this.AddPos.Z);
			}
		}

		/// <summary>
		/// Used as the particle count with no base multiplier, so 4 means 4. It defaults to 0,
		/// which yields no particles.
		/// </summary>
		public float QuantityMul;

        public override float Quantity
        {
            get
            {
                // Unlike the 30-times scaling in the wider area effects, the value passes through
                // unchanged.
                return this.QuantityMul;
            }
        }
        public override float Size
        {
            get           {
                return 0.1f;
            }
        }

        public override EnumParticleModel ParticleModel
        {
            get
            {
                return EnumParticleModel.Quad;
            }
        }
        public override EvolvingNatFloat SizeEvolve
        {
            get
            {
                // A factor of 0 keeps every quad at its 0.1 size for its whole life.
                return new EvolvingNatFloat(EnumTransformFunction.LINEAR, 0f);
            }
        }

        public override EvolvingNatFloat OpacityEvolve
        {
            get
            {
                // Opacity drops along a quadratic curve, so particles stay visible longer before
                // fading out.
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
            int red;
            int green;
            int blue;
            int alpha;
            // Only the first true flag in this chain is used. The portal-on branch gives red and
            // blue 0 to 24 and green 230 to 254.
            if (IsPortalOn)
            {
                red = capi.World.Rand.Next(25);
                green = 230 + capi.World.Rand.Next(25);
                blue = capi.World.Rand.Next(25);
                alpha = 220 + capi.World.Rand.Next(35);
            }
            else if (IsPortalOnRequiresEssenceNeutral)
            {
                // Red and blue draw from the instance generator and green and alpha from the world
                // generator. This gives red 0 to 124 and green and blue 200 to 254, a cyan tint.
                red = this.rand.Next(125);
                green = 200 + capi.World.Rand.Next(55);
                blue = 200 + this.rand.Next(55);
                alpha = 220 + capi.World.Rand.Next(35);
            }
            else if (IsPortalOnRequiresEssenceLight)
            {
                red = 130 + capi.World.Rand.Next(125);
                green = 130 + capi.World.Rand.Next(125);
                blue = 130 + capi.World.Rand.Next(125);
                alpha = 220 + capi.World.Rand.Next(35);
            }
            else if (IsPortalOnRequiresEssenceDark)
            {
                red = 130 + capi.World.Rand.Next(125);
                // Green is lowered to 30 to 154 against red and blue at 130 to 254, a magenta
                // tint.
                green = 30 + capi.World.Rand.Next(125);
                blue = 130 + capi.World.Rand.Next(125);
                alpha = 220 + capi.World.Rand.Next(35);
            }
            else if (IsPortalOnRequiresEssenceAnything)
            {
                red = 130 + capi.World.Rand.Next(125);
                green = 30 + capi.World.Rand.Next(125);
                blue = 130 + capi.World.Rand.Next(125);
                alpha = 220 + capi.World.Rand.Next(35);
            }
            else
            {
                // The default has red 0 to 124 and green and blue 205 to 254, so a plain instance
                // renders cyan.
                red = capi.World.Rand.Next(125);
                green = 205 + capi.World.Rand.Next(50);
                blue = 205 + capi.World.Rand.Next(50);
                alpha = 220 + capi.World.Rand.Next(35);
            }
			return ColorUtil.ToRgba(alpha, red, green, blue);
		}

		public override Vec3f GetVelocity(Vec3d pos)
		{
            // The upward speed is 0.05 to 0.06 plus AddVelocity.Y, with no horizontal motion; the
            // pos argument is ignored.
            return new Vec3f(
                0f, 
                0.01f * (float)this.rand.NextDouble() + 0.05f + this.AddVelocity.Y, 
                0f
                );
		}

        public bool IsPortalOn = false;
        public bool IsPortalOnRequiresEssenceNeutral = false;
        public bool IsPortalOnRequiresEssenceLight = false;
        public bool IsPortalOnRequiresEssenceDark = false;
        public bool IsPortalOnRequiresEssenceAnything = false;

        /// <summary>
        /// Per-instance generator used for the velocity jitter and the neutral branch's red and
        /// blue channels.
        /// </summary>
        private Random rand = new Random();
        public Vec3d BasePos = new Vec3d();
        public Vec3d AddPos = new Vec3d();
        /// <summary>
        /// Only Y is used, as an added rise speed.
        /// </summary>
        public Vec3f AddVelocity = new Vec3f();
    }
}
