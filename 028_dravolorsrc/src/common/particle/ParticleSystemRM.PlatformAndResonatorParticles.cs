/*
 * Client-only particle spawners that turn a block or world position into a visual effect, with
 * every method returning at once when the world is the server side. The crystal conversion burst
 * reuses one shared particle-property object on this instance: it rewrites its flags, position and
 * quantity on each call and hands it to the async manager. The lava and water platform methods
 * hash the block position into a per-block pulse cycle and phase, then build a fresh ring of quad
 * particles on every call. The three resonator methods share one pattern: a trailing helix of
 * particles seeded by block position and driven by elapsed world time. On the final call they add
 * one extra flash through TrySpawnSphereCompletionParticlesInner2.
 */
using dravolor.src.client.particle.block.utility;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// Spawns the conversion burst by mutating the shared particleRustCrystalConversionArea
        /// object, so two calls in a row overwrite each other's settings before the manager spawns
        /// them.
        /// </summary>
        public void SpawnParticleRustCrystalConversion(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, int typeIn)
        {
            // Particles only render on a client, so the server returns before touching the shared
            // properties.
            if (worldIn.Side.IsServer())
            {
                return;
            }

            // With X and Y fixed at 0, only the NextDouble part of each of these generators
            // changes the result below.
            Random randomA = new Random();
            Random randomB = new Random();
            Random randomC = new Random();

            // A final call always spawns; otherwise NextDouble() > 0.8 lets about one call in five
            // through, which thins out repeated progress ticks.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                // For typeIn 1, 2 or 3 exactly one of the three flags ends up true; any other
                // value leaves the flags as the previous call on this instance left them.
                if (typeIn.Equals(1))
                {
                    this.particleRustCrystalConversionArea.IsPortalOnRequiresEssenceLight = true;
                    this.particleRustCrystalConversionArea.IsPortalOnRequiresEssenceNeutral = false;
                    this.particleRustCrystalConversionArea.IsPortalOnRequiresEssenceDark = false;
                }

                if (typeIn.Equals(2))
                {
                    this.particleRustCrystalConversionArea.IsPortalOnRequiresEssenceLight = false;
                    this.particleRustCrystalConversionArea.IsPortalOnRequiresEssenceNeutral = true;
                    this.particleRustCrystalConversionArea.IsPortalOnRequiresEssenceDark = false;
                }

                if (typeIn.Equals(3))
                {
                    this.particleRustCrystalConversionArea.IsPortalOnRequiresEssenceLight = false;
                    this.particleRustCrystalConversionArea.IsPortalOnRequiresEssenceNeutral = false;
                    this.particleRustCrystalConversionArea.IsPortalOnRequiresEssenceDark = true;
                }

                // With all four offsets at 0, the base position below is simply the centre of the
                // block at posIn.
                int X = 0;
                int Y = 0;
                int Z = 0;
                int FXOFFSET = 0;
                // Adding 0.5 on each axis moves from the block's corner to its centre, e.g. block
                // (10, 64, -5) gives (10.5, 64.5, -4.5).
                this.particleRustCrystalConversionArea.BasePos.Set(
                        (posIn.X + 0.5F - FXOFFSET),
                        (posIn.Y + 0.5F - Z),
                        (posIn.Z + 0.5F - FXOFFSET)
                    );
                // Next(0, 0) returns 0, so each component reduces to NextDouble() - 0.5, a spread
                // in [-0.5, 0.5) around the block centre.
                this.particleRustCrystalConversionArea.AddPos.Set(
                        (randomA.Next(0, X) + (float)randomA.NextDouble() - 0.5f),
                        (randomB.Next(0, Y) + (float)randomB.NextDouble() - 0.5f),
                        (randomC.Next(0, X) + (float)randomC.NextDouble() - 0.5f)
                    );
                // Zero added velocity keeps the burst where it spawns instead of drifting.
                this.particleRustCrystalConversionArea.AddVelocity.Set(0f, 0f, 0f);

                // Twenty is the normal multiplier; reduced-particles mode cuts it to 2, a tenth of
                // the burst.
                float quantity = 20.0f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantity = 2.0f;
                }
                this.particleRustCrystalConversionArea.QuantityMul = quantity;
                // The burst goes through the async manager, unlike the other methods, which call
                // worldIn.SpawnParticles directly.
                manager.Spawn(this.particleRustCrystalConversionArea);
            }

            return;
        }

        /// <summary>
        /// Draws one frame of an expanding ring above the block: each call computes where in its
        /// pulse cycle the block is and spawns one particle per ring point, so it must be called
        /// repeatedly to animate.
        /// </summary>
        public void SpawnParticleLavaWalkingPlatform(
	        IAsyncParticleManager manager,
	        IWorldAccessor worldIn,
	        BlockPos posIn,
	        bool final)
        {
            // Nothing is spawned on the server side.
            if (worldIn.Side.IsServer())
            {
		        return;
	        }

            // The ring sits at the block's horizontal centre, 1.02 above its base, so it floats
            // just over the top face.
            Vec3d center = posIn.ToVec3d().Add(0.5, 1.02, 0.5);
            // Each axis is multiplied by a different large constant so neighbouring blocks hash to
            // unrelated seeds, e.g. (1, 2, 3) gives 73856093 + 38699326 + 250478373 = 363033792.
            long seed =
                (posIn.X * 73856093L) +
                (posIn.Y * 19349663L) +
                (posIn.Z * 83492791L);

            // Negative coordinates can make the seed negative; the unchecked cast reinterprets it
            // as a large unsigned value so the modulo steps below always give non-negative
            // results.
            ulong uSeed = unchecked((ulong)seed);

            
		    // pulse cycle timing
		    double cycle = 6000d + (uSeed % 3001UL);
		    // The cycle length is 6000 to 9000 ms per block; for seed 363033792 the cycle is 6000
		    // + 2822 = 8822 ms and the phase offset is 363033792 % 8822 = 8492 ms.
		    double phaseOffset = (uSeed % (ulong)cycle);
		    // now is the fraction of the cycle already elapsed, in [0, 1); the same block at the
		    // same elapsed time always lands on the same stage, while differing cycles keep
		    // neighbours out of step.
		    float now =
			    (float)(((worldIn.ElapsedMilliseconds + phaseOffset) % cycle) / cycle);

		    // OUTWARD BUBBLE ANIMATION
		    float baseRadius = 0.12f;
		    // The ring grows from 0.12 to 0.70 blocks (0.90 when final); at now = 0.5 a non-final
		    // ring has radius 0.41, alpha 100 and size 0.0675.
		    double radius =
			    GameMath.Lerp(baseRadius, final ? 0.90f : 0.70f, (float)now);

		    // keep the same particle count
		    int count = final ? 10 : 8;

		    // fade
		    int alpha = (int)GameMath.Lerp(
			    final ? 220f : 180f,
			    20f,
			    (float)now
		    );

		    // smaller over time
		    float size =
			    GameMath.Lerp(
				    final ? 0.11f : 0.09f,
				    0.045f,
				    (float)now
			    );

		    // The seed also sets a fixed starting rotation, e.g. 363033792 % 360 = 72 degrees, so
		    // rings on different blocks are not all aligned.
		    double angleOffset = (uSeed % 360UL) * Math.PI / 180d;

		    // Late in the cycle each particle may be skipped with probability now * 0.35, e.g.
		    // about 0.315 at now = 0.9, so the ring breaks up as it fades.
		    for (int i = 0; i < count; i++)
		    {
			    // random fade
			    if (now > 0.65f && worldIn.Rand.NextDouble() < now * 0.35f)
			    {
				    continue;
			    }

			    // Points are spread evenly round the circle, 45 degrees apart for 8 particles or
			    // 36 degrees for 10, then rotated by the per-block offset.
			    double angle =
				    (Math.PI * 2 * i / count) + angleOffset;

			    // slight random size wobble
			    double radiusWobble =
				    (worldIn.Rand.NextDouble() - 0.5) * 0.025;

			    // The wobble is within ±0.0125 blocks, enough to roughen the ring without changing
			    // its size.
			    double particleRadius = radius + radiusWobble;

			    // All points share one height, 0.01 above the centre, so the ring stays flat.
			    Vec3d pos = new Vec3d(
				    center.X + Math.Cos(angle) * particleRadius,
				    center.Y + 0.01,
				    center.Z + Math.Sin(angle) * particleRadius
			    );

			    // fire temp
			    int r = GameMath.Clamp(220 + worldIn.Rand.Next(25), 0, 255);
			    // Next(n) returns 0 to n-1, so the colour stays within red 220–244, green 155–189
			    // and blue 100–134; the clamp never changes these values, only keeps them inside
			    // the byte range.
			    int g = GameMath.Clamp(155 + worldIn.Rand.Next(35), 0, 255);
			    int b = GameMath.Clamp(100 + worldIn.Rand.Next(35), 0, 255);

			    // HsvaColor takes hue, saturation and value, so the random RGB is converted first
			    // and each channel is then fixed with zero variance.
			    int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);

			    // The particles drift slowly upward with no gravity, shrink and fade linearly, and
			    // live about 0.18 s (0.25 s when final), so each one is gone soon after the next
			    // call spawns the following ring.
			    AdvancedParticleProperties props =
				    new AdvancedParticleProperties
				    {
					    Quantity = NatFloat.createUniform(1f, 0f),

					    HsvaColor = new NatFloat[]
					    {
						    NatFloat.createUniform(hsv[0], 0),
						    NatFloat.createUniform(hsv[1], 0),
						    NatFloat.createUniform(hsv[2], 0),
						    NatFloat.createUniform(alpha, 0)
					    },

					    Velocity = new NatFloat[]
					    {
						    NatFloat.createUniform(0f, 0f),
						    NatFloat.createUniform(0.002f, 0.001f),
						    NatFloat.createUniform(0f, 0f)
					    },

					    VelocityEvolve = new EvolvingNatFloat[]
					    {
						    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
						    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
						    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0)
					    },

					    Size = NatFloat.createUniform(size, 0.006f),

					    SizeEvolve = EvolvingNatFloat.create(
						    EnumTransformFunction.LINEAR,
						    0.01f),

					    OpacityEvolve = EvolvingNatFloat.create(
						    EnumTransformFunction.LINEAR,
						    -1.2f),

					    VertexFlags = 0xFA,

					    GravityEffect = NatFloat.createUniform(0, 0),

					    LifeLength = NatFloat.createUniform(
						    final ? 0.25f : 0.18f,
						    0.02f),

					    ParticleModel = EnumParticleModel.Quad,

					    SelfPropelled = true,
					    DieInLiquid = false,
					    DieInAir = false,
					    TerrainCollision = false
				    };

			    // Zeroing the position spread keeps each particle exactly on its computed ring
			    // point instead of scattering it around basePos.
			    props.PosOffset[0].var = 0f;
			    props.PosOffset[1].var = 0f;
			    props.PosOffset[2].var = 0f;

			    props.basePos.Set(pos.X, pos.Y, pos.Z);

			    // One properties object is built and spawned per ring point, since position and
			    // colour differ per particle.
			    worldIn.SpawnParticles(props);
		    }
		}

        /// <summary>
        /// Same pulsing ring as the lava platform, with the same seed, timing, sizes and lifetimes;
        /// only the colour range differs.
        /// </summary>
        public void SpawnParticleWaterWalkingPlatform(
	        IAsyncParticleManager manager,
	        IWorldAccessor worldIn,
	        BlockPos posIn,
	        bool final)
        {
            // Server calls return without spawning anything.
            if (worldIn.Side.IsServer())
            {
		        return;
	        }

            // Centre and height match the lava ring: block centre, 1.02 up.
            Vec3d center = posIn.ToVec3d().Add(0.5, 1.02, 0.5);
            long seed =
                (posIn.X * 73856093L) +
                (posIn.Y * 19349663L) +
                (posIn.Z * 83492791L);

            // The unchecked cast keeps the modulo results non-negative when a coordinate is
            // negative.
            ulong uSeed = unchecked((ulong)seed);

            
		    // pulse cycle timing
		    double cycle = 6000d + (uSeed % 3001UL);
		    // The cycle is 6000 to 9000 ms long, and the phase offset shifts each block to its own
		    // stage within it.
		    double phaseOffset = (uSeed % (ulong)cycle);
		    float now =
			    (float)(((worldIn.ElapsedMilliseconds + phaseOffset) % cycle) / cycle);

		    // OUTWARD BUBBLE ANIMATION
		    float baseRadius = 0.12f;
		    // The radius, alpha and size all follow now, so the ring widens, fades and shrinks
		    // together over one cycle.
		    double radius =
			    GameMath.Lerp(baseRadius, final ? 0.90f : 0.70f, (float)now);

		    // keep the same particle count
		    int count = final ? 10 : 8;

		    // fade
		    int alpha = (int)GameMath.Lerp(
			    final ? 220f : 180f,
			    20f,
			    (float)now
		    );

		    // smaller over time
		    float size =
			    GameMath.Lerp(
				    final ? 0.11f : 0.09f,
				    0.045f,
				    (float)now
			    );

		    double angleOffset = (uSeed % 360UL) * Math.PI / 180d;

		    // Same late-cycle random skipping as the lava ring, so the ring breaks up as now
		    // approaches 1.
		    for (int i = 0; i < count; i++)
		    {
			    // random fade
			    if (now > 0.65f && worldIn.Rand.NextDouble() < now * 0.35f)
			    {
				    continue;
			    }

			    // Ring points are evenly spaced and rotated by the seeded offset.
			    double angle =
				    (Math.PI * 2 * i / count) + angleOffset;

			    // slight random size wobble
			    double radiusWobble =
				    (worldIn.Rand.NextDouble() - 0.5) * 0.025;

			    double particleRadius = radius + radiusWobble;

			    Vec3d pos = new Vec3d(
				    center.X + Math.Cos(angle) * particleRadius,
				    center.Y + 0.01,
				    center.Z + Math.Sin(angle) * particleRadius
			    );

			    // water temp
			    int r = GameMath.Clamp(25 + worldIn.Rand.Next(25), 0, 255);
			    // The colour ranges are red 25–49, green 155–189 and blue 220–254, which swaps the
			    // lava ring's red and blue ranges; the clamp never alters them.
			    int g = GameMath.Clamp(155 + worldIn.Rand.Next(35), 0, 255);
			    int b = GameMath.Clamp(220 + worldIn.Rand.Next(35), 0, 255);

			    // Converted to HSV because the particle colour is given as HSVA.
			    int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);

			    AdvancedParticleProperties props =
				    new AdvancedParticleProperties
				    {
					    Quantity = NatFloat.createUniform(1f, 0f),

					    HsvaColor = new NatFloat[]
					    {
						    NatFloat.createUniform(hsv[0], 0),
						    NatFloat.createUniform(hsv[1], 0),
						    NatFloat.createUniform(hsv[2], 0),
						    NatFloat.createUniform(alpha, 0)
					    },

					    Velocity = new NatFloat[]
					    {
						    NatFloat.createUniform(0f, 0f),
						    NatFloat.createUniform(0.002f, 0.001f),
						    NatFloat.createUniform(0f, 0f)
					    },

					    VelocityEvolve = new EvolvingNatFloat[]
					    {
						    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
						    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
						    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0)
					    },

					    Size = NatFloat.createUniform(size, 0.006f),

					    SizeEvolve = EvolvingNatFloat.create(
						    EnumTransformFunction.LINEAR,
						    0.01f),

					    OpacityEvolve = EvolvingNatFloat.create(
						    EnumTransformFunction.LINEAR,
						    -1.2f),

					    VertexFlags = 0xFA,

					    GravityEffect = NatFloat.createUniform(0, 0),

					    LifeLength = NatFloat.createUniform(
						    final ? 0.25f : 0.18f,
						    0.02f),

					    ParticleModel = EnumParticleModel.Quad,

					    SelfPropelled = true,
					    DieInLiquid = false,
					    DieInAir = false,
					    TerrainCollision = false
				    };

			    // Zero spread pins the particle to its ring point.
			    props.PosOffset[0].var = 0f;
			    props.PosOffset[1].var = 0f;
			    props.PosOffset[2].var = 0f;

			    props.basePos.Set(pos.X, pos.Y, pos.Z);

			    // Spawned directly through the world, one particle per surviving ring point.
			    worldIn.SpawnParticles(props);
		    }
        }

        /// <summary>
        /// Draws one frame of a spinning, trailing helix of green particles around posIn; repeated
        /// calls advance it because the angle comes from elapsed world time.
        /// </summary>
        public void SpawnParticlesResonatorConnect(IWorldAccessor worldIn, Vec3d posIn, bool final, string typeIn, float radiusIn)
	    {
            if (worldIn.Side.IsServer())
            {
		        return;
	        }

            // Base green color
            int RminBase = 0;
            // Red and blue start at 0 and green at 170; the random ranges below add 0–49 to each,
            // so green always dominates.
            int GminBase = 170;
            int BminBase = 0;

            // Base opacity
            int alphaMinBase = 220, alphaMaxBase = 220;

            // All four ranges feed Rand.Next, which returns 0 up to range - 1.
            int R_RANGE = 50;
            int G_RANGE = 50;
            int B_RANGE = 50;
            int ALPHA_RANGE = 35;

            // The helix is centred half a block above posIn.
            Vec3d center = posIn.AddCopy(0, 0.5, 0);

            // Double helix spin speed
            double speed = 0.010;

            // Unique per-spot phase
            BlockPos b = posIn.AsBlockPos;
            // The seed sets a per-block starting angle, e.g. block (10, 64, -5) gives 310 + 1088 -
            // 65 = 1333, and 1333 % 360 = 253 degrees.
            long seed = (b.X * 31L) + (b.Y * 17L) + (b.Z * 13L);
            // Flipping negative seeds keeps the modulo result in 0–359.
            if (seed < 0) seed *= -1;
            double seedPhaseDeg = seed % 360L;
            double seedPhase = seedPhaseDeg * Math.PI / 180.0;

            // t is in radians; at 0.010 per millisecond the helix makes a full turn roughly every
            // 628 ms.
            double t = worldIn.ElapsedMilliseconds * speed + seedPhase;

            // The loop runs from 0 to count inclusive, so it spawns 7 particles normally and 11 on
            // the final call.
            int count = final ? 10 : 6;
            double delta = 0.075;

            // Particle 0 is the head of the trail; later particles lag behind it.
            for (int i = 0; i <= count; i++)
            {
                // j runs from 0 at the head to 1 at the tail and drives the shrinking radius,
                // fading alpha, size and lifetime.
                float j = (float)i / (float)count;

                // Each particle trails the previous one by 0.075 radians, so 11 particles span
                // 0.75 radians of arc.
                double theta = t - delta * i;

                // Contract radius over time (shrink)
                double currentRadius = radiusIn * (1.0 - j * 0.15);

                // Cosine and sine of the same angle place the particle on a horizontal circle,
                // which at the tail is 85% of radiusIn.
                double dx = Math.Cos(theta) * currentRadius;
                double dz = Math.Sin(theta) * currentRadius;

                // The 1.5 multiplier makes the height oscillate faster than the rotation, within
                // ±0.5 blocks of the centre.
                double dy = Math.Sin(theta * 1.5) * 0.5;

                Vec3d pos = new Vec3d(
                    center.X + dx,
                    center.Y + dy,
                    center.Z + dz
                );

                // Slight color variation so particles don't look identical
                int r = RminBase + worldIn.Rand.Next(R_RANGE);
                // The variable is named bb because b already holds the block position.
                int g = GminBase + worldIn.Rand.Next(G_RANGE);
                int bb = BminBase + worldIn.Rand.Next(B_RANGE);

                // The start alpha is 220 plus Next(35), so 220–254, and it falls linearly to 25 at
                // the tail; e.g. 237 at j = 0.5 gives 131.
                int alpha = (int)GameMath.Lerp(
                    alphaMinBase + worldIn.Rand.Next(alphaMaxBase - alphaMinBase + ALPHA_RANGE),
                    25f,
                    j
                );

                // HSV is needed because the particle colour is given as HSVA.
                int[] aHsv = ColorUtil.RgbToHsvInts(r, g, bb);

                // Size fields
                float minVeloc = GameMath.Lerp(final ? 0.42f : 0.35f, 0.05f, j);
                // minVeloc is used as the particle size, 0.35 down to 0.05 (0.42 when final), and
                // maxVeloc as the lifetime, 0.30 s down to 0.16 s, both shrinking along the trail.
                float maxVeloc = GameMath.Lerp(0.30f, 0.16f, j);

                // The head particle gets size variance 0.030 and shrinks at -0.25, while the rest
                // use 0.010 and -0.08; all drift slightly upward with no gravity and fade out
                // linearly.
                AdvancedParticleProperties challengeSquareProps = new AdvancedParticleProperties
                {
                    Quantity = NatFloat.createUniform(1f, 0f),

                    HsvaColor = new NatFloat[]
                    {
                        NatFloat.createUniform(aHsv[0], 0),
                        NatFloat.createUniform(aHsv[1], 0),
                        NatFloat.createUniform(aHsv[2], 0),
                        NatFloat.createUniform(alpha, 0)
                    },

                    Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 0),
                        NatFloat.createUniform(0.015f, 0.005f),
                        NatFloat.createUniform(0, 0)
                    },

                    VelocityEvolve = new EvolvingNatFloat[]
                    {
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0)
                    },

                    Size = NatFloat.createUniform(minVeloc, (i == 0 ? 0.030f : 0.010f)),
                    SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, (i == 0 ? -0.25f : -0.08f)),

                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1.0f),

                    VertexFlags = 0xFA,
                    GravityEffect = NatFloat.createUniform(0, 0),

                    LifeLength = NatFloat.createUniform(maxVeloc, 0.02f),

                    ParticleModel = EnumParticleModel.Quad,

                    SelfPropelled = true,
                    DieInLiquid = false,
                    DieInAir = false,
                    TerrainCollision = false
                };

                // Zero spread keeps each particle exactly on its helix point.
                challengeSquareProps.PosOffset[0].var = 0f;
                challengeSquareProps.PosOffset[1].var = 0f;
                challengeSquareProps.PosOffset[2].var = 0f;

                // Each particle is placed at its computed helix point and spawned on its own.
                challengeSquareProps.basePos.Set(pos.X, pos.Y, pos.Z);
                worldIn.SpawnParticles(challengeSquareProps);
            }
            
            // Only the final call adds the extra flash, after the trail has been spawned.
            if (final)
            {
                // The flash is passed the same base colour and base alpha as the trail, with a
                // single loop and a sphere radius of 1.25.
                TrySpawnSphereCompletionParticlesInner2(
                    worldIn: worldIn,
                    maxloopIn: 1,
                    finishedIn: true,
                    blockposIn: posIn.AsBlockPos,
                    rIn: RminBase,
                    gIn: GminBase,
                    bIn: BminBase,
                    aIn: alphaMinBase,
                    radiusIn: 1.25f
                );
            }
	    }

        /// <summary>
        /// Same trailing helix as the connect effect, but red; its size variance is ten times
        /// smaller, 0.003 for the head and 0.001 for the rest.
        /// </summary>
        public void SpawnParticlesResonatorDisconnect(IWorldAccessor worldIn, Vec3d posIn, bool final, string typeIn, float radiusIn)
	    {
            // Server calls return before any work.
            if (worldIn.Side.IsServer())
            {
		        return;
	        }

            // Base red color
            int RminBase = 170;
            // Red starts at 170 while green and blue start at 0, so the random ranges keep red
            // dominant.
            int GminBase = 0;
            int BminBase = 0;

            // Base opacity
            int alphaMinBase = 220, alphaMaxBase = 220;

            int R_RANGE = 50;
            int G_RANGE = 50;
            int B_RANGE = 50;
            int ALPHA_RANGE = 35;

            Vec3d center = posIn.AddCopy(0, 0.5, 0);

            // Double helix spin speed
            double speed = 0.010;

            // Unique per-spot phase
            BlockPos b = posIn.AsBlockPos;
            // Per-block phase, made non-negative and reduced to 0–359 degrees before conversion to
            // radians.
            long seed = (b.X * 31L) + (b.Y * 17L) + (b.Z * 13L);
            if (seed < 0) seed *= -1;
            double seedPhaseDeg = seed % 360L;
            double seedPhase = seedPhaseDeg * Math.PI / 180.0;

            double t = worldIn.ElapsedMilliseconds * speed + seedPhase;

            int count = final ? 10 : 6;
            double delta = 0.075;

            // Inclusive loop: count + 1 particles from head (j = 0) to tail (j = 1).
            for (int i = 0; i <= count; i++)
            {
                float j = (float)i / (float)count;

                double theta = t - delta * i;

                // Contract radius over time (shrink)
                double currentRadius = radiusIn * (1.0 - j * 0.15);

                double dx = Math.Cos(theta) * currentRadius;
                double dz = Math.Sin(theta) * currentRadius;

                double dy = Math.Sin(theta * 1.5) * 0.5;

                Vec3d pos = new Vec3d(
                    center.X + dx,
                    center.Y + dy,
                    center.Z + dz
                );

                // Slight color variation so particles don't look identical
                int r = RminBase + worldIn.Rand.Next(R_RANGE);
                int g = GminBase + worldIn.Rand.Next(G_RANGE);
                int bb = BminBase + worldIn.Rand.Next(B_RANGE);

                // Alpha starts at 220–254 and falls to 25 at the tail.
                int alpha = (int)GameMath.Lerp(
                    alphaMinBase + worldIn.Rand.Next(alphaMaxBase - alphaMinBase + ALPHA_RANGE),
                    25f,
                    j
                );

                int[] aHsv = ColorUtil.RgbToHsvInts(r, g, bb);

                // Size fields
                float minVeloc = GameMath.Lerp(final ? 0.42f : 0.35f, 0.05f, j);
                float maxVeloc = GameMath.Lerp(0.30f, 0.16f, j);

                // Besides colour, only the small size variance differs from the connect
                // properties.
                AdvancedParticleProperties challengeSquareProps = new AdvancedParticleProperties
                {
                    Quantity = NatFloat.createUniform(1f, 0f),

                    HsvaColor = new NatFloat[]
                    {
                        NatFloat.createUniform(aHsv[0], 0),
                        NatFloat.createUniform(aHsv[1], 0),
                        NatFloat.createUniform(aHsv[2], 0),
                        NatFloat.createUniform(alpha, 0)
                    },

                    Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 0),
                        NatFloat.createUniform(0.015f, 0.005f),
                        NatFloat.createUniform(0, 0)
                    },

                    VelocityEvolve = new EvolvingNatFloat[]
                    {
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0)
                    },

                    Size = NatFloat.createUniform(minVeloc, (i == 0 ? 0.003f : 0.001f)),
                    SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, (i == 0 ? -0.25f : -0.08f)),

                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1.0f),

                    VertexFlags = 0xFA,
                    GravityEffect = NatFloat.createUniform(0, 0),

                    LifeLength = NatFloat.createUniform(maxVeloc, 0.02f),

                    ParticleModel = EnumParticleModel.Quad,

                    SelfPropelled = true,
                    DieInLiquid = false,
                    DieInAir = false,
                    TerrainCollision = false
                };

                // Zero spread pins each particle to its helix point.
                challengeSquareProps.PosOffset[0].var = 0f;
                challengeSquareProps.PosOffset[1].var = 0f;
                challengeSquareProps.PosOffset[2].var = 0f;

                challengeSquareProps.basePos.Set(pos.X, pos.Y, pos.Z);
                worldIn.SpawnParticles(challengeSquareProps);
            }
            
            // The final flash uses the red base colour.
            if (final)
            {
                TrySpawnSphereCompletionParticlesInner2(
                    worldIn: worldIn,
                    maxloopIn: 1,
                    finishedIn: true,
                    blockposIn: posIn.AsBlockPos,
                    rIn: RminBase,
                    gIn: GminBase,
                    bIn: BminBase,
                    aIn: alphaMinBase,
                    radiusIn: 1.25f
                );
            }
	    }

        /// <summary>
        /// Same trailing helix again, in yellow, with the smaller size variance used by the
        /// disconnect effect.
        /// </summary>
        public void SpawnParticlesResonatorViewer(IWorldAccessor worldIn, Vec3d posIn, bool final, string typeIn, float radiusIn)
	    {
            // Server calls return before any work.
            if (worldIn.Side.IsServer())
            {
		        return;
	        }

            // Base yellow color
            int RminBase = 170;
            // Red and green both start at 170 with blue at 0, giving yellow tones.
            int GminBase = 170;
            int BminBase = 0;

            // Base opacity
            int alphaMinBase = 220, alphaMaxBase = 220;

            int R_RANGE = 50;
            int G_RANGE = 50;
            int B_RANGE = 50;
            int ALPHA_RANGE = 35;

            Vec3d center = posIn.AddCopy(0, 0.5, 0);

            // Double helix spin speed
            double speed = 0.010;

            // Unique per-spot phase
            BlockPos b = posIn.AsBlockPos;
            // Same position-based phase as the other helix methods, so all three effects start at
            // the same angle on the same block.
            long seed = (b.X * 31L) + (b.Y * 17L) + (b.Z * 13L);
            if (seed < 0) seed *= -1;
            double seedPhaseDeg = seed % 360L;
            double seedPhase = seedPhaseDeg * Math.PI / 180.0;

            double t = worldIn.ElapsedMilliseconds * speed + seedPhase;

            int count = final ? 10 : 6;
            double delta = 0.075;

            // count + 1 particles, trailing back from the head.
            for (int i = 0; i <= count; i++)
            {
                float j = (float)i / (float)count;

                double theta = t - delta * i;

                // Contract radius over time (shrink)
                double currentRadius = radiusIn * (1.0 - j * 0.15);

                double dx = Math.Cos(theta) * currentRadius;
                double dz = Math.Sin(theta) * currentRadius;

                double dy = Math.Sin(theta * 1.5) * 0.5;

                Vec3d pos = new Vec3d(
                    center.X + dx,
                    center.Y + dy,
                    center.Z + dz
                );

                // Slight color variation so particles don't look identical
                int r = RminBase + worldIn.Rand.Next(R_RANGE);
                int g = GminBase + worldIn.Rand.Next(G_RANGE);
                int bb = BminBase + worldIn.Rand.Next(B_RANGE);

                // Alpha fades from 220–254 at the head to 25 at the tail.
                int alpha = (int)GameMath.Lerp(
                    alphaMinBase + worldIn.Rand.Next(alphaMaxBase - alphaMinBase + ALPHA_RANGE),
                    25f,
                    j
                );

                int[] aHsv = ColorUtil.RgbToHsvInts(r, g, bb);

                // Size fields
                float minVeloc = GameMath.Lerp(final ? 0.42f : 0.35f, 0.05f, j);
                float maxVeloc = GameMath.Lerp(0.30f, 0.16f, j);

                // The properties match the disconnect effect apart from colour.
                AdvancedParticleProperties challengeSquareProps = new AdvancedParticleProperties
                {
                    Quantity = NatFloat.createUniform(1f, 0f),

                    HsvaColor = new NatFloat[]
                    {
                        NatFloat.createUniform(aHsv[0], 0),
                        NatFloat.createUniform(aHsv[1], 0),
                        NatFloat.createUniform(aHsv[2], 0),
                        NatFloat.createUniform(alpha, 0)
                    },

                    Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 0),
                        NatFloat.createUniform(0.015f, 0.005f),
                        NatFloat.createUniform(0, 0)
                    },

                    VelocityEvolve = new EvolvingNatFloat[]
                    {
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0)
                    },

                    Size = NatFloat.createUniform(minVeloc, (i == 0 ? 0.003f : 0.001f)),
                    SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, (i == 0 ? -0.25f : -0.08f)),

                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1.0f),

                    VertexFlags = 0xFA,
                    GravityEffect = NatFloat.createUniform(0, 0),

                    LifeLength = NatFloat.createUniform(maxVeloc, 0.02f),

                    ParticleModel = EnumParticleModel.Quad,

                    SelfPropelled = true,
                    DieInLiquid = false,
                    DieInAir = false,
                    TerrainCollision = false
                };

                // Zero spread keeps each particle on its helix point.
                challengeSquareProps.PosOffset[0].var = 0f;
                challengeSquareProps.PosOffset[1].var = 0f;
                challengeSquareProps.PosOffset[2].var = 0f;

                challengeSquareProps.basePos.Set(pos.X, pos.Y, pos.Z);
                worldIn.SpawnParticles(challengeSquareProps);
            }
            
            // The final call adds one flash in the yellow base colour.
            if (final)
            {
                TrySpawnSphereCompletionParticlesInner2(
                    worldIn: worldIn,
                    maxloopIn: 1,
                    finishedIn: true,
                    blockposIn: posIn.AsBlockPos,
                    rIn: RminBase,
                    gIn: GminBase,
                    bIn: BminBase,
                    aIn: alphaMinBase,
                    radiusIn: 1.25f
                );
            }
	    }

        
    }
}
