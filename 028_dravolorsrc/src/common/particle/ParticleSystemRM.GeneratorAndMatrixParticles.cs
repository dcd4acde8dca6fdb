/*
 * Spawns client-only particles for the add-on's machines and growth devices. Each method returns
 * at once on the server side. Otherwise it acts on a call marked final, or on about one ordinary
 * call in five. It copies a power-status string into a set of mutually exclusive flags on a
 * particle-property object held by the class, sets that object's position, offset, velocity and
 * quantity, and hands it to the async particle manager. These property objects are shared fields,
 * so every spawn reuses and overwrites the same instance, and any property a method does not set
 * keeps whatever an earlier call wrote. The two burst methods write to one and the same burst
 * object.
 */
namespace dravolor.src.common.particle {
    using System;
	using Vintagestory.API.Client;
	using Vintagestory.API.Common;
	using Vintagestory.API.MathTools;
	using Vintagestory.GameContent;
    using dravolor.src.client.particle.block.utility;
    using enums = dravolor.src.system.enums;

    public partial class ParticleSystemRM {
        #region Methods

        /// <summary>
        /// Spawns the generator's particles from the block's center, each start point jittered by
        /// up to half a block per axis, and moves them straight along Y: up by default, down when
        /// downwardparticlesIn is true. typeIn must not be null, because each status check calls
        /// Equals on it and would throw.
        /// </summary>
        public void SpawnParticleManastreamGenerator(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn, bool downwardparticlesIn) {
            // Make sure to return early if the World Accessor is the server
            if(worldIn.Side.IsServer()) return;

            // Create one Random that supplies the X, Y, and Z axis offsets
            Random rand1Block = new Random();

            // Spawn on the final call, otherwise by chance
            if(final || worldIn.Rand.NextDouble() > 0.8) {
                // Off Offworld Portal
                if(typeIn.Equals(enums.EOculusCorePowerStatus.off.ToString())) {
                    // Reaching here needs final, or a draw from the world's random above 0.8,
                    // which is roughly a 20% chance per ordinary call. Each status check compares
                    // typeIn with an enum member's name using ordinal, case-sensitive string
                    // Equals, so at most one branch runs. The matched branch sets its own flag and
                    // clears the other four, leaving at most one flag true. A string that names
                    // none of the six statuses runs no branch, and the flags keep the values from
                    // the previous call.
                    particleManastreamGeneratorArea.IsPortalOn = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceLight = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceDark = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal
                if(typeIn.Equals(enums.EOculusCorePowerStatus.on.ToString())) {
                    particleManastreamGeneratorArea.IsPortalOn = true;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceLight = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceDark = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Neutral
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessenceneutral.ToString())) {
                    particleManastreamGeneratorArea.IsPortalOn = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceNeutral = true;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceLight = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceDark = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Light
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessencelight.ToString())) {
                    particleManastreamGeneratorArea.IsPortalOn = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceLight = true;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceDark = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Dark
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessencedark.ToString())) {
                    particleManastreamGeneratorArea.IsPortalOn = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceLight = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceDark = true;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Anything
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessenceanything.ToString())) {
                    particleManastreamGeneratorArea.IsPortalOn = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceLight = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceDark = false;
                    particleManastreamGeneratorArea.IsPortalOnRequiresEssenceAnything = true;
                }

                // Block coordinates mark a corner, so adding 0.5 on each axis gives the block's
                // center; block (10, 64, -3) becomes (10.5, 64.5, -2.5).
                particleManastreamGeneratorArea.BasePos.Set(posIn.X + 0.5, posIn.Y + 0.5, posIn.Z + 0.5);
                // NextDouble lies in [0, 1), so subtracting 0.5 puts each axis of the offset in
                // [-0.5, 0.5) and keeps start points inside the block's own cube; a draw of 0.73
                // gives 0.23.
                particleManastreamGeneratorArea.AddPos.Set((float)rand1Block.NextDouble() - 0.5f, (float)rand1Block.NextDouble() - 0.5f, (float)rand1Block.NextDouble() - 0.5f);

