/*
 * Spawns client-side particle effects for several blocks by reconfiguring long-lived particle
 * objects held in fields and handing them to the async particle manager. Each spawner returns at
 * once on the server and randomly skips most non-final calls. It maps a status string onto five
 * boolean flags, places the particles relative to the block, picks a quantity from the
 * reduced-particles setting, and then spawns. The fields are reused across calls, so each call
 * overwrites what the previous one wrote. Each field must hold an instance before its spawner
 * runs, because none is checked for null.
 */
using System;
using dravolor.src.client.particle.block.magicstation;
using dravolor.src.client.particle.block.utility;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.particle {

    public partial class ParticleSystemRM {
        /// <summary>
        /// Shared by SpawnParticleCruciblePortal and SpawnParticleThaumicFoundryPortal. Whichever
        /// of the two runs last decides the flags, position and quantity this object carries at its
        /// next spawn.
        /// </summary>
        public ParticleOculusPortalArea particleOculusPortalArea;
        /// <summary>
        /// Written only by SpawnParticleStabilityStabilizer. It receives the same five status
        /// flags, taken from the same status enum as the portal object, but its state is
        /// independent of the portal object.
        /// </summary>
        public ParticleStabilityStabilizerArea particleStabilityStabilizerArea;
        /// <summary>
        /// Written only by SpawnParticleBotanicalMatrix. It is reconfigured in place on each call
        /// rather than replaced.
        /// </summary>
        public ParticleBotanicalMatrix1Area particleBotanicalMatrix1Area;
        /// <summary>
        /// Written only by SpawnParticleBotanicalMatrixOuterArea. That method's tier-dependent base
        /// and offset place this object's particles over a square of block columns around the given
        /// position.
        /// </summary>
        public ParticleBotanicalMatrix2Area particleBotanicalMatrix2Area;
        /// <summary>
        /// Written only by SpawnParticleBotanicalMatrixBurst, the one spawner that sets a random
        /// velocity plus lifetime, size and vertex multipliers instead of a position offset.
        /// </summary>
        public ParticleBotanicalMatrixBurst particleBotanicalMatrixBurst;

        /// <summary>
        /// Configures the shared portal object from a status name and a block position, then queues
        /// it on the manager. The status is compared with enum member names through case-sensitive
        /// string equality, so callers must pass exactly the ToString form. A string that matches
        /// no member leaves the five flags as the previous call set them, and a null typeIn throws
        /// at the first Equals.
        /// </summary>
        public void SpawnParticleCruciblePortal(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn) {
            // Runs before any random draw or field write, so a server-side world consumes no
            // random numbers and leaves the object untouched.
            if (worldIn.Side.IsServer()) {
                return;
            }

            // NextDouble lies in [0, 1), so a non-final call gets past this check only when the
            // draw exceeds 0.8, roughly one call in five. A final call always gets past it. For
            // example, a draw of 0.93 spawns and a draw of 0.41 returns.
            if (!final && worldIn.Rand.NextDouble() <= 0.8) {
                return;
            }

            // These are separate ifs, but the enum names are distinct strings, so at most one
            // branch matches. Each matching branch writes all five flags and leaves at most one of
            // them true: IsPortalOn for the plain on state, the matching essence flag for a
            // requires-essence state, and none for off.
            if (typeIn.Equals(EOculusCorePowerStatus.off.ToString())) {
                particleOculusPortalArea.IsPortalOn = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.on.ToString())) {
                particleOculusPortalArea.IsPortalOn = true;
                particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString())) {
                particleOculusPortalArea.IsPortalOn = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = true;
                particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString())) {
                particleOculusPortalArea.IsPortalOn = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceLight = true;
                particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString())) {
                particleOculusPortalArea.IsPortalOn = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceDark = true;
                particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString())) {
                particleOculusPortalArea.IsPortalOn = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = true;
            }

            // Block centre: adding 0.5 to each integer coordinate turns block (10, 64, -3) into
            // (10.5, 64.5, -2.5).
            particleOculusPortalArea.BasePos.Set(posIn.X + 0.5f, posIn.Y + 0.5f, posIn.Z + 0.5f);
            // Each component is a fresh draw minus 0.5, which lies in [-0.5, 0.5), so the offset
            // stays within half a block of the centre on every axis. The velocity is reset to zero
            // on each call, so no earlier value carries over on this reused object.
            particleOculusPortalArea.AddPos.Set((float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5));
            particleOculusPortalArea.AddVelocity.Set(0.0f, 0.0f, 0.0f);

            // Reduced-particle mode drops the multiplier from 0.05 to 0.005, a tenth of the normal
            // amount.
            float quantityMul = 0.05f;

            if (DravoLor.config.REDUCEDPARTICLES_MODE)  {
                quantityMul = 0.005f;
            }

            particleOculusPortalArea.QuantityMul = quantityMul;

            // The same instance is handed over on every call, so all of the configuration above
            // has to be finished before this line.
            manager.Spawn(particleOculusPortalArea);

        }

        /// <summary>
        /// Follows the same flow as the crucible portal but writes the stabilizer object, so its
        /// flags and position never disturb the portal settings.
        /// </summary>
        public void SpawnParticleStabilityStabilizer(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn) {
            if (worldIn.Side.IsServer()) {
                return;
            }

            // The same one-in-five throttle for non-final calls that the other spawners use.
            if (!final && worldIn.Rand.NextDouble() <= 0.8) {
                return;
            }

            // Uses the same name-to-flag mapping as the portal spawner. An unrecognised or
            // differently cased status keeps the stabilizer's previous flags.
            if (typeIn.Equals(EOculusCorePowerStatus.off.ToString())) {
                particleStabilityStabilizerArea.IsPortalOn = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.on.ToString())) {
                particleStabilityStabilizerArea.IsPortalOn = true;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString())) {
                particleStabilityStabilizerArea.IsPortalOn = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = true;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString())) {
                particleStabilityStabilizerArea.IsPortalOn = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = true;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString())) {
                particleStabilityStabilizerArea.IsPortalOn = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = true;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString())) {
                particleStabilityStabilizerArea.IsPortalOn = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = true;
            }

            // Centre of the block plus a jitter of up to half a block per axis, with no initial
            // motion.
            particleStabilityStabilizerArea.BasePos.Set(posIn.X + 0.5f, posIn.Y + 0.5f, posIn.Z + 0.5f);
            particleStabilityStabilizerArea.AddPos.Set((float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5));
            particleStabilityStabilizerArea.AddVelocity.Set(0.0f, 0.0f, 0.0f);

            // The amount is 0.05 normally and 0.005 in reduced mode.
            float quantityMul = 0.05f;

            if (DravoLor.config.REDUCEDPARTICLES_MODE)  {
                quantityMul = 0.005f;
            }

            particleStabilityStabilizerArea.QuantityMul = quantityMul;

            // Spawning reuses the stabilizer object as configured above.
            manager.Spawn(particleStabilityStabilizerArea);

        }

        /// <summary>
        /// The body matches the crucible portal spawner line for line and writes the same
        /// particleOculusPortalArea object. A call to either method therefore replaces the flags,
        /// position and quantity the other last set.
        /// </summary>
        public void SpawnParticleThaumicFoundryPortal(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn) {
            if (worldIn.Side.IsServer()) {
                return;
            }

            // Non-final calls again pass this check only about one time in five.
            if (!final && worldIn.Rand.NextDouble() <= 0.8) {
                return;
            }

            // Same status mapping as the crucible portal, applied to the shared portal object.
            if (typeIn.Equals(EOculusCorePowerStatus.off.ToString())) {
                particleOculusPortalArea.IsPortalOn = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.on.ToString())) {
                particleOculusPortalArea.IsPortalOn = true;
                particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString())) {
                particleOculusPortalArea.IsPortalOn = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = true;
                particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString())) {
                particleOculusPortalArea.IsPortalOn = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceLight = true;
                particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString())) {
                particleOculusPortalArea.IsPortalOn = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceDark = true;
                particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString())) {
                particleOculusPortalArea.IsPortalOn = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = true;
            }

            // Same centre-plus-jitter placement as the crucible portal, so both callers produce
            // the same spread around their own block.
            particleOculusPortalArea.BasePos.Set(posIn.X + 0.5f, posIn.Y + 0.5f, posIn.Z + 0.5f);
            particleOculusPortalArea.AddPos.Set((float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5));
            particleOculusPortalArea.AddVelocity.Set(0.0f, 0.0f, 0.0f);

            // The amount is 0.05 normally and 0.005 in reduced mode, matching the crucible portal.
            float quantityMul = 0.05f;

            if (DravoLor.config.REDUCEDPARTICLES_MODE)  {
                quantityMul = 0.005f;
            }

            particleOculusPortalArea.QuantityMul = quantityMul;

            // The manager receives the same instance the crucible portal spawner uses.
            manager.Spawn(particleOculusPortalArea);

        }

        /// <summary>
        /// Burst variant: each spawn gets a random velocity instead of a position offset, and
        /// lifetime, size and vertex multipliers are overridden on every call. AddPos is never
        /// written here, so it keeps whatever value the object already holds.
        /// </summary>
        public void SpawnParticleBotanicalMatrixBurst(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn) {
            if (worldIn.Side.IsServer()) {
                return;
            }

            // The same throttle applies, so non-final bursts fire about one call in five.
            if (!final && worldIn.Rand.NextDouble() <= 0.8) {
                return;
            }

            // Same status mapping as the other spawners, applied to the burst object.
            if (typeIn.Equals(EOculusCorePowerStatus.off.ToString())) {
                particleBotanicalMatrixBurst.IsPortalOn = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.on.ToString())) {
                particleBotanicalMatrixBurst.IsPortalOn = true;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString())) {
                particleBotanicalMatrixBurst.IsPortalOn = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = true;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString())) {
                particleBotanicalMatrixBurst.IsPortalOn = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = true;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString())) {
                particleBotanicalMatrixBurst.IsPortalOn = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = true;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString())) {
                particleBotanicalMatrixBurst.IsPortalOn = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = true;
            }

            // The base sits 0.8 above the block's lower face rather than the mid-height 0.5 used
            // by the area spawners. For example, block Y 64 gives 64.8.
            particleBotanicalMatrixBurst.BasePos.Set(posIn.X + 0.5f, posIn.Y + 0.8f, posIn.Z + 0.5f);
            // Each component is (draw - 0.5) * 0.5, which lies in [-0.25, 0.25), so bursts scatter
            // in every direction, including downward. For example, draws 0.9, 0.5 and 0.1 give the
            // velocity (0.2, 0, -0.2).
            particleBotanicalMatrixBurst.AddVelocity.Set((float)(worldIn.Rand.NextDouble() - 0.5) * 0.50f, (float)(worldIn.Rand.NextDouble() - 0.5) * 0.50f, (float)(worldIn.Rand.NextDouble() - 0.5) * 0.50f);

            // Reduced mode only trims this slightly, from 1.05 to 1, unlike the tenfold cut in the
            // area spawners.
            float quantityMul = 1.05f;

            if (DravoLor.config.REDUCEDPARTICLES_MODE) {
                quantityMul = 1f;
            }

            particleBotanicalMatrixBurst.QuantityMul = quantityMul;
            // These three multipliers are written only by this spawner and are reassigned on every
            // call, so a value set elsewhere on this object lasts only until the next burst.
            particleBotanicalMatrixBurst.LifeLengthMul = 0.15f;
            particleBotanicalMatrixBurst.SizeMul = 0.25f;
            particleBotanicalMatrixBurst.VertexFlagsMul = 250;

            manager.Spawn(particleBotanicalMatrixBurst);

        }

        /// <summary>
        /// Spreads particles over a tier-sized square around the block. The tier decides how many
        /// columns the offset may cover and how far the base is shifted back, so that the square is
        /// centred on posIn. Tiers other than 1 to 4 leave every offset at zero, which reduces the
        /// placement to plain jitter around a point.
        /// </summary>
        public void SpawnParticleBotanicalMatrixOuterArea(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn, int runestonetierIn) {
            if (worldIn.Side.IsServer()) {
                return;
            }

            // Same one-in-five throttle for non-final calls.
            if (!final && worldIn.Rand.NextDouble() <= 0.8) {
                return;
            }

            // Same status mapping as the other spawners, applied to the outer-area object.
            if (typeIn.Equals(EOculusCorePowerStatus.off.ToString())) {
                particleBotanicalMatrix2Area.IsPortalOn = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.on.ToString())) {
                particleBotanicalMatrix2Area.IsPortalOn = true;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString())) {
                particleBotanicalMatrix2Area.IsPortalOn = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = true;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString())) {
                particleBotanicalMatrix2Area.IsPortalOn = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = true;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString())) {
                particleBotanicalMatrix2Area.IsPortalOn = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = true;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString())) {
                particleBotanicalMatrix2Area.IsPortalOn = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = true;
            }

            // Each offset starts at zero. X is the column count used for both horizontal axes, Y
            // is the layer count, Z lowers the base by that many blocks, and Center moves the base
            // back on X and Z.
            int runestoneOffsetX = 0;
            int runestoneOffsetY = 0;
            int runestoneOffsetZ = 0;
            int runestoneOffsetCenter = 0;

            // Tier 1 uses 5 columns with a back shift of 2, covering columns posIn-2 through
            // posIn+2.
            if (runestonetierIn == 1) {
                runestoneOffsetX = 5;
                runestoneOffsetY = 3;
                runestoneOffsetZ = 1;
                runestoneOffsetCenter = 2;
            }

            // Tier 2 uses 9 columns with a back shift of 4, covering columns posIn-4 through
            // posIn+4.
            if (runestonetierIn == 2) {
                runestoneOffsetX = 9;
                runestoneOffsetY = 3;
                runestoneOffsetZ = 1;
                runestoneOffsetCenter = 4;
            }

            // Tier 3 uses 13 columns with a back shift of 6, covering columns posIn-6 through
            // posIn+6.
            if (runestonetierIn == 3) {
                runestoneOffsetX = 13;
                runestoneOffsetY = 3;
                runestoneOffsetZ = 1;
                runestoneOffsetCenter = 6;
            }

            // Tier 4 repeats the tier 3 values exactly, so both tiers cover the same 13 by 13
            // square.
            if (runestonetierIn == 4) {
                runestoneOffsetX = 13;
                runestoneOffsetY = 3;
                runestoneOffsetZ = 1;
                runestoneOffsetCenter = 6;
            }

            // Example for tier 1 at block (10, 64, 20): the base becomes (8.5, 63.5, 18.5), the
            // centre of block (8, 63, 18). That is one layer down and two columns back on both
            // horizontal axes.
            particleBotanicalMatrix2Area.BasePos.Set(posIn.X + 0.5f - runestoneOffsetCenter, posIn.Y + 0.5f - runestoneOffsetZ, posIn.Z + 0.5f - runestoneOffsetCenter);
            // Rand.Next(0, n) returns 0 to n-1, so for tier 1 the X and Z steps are independent
            // whole numbers 0..4 and the Y step is 0..2. Added to the example base, these give
            // centres 8.5..12.5, 63.5..65.5 and 18.5..22.5, each shifted by a jitter of up to half
            // a block. With all offsets at zero, Next(0, 0) returns 0, so the base stays near the
            // block centre and only the jitter varies.
            particleBotanicalMatrix2Area.AddPos.Set(worldIn.Rand.Next(0, runestoneOffsetX) + (float)(worldIn.Rand.NextDouble() - 0.5), worldIn.Rand.Next(0, runestoneOffsetY) + (float)(worldIn.Rand.NextDouble() - 0.5), worldIn.Rand.Next(0, runestoneOffsetX) + (float)(worldIn.Rand.NextDouble() - 0.5));
            particleBotanicalMatrix2Area.AddVelocity.Set(0.0f, 0.0f, 0.0f);

            // At 4 this is the largest multiplier among these spawners, and reduced mode cuts it
            // to a quarter.
            float quantityMul = 4.00f;

            if (DravoLor.config.REDUCEDPARTICLES_MODE) {
                quantityMul = 1f;
            }

            particleBotanicalMatrix2Area.QuantityMul = quantityMul;

            // The outer-area object is queued with the tier placement chosen above.
            manager.Spawn(particleBotanicalMatrix2Area);

        }

        /// <summary>
        /// Inner counterpart of the outer-area spawner. It uses the same flag mapping but places
        /// particles within half a block of the block centre instead of over a tier-sized square.
        /// </summary>
        public void SpawnParticleBotanicalMatrix(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn) {
            if (worldIn.Side.IsServer()) {
                return;
            }

            // Non-final calls pass this check only when the draw exceeds 0.8.
            if (!final && worldIn.Rand.NextDouble() <= 0.8) {
                return;
            }

            // Same status mapping, applied to the inner-area object; a status that matches no enum
            // name leaves its earlier flags in place.
            if (typeIn.Equals(EOculusCorePowerStatus.off.ToString())) {
                particleBotanicalMatrix1Area.IsPortalOn = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.on.ToString())) {
                particleBotanicalMatrix1Area.IsPortalOn = true;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString())) {
                particleBotanicalMatrix1Area.IsPortalOn = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = true;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString())) {
                particleBotanicalMatrix1Area.IsPortalOn = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = true;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString())) {
                particleBotanicalMatrix1Area.IsPortalOn = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = true;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
            }

            if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString())) {
                particleBotanicalMatrix1Area.IsPortalOn = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = true;
            }

            // Block centre plus a jitter in [-0.5, 0.5) per axis, with the velocity reset to zero.
            particleBotanicalMatrix1Area.BasePos.Set(posIn.X + 0.5f, posIn.Y + 0.5f, posIn.Z + 0.5f);
            particleBotanicalMatrix1Area.AddPos.Set((float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5));
            particleBotanicalMatrix1Area.AddVelocity.Set(0.0f, 0.0f, 0.0f);

            // The amount is 0.05 normally and 0.005 in reduced mode, the same as the portal and
            // stabilizer spawners.
            float quantityMul = 0.05f;

            if (DravoLor.config.REDUCEDPARTICLES_MODE) {
                quantityMul = 0.005f;
            }

            particleBotanicalMatrix1Area.QuantityMul = quantityMul;

            // The reused inner-area object is spawned with the settings written above.
            manager.Spawn(particleBotanicalMatrix1Area);

        }
    }
}
