/*
 * Spawns particle effects on the client around a block position: a pair of ring emitters that step
 * around a circle, inward and spiralling bursts, columns that rise or swirl in a caller-given
 * colour, and a single motionless spark on a small dome. Every method returns at once on the
 * server side. The ring method writes into two emitter objects and a step counter held on the
 * partial class, so each call moves that shared state forward. The other methods build one
 * AdvancedParticleProperties per call, reset its position and velocity (and sometimes its
 * lifetime) in a loop, and pass it to the given async particle manager once per iteration.
 */
using dravolor.src.client.particle.spelleffect.buff;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// Moves the two shared ring emitters one step around a circle centred on the block, on
        /// opposite sides, and spawns each once. When final is false it fires on only about one
        /// call in five, because it needs NextDouble() &gt; 0.8.
        /// </summary>
        public void SpawnParticleRitualSpellCompletionEffects(IWorldAccessor worldIn, BlockPos posIn, string selectedspellIn, bool final, float distIn, bool reverseIn)
        {
            // The method does nothing on the server, and each method in this file opens with the
            // same guard.
            if (worldIn.Side.IsServer())
            {
                return;
            }
            // Type2 has no quantity or life-length local of its own, so below only Type1 receives
            // those values.
            float __ParticleSpellEffectRitualCustomRing_SolidRing1Type1_SizeModifier = 0.75f;
            int __ParticleSpellEffectRitualCustomRing_SolidRing1Type1_VertexFlagsModifier = 100;
            float __ParticleSpellEffectRitualCustomRing_SolidRing1Type1_QuantityModifier = 10f;
            float __ParticleSpellEffectRitualCustomRing_SolidRing1Type1_LifeLengthModifier = 0.25f;
            float __ParticleSpellEffectRitualCustomRing_SolidRing1Type2_SizeModifier = 0.75f;
            int __ParticleSpellEffectRitualCustomRing_SolidRing1Type2_VertexFlagsModifier = 100;
            Vec3f __BasePos = posIn.ToVec3f().AddCopy(0.5f, 0f, 0.5f);
            // When final is true the random roll is skipped, so the last call always spawns.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                System.Random random = worldIn.Rand;
                // Each colour channel is 130 + Next(125), which gives 130..254, and alpha is
                // 220..254. These values go straight onto the shared emitter objects and stay
                // there until a later call passes the roll.
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.RedColor = 130 + worldIn.Rand.Next(125);
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.GreenColor = 130 + worldIn.Rand.Next(125);
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.BlueColor = 130 + worldIn.Rand.Next(125);
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.AlphaColor = 220 + worldIn.Rand.Next(35);
                ParticleSpellEffectRitualCustomRing_SolidRing1Type2.RedColor = 130 + worldIn.Rand.Next(125);
                ParticleSpellEffectRitualCustomRing_SolidRing1Type2.GreenColor = 130 + worldIn.Rand.Next(125);
                ParticleSpellEffectRitualCustomRing_SolidRing1Type2.BlueColor = 130 + worldIn.Rand.Next(125);
                ParticleSpellEffectRitualCustomRing_SolidRing1Type2.AlphaColor = 220 + worldIn.Rand.Next(35);
                // Type2 gets its own colour, size and flags and is spawned opposite Type1 below.
                SetSize_ParticleSpellEffectCustom(ParticleSpellEffectRitualCustomRing_SolidRing1Type1, __ParticleSpellEffectRitualCustomRing_SolidRing1Type1_SizeModifier);
                SetVertexFlag_ParticleSpellEffect(ParticleSpellEffectRitualCustomRing_SolidRing1Type1, __ParticleSpellEffectRitualCustomRing_SolidRing1Type1_VertexFlagsModifier);

                SetSize_ParticleSpellEffectCustom(ParticleSpellEffectRitualCustomRing_SolidRing1Type2, __ParticleSpellEffectRitualCustomRing_SolidRing1Type2_SizeModifier);
                SetVertexFlag_ParticleSpellEffect(ParticleSpellEffectRitualCustomRing_SolidRing1Type2, __ParticleSpellEffectRitualCustomRing_SolidRing1Type2_VertexFlagsModifier);

                float rMax = distIn;
                float PositionX1Delta = 0.7f + rMax;
                float PositionX1DeltaMin = 0f;
                float PositionX1DeltaMax = 0f;
                float PositionY1DeltaMin = 0f;
                float PositionY1DeltaMax = 0f;
                // The delta min and max are both zero, so the random term drops out: the X input
                // is exactly 0.7 + distIn and the Y input is 0. With distIn = 2 the ring radius
                // comes out as 2.7.
                float PositionX1LocationInput = PositionX1Delta + (float)random.NextDouble() * (PositionX1DeltaMax - PositionX1DeltaMin);
                float PositionY1LocationInput = PositionY1DeltaMin + (float)random.NextDouble() * (PositionY1DeltaMax - PositionY1DeltaMin);

                {
                    double angle;

                    // The angle is the class-level counter times 0.1 rad, and the counter persists
                    // across calls. A full turn takes about 63 steps, since 2π / 0.1 ≈ 62.8.
                    angle = (counter_RotatingRing1Type1++) * 0.1f;
                    if (reverseIn)
                    {
                        // When reversed, the angle is rebuilt from the counter and negated, so the
                        // emitters travel the circle the other way.
                        angle = -((counter_RotatingRing1Type1++) * 0.1f);
                    }

                    // Because the Y input is 0, this reduces to |0.7 + distIn|, so the radius is
                    // never negative even if distIn is below -0.7.
                    double rNew = Math.Sqrt((PositionX1LocationInput * PositionX1LocationInput) + (PositionY1LocationInput * PositionY1LocationInput));

                    // Sin drives X and Cos drives Z, so angle 0 places Type1 on the +Z side of the
                    // block centre. Type2 adds π and sits directly opposite at the same height.
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.BasePos.Set(__BasePos.X + Math.Sin(angle) * rNew, __BasePos.Y, __BasePos.Z + Math.Cos(angle) * rNew);
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type2.BasePos.Set(__BasePos.X + Math.Sin(angle + Math.PI) * rNew, __BasePos.Y, __BasePos.Z + Math.Cos(angle + Math.PI) * rNew);
                }
                // Only Type1 gets the quantity, life length, a negative gravity modifier and a
                // shrinking size. Type2 keeps whatever those fields already hold.
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.QuantityModifier = __ParticleSpellEffectRitualCustomRing_SolidRing1Type1_QuantityModifier;
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.LifeLengthModifier = __ParticleSpellEffectRitualCustomRing_SolidRing1Type1_LifeLengthModifier;
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.GravityEffectModifier = -1.5f;
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.SizeEvolveModifier = -0.2f;
                ParticleSpellEffectRitualCustomRing_SolidRing1Type1.VertexFlagsModifier = 250;
                ParticleSpellEffectRitualCustomRing_SolidRing1Type2.VertexFlagsModifier = 250;

                worldIn.SpawnParticles(
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1
                );
                worldIn.SpawnParticles(ParticleSpellEffectRitualCustomRing_SolidRing1Type2);
            }
        }
        /// <summary>
        /// Spawns ten particles on a sphere of radius 0.6 around the block centre, each flying
        /// straight inward at a speed of 0.3 to 0.5.
        /// </summary>
        public void SpawnParticleTestBarrier(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }
            Vec3d posCenter = new Vec3d(posIn.X + 0.5, posIn.Y + 0.5, posIn.Z + 0.5);

            int colorR = 0;
            int colorG = 0;
            int colorB = 0;
            int colorA = 0;

            // The channels fall in 30..54, 170..194 and 200..224, a cyan-blue band, with alpha
            // 220..254.
            colorR = 30 + worldIn.Api.World.Rand.Next(25);
            colorG = 170 + worldIn.Api.World.Rand.Next(25);
            colorB = 200 + worldIn.Api.World.Rand.Next(25);
            colorA = 220 + worldIn.Api.World.Rand.Next(35);

            // The RGB values become the HSV parts of HsvaColor, and alpha is carried separately as
            // the fourth entry.
            int[] hsv = ColorUtil.RgbToHsvInts(colorR, colorG, colorB);

            // One property object is built and then re-aimed for each particle in the loop, so the
            // fields set here are the same for all ten.
            AdvancedParticleProperties props = new AdvancedParticleProperties()
            {
                HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(hsv[0], 0),
                    NatFloat.createUniform(hsv[1], 0),
                    NatFloat.createUniform(hsv[2], 0),
                    NatFloat.createUniform(colorA, 0)
                },
                Quantity = NatFloat.createUniform(1, 0),
                VelocityEvolve = new[]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
                },
                Size = NatFloat.createUniform(0.2f, 0.1f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(1, 0.3f),
                ParticleModel = EnumParticleModel.Quad,
                DieInAir = false,
                DieInLiquid = false,
                SelfPropelled = true,
                VertexFlags = 150
            };

            for (int i = 0; i < 10; i++)
            {
                // The direction comes from three offsets in [-0.5, 0.5) and is normalized. Scaled
                // by 0.6, it puts the spawn point just beyond the block's half-width of 0.5.
                Vec3f toEdge = new Vec3f((float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5)).Normalize();
                float spawnOffset = 0.6f; // Abstand vom Block
                Vec3d spawnPosition = posCenter.AddCopy(toEdge.X * spawnOffset, toEdge.Y * spawnOffset, toEdge.Z * spawnOffset);

                // The spawn point is the centre plus toEdge times 0.6, so this direction is just
                // toEdge negated.
                Vec3f toCenter = new Vec3f(
                    (float)(posCenter.X - spawnPosition.X),
                    (float)(posCenter.Y - spawnPosition.Y),
                    (float)(posCenter.Z - spawnPosition.Z)).Normalize();

                float speed = 0.3f + (float)worldIn.Rand.NextDouble() * 0.2f;
                Vec3f velocity = toCenter * speed;

                // Position and velocity are written onto the shared props right before each Spawn
                // call, so each particle gets its own values.
                props.basePos.Set(spawnPosition.X, spawnPosition.Y, spawnPosition.Z);
                props.Velocity = new[]
                {
                    NatFloat.createUniform(velocity.X, 0),
                    NatFloat.createUniform(velocity.Y, 0),
                    NatFloat.createUniform(velocity.Z, 0)
                };
                props.TerrainCollision = false;

                manager.Spawn(props);
            }
        }
        /// <summary>
        /// Spawns ten particles on a ring of radius 0.3, a quarter block above the block centre,
        /// each moving upward and around the vertical axis through the centre.
        /// </summary>
        public void SpawnParticleTestTornado(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }
            Vec3d posCenter = new Vec3d(posIn.X + 0.5, posIn.Y + 0.5, posIn.Z + 0.5);

            // The spawn height is posIn.Y + 0.75, which is 0.25 above posCenter.
            float heightAscension = posIn.Y + 0.75f;

            int colorR = 0;
            int colorG = 0;
            int colorB = 0;
            int colorA = 0;

            colorR = 30 + worldIn.Api.World.Rand.Next(25);
            colorG = 170 + worldIn.Api.World.Rand.Next(25);
            colorB = 200 + worldIn.Api.World.Rand.Next(25);
            colorA = 220 + worldIn.Api.World.Rand.Next(35);

            int[] hsv = ColorUtil.RgbToHsvInts(colorR, colorG, colorB);

            AdvancedParticleProperties props = new AdvancedParticleProperties()
            {
                HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(hsv[0], 0),
                    NatFloat.createUniform(hsv[1], 0),
                    NatFloat.createUniform(hsv[2], 0),
                    NatFloat.createUniform(colorA, 0)
                },
                Quantity = NatFloat.createUniform(1, 0),
                Size = NatFloat.createUniform(0.2f, 0.1f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(1, 0.3f),
                ParticleModel = EnumParticleModel.Quad,
                DieInAir = false,
                DieInLiquid = false,
                SelfPropelled = true,
                VertexFlags = 150
            };

            for (int i = 0; i < 10; i++)
            {
                // The angle is uniform over a full turn, so the spawn points are spread evenly
                // around the ring.
                double angle = worldIn.Rand.NextDouble() * 2 * Math.PI;
                float radius = 0.3f;
                float x = (float)(Math.Cos(angle) * radius);
                float z = (float)(Math.Sin(angle) * radius);
                Vec3d spawnPosition = new Vec3d(posCenter.X + x, heightAscension, posCenter.Z + z);

                // The 0.25 height gap normalizes to (0, 1, 0), so this is a unit up vector, later
                // scaled by a speed of 0.4 to 0.7.
                Vec3f ascending = new Vec3f(0, (float)Math.Abs(posCenter.Y - heightAscension), 0).Normalize();
                float ascendingSpeed = 0.4f + 0.3f * (float)worldIn.Rand.NextDouble();
                Vec3f ascendingVelocity = ascending * ascendingSpeed;

                // (-z, 0, x) is the radial offset turned a quarter turn, which makes it tangent to
                // the ring. At angle 0, x = 0.3 and z = 0, giving (0, 0, 0.3), which normalizes
                // and scales to (0, 0, 0.5). Added to the climb, this produces a spiral.
                Vec3f rotationVelocity = new Vec3f(-z, 0, x).Normalize() * 0.5f;

                Vec3f finalVelocity = ascendingVelocity + rotationVelocity;

                props.basePos.Set(spawnPosition.X, spawnPosition.Y, spawnPosition.Z);
                props.Velocity = new[]
                {
                    NatFloat.createUniform(finalVelocity.X, 0),
                    NatFloat.createUniform(finalVelocity.Y, 0),
                    NatFloat.createUniform(finalVelocity.Z, 0)
                };

                props.SelfPropelled = true;
                // This replaces the initializer's lifetime of 1 with spread 0.3 by a fixed 0.5.
                props.LifeLength = NatFloat.createUniform(0.5f, 0);
                props.TerrainCollision = false;

                manager.Spawn(props);
            }
        }
        /// <summary>
        /// Spawns three particles scattered over a flat disc of radius 0.38 at 0.66 of the block
        /// height, all rising straight up in the caller's colour.
        /// </summary>
        public void SpawnParticleArclightFurnaceIdle(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }
            Vec3d posBase = new Vec3d(posIn.X + 0.5, posIn.Y + 0.66, posIn.Z + 0.5);

            float posBaseRangeMax = 0.38f;

            int colorR = 0;
            int colorG = 0;
            int colorB = 0;
            int colorA = 0;

            colorR = rIn;
            colorG = gIn;
            colorB = bIn;
            colorA = aIn;

            // The caller's RGB is converted to HSV, while aIn passes through unchanged as alpha.
            int[] hsv = ColorUtil.RgbToHsvInts(colorR, colorG, colorB);

            AdvancedParticleProperties props = new AdvancedParticleProperties()
            {
                HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(hsv[0], 0),
                    NatFloat.createUniform(hsv[1], 0),
                    NatFloat.createUniform(hsv[2], 0),
                    NatFloat.createUniform(colorA, 0)
                },
                Quantity = NatFloat.createUniform(1, 0),
                VelocityEvolve = new[]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f)
                },
                Size = NatFloat.createUniform(0.35f, 0.15f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.3f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                LifeLength = NatFloat.createUniform(0.3f, 0.1f),
                GravityEffect = NatFloat.createUniform(0, 0),
                DieInAir = false,
                DieInLiquid = false,
                SelfPropelled = true,
                ParticleModel = EnumParticleModel.Quad,
                VertexFlags = 250,
                TerrainCollision = false
            };

            int count = 3;
            for (int i = 0; i < count; i++)
            {
                double angle = worldIn.Rand.NextDouble() * 2 * Math.PI;
                // Taking the square root of a uniform sample spreads the points evenly by area;
                // without it they would bunch near the centre. For example, a sample of 0.25 gives
                // a radius of 0.19.
                double radius = posBaseRangeMax * Math.Sqrt(worldIn.Rand.NextDouble());
                float x = (float)(Math.Cos(angle) * radius);
                float z = (float)(Math.Sin(angle) * radius);

                Vec3d spawnPos = new Vec3d(posBase.X + x, posBase.Y, posBase.Z + z);


                Vec3f initialVelocity = new Vec3f(0f, 0.1f + (0.05f * (float)worldIn.Rand.NextDouble()), 0f);

                float speed = 1.1f + (0.05f * (float)worldIn.Rand.NextDouble());

                // Only Y moves, at 1.1 to 1.15, while X and Z stay zero. The initializer's
                // VelocityEvolve then shapes how that climb changes over the particle's life.
                props.Velocity = new[]
                {
                    NatFloat.createUniform(0, 0),
                    NatFloat.createUniform(speed, 0),
                    NatFloat.createUniform(0, 0)
                };

                props.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);
                manager.Spawn(props);
            }
        }
        /// <summary>
        /// Spawns three particles on a ring of radius 0.33 to 0.38 at posIn.Y + 0.85. They shoot
        /// upward fast while circling the centre and drifting outward, in the caller's colour.
        /// </summary>
        public void SpawnParticleArclightFurnaceProcessing(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }
            Vec3d posCenter = new Vec3d(posIn.X + 0.5, posIn.Y + 0.5f, posIn.Z + 0.5);
            // The ring sits at posIn.Y + 0.85, not at the height of posCenter, which is only used
            // for its X and Z.
            float posCenterHeightLine = (float)(posIn.Y + 0.85f);

            int colorR = 0;
            int colorG = 0;
            int colorB = 0;
            int colorA = 0;

            colorR = rIn;
            colorG = gIn;
            colorB = bIn;
            colorA = aIn;

            int[] hsv = ColorUtil.RgbToHsvInts(colorR, colorG, colorB);

            AdvancedParticleProperties props = new AdvancedParticleProperties()
            {
                HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(hsv[0], 0),
                    NatFloat.createUniform(hsv[1], 0),
                    NatFloat.createUniform(hsv[2], 0),
                    NatFloat.createUniform(colorA, 0)
                },
                Quantity = NatFloat.createUniform(1, 0),
                Size = NatFloat.createUniform(0.25f, 0.05f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(1, 0.3f),
                ParticleModel = EnumParticleModel.Quad,
                DieInAir = false,
                DieInLiquid = false,
                SelfPropelled = true,
                VertexFlags = 250,
            };

            int count = 3;
            for (int i = 0; i < count; i++)
            {
                double angle = worldIn.Rand.NextDouble() * 2 * Math.PI;
                float radius = 0.33f + 0.05f * (float)worldIn.Rand.NextDouble();
                float x = (float)(Math.Cos(angle) * radius);
                float z = (float)(Math.Sin(angle) * radius);

                Vec3d spawnPos = new Vec3d(posCenter.X + x, posCenterHeightLine, posCenter.Z + z);

                float tangentFactor = (float)Math.Cos(angle);
                float speedBase = 3.2f + 0.1f * (float)worldIn.Rand.NextDouble();
                // The tangential speed is the radius times the vertical speed, about 0.35 × 3.25 ≈
                // 1.14, along (-sin, cos). That direction is perpendicular to the radial direction
                // (cos, sin).
                float ascensionBiasXZStrength = radius * (speedBase * 1f);
                float vx = (float)(-Math.Sin(angle) * ascensionBiasXZStrength);
                float vz = (float)(Math.Cos(angle) * ascensionBiasXZStrength);
                float vy = speedBase;
                Vec3f velocity = new Vec3f(vx, vy, vz);

                // The spawn-to-centre vector is flattened and normalized, then multiplied by -2.5,
                // so it points outward. At angle 0 it is (2.5, 0, 0), which makes the final
                // velocity there about (2.5, 3.25, 1.14).
                Vec3f sink = new Vec3f(
                    (float)(posCenter.X - spawnPos.X),
                    0f,
                    (float)(posCenter.Z - spawnPos.Z)
                ).Normalize() * (-2.5f);

                velocity += sink;

                props.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);
                // Y is given a spread of 0.5, so the vertical speed varies around the computed
                // value from one spawn to the next.
                props.Velocity = new[]
                {
                    NatFloat.createUniform(velocity.X, 0f),
                    NatFloat.createUniform(velocity.Y, 0.5f),
                    NatFloat.createUniform(velocity.Z, 0f)
                };

                // The Y entry set here is replaced on the next line, so Y ends up with a quadratic
                // 0.4 evolve while X and Z use linear -0.1.
                props.VelocityEvolve = new[]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.1f),
                    EvolvingNatFloat.create(EnumTransformFunction.SMOOTHSTEP, 0f),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.1f)
                };
                props.VelocityEvolve[1] = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.4f);


                props.SelfPropelled = true;
                // This overrides the initializer's lifetime of 1 with spread 0.3 by 0.5 with
                // spread 0.05.
                props.LifeLength = NatFloat.createUniform(0.5f, 0.05f);
                props.TerrainCollision = false;

                manager.Spawn(props);
            }
        }
        /// <summary>
        /// Spawns one small motionless particle at a random point on the upper half of a sphere of
        /// radius 0.4 above the block, in the caller's colour.
        /// </summary>
        public void SpawnParticleElementalBrazierIdle(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn)
        {
            if (worldIn.Side.IsServer()) { return; }
            Vec3d posBase = new Vec3d(posIn.X + 0.5, posIn.Y + 0.66, posIn.Z + 0.5);
            float posBaseRangeMax = 0.38f;

            int colorR = rIn, colorG = gIn, colorB = bIn, colorA = aIn;
            int[] hsv = ColorUtil.RgbToHsvInts(colorR, colorG, colorB);

            AdvancedParticleProperties props = new AdvancedParticleProperties()
            {
                HsvaColor = new NatFloat[]
                {
            NatFloat.createUniform(hsv[0], 0),
            NatFloat.createUniform(hsv[1], 0),
            NatFloat.createUniform(hsv[2], 0),
            NatFloat.createUniform(colorA, 0)
                },
                Quantity = NatFloat.createUniform(1, 0),
                VelocityEvolve = new[]
                {
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f),
            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f)
                },
                Size = NatFloat.createUniform(0.5f, 0.05f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.3f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                LifeLength = NatFloat.createUniform(0.3f, 0.1f),
                GravityEffect = NatFloat.createUniform(0, 0),
                DieInAir = false,
                DieInLiquid = false,
                SelfPropelled = true,
                ParticleModel = EnumParticleModel.Quad,
                VertexFlags = 250,
                TerrainCollision = false
            };

            int count = 1;
            double fillFraction = 0.4;
            for (int i = 0; i < count; i++)
            {
                double angle = worldIn.Rand.NextDouble() * 2 * Math.PI;
                // ySample is in [0, 0.4), and rSample = sqrt(0.16 - y²) keeps the point on the
                // radius-0.4 sphere. For example, y = 0 gives r = 0.4 and y = 0.32 gives r = 0.24.
                double ySample = worldIn.Rand.NextDouble() * fillFraction;
                double rSample = Math.Sqrt(fillFraction * fillFraction - ySample * ySample);

                // The sphere's centre is 0.08 above posBase, and the basePos set below subtracts
                // 0.1. The net height is therefore posIn.Y + 0.64 + ySample.
                Vec3d spawnPos = new Vec3d(
                    posBase.X + Math.Cos(angle) * rSample,
                    posBase.Y + 0.08 + ySample,
                    posBase.Z + Math.Sin(angle) * rSample
                );

                // The settings below replace the initializer's velocity, velocity evolve, size,
                // opacity and lifetime. The particle that is spawned therefore has zero velocity,
                // a size near 0.065 and a life of about 0.45.
                AdvancedParticleProperties iParticle = props;

                iParticle.VelocityEvolve = new[]
                    {
            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0f),
            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0f),
            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0f)
                };
                iParticle.Velocity = new[]
                {
            NatFloat.createUniform(0f, 0),
            NatFloat.createUniform(0f, 0),
            NatFloat.createUniform(0f, 0)
                };
                iParticle.Size = NatFloat.createUniform(0.065f, 0.015f);
                iParticle.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.015f);
                iParticle.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.65f);
                iParticle.LifeLength = NatFloat.createUniform(0.45f, 0.1f);

                iParticle.basePos.Set(spawnPos.X, spawnPos.Y - 0.1f, spawnPos.Z);
                manager.Spawn(iParticle);
            }
        }
    }
}
