/*
 * Describes a brief, rising, shrinking particle effect for the game client that the engine reads
 * through ParticlesProviderBase overrides. The caller controls the spawn point (BasePos plus
 * AddPos), the density (30 times QuantityMul), the extra rise (AddVelocity.Y) and which state flag
 * is set. For each particle, GetRgbaColor takes its color range from the first true flag, and
 * GetVelocity gives a near-constant upward speed. Particles ignore gravity, are not killed by
 * liquid, and shrink and fade over 0.35 seconds.
 */
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using System;
using Vintagestory.API.Client;
using System.Collections.Concurrent;
using dravolor.src.client.particle.block.utility;

namespace dravolor.src.client.particle.block.utility
{
	public class ParticleMagicWardArea : ParticlesProviderBase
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
				return 0.35f;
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
				// Creates a new vector per read from BasePos plus AddPos; (8, 60, 8) plus (0.5,
				// 0.5, 0.5) gives (8.5, 60.5, 8.5).
				return new Vec3d(this.BasePos.X + this.AddPos.X, this.BasePos.Y + this.AddPos.Y, this.BasePos.Z + this.AddPos.Z);
			}
		}

		/// <summary>
		/// Density scale applied to a base of 30. It defaults to 0, so nothing spawns until it is
		/// set; 1.5 gives 45.
		/// </summary>
		public float QuantityMul;
        public override float Quantity
        {
            get
            {
                return 30f*QuantityMul;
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
        public override EvolvingNatFloat SizeEvolve
        {
            get
            {
                // A negative linear factor reduces each quad's size over its life, starting from
                // 0.5.
                return new EvolvingNatFloat(EnumTransformFunction.LINEAR, -1f);
            }
        }

        public override EvolvingNatFloat OpacityEvolve
        {
            get
            {
                // A quadratic fade keeps particles fairly opaque early, then drops opacity toward
                // the end of their life.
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
            // Checked in order, and the first true flag wins; with IsPortalOn set the others are
            // ignored. The result is red and blue 0 to 24 and green 230 to 254.
            if (IsPortalOn)
            {
                red = capi.World.Rand.Next(25);
                green = 230 + capi.World.Rand.Next(25);
                blue = capi.World.Rand.Next(25);
                alpha = 220 + capi.World.Rand.Next(35);
            }
            else if (IsPortalOnRequiresEssenceNeutral)
            {
                // Here and in the light branch, all three color channels are 130 to 254, the same
                // as the default.
                red = 130 + capi.World.Rand.Next(125);
                green = 130 + capi.World.Rand.Next(125);
                blue = 130 + capi.World.Rand.Next(125);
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
                // Green is narrowed to 30 to 154 against red and blue at 130 to 254, a magenta
                // tint; the following branch uses the same ranges.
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
                // The fallback when no flag is set gives a pale color with every channel 130 to
                // 254.
                red = 130 + capi.World.Rand.Next(125);
                green = 130 + capi.World.Rand.Next(125);
                blue = 130 + capi.World.Rand.Next(125);
                alpha = 220 + capi.World.Rand.Next(35);
            }
			return ColorUtil.ToRgba(alpha, red, green, blue);
		}

		public override Vec3f GetVelocity(Vec3d pos)
		{
            // X and Z are zero, so particles rise vertically. Y is 0.05 to 0.06 plus
            // AddVelocity.Y; with a boost of 0 the rise is at most 0.06.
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
        /// Private generator, read only for the upward jitter in GetVelocity.
        /// </summary>
        private Random rand = new Random();
        public Vec3d BasePos = new Vec3d();
        public Vec3d AddPos = new Vec3d();
        /// <summary>
        /// Only its Y component affects the particles.
        /// </summary>
        public Vec3f AddVelocity = new Vec3f();
    }
}
