/*
 * Defines a short-lived, rising particle effect for the game client by overriding
 * ParticlesProviderBase properties that the engine reads when it spawns a batch of quads. A caller
 * sets BasePos plus an AddPos offset, a QuantityMul scale, an upward AddVelocity boost and the
 * state flags on the instance. For each particle, GetRgbaColor picks a random color from the first
 * true flag, and GetVelocity gives a small random upward speed. Gravity is ignored, and each quad
 * shrinks and fades over a 0.35 second life.
 */
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using System;
using Vintagestory.API.Client;
using System.Collections.Concurrent;
using dravolor.src.client.particle.block.utility;

namespace dravolor.src.client.particle.block.utility
{
	public class ParticleBotanicalMatrix1Area : ParticlesProviderBase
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
				// Builds a new vector on every read by summing both offsets, so changes to BasePos
				// or AddPos take effect at the next spawn; BasePos (10, 5, 10) with AddPos (0.5,
				// 1, 0.5) gives (10.5, 6, 10.5).
				return new Vec3d(this.BasePos.X + this.AddPos.X, this.BasePos.Y + this.AddPos.Y, this.BasePos.Z + this.AddPos.Z);
			}
		}

		/// <summary>
		/// Scales a base count of 30. It starts at 0, so Quantity is 0 until a caller sets it; a
		/// value of 0.5 gives 15.
		/// </summary>
		public float QuantityMul;

		public override float Quantity
		{
			get
			{
				return 30f*this.QuantityMul;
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
				// The negative linear factor makes each quad shrink over its life instead of
				// holding its 0.5 size.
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
            int red;
            int green;
            int blue;
            int alpha;
            // Flags are tested in this order, and only the first true one decides the color; with
            // none set, the final else applies. Random.Next(n) returns 0 to n-1, so here red and
            // blue fall in 0 to 24 and green in 230 to 254, a strong green.
            if (IsPortalOn)
            {
                red = capi.World.Rand.Next(25);
                green = 230 + capi.World.Rand.Next(25);
                blue = capi.World.Rand.Next(25);
                // Alpha is 220 to 254 in every branch, so particles spawn mostly opaque.
                alpha = 220 + capi.World.Rand.Next(35);
            }
            else if (IsPortalOnRequiresEssenceNeutral)
            {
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
                // Green starts at 30 here (range 30 to 154), while red and blue stay at 130 to
                // 254, which shifts the tint toward magenta.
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
                // With no flag set, every channel is 130 to 254, a pale tone near white.
                red = 130 + capi.World.Rand.Next(125);
                green = 130 + capi.World.Rand.Next(125);
                blue = 130 + capi.World.Rand.Next(125);
                alpha = 220 + capi.World.Rand.Next(35);
            }
			return ColorUtil.ToRgba(alpha, red, green, blue);
		}

		public override Vec3f GetVelocity(Vec3d pos)
		{
            // Only Y is nonzero: 0.05, plus a jitter of 0 to 0.01, plus AddVelocity.Y. With
            // AddVelocity.Y at 0.1 the speed is 0.15 to 0.16. The pos argument is not read.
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
        /// Per-instance generator used only for the velocity jitter; every color channel comes from
        /// the world generator.
        /// </summary>
        private Random rand = new Random();
        public Vec3d BasePos = new Vec3d();
        public Vec3d AddPos = new Vec3d();
        /// <summary>
        /// Only its Y component is read, in GetVelocity.
        /// </summary>
        public Vec3f AddVelocity = new Vec3f();
	}
}
