/*
 * Drives client-side particle effects for several powered blocks by mutating four shared
 * particle-property objects and handing them to an async particle manager. Every public method
 * follows the same path. It returns at once on the server. It then passes a random gate unless
 * `final` is set, and maps the power-status string onto five mutually exclusive flags. Finally it
 * places the spawn area around the block, sets velocity and a quantity multiplier from the
 * reduced-particles setting, and calls `Spawn`. Some methods share one property object, so each
 * call overwrites whatever an earlier call set on it.
 */
using dravolor.src.client.particle.block.utility;
using dravolor.src.system.enums;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {

        /// <summary>
        /// Spreads particles over a square area centred on the block whose width depends on
        /// runestonetierIn. `typeIn` selects the status flags. `final` forces a spawn instead of
        /// leaving it to chance.
        /// </summary>
        public void SpawnParticlePermafrostMatrixOuterArea(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn, int runestonetierIn)
        {
            // Particles are only spawned on the client. A server call returns before touching any
            // shared state, so the property objects keep their previous flags and positions.
            if (worldIn.Side.IsServer())
            {
                return;
            }
            // Separate generators supply the X, Y and Z offsets below. The gate and status mapping
            // do not use them; they read worldIn.Rand instead.
            Random xRandom = new();
            Random yRandom = new();
            Random zRandom = new();
            // NextDouble returns a value in [0, 1), so without `final` a spawn happens only when
            // the roll is above 0.8, about one call in five. A call that fails the gate changes
            // nothing at all.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                // Each branch compares typeIn with an enum member's name using the default
                // ordinal, case-sensitive Equals, so "On" matches nothing. A string that matches
                // no branch leaves all five flags as the previous call left them. A null typeIn
                // throws before any branch runs.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleBotanicalMatrix2Area.IsPortalOn = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
                }
                // Only the plain "on" status sets IsPortalOn; every requires-essence status keeps
                // it false and raises its own flag instead.
                if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    particleBotanicalMatrix2Area.IsPortalOn = true;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    particleBotanicalMatrix2Area.IsPortalOn = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = true;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    particleBotanicalMatrix2Area.IsPortalOn = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = true;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    particleBotanicalMatrix2Area.IsPortalOn = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = true;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
                }
                // After any matching branch exactly one flag is true, or none for "off", so the
                // particle object never carries two statuses at once.
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleBotanicalMatrix2Area.IsPortalOn = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = true;
                }
                // These stay zero for any tier other than 1 to 4. BasePos is then the block
                // centre, and each AddPos axis becomes Next(0, 0), which returns 0, plus
                // NextDouble() - 0.5, so the spread shrinks to a single block.
                int ParticleDistanceFromPosX = 0;
                int ParticleDistanceFromPosY = 0;
                int ParticleDistanceFromPosZ = 0;
                int ParticleOriginFromPosY = 0;
                int ParticleOriginFromPosXZ = 0;
                // In every tier the origin offset equals (distance - 1) / 2, the mean of Next(0,
                // distance), so the spread is centred on the block. Tier 1: distance 5 gives Next
                // values 0 to 4 with mean 2, matching origin offset 2.
                if (runestonetierIn == 1)
                {
                    //Animation Space:
                    ParticleDistanceFromPosX = 5;
                    ParticleDistanceFromPosY = 3;
                    ParticleDistanceFromPosZ = 5;
                    ParticleOriginFromPosY = 1;
                    ParticleOriginFromPosXZ = 2;
                }
                // Tier 2: distance 9 gives Next values 0 to 8 with mean 4, matching origin offset
                // 4, so the area is about nine blocks across in X and Z. Height stays at three
                // blocks in every tier.
                if (runestonetierIn == 2)
                {
                    //Animation Space:
                    ParticleDistanceFromPosX = 9;
                    ParticleDistanceFromPosY = 3;
                    ParticleDistanceFromPosZ = 9;
                    ParticleOriginFromPosY = 1;
                    ParticleOriginFromPosXZ = 4;
                }
                // Tier 3: distance 13 gives Next values 0 to 12 with mean 6, matching origin
                // offset 6.
                if (runestonetierIn == 3)
                {
                    //Animation Space:
                    ParticleDistanceFromPosX = 13;
                    ParticleDistanceFromPosY = 3;
                    ParticleDistanceFromPosZ = 13;
                    ParticleOriginFromPosY = 1;
                    ParticleOriginFromPosXZ = 6;
                }
                // Tier 4 repeats tier 3's numbers exactly, so the area stops growing after tier 3.
                if (runestonetierIn == 4)
                {
                    //Animation Space:
                    ParticleDistanceFromPosX = 13;
                    ParticleDistanceFromPosY = 3;
                    ParticleDistanceFromPosZ = 13;
                    ParticleOriginFromPosY = 1;
                    ParticleOriginFromPosXZ = 6;
                }
                // Moves the block centre back by the origin offsets so the random AddPos below can
                // reach both sides of it. For tier 2 at block (100, 64, 200): 100.5 - 4 = 96.5,
                // 64.5 - 1 = 63.5, 200.5 - 4 = 196.5. The float 0.5f is widened to double before
                // the addition.
                particleBotanicalMatrix2Area.BasePos.Set((double)posIn.X + 0.5f - (double)ParticleOriginFromPosXZ, (double)posIn.Y + 0.5f - (double)ParticleOriginFromPosY, (double)posIn.Z + 0.5f - (double)ParticleOriginFromPosXZ);
                // Each axis is an integer step from Next(0, distance) plus a fraction in [-0.5,
                // 0.5). For tier 2, X lies in [-0.5, 8.5), so with the base 96.5 from the example
                // the area spans about 96 to 105, centred on 100.5. Y lies in [-0.5, 2.5),
                // covering 63 to 66 around 64.5.
                particleBotanicalMatrix2Area.AddPos.Set(xRandom.Next(0, ParticleDistanceFromPosX) + (float)xRandom.NextDouble() - 0.5f, // XLength
                yRandom.Next(0, ParticleDistanceFromPosY) + (float)yRandom.NextDouble() - 0.5f, // YHeight
                zRandom.Next(0, ParticleDistanceFromPosZ) + (float)zRandom.NextDouble() - 0.5f); // ZWidth

                // Velocity is reset on every call so no value from an earlier call carries over
                // into this spawn.
                particleBotanicalMatrix2Area.AddVelocity.Set(0f, 0f, 0f);
                // This effect uses the largest multiplier here, 4, because it covers many blocks.
                // Reduced-particles mode lowers it to 1, a quarter of the normal amount.
                float quantityMul = 4f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantityMul = 1f;
                }
                particleBotanicalMatrix2Area.QuantityMul = quantityMul;
                // The shared object is handed over only after flags, positions, velocity and
                // quantity are all set, so every spawn sees one consistent configuration.
                manager.Spawn(particleBotanicalMatrix2Area);
            }
        }

        /// <summary>
        /// Single-block variant driving particleBotanicalMatrix1Area. It shares the server check,
        /// random gate and status mapping with the outer-area method but has no tier, so the area
        /// is always one block around the centre.
        /// </summary>
        public void SpawnParticlePermafrostMatrix(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }
            Random xRandom = new();
            Random yRandom = new();
            Random zRandom = new();
            // Same gate as above: about one call in five spawns unless `final` is true, and a
            // skipped call leaves particleBotanicalMatrix1Area untouched.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                // Same exclusive mapping as the outer-area method. An unmatched string keeps the
                // previous flags, and a null one throws.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleBotanicalMatrix1Area.IsPortalOn = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    particleBotanicalMatrix1Area.IsPortalOn = true;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    particleBotanicalMatrix1Area.IsPortalOn = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = true;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    particleBotanicalMatrix1Area.IsPortalOn = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = true;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    particleBotanicalMatrix1Area.IsPortalOn = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = true;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleBotanicalMatrix1Area.IsPortalOn = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = true;
                }
                // BasePos is the exact block centre with no tier offset, because this effect stays
                // within one block.
                particleBotanicalMatrix1Area.BasePos.Set((double)posIn.X + 0.5f, (double)posIn.Y + 0.5f, (double)posIn.Z + 0.5f);
                // Each axis gets NextDouble() - 0.5, a value in [-0.5, 0.5). For example, a roll
                // of 0.2 gives -0.3, so particles stay inside the unit cube around the centre.
                particleBotanicalMatrix1Area.AddPos.Set((double)xRandom.NextDouble() - 0.5f, (double)yRandom.NextDouble() - 0.5f, (double)zRandom.NextDouble() - 0.5f);
                particleBotanicalMatrix1Area.AddVelocity.Set(0f, 0f, 0f);
                // Reduced mode divides the multiplier by ten, from 0.05 to 0.005. It stays far
                // below the outer area's 4 because this area is a single block.
                float quantityMul = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantityMul = 0.005f;
                }
                particleBotanicalMatrix1Area.QuantityMul = quantityMul;
                // Spawns immediately after configuration, in the same call that set the flags.
                manager.Spawn(particleBotanicalMatrix1Area);
            }
        }

        /// <summary>
        /// Drives particleStabilityStabilizerArea for one block. It is identical in logic to
        /// SpawnParticlePortcullis and SpawnParticleArcaneRotor, and all three write the same
        /// object, so they must not be interleaved between setting a field and spawning.
        /// </summary>
        public void SpawnParticleEternalForge(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }
            Random xRandom = new();
            Random yRandom = new();
            Random zRandom = new();
            // Same one-in-five gate. A call on the server or a failed roll leaves the shared
            // stabilizer object as the last of the three methods configured it.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                // Exclusive status mapping on the shared stabilizer object. Because the object is
                // shared, an unmatched typeIn here keeps flags possibly written by the Portcullis
                // or ArcaneRotor method.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = true;
                }
                // Centre of the block; each axis is then offset by a value in [-0.5, 0.5) on the
                // next line.
                particleStabilityStabilizerArea.BasePos.Set((double)posIn.X + 0.5f, (double)posIn.Y + 0.5f, (double)posIn.Z + 0.5f);
                particleStabilityStabilizerArea.AddPos.Set((double)xRandom.NextDouble() - 0.5f, (double)yRandom.NextDouble() - 0.5f, (double)zRandom.NextDouble() - 0.5f);
                particleStabilityStabilizerArea.AddVelocity.Set(0f, 0f, 0f);
                // 0.05 normally and 0.005 in reduced mode, the same tenfold cut used by the other
                // single-block effects.
                float quantityMul = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantityMul = 0.005f;
                }
                particleStabilityStabilizerArea.QuantityMul = quantityMul;
                manager.Spawn(particleStabilityStabilizerArea);
            }
        }

        /// <summary>
        /// Same steps and numbers as SpawnParticleEternalForge, on the same shared
        /// particleStabilityStabilizerArea. Calling either method fully overwrites flags, BasePos,
        /// AddPos, AddVelocity and QuantityMul before spawning.
        /// </summary>
        public void SpawnParticlePortcullis(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }
            Random xRandom = new();
            Random yRandom = new();
            Random zRandom = new();
            // Same gate: `final` forces the spawn, otherwise a roll above 0.8 is needed.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                // Same exclusive flag mapping as SpawnParticleEternalForge, written into the same
                // object.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = true;
                }
                // Unit-cube placement around the block centre, identical to the other stabilizer
                // methods.
                particleStabilityStabilizerArea.BasePos.Set((double)posIn.X + 0.5f, (double)posIn.Y + 0.5f, (double)posIn.Z + 0.5f);
                particleStabilityStabilizerArea.AddPos.Set((double)xRandom.NextDouble() - 0.5f, (double)yRandom.NextDouble() - 0.5f, (double)zRandom.NextDouble() - 0.5f);
                particleStabilityStabilizerArea.AddVelocity.Set(0f, 0f, 0f);
                // Tenfold reduction in reduced mode, from 0.05 to 0.005.
                float quantityMul = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantityMul = 0.005f;
                }
                particleStabilityStabilizerArea.QuantityMul = quantityMul;
                manager.Spawn(particleStabilityStabilizerArea);
            }
        }

        /// <summary>
        /// Third user of particleStabilityStabilizerArea, with the same gate, mapping, placement
        /// and quantities as the Eternal Forge and Portcullis methods.
        /// </summary>
        public void SpawnParticleArcaneRotor(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }
            Random xRandom = new();
            Random yRandom = new();
            Random zRandom = new();
            // Same gate as the other methods: roughly one call in five spawns when `final` is
            // false.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                // Same exclusive mapping; a status string with no match keeps the flags from
                // whichever stabilizer method ran last.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = true;
                }
                // Block centre plus a random offset in [-0.5, 0.5) per axis on the next line,
                // giving a one-block area.
                particleStabilityStabilizerArea.BasePos.Set((double)posIn.X + 0.5f, (double)posIn.Y + 0.5f, (double)posIn.Z + 0.5f);
                particleStabilityStabilizerArea.AddPos.Set((double)xRandom.NextDouble() - 0.5f, (double)yRandom.NextDouble() - 0.5f, (double)zRandom.NextDouble() - 0.5f);
                particleStabilityStabilizerArea.AddVelocity.Set(0f, 0f, 0f);
                // 0.05 normally, 0.005 in reduced mode.
                float quantityMul = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantityMul = 0.005f;
                }
                particleStabilityStabilizerArea.QuantityMul = quantityMul;
                manager.Spawn(particleStabilityStabilizerArea);
            }
        }

        /// <summary>
        /// Single-block effect on particleMagicBridgeArea that, unlike the others, uses a fixed
        /// vertical offset and a randomly chosen downward velocity.
        /// </summary>
        public void SpawnParticleMagicBridge(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }
            Random xRandom = new();
            Random yRandom = new();
            Random zRandom = new();
            // Same gate: `final` or a roll above 0.8.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                // Same exclusive mapping of typeIn onto the five flags as the other methods.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleMagicBridgeArea.IsPortalOn = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    particleMagicBridgeArea.IsPortalOn = true;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    particleMagicBridgeArea.IsPortalOn = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceNeutral = true;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    particleMagicBridgeArea.IsPortalOn = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceLight = true;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    particleMagicBridgeArea.IsPortalOn = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceDark = true;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceAnything = false;
                }
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleMagicBridgeArea.IsPortalOn = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceAnything = true;
                }
                // Block centre, as in the other single-block methods.
                particleMagicBridgeArea.BasePos.Set((double)posIn.X + 0.5f, (double)posIn.Y + 0.5f, (double)posIn.Z + 0.5f);
                // X and Z get a random offset in [-0.5, 0.5), but Y is a constant, so every spawn
                // shares the same vertical offset instead of a random one.
                particleMagicBridgeArea.AddPos.Set((double)xRandom.NextDouble() - 0.5f, 0.4000000059604645, (double)zRandom.NextDouble() - 0.5f);
                // Next(1, 101) returns an integer from 1 to 100 inclusive, because the upper bound
                // is exclusive.
                int ChanceToVelocity = worldIn.Rand.Next(1, 101);
                // Values 90 through 100 are 11 of the 100 possible outcomes, so about 11% of
                // spawns use the faster -0.25 downward velocity. The other 89% use -0.05.
                if (ChanceToVelocity >= 90)
                {
                    particleMagicBridgeArea.AddVelocity.Set(0f, -0.25f, 0f);
                }
                else
                {
                    particleMagicBridgeArea.AddVelocity.Set(0f, -0.05f, 0f);
                }
                float quantityMul = 3f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantityMul = 1f;
                }
                // Configuration is complete, so the multiplier and spawn call finish the same
                // sequence used by every other method.
                particleMagicBridgeArea.QuantityMul = quantityMul;
                manager.Spawn(particleMagicBridgeArea);
            }
        }
    }
}
