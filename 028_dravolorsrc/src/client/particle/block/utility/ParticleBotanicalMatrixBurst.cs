/*
 * Describes a configurable burst of particles for the game client, where the caller supplies life
 * length, count, size, vertex flags and the full velocity instead of fixed values. Each particle
 * spawns at a random point in a box that starts at BasePos and reaches 75% of AddPos along each
 * axis. Every particle moves with exactly AddVelocity, and GetRgbaColor chooses its color from the
 * first true state flag. All the caller-set numbers start at 0, so a caller must set them before
 * the provider produces visible particles.
 */
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using System;
using Vintagestory.API.Client;
using System.Collections.Concurrent;
using dravolor.src.client.particle.block.utility;

namespace dravolor.src.client.particle.block.utility
{
	public class ParticleBotanicalMatrixBurst : ParticlesProviderBase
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
				// Returns LifeLengthMul directly as the life in seconds; at its default of 0,
				// particles have no lifetime.
				return LifeLengthMul;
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
				// Each axis adds NextDouble (0 up to but not including 1) times 0.75 times that
				// axis of AddPos. So AddPos (2, 0, 2) spreads X and Z over [BasePos, BasePos +
				// 1.5) and leaves Y flat. A negative AddPos component extends the box in the
				// negative direction.
				return new Vec3d(this.BasePos.X + this.rand.NextDouble()*0.75f*AddPos.X, this.BasePos.Y + this.rand.NextDouble()*0.75f*AddPos.Y, this.BasePos.Z + this.rand.NextDouble()*0.75f*AddPos.Z);
			}
		}

        /// <summary>
        /// Seconds of particle life, read unchanged by LifeLength.
        /// </summary>
        public float LifeLengthMul;

		/// <summary>
		/// Particle count, read unchanged by Quantity; 0 spawns nothing.
		/// </summary>
		public float QuantityMul;
        public override float Quantity
        {
            get
            {
                return QuantityMul;
            }
        }
        
        /// <summary>
        /// Quad size, read unchanged by Size; 0 gives invisible particles.
        /// </summary>
        public float SizeMul;
        public override float Size
        {
            get {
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
        public override EvolvingNatFloat SizeEvolve
        {
            get
            {
                // A factor of 0 holds the size at SizeMul for the whole life.
                return new EvolvingNatFloat(EnumTransformFunction.LINEAR, 0f);
            }
        }

        public override EvolvingNatFloat OpacityEvolve
        {
            get
            {
                return new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16f);
            }
        }

        /// <summary>
        /// Passed straight through as VertexFlags, defaulting to 0; it is not multiplied.
        /// </summary>
        public int VertexFlagsMul;
        public override int VertexFlags
        {           
            get
            {
                return VertexFlagsMul;
            }
        }

        public override int GetRgbaColor(ICoreClientAPI capi)
		{
            int red;
            int green;
            int blue;
            int alpha;
            // Branches are checked top to bottom, and the first true flag wins. Portal-on gives
            // red and blue 0 to 24 and green 230 to 254.
            if (IsPortalOn)
            {
                red = capi.World.Rand.Next(25);
                green = 230 + capi.World.Rand.Next(25);
                blue = capi.World.Rand.Next(25);
                alpha = 220 + capi.World.Rand.Next(35);
            }
            else if (IsPortalOnRequiresEssenceNeutral)
            {
                // Red is nearly zero (0 to 4), and green and blue are 200 to 249, a cyan tint
                // specific to the burst.
                red = capi.World.Rand.Next(5);
                green = 200 + capi.World.Rand.Next(50);
                blue = 200 + capi.World.Rand.Next(50);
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
                // Green is lowered to 30 to 154 while red and blue stay at 130 to 254, a magenta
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
                // The default gives every channel 130 to 254, a pale near-white.
                red = 130 + capi.World.Rand.Next(125);
                green = 130 + capi.World.Rand.Next(125);
                blue = 130 + capi.World.Rand.Next(125);
                alpha = 220 + capi.World.Rand.Next(35);
            }
			return ColorUtil.ToRgba(alpha, red, green, blue);
		}

		public override Vec3f GetVelocity(Vec3d pos)
		{
            // Copies AddVelocity component by component into a new vector, so every particle in
            // the burst moves the same way with no random jitter; the pos argument is unused.
            return new Vec3f(
                AddVelocity.X,
                AddVelocity.Y, 
                AddVelocity.Z
                );
		}

        public bool IsPortalOn = false;
        public bool IsPortalOnRequiresEssenceNeutral = false;
        public bool IsPortalOnRequiresEssenceLight = false;
        public bool IsPortalOnRequiresEssenceDark = false;
        public bool IsPortalOnRequiresEssenceAnything = false;

        /// <summary>
        /// Used only for the random spawn offsets in Pos.
        /// </summary>
        private Random rand = new Random();
        public Vec3d BasePos = new Vec3d();
        public Vec3d AddPos = new Vec3d();
        /// <summary>
        /// All three components become the particle velocity unchanged.
        /// </summary>
        public Vec3f AddVelocity = new Vec3f();
    }
}
