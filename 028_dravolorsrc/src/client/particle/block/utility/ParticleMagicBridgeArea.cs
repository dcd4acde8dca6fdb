/*
 * Describes a short, rising particle effect for the game client whose quads keep a fixed size
 * instead of shrinking. Through ParticlesProviderBase overrides, the engine gets a spawn point
 * from BasePos plus AddPos, a count of 30 times QuantityMul, a 0.35 second life and no gravity.
 * GetRgbaColor chooses a random color from the first set state flag, and GetVelocity lifts
 * particles straight up at a small jittered speed plus AddVelocity.Y. The caller adjusts position,
 * density and rise through the public fields.
 */
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using System;
using Vintagestory.API.Client;
using System.Collections.Concurrent;
using dravolor.src.client.particle.block.utility;

namespace dravolor.src.client.particle.block.utility
{
	public class ParticleMagicBridgeArea : ParticlesProviderBase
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
				// Computed fresh on every read as the sum of both offsets; BasePos (3, 70, 3) and
				// AddPos (0.5, 1.2, 0.5) place particles at (3.5, 71.2, 3.5).
				return new Vec3d(this.BasePos.X + this.AddPos.X, this.BasePos.Y + this.AddPos.Y, this.BasePos.Z + this.AddPos.Z);
			}
		}

		/// <summary>
		/// Multiplies a base count of 30; for example, 2 gives 60 particles. The default of 0
		/// spawns none.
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
                // A zero factor keeps each quad at its 0.5 size until it dies.
                return new EvolvingNatFloat(EnumTransformFunction.LINEAR, 0f);
            }
        }

        public override EvolvingNatFloat OpacityEvolve
        {
            get
            {
                // Only opacity changes over life, falling along a quadratic curve.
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
            // The order matters because only the first true flag is used, and IsPortalOn overrides
            // the others. This branch yields red and blue of 0 to 24 and green of 230 to 254.
            if (IsPortalOn)
            {
                red = capi.World.Rand.Next(25);
                green = 230 + capi.World.Rand.Next(25);
                blue = capi.World.Rand.Next(25);
                alpha = 220 + capi.World.Rand.Next(35);
            }
            else if (IsPortalOnRequiresEssenceNeutral)
            {
                // Neutral and light share the default's ranges here, 130 to 254 on every channel.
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
                // Green uses 30 to 154 while red and blue use 130 to 254, tinting toward magenta;
                // the next branch repeats these ranges.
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
                red = 130 + capi.World.Rand.Next(125);
                green = 130 + capi.World.Rand.Next(125);
                blue = 130 + capi.World.Rand.Next(125);
                // Every branch ends with the same alpha range, 220 to 254.
                alpha = 220 + capi.World.Rand.Next(35);
            }
			return ColorUtil.ToRgba(alpha, red, green, blue);
		}

		public override Vec3f GetVelocity(Vec3d pos)
		{
            // Horizontal speed is zero. Y is 0.05 plus a jitter of 0 to 0.01 plus AddVelocity.Y,
            // so a boost of 0.02 gives 0.07 to 0.08. The position argument is ignored.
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
        /// Instance generator, used only for the upward jitter.
        /// </summary>
        private Random rand = new Random();
        public Vec3d BasePos = new Vec3d();
        public Vec3d AddPos = new Vec3d();
        /// <summary>
        /// GetVelocity reads only the Y component of this vector.
        /// </summary>
        public Vec3f AddVelocity = new Vec3f();
    }
}
