/*
 * Spawns client-side coloured particles that start on a sphere around a point and swirl around its
 * vertical axis while drifting inward, used during meditation research. One particle-properties
 * object is built once, then on each loop pass its colour, position, velocity and lifetime are
 * overwritten and one spawn is requested. When finishedIn is true, each particle gets a faster
 * swirl, a much stronger inward pull and a shorter life.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// Picks each axis uniformly in [-1, 1), normalizes the vector and scales it to radius, so
        /// the result lies on a sphere of that radius around the origin.
        /// </summary>
        private Vec3f RandomPointOnSphere(Random rnd, float radius)
        {
            float x = (float)(rnd.NextDouble() * 2 - 1);
            float y = (float)(rnd.NextDouble() * 2 - 1);
            float z = (float)(rnd.NextDouble() * 2 - 1);

            Vec3f v = new Vec3f(x, y, z);
            v.Normalize();
            v.Mul(radius);
            return v;
        }

        public void BlockParticlesForMeditationInsightResearch(IWorldAccessor worldIn, int maxloopIn, bool finishedIn, float velocityIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            // Returns at once on the server, so particles are only ever spawned on the client.
            if (worldIn.Side.IsServer())
                return;

            Vec3d blockpos = blockposIn;

            // This single instance is reused for every particle: the loop below overwrites its
            // colour, basePos, Velocity averages and LifeLength before each SpawnParticles call.
            AdvancedParticleProperties particleProperties = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),

                Velocity =
                [
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f)
                ],

                VelocityEvolve =
                [
                    EvolvingNatFloat.create(
                        EnumTransformFunction.QUADRATIC,
                        -0.2f
                    ),

                    EvolvingNatFloat.create(
                        EnumTransformFunction.QUADRATIC,
                        -0.2f
                    ),

                    EvolvingNatFloat.create(
                        EnumTransformFunction.QUADRATIC,
                        -0.2f
                    )
                ],

                Size = NatFloat.createUniform(0.14f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(
                    EnumTransformFunction.QUADRATIC,
                    -0.04f
                ),

                OpacityEvolve = EvolvingNatFloat.create(
                    EnumTransformFunction.LINEAR,
                    -1f
                ),

                VertexFlags = 250,

                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.05f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,

                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            // Raises the quantity average from 0.8 to 1.2 after construction; the 0.1 spread set
            // above is kept.
            particleProperties.Quantity.avg = 1.2f;
            // Zeroes the position spread on every axis so each particle appears exactly at the
            // basePos computed in the loop.
            particleProperties.PosOffset[0].var = 0f;
            particleProperties.PosOffset[1].var = 0f;
            particleProperties.PosOffset[2].var = 0f;

            // Loop for particle count
            for (int i = 0; i < maxloopIn; i++)
            {
                // Random.Next(n) returns a value from 0 to n-1, and Next(0) returns 0. For
                // example, rIn 100 and randomrIn 50 give red between 100 and 149. Nothing clamps
                // the sum to 255, and a negative random range throws.
                int red = rIn + worldIn.Rand.Next(randomrIn);
                int green = gIn + worldIn.Rand.Next(randomgIn);
                int blue = bIn + worldIn.Rand.Next(randombIn);
                int alpha = aIn + worldIn.Rand.Next(randomaIn);

                // The particle colour is given as HSV, so the RGB sample is converted here; alpha
                // is added separately as the fourth channel with zero spread.
                int[] hsv = ColorUtil.RgbToHsvInts(red, green, blue);

                particleProperties.HsvaColor =
                [
                    NatFloat.createUniform(hsv[0], 0f),
                    NatFloat.createUniform(hsv[1], 0f),
                    NatFloat.createUniform(hsv[2], 0f),
                    NatFloat.createUniform(alpha, 0f)
                ];

                // AddCopy returns a new vector, so blockposIn itself is never changed by the
                // offsets below.
                Vec3d center = blockpos.AddCopy(0, 0, 0);

                // Particles start on a sphere of the given radius
                Vec3f direction = new Vec3f(
                    (float)(worldIn.Rand.NextDouble() - 0.5),
                    (float)(worldIn.Rand.NextDouble() - 0.5),
                    (float)(worldIn.Rand.NextDouble() - 0.5)
                );

                // The random cube direction is normalized, so every particle starts exactly
                // radiusIn away from the centre.
                direction.Normalize();

                float spawnRadius = radiusIn;

                Vec3d spawnpos = center.AddCopy(
                    direction.X * spawnRadius,
                    direction.Y * spawnRadius,
                    direction.Z * spawnRadius
                );

                particleProperties.basePos.Set(
                    spawnpos.X,
                    spawnpos.Y,
                    spawnpos.Z
                );

                // Radial direction from center
                Vec3f outward = new Vec3f(
                    (float)(spawnpos.X - center.X),
                    (float)(spawnpos.Y - center.Y),
                    (float)(spawnpos.Z - center.Z)
                );

                // With a non-zero radius this is the same unit direction as the one used to place
                // the particle, pointing from the centre to the particle.
                outward.Normalize();

                // Centripetal direction (orthogonal swirl)
                Vec3f centripetal = new Vec3f(-outward.Z, 0f, outward.X);

                // Squared length of the swirl vector. It is near zero only when outward points
                // almost straight up or down; the X axis is then used as a fallback so Normalize
                // never works on a zero vector.
                float mag = centripetal.X * centripetal.X + centripetal.Y * centripetal.Y + centripetal.Z * centripetal.Z;

                if (mag > 0.0001f)
                    centripetal.Normalize();
                else
                    centripetal.Set(1f, 0f, 0f);

                // Replaces the flat Y with a tilt that follows the particle's height (35% of
                // outward.Y) plus jitter of ±0.1, then renormalizes. This lets particles above or
                // below the centre spiral rather than circle flat.
                centripetal.Y = outward.Y * 0.35f + ((float)worldIn.Rand.NextDouble() - 0.5f) * 0.2f;
                centripetal.Normalize();

                // Particle speed
                float speed =
                    velocityIn *
                    (0.65f + (float)(worldIn.Rand.NextDouble() * 0.35f));

                Vec3f velocity = centripetal * speed;

                // Small inward contraction
                float contraction = velocityIn * 0.12f;

                velocity.X -= outward.X * contraction;
                velocity.Y -= outward.Y * contraction;
                velocity.Z -= outward.Z * contraction;

                // Only the averages are set here, so the ±0.4 spread given to Velocity at
                // construction still randomizes each axis around these values.
                particleProperties.Velocity[0].avg = velocity.X;
                particleProperties.Velocity[1].avg = velocity.Y;
                particleProperties.Velocity[2].avg = velocity.Z;

                // Overwrites the initial 0.05 life on every pass, which also undoes the shorter
                // life set by the finished branch on the previous pass.
                particleProperties.LifeLength = NatFloat.createUniform(
                    0.45f,
                    0.15f
                );

                particleProperties.TerrainCollision = false;

                // Strongly push particles toward the center if finished.
                if (finishedIn)
                {
                    // Finished speed is 2 × velocityIn × 0.75–1.0; for example, velocityIn 1 gives
                    // 1.5 to 2.0. It reuses the tilted swirl direction computed above.
                    float spawnsSuccessful =
                        velocityIn *
                        2 *
                        (0.75f + (float)(worldIn.Rand.NextDouble() * 0.25f));

                    velocity = centripetal * spawnsSuccessful;

                    // Stronger inward contraction
                    float contraction2 = velocityIn * 0.65f;

                    velocity.X -= outward.X * contraction2;
                    velocity.Y -= outward.Y * contraction2;
                    velocity.Z -= outward.Z * contraction2;

                    particleProperties.Velocity[0].avg = velocity.X;
                    particleProperties.Velocity[1].avg = velocity.Y;
                    particleProperties.Velocity[2].avg = velocity.Z;

                    // Life drops to 0.35 ± 0.1 so the collapse ends quickly.
                    particleProperties.LifeLength = NatFloat.createUniform(
                        0.35f,
                        0.1f
                    );
                }

                worldIn.SpawnParticles(particleProperties);
            }
        }
    }
}
