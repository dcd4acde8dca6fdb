/*
 * Builds client-side particle effects for magic station blocks; each public method is one effect,
 * called with the async particle manager, the world and a block position. Every method returns at
 * once on the server, so only the client spawns anything. The Nexus, Prism and Rift Weaver effects
 * change shared particle property instances held by the class (position, velocity, quantity and
 * mode flags) just before each spawn. Any setting a call leaves alone therefore carries over from
 * the previous call. The Mana Vault and Mana Distillery effects instead build fresh property
 * objects from an RGBA colour the caller gives, and spawn several beams or wisps in a loop.
 * Several effects lower the quantity when the reduced-particles config flag is set.
 */
using System;
using dravolor.src.client.particle.block.magicstation;
using dravolor.src.client.particle.block.utility;
using dravolor.src.client.particle.spelleffect;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// Spawns one burst from the shared dark-processing properties, centred in the block, with
        /// a random velocity kick on each axis. Unless final is set, it fires only when a roll
        /// exceeds 0.8, about one call in five, so a caller can invoke it every tick for a sparse
        /// effect and pass final to force a last burst. The quantity stays at 1 whatever the
        /// reduced-particles setting is.
        /// </summary>
        public void SpawnParticleNexusDarkProcessing(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, float lifelengthmodifierIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            // Used only for the velocity kick: each component is NextDouble minus 0.5, which gives
            // a range from -0.5 up to, but not including, 0.5.
            Random rand = new Random();

            // final skips the random gate; otherwise NextDouble must land in (0.8, 1), about a 20%
            // chance.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {

                particleNexusDarkProcessing.BasePos.Set((float)posIn.X + 0.5f, (float)posIn.Y + 0.5f, (float)posIn.Z + 0.5f);
                particleNexusDarkProcessing.AddVelocity.Set((float)(rand.NextDouble() - 0.5), (float)(rand.NextDouble() - 0.5), (float)(rand.NextDouble() - 0.5));
                particleNexusDarkProcessing.QuantityMul = 1f;

                // Scales the lifetime of this burst; it is stored on the shared instance, so it
                // stays until the next call sets it again.
                particleNexusDarkProcessing.LifeLengthModifier = lifelengthmodifierIn;

                manager.Spawn(particleNexusDarkProcessing);
            }
        }
        /// <summary>
        /// Spawns the Nexus power-state area effect, setting one of six mode flags on the shared
        /// particle instance from typeIn before spawning. typeIn must match an
        /// EOculusCorePowerStatus member name exactly, because the comparison is an ordinal string
        /// equality. A string that matches no member leaves the flags as the previous call set
        /// them, and a null typeIn throws once the random gate lets the call through.
        /// </summary>
        public void SpawnParticleNexusOn(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, float lifelengthmodifierIn, string typeIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            // Three separate generators, one for each axis of the position offset below.
            Random randA = new Random();
            Random randB = new Random();
            Random randC = new Random();

            if (final || worldIn.Rand.NextDouble() > 0.8)
            {

                // Each branch sets at most one flag true and clears all the others, so the flags
                // stay mutually exclusive whatever state the previous call left.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleNexusOnArea.IsPortalOn = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceLight = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceDark = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    particleNexusOnArea.IsPortalOn = true;
                    particleNexusOnArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceLight = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceDark = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    particleNexusOnArea.IsPortalOn = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceNeutral = true;
                    particleNexusOnArea.IsPortalOnRequiresEssenceLight = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceDark = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    particleNexusOnArea.IsPortalOn = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceLight = true;
                    particleNexusOnArea.IsPortalOnRequiresEssenceDark = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    particleNexusOnArea.IsPortalOn = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceLight = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceDark = true;
                    particleNexusOnArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleNexusOnArea.IsPortalOn = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceLight = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceDark = false;
                    particleNexusOnArea.IsPortalOnRequiresEssenceAnything = true;
                }


                particleNexusOnArea.BasePos.Set((float)posIn.X + 0.5f, (float)posIn.Y + 0.5f, (float)posIn.Z + 0.5f);
                // The offset spreads particles across the block. x and z land in [-0.5, 0.5)
                // around the centre and y in [-0.95, 0.05), so almost all start below the centre;
                // for example, a y roll of 0.2 gives -0.75.
                particleNexusOnArea.AddPos.Set((float)randA.NextDouble() - 0.5f, (float)randB.NextDouble() - 0.95f, (float)randC.NextDouble() - 0.5f);
                particleNexusOnArea.AddVelocity.Set(0f, 0f, 0f);

                // Normal mode doubles the base quantity; reduced mode uses the base quantity
                // unchanged.
                float multiplier = 2f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true)
                {
                    multiplier = 1f;
                }

                particleNexusOnArea.QuantityMul = multiplier;

                particleNexusOnArea.LifeLengthModifier = lifelengthmodifierIn;

                manager.Spawn(particleNexusOnArea);
            }
        }

        #region - BLOCKS - MAGIC STATIONS / MANA VAULT & MANA DISTILLERY------------------------------------------------------------------------------
        /// <summary>
        /// Spawns three coloured beams that start on a ring above the block and shoot upward while
        /// swirling around it. Each beam takes a random angle, a ring radius of 0.33 to 0.38 and an
        /// upward strength of 3.2 to 3.3. Its velocity is a tangential part plus a push away from
        /// the centre. The same property object is re-aimed and spawned once per beam.
        /// </summary>
        public void SpawnParticleManaVaultProcessing(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            Vec3d pos = new Vec3d(posIn.X + 0.5, posIn.Y + 0.5, posIn.Z + 0.5);
            // Beams start 0.85 above the block base. pos is the block centre and supplies only the
            // x and z of the ring.
            float HoverY = posIn.Y + 0.85f;
            int r = rIn;
            int g = gIn;
            int b = bIn;
            int alpha = aIn;

            // The caller's RGB is converted to HSV because the particle colour is given as HSVA.
            // Every colour term has zero variance, so all beams share one exact colour and alpha.
            int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
            AdvancedParticleProperties heartBeam = new AdvancedParticleProperties
            {
                HsvaColor = new[] {
                    NatFloat.createUniform(hsv[0], 0),
                    NatFloat.createUniform(hsv[1], 0),
                    NatFloat.createUniform(hsv[2], 0),
                    NatFloat.createUniform(alpha, 0)
                },
                Quantity = NatFloat.createUniform(1, 0),
                Size = NatFloat.createUniform(0.25f, 0.05f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                GravityEffect = NatFloat.createUniform(0.0f, 0),
                LifeLength = NatFloat.createUniform(1f, 0.3f),
                ParticleModel = EnumParticleModel.Quad,
                DieInAir = false,
                DieInLiquid = false,
                SelfPropelled = true,
                VertexFlags = 0xFA
            };


            float beamRotations = 3;

            // beamRotations is a float, but the loop still runs for i = 0, 1 and 2, giving three
            // beams per call.
            for (int i = 0; i < beamRotations; i++)
            {

                // Pick a circle point and calculate a beam base position
                double angle = worldIn.Rand.NextDouble() * GameMath.TWOPI;

                // This is the horizontal ring radius, 0.33 to just under 0.38. It sets the start
                // offset from the centre and also scales the sideways motion.
                float beamVerticalOffset = (float)(0.33f + worldIn.Rand.NextDouble() * 0.05f);
                float sinOffset = (float)(Math.Cos(angle) * beamVerticalOffset);
                float cosOffset = (float)(Math.Sin(angle) * beamVerticalOffset);
                Vec3d beamBasePos1 = new Vec3d(pos.X + sinOffset, HoverY, pos.Z + cosOffset);

                // Calculate the backwards fling effect with some randomness
                float backwardsStrength = (float)(3.2f + worldIn.Rand.NextDouble() * 0.1f);
                // (-sin, cos) is perpendicular to the radius, so this part makes the beam swirl
                // around the block. With angle 0, radius 0.35 and strength 3.25 it gives x = 0 and
                // z ≈ 1.14, while the vertical speed is the full 3.25.
                float xMot = (float)(-Math.Sin(angle) * beamVerticalOffset * backwardsStrength);
                float zMot = (float)(Math.Cos(angle) * beamVerticalOffset * backwardsStrength);
                // The vector added below runs from the centre towards the start point and has
                // length 2.5, so it points away from the centre. At angle 0 the start lies at +x,
                // centre minus start normalises to (-1, 0, 0), and times -2.5 that is (2.5, 0, 0).
                // The combined velocity is then about (2.5, 3.25, 1.14).
                Vec3f beamMotion = new Vec3f(xMot, backwardsStrength, zMot);

                // Additional motion towards the heart center
                Vec3f beamMotion2 = new Vec3f((float)(pos.X - beamBasePos1.X), 0, (float)(pos.Z - beamBasePos1.Z)).Normalize() * -2.5f;

                // Combine both motions
                beamMotion += beamMotion2;

                // Assign pos & motion to heart beam
                heartBeam.basePos.Set(beamBasePos1.X, beamBasePos1.Y, beamBasePos1.Z);
                // Only the vertical term has variance (±0.5), so beams rise to different heights;
                // x and z are fixed for each beam.
                heartBeam.Velocity = new NatFloat[] {
                    NatFloat.createUniform(beamMotion.X, 0),
                    NatFloat.createUniform(beamMotion.Y, 0.5f),
                    NatFloat.createUniform(beamMotion.Z, 0)
                };

                // Heart beam pushed towards the center while moving up in the air
                heartBeam.VelocityEvolve = new[]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.1f),
                    EvolvingNatFloat.create(EnumTransformFunction.SMOOTHSTEP, 0),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.1f)
                };
                // This replaces the SMOOTHSTEP entry just set, so vertical velocity evolves
                // quadratically with factor 0.4, while x and z decay linearly by -0.1.
                heartBeam.VelocityEvolve[1] = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.4f);
                heartBeam.SelfPropelled = true;
                // Overrides the 1 ± 0.3 lifetime from the initializer, so every beam lives 0.45 to
                // 0.55.
                heartBeam.LifeLength = NatFloat.createUniform(0.5f, 0.05f);
                heartBeam.TerrainCollision = false;


                // Spawns with this iteration's settings; the next iteration overwrites position
                // and velocity on the same object.
                manager.Spawn(heartBeam);
            }

        }

        /// <summary>
        /// Spawns three wisps that drift upward from random points in a disc of radius 0.38, set
        /// 0.66 above the block base, in the caller's colour. Each wisp has no sideways speed and
        /// an upward speed of 1.1 to 1.15, and lives 0.3 ± 0.1 while it shrinks and fades out. The
        /// property object is built once and re-aimed before each spawn.
        /// </summary>
        public void SpawnParticleManaVaultIdle(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            Vec3d pos = new Vec3d(posIn.X + 0.5, posIn.Y + 0.66, posIn.Z + 0.5);
            float radius = 0.38f;
            int r = rIn;
            int g = gIn;
            int b = bIn;
            int alpha = aIn;

            int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
            AdvancedParticleProperties resoniteWisp = new AdvancedParticleProperties
            {
                HsvaColor = new[] {
                    NatFloat.createUniform(hsv[0], 0),
                    NatFloat.createUniform(hsv[1], 0),
                    NatFloat.createUniform(hsv[2], 0),
                    NatFloat.createUniform(alpha, 0)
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
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                LifeLength = NatFloat.createUniform(0.3f, 0.1f),
                GravityEffect = NatFloat.createUniform(0.0f, 0),
                DieInAir = false,
                DieInLiquid = false,
                SelfPropelled = true,
                ParticleModel = EnumParticleModel.Quad,
                VertexFlags = 0xFA,
                TerrainCollision = false
            };

            for (int i = 0; i < 3; i++)
            {

                // Worked example for the distance below: rolls under 0.25 give a distance under
                // 0.38 × 0.5 = 0.19. That inner circle holds a quarter of the disc's area,
                // matching the quarter of rolls that land in it.
                double angle = worldIn.Rand.NextDouble() * GameMath.TWOPI;
                double dist = radius * Math.Sqrt(worldIn.Rand.NextDouble()); // square root to create even circle distribution
                float sinOffset = (float)(Math.Cos(angle) * dist);
                float cosOffset = (float)(Math.Sin(angle) * dist);
                Vec3d basePos1 = new Vec3d(pos.X + sinOffset, pos.Y, pos.Z + cosOffset);

                Vec3f motion = new Vec3f(0, 0.1f + 0.05f * (float)worldIn.Rand.NextDouble(), 0);

                // This is the only velocity set. x and z stay zero, so wisps rise straight up from
                // their disc point, and VelocityEvolve shapes the rise.
                float strength = 1.1f + 0.05f * (float)worldIn.Rand.NextDouble();

                resoniteWisp.Velocity = new[] {
                    NatFloat.createUniform(0,    0),
                    NatFloat.createUniform(strength, 0),
                    NatFloat.createUniform(0,    0) };
                resoniteWisp.basePos.Set(basePos1.X, basePos1.Y, basePos1.Z);

                manager.Spawn(resoniteWisp);
            }

        }

        /// <summary>
        /// Builds the same three-beam pattern as SpawnParticleManaVaultProcessing with identical
        /// numbers. It is a separate copy, so a change to the vault beams does not carry over here.
        /// </summary>
        public void SpawnParticleManaDistilleryProcessing(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            Vec3d pos = new Vec3d(posIn.X + 0.5, posIn.Y + 0.5, posIn.Z + 0.5);
            float HoverY = posIn.Y + 0.85f;
            int r = rIn;
            int g = gIn;
            int b = bIn;
            int alpha = aIn;

            int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
            AdvancedParticleProperties heartBeam = new AdvancedParticleProperties
            {
                HsvaColor = new[] {
                    NatFloat.createUniform(hsv[0], 0),
                    NatFloat.createUniform(hsv[1], 0),
                    NatFloat.createUniform(hsv[2], 0),
                    NatFloat.createUniform(alpha, 0)
                },
                Quantity = NatFloat.createUniform(1, 0),
                Size = NatFloat.createUniform(0.25f, 0.05f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                GravityEffect = NatFloat.createUniform(0.0f, 0),
                LifeLength = NatFloat.createUniform(1f, 0.3f),
                ParticleModel = EnumParticleModel.Quad,
                DieInAir = false,
                DieInLiquid = false,
                SelfPropelled = true,
                VertexFlags = 0xFA
            };


            float beamRotations = 3;

            for (int i = 0; i < beamRotations; i++)
            {

                // Pick a circle point and calculate a beam base position
                double angle = worldIn.Rand.NextDouble() * GameMath.TWOPI;

                // Ring radius of 0.33 to 0.38, as in the vault beams; it also scales the swirl
                // speed.
                float beamVerticalOffset = (float)(0.33f + worldIn.Rand.NextDouble() * 0.05f);
                float sinOffset = (float)(Math.Cos(angle) * beamVerticalOffset);
                float cosOffset = (float)(Math.Sin(angle) * beamVerticalOffset);
                Vec3d beamBasePos1 = new Vec3d(pos.X + sinOffset, HoverY, pos.Z + cosOffset);

                // Calculate the backwards fling effect with some randomness
                float backwardsStrength = (float)(3.2f + worldIn.Rand.NextDouble() * 0.1f);
                // The tangential direction (-sin, cos) makes the beam swirl; the vector added
                // below points away from the centre with length 2.5.
                float xMot = (float)(-Math.Sin(angle) * beamVerticalOffset * backwardsStrength);
                float zMot = (float)(Math.Cos(angle) * beamVerticalOffset * backwardsStrength);
                Vec3f beamMotion = new Vec3f(xMot, backwardsStrength, zMot);

                // Additional motion towards the heart center
                Vec3f beamMotion2 = new Vec3f((float)(pos.X - beamBasePos1.X), 0, (float)(pos.Z - beamBasePos1.Z)).Normalize() * -2.5f;

                // Combine both motions
                beamMotion += beamMotion2;

                // Assign pos & motion to heart beam
                heartBeam.basePos.Set(beamBasePos1.X, beamBasePos1.Y, beamBasePos1.Z);
                heartBeam.Velocity = new NatFloat[] {
                    NatFloat.createUniform(beamMotion.X, 0),
                    NatFloat.createUniform(beamMotion.Y, 0.5f),
                    NatFloat.createUniform(beamMotion.Z, 0)
                };

                // Heart beam pushed towards the center while moving up in the air
                heartBeam.VelocityEvolve = new[]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.1f),
                    EvolvingNatFloat.create(EnumTransformFunction.SMOOTHSTEP, 0),
                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.1f)
                };
                // As in the vault beams, this overwrites the SMOOTHSTEP entry, so the vertical
                // term evolves quadratically.
                heartBeam.VelocityEvolve[1] = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.4f);
                heartBeam.SelfPropelled = true;
                // Every beam lives 0.45 to 0.55, replacing the initializer's 1 ± 0.3.
                heartBeam.LifeLength = NatFloat.createUniform(0.5f, 0.05f);
                heartBeam.TerrainCollision = false;


                manager.Spawn(heartBeam);
            }

        }

        /// <summary>
        /// Produces the same disc-of-wisps effect as SpawnParticleManaVaultIdle, with the same
        /// radius, height, colour handling and speeds, kept as a separate copy.
        /// </summary>
        public void SpawnParticleManaDistilleryIdle(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            Vec3d pos = new Vec3d(posIn.X + 0.5, posIn.Y + 0.66, posIn.Z + 0.5);
            float radius = 0.38f;
            int r = rIn;
            int g = gIn;
            int b = bIn;
            int alpha = aIn;

            int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
            AdvancedParticleProperties resoniteWisp = new AdvancedParticleProperties
            {
                HsvaColor = new[] {
                    NatFloat.createUniform(hsv[0], 0),
                    NatFloat.createUniform(hsv[1], 0),
                    NatFloat.createUniform(hsv[2], 0),
                    NatFloat.createUniform(alpha, 0)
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
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                LifeLength = NatFloat.createUniform(0.3f, 0.1f),
                GravityEffect = NatFloat.createUniform(0.0f, 0),
                DieInAir = false,
                DieInLiquid = false,
                SelfPropelled = true,
                ParticleModel = EnumParticleModel.Quad,
                VertexFlags = 0xFA,
                TerrainCollision = false
            };

            for (int i = 0; i < 3; i++)
            {

                double angle = worldIn.Rand.NextDouble() * GameMath.TWOPI;
                // As in the vault wisps, the square root keeps points spread evenly over the disc
                // of radius 0.38.
                double dist = radius * Math.Sqrt(worldIn.Rand.NextDouble()); // square root to create even circle distribution
                float sinOffset = (float)(Math.Cos(angle) * dist);
                float cosOffset = (float)(Math.Sin(angle) * dist);
                Vec3d basePos1 = new Vec3d(pos.X + sinOffset, pos.Y, pos.Z + cosOffset);

                Vec3f motion = new Vec3f(0, 0.1f + 0.05f * (float)worldIn.Rand.NextDouble(), 0);

                // Upward speed of 1.1 to 1.15; with zero x and z, the wisps rise straight up.
                float strength = 1.1f + 0.05f * (float)worldIn.Rand.NextDouble();

                resoniteWisp.Velocity = new[] {
                    NatFloat.createUniform(0,    0),
                    NatFloat.createUniform(strength, 0),
                    NatFloat.createUniform(0,    0) };
                resoniteWisp.basePos.Set(basePos1.X, basePos1.Y, basePos1.Z);

                manager.Spawn(resoniteWisp);
            }

        }
        #endregion

        #region - BLOCKS - MAGIC STATIONS / SANCTUM OF TRANSPOSITION-------------------------------------------------------------------------------------------
        /// <summary>
        /// Spawns a downward burst of random light colours over the Sanctum block, using the shared
        /// ParticleSpellEffect_BurstDown1Type1 properties. It sends them through
        /// worldIn.SpawnParticles rather than the async manager, which this method does not use.
        /// The same one-in-five gate applies unless final is set.
        /// </summary>
        public void SpawnParticleSanctumUpgradeReady1(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                // Next(105) returns 0 to 104, so each colour channel falls in 100 to 204 and alpha
                // in 220 to 254. This gives pale mixed tints that differ with every burst.
                ParticleSpellEffect_BurstDown1Type1.RedColor = 100 + worldIn.Rand.Next(105);
                ParticleSpellEffect_BurstDown1Type1.GreenColor = 100 + worldIn.Rand.Next(105);
                ParticleSpellEffect_BurstDown1Type1.BlueColor = 100 + worldIn.Rand.Next(105);
                ParticleSpellEffect_BurstDown1Type1.AlphaColor = 220 + worldIn.Rand.Next(35);
                ParticleSpellEffect_BurstDown1Type1.SizeModifier = 0.5f;
                ParticleSpellEffect_BurstDown1Type1.VertexFlagsModifier = 250;
                // The base is the block's corner, not its centre. The AddPos below spans one block
                // in x and z and 0.4 upward, covering the block's footprint.
                ParticleSpellEffect_BurstDown1Type1.BasePos.Set(posIn.X, posIn.Y, posIn.Z);
                ParticleSpellEffect_BurstDown1Type1.AddPos.Set(1, 0.4f, 1);
                // Quantity and lifetime are fixed here; this effect ignores the reduced-particles
                // setting.
                ParticleSpellEffect_BurstDown1Type1.QuantityModifier = 3f;
                ParticleSpellEffect_BurstDown1Type1.LifeLengthModifier = 2.5f;

                worldIn.SpawnParticles(ParticleSpellEffect_BurstDown1Type1, null);
            }
        }
        #endregion

        #region - BLOCKS - MAGIC STATIONS / THE PRISM OF DUPLICATION----------------------------------------------------------------------------
        /// <summary>
        /// Spawns the Prism of Duplication area effect at a random spot in a 3 by 3 area centred on
        /// the block, at the block's base height. Only typeIn "normal" sets the school flags,
        /// selecting alteration. Any other value leaves whichever flags the previous call set.
        /// </summary>
        public void SpawnParticleDuplicationArray(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            Random randA = new Random();
            Random randC = new Random();

            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                if (typeIn.Equals("normal"))
                {
                    particlePrismOfDuplicationArea.IsAlteration = true;
                    particlePrismOfDuplicationArea.IsInvocation = false;
                    particlePrismOfDuplicationArea.IsEnchantment = false;
                    particlePrismOfDuplicationArea.IsConjuration = false;
                }

                particlePrismOfDuplicationArea.BasePos.Set((float)posIn.X + 0.5f, (float)posIn.Y, (float)posIn.Z + 0.5f);
                // Each of x and z is 3 × roll − 1.5, giving the range [-1.5, 1.5); for example, a
                // roll of 0.9 gives 1.2. y gets no offset, so particles stay at the block base.
                particlePrismOfDuplicationArea.AddPos.Set((float)(3 * randA.NextDouble() - 1.5f), 0, (float)(3 * randC.NextDouble() - 1.5f));
                particlePrismOfDuplicationArea.AddVelocity.Set(0f, 0f, 0f);


                // Reduced mode cuts the quantity tenfold, from 0.5 to 0.05.
                float multiplier = 0.5f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true)
                {
                    multiplier = 0.05f;
                }

                particlePrismOfDuplicationArea.QuantityMul = multiplier;


                manager.Spawn(particlePrismOfDuplicationArea);
            }
        }
        #endregion

        #region - BLOCKS - MAGIC STATIONS / THE RIFT WEAVER--------------------------------------------------------------------------------------
        /// <summary>
        /// Spawns the Rift Weaver ready burst from the shared properties, 0.8 above the block base,
        /// with a random size and a random velocity kick. Unless final is set, it fires only on
        /// about one call in five.
        /// </summary>
        public void SpawnParticleRiftWeaverReady(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, float lifelengthmodifierIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            Random rand = new Random();

            if (final || worldIn.Rand.NextDouble() > 0.8)
            {

                particleRiftWeaverReady.BasePos.Set((float)posIn.X + 0.5f, (float)posIn.Y + 0.8f, (float)posIn.Z + 0.5f);
                // The size multiplier is (0.3625 + up to 0.25) / 2, so 0.18125 to just under
                // 0.30625. For example, a roll of 0.5 gives (0.3625 + 0.125) / 2 = 0.24375.
                particleRiftWeaverReady.SizeMul = ((float)(0.3625f + worldIn.Rand.NextDouble()*0.25))/2f;
                // Each velocity component is roll − 0.5, so from -0.5 up to but not including 0.5,
                // using the local generator rather than the world's.
                particleRiftWeaverReady.AddVelocity.Set((float)(rand.NextDouble() - 0.5), (float)(rand.NextDouble() - 0.5), (float)(rand.NextDouble() - 0.5));

                // Reduced mode cuts the quantity tenfold, from 1.05 to 0.105.
                float multiplier = 1.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true)
                {
                    multiplier = 0.105f;
                }

                particleRiftWeaverReady.QuantityMul = multiplier;

                // The lifetime scale comes from the caller and stays on the shared instance until
                // the next call sets it.
                particleRiftWeaverReady.LifeLengthModifier = lifelengthmodifierIn;

                manager.Spawn(particleRiftWeaverReady);
            }
        }
        #endregion
    }
}
