/*
 * Spawns client-side particle effects for vault, nexus and ward blocks by reconfiguring one of
 * three shared particle objects and then handing it to the world or to an async particle manager.
 * Every method returns at once on the server. Otherwise it spawns on a final call, or on roughly
 * one non-final call in five, so repeated calls thin out into a sparse trickle. A string matched
 * against enum member names picks the essence or power flags. Retrieval methods push particles
 * outward from above the block, storage methods start them on a shell and send them inward, and
 * lacrima methods scatter them around a chosen point. The particle objects are fields reused
 * across calls, so any property a method does not assign keeps the value the previous call left.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using dravolor.src.client.particle.block.utility;
using dravolor.src.system.enums;
using Vintagestory.API;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        #region Particles

        /// <summary>
        /// Outward burst: every particle starts at one point near the top centre of the block and
        /// is pushed along a random direction, with the flag set chosen by matching typeIn against
        /// the power-status names.
        /// </summary>
        public void SpawnParticleManaVaultRetrieval(IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            // Particles are visual only, so the server side does nothing and all spawning below
            // happens on the client.
            if (worldIn.Side.IsServer())
            {
                return;
            }

            Random random = new Random();
            Random random2 = new Random();
            Random random3 = new Random();
            // NextDouble returns a value in [0, 1), so a non-final call passes only when the roll
            // exceeds 0.8, about one time in five; a final call is never skipped.
            if (final || (worldIn.Rand.NextDouble() > 0.8D))
            {

                // Each branch compares typeIn with an enum member name using case-sensitive
                // ordinal equality and sets exactly one of the five flags. A string that matches
                // no name leaves the flags as the last call on this shared object left them, and a
                // null typeIn throws here.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = true;
                }

                // The random vector sets only direction and speed here, not the start point; if it
                // has length 0.3, scaling by 4 gives a speed of 1.2, so (0, 0.3, 0) becomes an
                // upward velocity of (0, 1.2, 0).
                Vec3f vector3 = RandomPointOnSphere(worldIn.Rand, 0.3F);
                // BlockPos holds the block's corner, so adding 0.5 on X and Z centres the origin
                // horizontally and adding 0.9 lifts it near the top face.
                particleBotanicalMatrixBurst.BasePos.Set(posIn.X + 0.5F, posIn.Y + 0.9F, posIn.Z + 0.5F);
                particleBotanicalMatrixBurst.AddVelocity.Set(
                    vector3.X * 4F,
                    vector3.Y * 4F,
                    vector3.Z * 4F
                );
                // Reduced-particles mode halves the quantity multiplier from 2 to 1; it is
                // reassigned on every call because the storage and lacrima methods write other
                // values into the same object.
                float factor = 2F;
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true)
                {
                    factor = 1F;
                }
                particleBotanicalMatrixBurst.QuantityMul = factor;
                // Lifetime is reset to 0.15 here because a lacrima call on this object leaves 0.25
                // behind.
                particleBotanicalMatrixBurst.LifeLengthMul = 0.15F;
                particleBotanicalMatrixBurst.SizeMul = 0.05F;
                particleBotanicalMatrixBurst.VertexFlagsMul = 250;
                worldIn.SpawnParticles(particleBotanicalMatrixBurst);
            }
        }

        /// <summary>
        /// Inward stream: particles start on a shell around the point above the block and move back
        /// toward it, using the same shared object and flag mapping as the retrieval burst.
        /// </summary>
        public void SpawnParticleManaVaultStorage(IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            // Server calls return early, as in every method here.
            if (worldIn.Side.IsServer()) return;

            Random random = new Random();
            Random random2 = new Random();
            Random random3 = new Random();
            // Same gate as retrieval: always on a final call, otherwise only on a roll above 0.8,
            // about 20% of calls.
            if (final || (worldIn.Rand.NextDouble() > 0.8D))
            {

                // These branches mirror the retrieval method; an unknown typeIn keeps the flags
                // from the previous call on this object.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = true;
                }

                // Here the random vector sets both the start offset and the velocity; multiplying
                // by minRadius, which is 1, leaves the offset unchanged.
                Vec3f vector3 = RandomPointOnSphere(worldIn.Rand, 0.5F);
                float minRadius = 1f;
                // Example: a vector of (0.5, 0, 0) for the block at (10, 64, 20) starts the
                // particle at (11.0, 64.9, 20.5).
                particleBotanicalMatrixBurst.BasePos.Set(
                    posIn.X + 0.5F + vector3.X * minRadius,
                    posIn.Y + 0.9F + vector3.Y * minRadius,
                    posIn.Z + 0.5F + vector3.Z * minRadius
                );
                // Negating the vector and doubling it aims the velocity back at the centre: (0.5,
                // 0, 0) gives (-1, 0, 0), so the stream converges inward.
                particleBotanicalMatrixBurst.AddVelocity.Set(
                    -vector3.X * 2F,
                    -vector3.Y * 2F,
                    -vector3.Z * 2F
                );
                // Storage spawns far more than retrieval, with a multiplier of 11.05 that reduced
                // mode cuts to 1.
                float factor = 11.05F;
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true)
                {
                    factor = 1F;
                }
                particleBotanicalMatrixBurst.QuantityMul = factor;
                // Lifetime 0.15 matches retrieval and overwrites the 0.25 a lacrima call may have
                // left.
                particleBotanicalMatrixBurst.LifeLengthMul = 0.15F;
                particleBotanicalMatrixBurst.SizeMul = 0.05F;
                particleBotanicalMatrixBurst.VertexFlagsMul = 250;
                worldIn.SpawnParticles(particleBotanicalMatrixBurst);
            }
        }

        /// <summary>
        /// Scatters motes around a point above the block, with a sphere radius and height offset
        /// chosen by the caller; unlike storage, it gives the particles no velocity of its own.
        /// </summary>
        public void SpawnParticleManaVaultLacrima(IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn, float radiusIn, float posYOffsetIn)
        {
            if (worldIn.Side.IsServer()) return;

            Random random = new Random();
            Random random2 = new Random();
            Random random3 = new Random();
            // Same final-or-20% gate as the other methods.
            if (final || (worldIn.Rand.NextDouble() > 0.8D))
            {

                // The flag mapping is the same as in the other vault methods; a typeIn that
                // matches no name leaves the previous flags in place.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = true;
                }

                // radiusIn replaces the fixed 0.3 or 0.5 used above, so the caller controls how
                // wide the motes spread, and minRadius of 1 again leaves the vector as it is.
                Vec3f vector3 = RandomPointOnSphere(worldIn.Rand, radiusIn);
                float minRadius = 1f;
                // posYOffsetIn replaces the 0.9 lift: an offset of 1.5 on a block at Y 64 centres
                // the cloud at 65.5 before the random Y component is added.
                particleBotanicalMatrixBurst.BasePos.Set(
                    posIn.X + 0.5F + vector3.X * minRadius,
                    posIn.Y + posYOffsetIn + vector3.Y * minRadius,
                    posIn.Z + 0.5F + vector3.Z * minRadius
                );
                // AddVelocity is not assigned here, so the motes keep whatever velocity the shared
                // object last received from a retrieval or storage call; the count multiplier is
                // 10.05, or 1 in reduced mode.
                float factor = 10.05F;
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true)
                {
                    factor = 1F;
                }
                particleBotanicalMatrixBurst.QuantityMul = factor;
                // A lifetime of 0.25 is longer than the 0.15 the other two users of this object
                // set, and it stays on the object until their next call resets it.
                particleBotanicalMatrixBurst.LifeLengthMul = 0.25F;
                particleBotanicalMatrixBurst.SizeMul = 0.05F;
                particleBotanicalMatrixBurst.VertexFlagsMul = 250;
                worldIn.SpawnParticles(particleBotanicalMatrixBurst);
            }
        }

        /// <summary>
        /// Same outward burst as the vault retrieval, but on the nexus object, with flags chosen by
        /// the linked essence provider name: neutral, light or dark.
        /// </summary>
        public void SpawnParticleEssenceNexusRetrieval(IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            Random random = new Random();
            Random random2 = new Random();
            Random random3 = new Random();
            // The gate is the same: a final call always spawns, and other calls spawn only on a
            // roll above 0.8.
            if (final || (worldIn.Rand.NextDouble() > 0.8D))
            {

                // Only the three essence flags are written; these nexus methods leave IsPortalOn
                // and IsPortalOnRequiresEssenceAnything untouched, so those keep whatever values
                // the nexus object already holds.
                if (typeIn.Equals(ELinkedEssenceProvider.neutral.ToString()))
                {
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceNeutral = true;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceLight = false;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceDark = false;
                }

                if (typeIn.Equals(ELinkedEssenceProvider.light.ToString()))
                {
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceLight = true;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceDark = false;
                }

                if (typeIn.Equals(ELinkedEssenceProvider.dark.ToString()))
                {
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceLight = false;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceDark = true;
                }

                // Velocity is again four times the random vector, so a vector of length 0.3 yields
                // a speed of 1.2 from the top-centre origin.
                Vec3f vector3 = RandomPointOnSphere(worldIn.Rand, 0.3F);
                particleEssenceNexusBurst.BasePos.Set(posIn.X + 0.5F, posIn.Y + 0.9F, posIn.Z + 0.5F);
                particleEssenceNexusBurst.AddVelocity.Set(
                    vector3.X * 4F,
                    vector3.Y * 4F,
                    vector3.Z * 4F
                );
                // Reduced mode halves the count multiplier from 2 to 1, and the value is rewritten
                // each call because the other nexus methods use 11.05 and 10.05.
                float factor = 2F;
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true)
                {
                    factor = 1F;
                }
                particleEssenceNexusBurst.QuantityMul = factor;
                particleEssenceNexusBurst.LifeLengthMul = 0.15F;
                particleEssenceNexusBurst.SizeMul = 0.05F;
                particleEssenceNexusBurst.VertexFlagsMul = 250;
                worldIn.SpawnParticles(particleEssenceNexusBurst);
            }
        }

        /// <summary>
        /// Inward nexus stream: particles start on a shell around the point above the block and fly
        /// back to it, as in the vault storage effect.
        /// </summary>
        public void SpawnParticleEssenceNexusStorage(IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            if (worldIn.Side.IsServer()) return;

            Random random = new Random();
            Random random2 = new Random();
            Random random3 = new Random();
            if (final || (worldIn.Rand.NextDouble() > 0.8D))
            {

                // An unmatched provider name leaves the three essence flags as the previous nexus
                // call set them.
                if (typeIn.Equals(ELinkedEssenceProvider.neutral.ToString()))
                {
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceNeutral = true;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceLight = false;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceDark = false;
                }

                if (typeIn.Equals(ELinkedEssenceProvider.light.ToString()))
                {
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceLight = true;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceDark = false;
                }

                if (typeIn.Equals(ELinkedEssenceProvider.dark.ToString()))
                {
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceLight = false;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceDark = true;
                }

                // For example, a vector of (0, -0.5, 0) starts the particle at Y + 0.4 and gives
                // it a velocity of (0, 1, 0), rising back toward the Y + 0.9 centre.
                Vec3f vector3 = RandomPointOnSphere(worldIn.Rand, 0.5F);
                float minRadius = 1f;
                particleEssenceNexusBurst.BasePos.Set(
                    posIn.X + 0.5F + vector3.X * minRadius,
                    posIn.Y + 0.9F + vector3.Y * minRadius,
                    posIn.Z + 0.5F + vector3.Z * minRadius
                );
                particleEssenceNexusBurst.AddVelocity.Set(
                    -vector3.X * 2F,
                    -vector3.Y * 2F,
                    -vector3.Z * 2F
                );
                // The count multiplier is 11.05, or 1 in reduced mode, matching the vault storage
                // stream.
                float factor = 11.05F;
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true)
                {
                    factor = 1F;
                }
                particleEssenceNexusBurst.QuantityMul = factor;
                particleEssenceNexusBurst.LifeLengthMul = 0.15F;
                particleEssenceNexusBurst.SizeMul = 0.05F;
                particleEssenceNexusBurst.VertexFlagsMul = 250;
                worldIn.SpawnParticles(particleEssenceNexusBurst);
            }
        }

        /// <summary>
        /// Takes an exact world-space centre as Vec3d instead of a block position, so no 0.5
        /// centring or height lift is added here; the caller's point is the middle of the cloud.
        /// Without a radius the mana vault's smallest lacrima values (0.15, 0.22) are used.
        /// </summary>
        public void SpawnParticleEssenceNexusLacrima(IWorldAccessor worldIn, Vec3d centerIn, bool final, string typeIn, float radiusIn = 0.15f, float posYOffsetIn = 0.22f)
        {
            if (worldIn.Side.IsServer()) return;

            Random random = new Random();
            Random random2 = new Random();
            Random random3 = new Random();
            if (final || (worldIn.Rand.NextDouble() > 0.8D))
            {

                // The provider-name mapping is the same as in the other nexus methods and writes
                // only the three essence flags.
                if (typeIn.Equals(ELinkedEssenceProvider.neutral.ToString()))
                {
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceNeutral = true;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceLight = false;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceDark = false;
                }

                if (typeIn.Equals(ELinkedEssenceProvider.light.ToString()))
                {
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceLight = true;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceDark = false;
                }

                if (typeIn.Equals(ELinkedEssenceProvider.dark.ToString()))
                {
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceLight = false;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceDark = true;
                }

                // Offsets come from the random vector at radiusIn; a centre of (10.5, 65, 20.5)
                // with a vector of (0, 0, -0.4) starts a mote at (10.5, 65, 20.1).
                Vec3f vector3 = RandomPointOnSphere(worldIn.Rand, radiusIn);
                float minRadius = 1f;
                particleEssenceNexusBurst.BasePos.Set(
                    centerIn.X + vector3.X * minRadius,
                    centerIn.Y + vector3.Y * minRadius,
                    centerIn.Z + vector3.Z * minRadius
                );
                // No velocity is assigned, so the motes keep the shared nexus object's last
                // velocity; the count is 10.05, or 1 in reduced mode.
                float factor = 10.05F;
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true)
                {
                    factor = 1F;
                }
                particleEssenceNexusBurst.QuantityMul = factor;
                // Lifetime 0.25 stays on the object until the next nexus retrieval or storage call
                // sets it back to 0.15.
                particleEssenceNexusBurst.LifeLengthMul = 0.25F;
                particleEssenceNexusBurst.SizeMul = 0.05F;
                particleEssenceNexusBurst.VertexFlagsMul = 250;
                worldIn.SpawnParticles(particleEssenceNexusBurst);
            }
        }

        /// <summary>
        /// Ward-area motes spawn through the async particle manager passed in rather than through
        /// worldIn, with the same gate and power-status flag mapping as the vault methods but on
        /// the ward object.
        /// </summary>
        public void SpawnParticleMagicWard(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            if (worldIn.Side.IsServer()) return;

            Random random = new Random();
            Random random2 = new Random();
            Random random3 = new Random();
            if (final || (worldIn.Rand.NextDouble() > 0.8D))
            {

                // Flags follow the power-status names; a typeIn that matches none leaves the ward
                // object's previous flags.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleMagicWardArea.IsPortalOn = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                {
                    particleMagicWardArea.IsPortalOn = true;
                    particleMagicWardArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                {
                    particleMagicWardArea.IsPortalOn = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceNeutral = true;
                    particleMagicWardArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                {
                    particleMagicWardArea.IsPortalOn = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceLight = true;
                    particleMagicWardArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                {
                    particleMagicWardArea.IsPortalOn = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceDark = true;
                    particleMagicWardArea.IsPortalOnRequiresEssenceAnything = false;
                }

                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleMagicWardArea.IsPortalOn = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceLight = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceDark = false;
                    particleMagicWardArea.IsPortalOnRequiresEssenceAnything = true;
                }

                // The origin is the exact block centre, 0.5 on every axis, unlike the 0.9 lift the
                // vault and nexus effects use.
                particleMagicWardArea.BasePos.Set(
                    posIn.X + 0.5F,
                    posIn.Y + 0.5F,
                    posIn.Z + 0.5F
                );
                // Each axis gets NextDouble minus 0.5, a value in [-0.5, 0.5); a roll of 0.9 gives
                // 0.4, so each component stays within half a block of the centre.
                particleMagicWardArea.AddPos.Set(
                    (float)random.NextDouble() - 0.5F,
                    (float)random2.NextDouble() - 0.5F,
                    (float)random3.NextDouble() - 0.5F
                );
                // Velocity is zeroed on every call so that no velocity carries over on the shared
                // ward object.
                particleMagicWardArea.AddVelocity.Set(0.0F, 0.0F, 0.0F);
                float factor = 3F;
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true)
                {
                    factor = 1F;
                }
                particleMagicWardArea.QuantityMul = factor;
                // Spawn hands the configured ward object to the manager the caller supplied, after
                // every property above has been set for this call.
                manager.Spawn(particleMagicWardArea);
            }
        }

        #endregion Particles

    }
}