                // Only the sign of the vertical speed depends on the flag; its size is 3 in both
                // directions, and X and Z stay zero.
                float speedY = 3f;
                if(downwardparticlesIn) speedY = -3f;
                particleManastreamGeneratorArea.AddVelocity.Set(0, speedY, 0);

                // QuantityMul is written on every spawn, so a change to REDUCEDPARTICLES_MODE
                // applies from the next call onward without rebuilding the shared object.
                float mul = 3f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE) mul = 1f;
                particleManastreamGeneratorArea.QuantityMul = mul;

                // The same field object is passed on every call; this method never builds a new
                // one.
                manager.Spawn(particleManastreamGeneratorArea);
            }
        }

        /// <summary>
        /// Spawns static particles for the stabilizer inside the block around its center. They are
        /// sparse, and each one is placed with a half-block jitter. The status flags follow the
        /// same rules as the generator: at most one true, and unchanged when typeIn matches no
        /// status name.
        /// </summary>
        public void SpawnParticleStabilityStabilizer(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn) {
            // Make sure to return early if the World Accessor is the server
            if(worldIn.Side.IsServer()) return;

            // Create Three Randoms, one for X, Y, and Z axis, respectively
            Random rand1Block = new Random();
            Random rand2Block = new Random();
            Random rand3Block = new Random();

            // Spawn on the final call, otherwise by chance
            if(final || worldIn.Rand.NextDouble() > 0.8) {
                // Off Offworld Portal
                if(typeIn.Equals(enums.EOculusCorePowerStatus.off.ToString())) {
                    // The matched status sets its own flag and clears the other four on
                    // particleStabilityStabilizerArea, so a change of status never leaves two
                    // flags set at once.
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal
                if(typeIn.Equals(enums.EOculusCorePowerStatus.on.ToString())) {
                    particleStabilityStabilizerArea.IsPortalOn = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Neutral
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessenceneutral.ToString())) {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Light
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessencelight.ToString())) {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Dark
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessencedark.ToString())) {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = true;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Anything
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessenceanything.ToString())) {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceDark = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceAnything = true;
                }

                // BasePos sits at the block's center, so the offset below spreads particles evenly
                // around it.
                particleStabilityStabilizerArea.BasePos.Set(posIn.X + 0.5, posIn.Y + 0.5, posIn.Z + 0.5);
                // Each axis falls in [-0.5, 0.5); a draw of 0.2 gives an offset of -0.3 on that
                // axis.
                particleStabilityStabilizerArea.AddPos.Set((float)rand1Block.NextDouble() - 0.5f, (float)rand2Block.NextDouble() - 0.5f, (float)rand3Block.NextDouble() - 0.5f);
                // Velocity is cleared on each call because the shared object would otherwise keep
                // any velocity written to it earlier.
                particleStabilityStabilizerArea.AddVelocity.Set(0, 0, 0);

                // The normal multiplier is 0.05, and reduced-particle mode lowers it to 0.005, a
                // tenth of that.
                float mul = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE) mul = 0.005f;
                particleStabilityStabilizerArea.QuantityMul = mul;

                manager.Spawn(particleStabilityStabilizerArea);
            }
        }

        /// <summary>
        /// Spawns a short-lived, small burst at an exact world point given as a Vec3d, with a small
        /// random velocity. The burst object is shared with the permafrost burst, so the state that
        /// either method writes stays on it until the next call.
        /// </summary>
        public void SpawnParticleBotanicalMatrixBurst(IAsyncParticleManager manager, IWorldAccessor worldIn, Vec3d posIn, bool final, string typeIn) {
            // Make sure to return early if the World Accessor is the server
            if(worldIn.Side.IsServer()) return;

            // Create Three Randoms, one for X, Y, and Z axis, respectively
            Random rand1Block = new Random();
            Random rand2Block = new Random();
            Random rand3Block = new Random();

            // Spawn on the final call, otherwise by chance
            if(final || worldIn.Rand.NextDouble() > 0.8) {
                // Off Offworld Portal
                if(typeIn.Equals(enums.EOculusCorePowerStatus.off.ToString())) {
                    // At most one of the five flags ends up true for a recognised status; an
                    // unrecognised typeIn leaves all five as the last call left them.
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal
                if(typeIn.Equals(enums.EOculusCorePowerStatus.on.ToString())) {
                    particleBotanicalMatrixBurst.IsPortalOn = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Neutral
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessenceneutral.ToString())) {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Light
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessencelight.ToString())) {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Dark
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessencedark.ToString())) {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Anything
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessenceanything.ToString())) {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = true;
                }

                // The coordinates are copied unchanged, with no +0.5 centering, so the caller's
                // point is used exactly as given.
                particleBotanicalMatrixBurst.BasePos.Set(posIn.X, posIn.Y, posIn.Z);
                // Each axis is (NextDouble - 0.5) * 0.5, so velocity components fall in [-0.25,
                // 0.25); a draw of 0.9 gives 0.2. AddPos is not written here, so the start offset
                // is whatever was last set on this shared object.
                particleBotanicalMatrixBurst.AddVelocity.Set(((float)rand1Block.NextDouble() - 0.5f) * 0.5f, ((float)rand2Block.NextDouble() - 0.5f) * 0.5f, ((float)rand3Block.NextDouble() - 0.5f) * 0.5f);

                // The multiplier is 1.05 normally and 1 in reduced-particle mode.
                float mul = 1.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE) mul = 1f;
                particleBotanicalMatrixBurst.QuantityMul = mul;

                // Both burst methods write these same three values on every call, so lifetime,
                // size and vertex flags look the same whichever method used the shared object
                // last.
                particleBotanicalMatrixBurst.LifeLengthMul = 0.15f;
                particleBotanicalMatrixBurst.SizeMul = 0.25f;
                particleBotanicalMatrixBurst.VertexFlagsMul = 250;

                manager.Spawn(particleBotanicalMatrixBurst);
            }
        }

        /// <summary>
        /// Spawns static particles spread over a box centered on the block. Its width and depth
        /// grow with runestonetierIn, and it is three blocks tall. Each particle lands in a
        /// randomly chosen whole-block cell of that box and is then jittered within the cell.
        /// </summary>
        public void SpawnParticleBotanicalMatrixOuterArea(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn, int runestonetierIn) {
            // Make sure to return early if the World Accessor is the server
            if(worldIn.Side.IsServer()) return;

            // Create Three Randoms, one for X, Y, and Z axis, respectively
            Random rand1Block = new Random();
            Random rand2Block = new Random();
            Random rand3Block = new Random();

            // Spawn on the final call, otherwise by chance
            if(final || worldIn.Rand.NextDouble() > 0.8) {
                // Off Offworld Portal
                if(typeIn.Equals(enums.EOculusCorePowerStatus.off.ToString())) {
                    // As in the other spawners, the matched status is the only flag left true, and
                    // a string matching no status changes none of the flags.
                    particleBotanicalMatrix2Area.IsPortalOn = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal
                if(typeIn.Equals(enums.EOculusCorePowerStatus.on.ToString())) {
                    particleBotanicalMatrix2Area.IsPortalOn = true;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Neutral
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessenceneutral.ToString())) {
                    particleBotanicalMatrix2Area.IsPortalOn = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = true;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Light
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessencelight.ToString())) {
                    particleBotanicalMatrix2Area.IsPortalOn = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = true;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Dark
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessencedark.ToString())) {
                    particleBotanicalMatrix2Area.IsPortalOn = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = true;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Anything
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessenceanything.ToString())) {
                    particleBotanicalMatrix2Area.IsPortalOn = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = true;
                }

                // All four bounds start at zero, so a tier outside 1 to 4 adds no spread. Next(0,
                // 0) returns 0, and particles stay within half a block of the block's center.
                int hMax = 0;
                int vMax = 0;
                int hMin = 0;
                int vMin = 0;

                // For tier 1, hMin 2 with hMax 5 gives integer offsets from -2 to +2, a five-block
                // square centered on the block.
                if(runestonetierIn == 1) {
                    hMax = 5;
                    vMax = 3;
                    vMin = 1;
                    hMin = 2;
                }
                // For tier 2, hMin 4 with hMax 9 gives offsets from -4 to +4, a nine-block square.
                if(runestonetierIn == 2) {
                    hMax = 9;
                    vMax = 3;
                    vMin = 1;
                    hMin = 4;
                }
                // Tiers 3 and 4 both give offsets from -6 to +6, a thirteen-block square, so going
                // from tier 3 to tier 4 does not enlarge the area.
                if(runestonetierIn == 3) {
                    hMax = 13;
                    vMax = 3;
                    vMin = 1;
                    hMin = 6;
                }
                if(runestonetierIn == 4) {
                    hMax = 13;
                    vMax = 3;
                    vMin = 1;
                    hMin = 6;
                }

                // The base moves back from the block's center by hMin on X and Z and down by vMin
                // on Y. Adding Next(0, hMax) therefore sweeps a range that is symmetric about the
                // block. For tier 2 at x = 10, the base X is 6.5, and the possible cells run from
                // 6.5 to 14.5.
                particleBotanicalMatrix2Area.BasePos.Set(posIn.X + 0.5 - hMin, posIn.Y + 0.5 - vMin, posIn.Z + 0.5 - hMin);
                // Next's upper bound is exclusive, so it picks a cell from 0 to hMax - 1, and
                // NextDouble - 0.5 then jitters within that cell. Vertically, vMax 3 and vMin 1
                // give cells from one block below to one block above the center, in every tier.
                particleBotanicalMatrix2Area.AddPos.Set(rand1Block.Next(0, hMax) + (float)rand1Block.NextDouble() - 0.5f, rand2Block.Next(0, vMax) + (float)rand2Block.NextDouble() - 0.5f, rand3Block.Next(0, hMax) + (float)rand3Block.NextDouble() - 0.5f);
                // Velocity is reset to zero every call so the shared object carries no motion over
                // from earlier writes.
                particleBotanicalMatrix2Area.AddVelocity.Set(0, 0, 0);

                // The multiplier is 4 normally and 1 in reduced-particle mode.
                float mul = 4f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE) mul = 1f;
                particleBotanicalMatrix2Area.QuantityMul = mul;

                // The object passed here is the shared particleBotanicalMatrix2Area field, reused
                // on every call.
                manager.Spawn(particleBotanicalMatrix2Area);
            }
        }

        /// <summary>
        /// Spawns sparse, static particles inside the block around its center using
        /// particleBotanicalMatrix1Area. It follows the same placement and quantity rules as the
        /// stabilizer but writes to its own object.
        /// </summary>
        public void SpawnParticleBotanicalMatrix(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn) {
            // Make sure to return early if the World Accessor is the server
            if(worldIn.Side.IsServer()) return;

            // Create Three Randoms, one for X, Y, and Z axis, respectively
            Random rand1Block = new Random();
            Random rand2Block = new Random();
            Random rand3Block = new Random();

            // Spawn on the final call, otherwise by chance
            if(final || worldIn.Rand.NextDouble() > 0.8) {
                // Off Offworld Portal
                if(typeIn.Equals(enums.EOculusCorePowerStatus.off.ToString())) {
                    // The matched status sets only its own flag; the other four are cleared so the
                    // object never holds two statuses at once.
                    particleBotanicalMatrix1Area.IsPortalOn = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal
                if(typeIn.Equals(enums.EOculusCorePowerStatus.on.ToString())) {
                    particleBotanicalMatrix1Area.IsPortalOn = true;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Neutral
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessenceneutral.ToString())) {
                    particleBotanicalMatrix1Area.IsPortalOn = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = true;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Light
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessencelight.ToString())) {
                    particleBotanicalMatrix1Area.IsPortalOn = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = true;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Dark
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessencedark.ToString())) {
                    particleBotanicalMatrix1Area.IsPortalOn = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = true;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Anything
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessenceanything.ToString())) {
                    particleBotanicalMatrix1Area.IsPortalOn = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix1Area.IsPortalOnRequiresEssenceAnything = true;
                }

                // The block corner plus 0.5 per axis gives the block's center.
                particleBotanicalMatrix1Area.BasePos.Set(posIn.X + 0.5, posIn.Y + 0.5, posIn.Z + 0.5);
                // Each axis offset is in [-0.5, 0.5), which confines start points to the block's
                // own cube.
                particleBotanicalMatrix1Area.AddPos.Set((float)rand1Block.NextDouble() - 0.5f, (float)rand2Block.NextDouble() - 0.5f, (float)rand3Block.NextDouble() - 0.5f);
                // Velocity is cleared explicitly, because the shared object keeps whatever was
                // last written to it.
                particleBotanicalMatrix1Area.AddVelocity.Set(0, 0, 0);

                // The multiplier is 0.05 normally, and reduced-particle mode lowers it tenfold to
                // 0.005.
                float mul = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE) mul = 0.005f;
                particleBotanicalMatrix1Area.QuantityMul = mul;

                // The shared particleBotanicalMatrix1Area object is passed as is; no copy is made
                // here.
                manager.Spawn(particleBotanicalMatrix1Area);
            }
        }

        /// <summary>
        /// Spawns a short-lived burst just above a block's center, taking a BlockPos rather than an
        /// exact point. It writes to particleBotanicalMatrixBurst, the same object the botanical
        /// burst uses. Status flags, position and velocity from one method therefore persist until
        /// the other method overwrites them.
        /// </summary>
        public void SpawnParticlePermafrostMatrixBurst(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn) {
            // Make sure to return early if the World Accessor is the server
            if(worldIn.Side.IsServer()) return;

            // Create Three Randoms, one for X, Y, and Z axis, respectively
            Random rand1Block = new Random();
            Random rand2Block = new Random();
            Random rand3Block = new Random();

            // Spawn on the final call, otherwise by chance
            if(final || worldIn.Rand.NextDouble() > 0.8) {
                // Off Offworld Portal
                if(typeIn.Equals(enums.EOculusCorePowerStatus.off.ToString())) {
                    // At most one flag is true after a recognised status; an unrecognised typeIn
                    // leaves the shared burst object's flags as the previous call left them, even
                    // if that call came from the botanical burst.
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal
                if(typeIn.Equals(enums.EOculusCorePowerStatus.on.ToString())) {
                    particleBotanicalMatrixBurst.IsPortalOn = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Neutral
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessenceneutral.ToString())) {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Light
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessencelight.ToString())) {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Dark
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessencedark.ToString())) {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = true;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = false;
                }

                // On Offworld Portal requiring Essence Anything
                if(typeIn.Equals(enums.EOculusCorePowerStatus.onrequiresessenceanything.ToString())) {
                    particleBotanicalMatrixBurst.IsPortalOn = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrixBurst.IsPortalOnRequiresEssenceAnything = true;
                }

                // X and Z are centered, and Y is raised by 0.8 to sit near the top of the block;
                // block (4, 70, 9) gives (4.5, 70.8, 9.5). The float literals widen to double in
                // the addition.
                particleBotanicalMatrixBurst.BasePos.Set(posIn.X + 0.5f, posIn.Y + 0.8f, posIn.Z + 0.5f);
                // Velocity components lie in [-0.25, 0.25) per axis, the same as in the botanical
                // burst. AddPos is not set here, so the start offset is inherited from whatever
                // last wrote it.
                particleBotanicalMatrixBurst.AddVelocity.Set(((float)rand1Block.NextDouble() - 0.5f) * 0.5f, ((float)rand2Block.NextDouble() - 0.5f) * 0.5f, ((float)rand3Block.NextDouble() - 0.5f) * 0.5f);

                // The multiplier is 1.05 normally and 1 in reduced-particle mode, matching the
                // botanical burst.
                float mul = 1.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE) mul = 1f;
                particleBotanicalMatrixBurst.QuantityMul = mul;

                // These values match the botanical burst, so changing them in only one method
                // would make the shared object's look depend on which burst ran last.
                particleBotanicalMatrixBurst.LifeLengthMul = 0.15f;
                particleBotanicalMatrixBurst.SizeMul = 0.25f;
                particleBotanicalMatrixBurst.VertexFlagsMul = 250;

                // The shared burst object is spawned directly, carrying the flags and velocity set
                // just above.
                manager.Spawn(particleBotanicalMatrixBurst);
            }
        }

        #endregion
    }
}
