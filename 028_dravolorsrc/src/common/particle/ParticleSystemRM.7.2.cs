/*
 * Client-side spawners for block visual effects. Each public method returns at once on the server;
 * otherwise, on a final call or with about a one-in-five chance, it configures one of the particle
 * property objects held in the fields and passes it to the world or to an async particle manager.
 * Most methods take a type string or number that decides which essence or power flags are set on
 * that object before spawning. The property objects are reused across calls and across methods, so
 * each call must set every value it depends on, and anything it leaves unset keeps what the
 * previous caller wrote. The fields must be assigned before any spawner runs, and the
 * reduced-particles config switch lowers every quantity multiplier.
 */
using System;
using dravolor.src.client.particle.block.utility;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// One burst object is shared by the retrieval, storage and lacrima spawners. Each of them
        /// rewrites its position, velocity, multipliers and essence flags before spawning, but a
        /// call with an unrecognised type string keeps the flags left by the previous call, which
        /// may come from a different spawner.
        /// </summary>
        public ParticleEssenceNexusBurst particleEssenceNexusBurst;
        /// <summary>
        /// Shared by the eternal forge, portcullis and arcane rotor spawners, which configure it
        /// the same way. The power status string decides which one of its five flags ends up set.
        /// </summary>
        public ParticleStabilityStabilizerArea particleStabilityStabilizerArea;
        /// <summary>
        /// Configured only by the rust crystal conversion spawner, whose integer type selects one
        /// of three essence flags.
        /// </summary>
        public ParticleRustCrystalConversionArea particleRustCrystalConversionArea;
        /// <summary>
        /// Configured by the magic bridge spawner with the same power status flags as the
        /// stabilizer area, plus a downward velocity.
        /// </summary>
        public ParticleMagicBridgeArea particleMagicBridgeArea;
        /// <summary>
        /// Configured by the riftbloom spawner, which sets only position, velocity and quantity on
        /// it and touches no flags.
        /// </summary>
        public ParticleRiftbloomFastGrowingArea particleRiftbloomFastGrowingArea;
        /// <summary>
        /// Sends a small burst outward from just above the block center. It starts at the block's
        /// X/Z center and 0.9 up, with velocity along a random direction of length 0.3 scaled by 4.
        /// typeIn is compared to the neutral, light and dark names of ELinkedEssenceProvider, and a
        /// match sets exactly one of the three essence flags.
        /// </summary>
        public void SpawnParticleEssenceNexusRetrieval(
            IWorldAccessor worldIn,
            BlockPos posIn,
            bool final, string typeIn)
        {
            // Particles only exist on the client, so on the server the call does nothing.
            if (worldIn.Side.IsServer()){
                        
                return;
            }
            // NextDouble is in [0, 1), so a non-final call passes this gate only for values above
            // 0.8, about 20% of the time. A final call always spawns.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {

                // The checks are independent ifs. If typeIn matches none of the names, the flags
                // keep whatever the last caller set, and a null typeIn throws at this call.
                if (typeIn.Equals(ELinkedEssenceProvider.neutral.ToString()))
                {
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceNeutral = true;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceLight =false;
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

                Vec3f p = RandomPointOnSphere(worldIn.Rand, 0.3f);

                particleEssenceNexusBurst.BasePos.Set(posIn.X + 0.5f,posIn.Y + 0.9f,posIn.Z + 0.5f);
                // A radius-0.3 direction times 4 gives a speed of 1.2. For example, p = (0.3, 0,
                // 0) becomes a velocity of (1.2, 0, 0), and each component stays within [-1.2,
                // 1.2].
                particleEssenceNexusBurst.AddVelocity.Set(p.X*4,p.Y*4,p.Z*4);
                // Two by default, halved to one in reduced-particles mode.
                float quantity = 2f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantity = 1f;
                }
                particleEssenceNexusBurst.QuantityMul = quantity;
                particleEssenceNexusBurst.LifeLengthMul = 0.15f;
                particleEssenceNexusBurst.SizeMul = 0.05f;
                // Retrieval uses 250 here, while storage and lacrima use 200.
                particleEssenceNexusBurst.VertexFlagsMul = 250;
                worldIn.SpawnParticles(particleEssenceNexusBurst);
            }
        }
        /// <summary>
        /// Pulls particles inward: each one starts on a shell around the point at the block's X/Z
        /// center and Y + 0.9, then moves back toward that point. Flag handling, the server check
        /// and the 20% gate are the same as in the retrieval spawner.
        /// </summary>
        public void SpawnParticleEssenceNexusStorage(
            IWorldAccessor worldIn,
            BlockPos posIn,
            bool final, string typeIn)
        {
            if (worldIn.Side.IsServer()){
                        
                return;
            }
            
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                
                if (typeIn.Equals(ELinkedEssenceProvider.neutral.ToString()))
                {
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceNeutral = true;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceLight =false;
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
                
                // The point has length 0.5 and radius is 1.0, so the start offset is 0.5 from the
                // center. Raising radius widens the shell without changing the speed, because
                // velocity uses p alone.
                Vec3f p = RandomPointOnSphere(worldIn.Rand, 0.5f);
                float radius = 1.0f;

                particleEssenceNexusBurst.BasePos.Set(posIn.X + 0.5f + p.X*radius,posIn.Y + 0.9f + p.Y*radius,posIn.Z + 0.5f + p.Z*radius);
                // Negating p aims the velocity at the center with a speed of 1.0. For example, a
                // start offset of (0, 0.5, 0) gets a velocity of (0, -1, 0).
                particleEssenceNexusBurst.AddVelocity.Set(-p.X*2,-p.Y*2,-p.Z*2);
                // 11.05 by default, 1 in reduced-particles mode.
                float quantity = 11.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantity = 1f;
                }
                
                particleEssenceNexusBurst.QuantityMul = quantity;
                particleEssenceNexusBurst.LifeLengthMul = 0.15f;
                particleEssenceNexusBurst.SizeMul = 0.05f;
                particleEssenceNexusBurst.VertexFlagsMul = 200;
                 worldIn.SpawnParticles(particleEssenceNexusBurst);

            }
        }

        /// <summary>
        /// Places particles on a shell of caller-chosen size radiusIn around the block's X/Z
        /// center, at height Y + posYOffsetIn instead of the fixed 0.9 used by the other two nexus
        /// spawners. Life length here is 0.25, longer than the 0.15 used by retrieval and storage.
        /// </summary>
        public void SpawnParticleEssenceNexusLacrima(
            IWorldAccessor worldIn,
            BlockPos posIn,
            bool final, string typeIn,
            float radiusIn,
            float posYOffsetIn)
        {
            if (worldIn.Side.IsServer()){
                        
                return;
            }
            
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                
                if (typeIn.Equals(ELinkedEssenceProvider.neutral.ToString()))
                {
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceNeutral = true;
                    particleEssenceNexusBurst.IsPortalOnRequiresEssenceLight =false;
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
                
                // radius stays 1.0, so radiusIn alone sets the shell size. For example, radiusIn
                // 0.8 puts particles 0.8 from the center, and radiusIn 0 collapses the shell onto
                // the center point.
                Vec3f p = RandomPointOnSphere(worldIn.Rand, radiusIn);
                float radius = 1.0f;
                // AddVelocity is cleared here, so no velocity left by a retrieval or storage call
                // applies and the particles stay where they are placed on the shell.
                particleEssenceNexusBurst.BasePos.Set(posIn.X + 0.5f + p.X*radius,posIn.Y + posYOffsetIn + p.Y*radius,posIn.Z + 0.5f + p.Z*radius);
                particleEssenceNexusBurst.AddVelocity.Set(0f, 0f, 0f);
                // 10.05 by default, 1 in reduced-particles mode.
                float quantity = 10.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantity = 1f;
                }
                particleEssenceNexusBurst.QuantityMul = quantity;
                particleEssenceNexusBurst.LifeLengthMul = 0.25f;
                particleEssenceNexusBurst.SizeMul = 0.05f;
                particleEssenceNexusBurst.VertexFlagsMul = 200;
                worldIn.SpawnParticles(particleEssenceNexusBurst);

            }
        }

        
        /// <summary>
        /// Returns a vector of length radius in a random direction. It draws three components from
        /// [-1, 1), normalizes the vector to length 1, then scales it. For example, draws (0.6, 0,
        /// 0.8) already have length 1, so radius 0.5 gives (0.3, 0, 0.4).
        /// </summary>
        private Vec3f RandomPointOnSphere(Random rnd, float radius)
        {
            // NextDouble * 2 - 1 maps [0, 1) onto [-1, 1), so each axis can point either way.
            float u = (float)(rnd.NextDouble() * 2 - 1);
            float v = (float)(rnd.NextDouble() * 2 - 1);
            float w = (float)(rnd.NextDouble() * 2 - 1);

            Vec3f vec = new Vec3f(u, v, w);
            vec.Normalize();
            vec.Mul(radius);

            return vec;
        }

        /// <summary>
        /// Spawns still particles around the block center with a random offset of up to half a
        /// block on each axis. typeIn is compared to the EOculusCorePowerStatus names; a match sets
        /// IsPortalOn or one of four essence flags and clears the other four. The portcullis and
        /// arcane rotor spawners run the same steps on the same object.
        /// </summary>
        public void SpawnParticleEternalForge(
            IAsyncParticleManager manager,
            IWorldAccessor worldIn,
            BlockPos posIn,
            bool final, string typeIn)
        {
                        
                        
            if (worldIn.Side.IsServer()){
                        
                return;
                        
            }
            // The three generators supply the X, Y and Z offset components below. They are created
            // anew on every call, even when the gate then skips spawning.
            Random s1 = new Random();
            Random s2 = new Random();
            Random s3 = new Random();
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {

                // At most one of these six checks can match. An unmatched string leaves the flags
                // as the last caller of this shared object set them.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight =false;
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


                // BasePos is the block center. AddPos gets one component per axis in [-0.5, 0.5);
                // for example, draws 0.9, 0.1 and 0.5 give (0.4, -0.4, 0).
                particleStabilityStabilizerArea.BasePos.Set(posIn.X + 0.5f,posIn.Y + 0.5f,posIn.Z + 0.5f);
                particleStabilityStabilizerArea.AddPos.Set((float) s1.NextDouble() - 0.5f,(float) s2.NextDouble() - 0.5f,(float) s3.NextDouble() - 0.5f);
                // Velocity is reset on every call, so the particles stay in place.
                particleStabilityStabilizerArea.AddVelocity.Set(0,0,0);
                // 0.05 by default, and a tenth of that (0.005) in reduced-particles mode.
                float quantity = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantity = 0.005f;
                }
                particleStabilityStabilizerArea.QuantityMul = quantity;
                manager.Spawn(particleStabilityStabilizerArea);
            }
        }

        /// <summary>
        /// Same steps, values and particle object as the eternal forge spawner. Both write
        /// particleStabilityStabilizerArea, so the flags set by either one carry into the next call
        /// of the other when the type string is unrecognised.
        /// </summary>
        public void SpawnParticlePortcullis(
            IAsyncParticleManager manager,
            IWorldAccessor worldIn,
            BlockPos posIn,
            bool final, string typeIn)
        {
                        
                        
            if (worldIn.Side.IsServer()){
                        
                return;
                        
            }
            Random s1 = new Random();
            Random s2 = new Random();
            Random s3 = new Random();
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {

                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight =false;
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


                // Block center plus an offset in [-0.5, 0.5) on each axis, as in the eternal forge
                // spawner.
                particleStabilityStabilizerArea.BasePos.Set(posIn.X + 0.5f,posIn.Y + 0.5f,posIn.Z + 0.5f);
                particleStabilityStabilizerArea.AddPos.Set((float) s1.NextDouble() - 0.5f,(float) s2.NextDouble() - 0.5f,(float) s3.NextDouble() - 0.5f);
                particleStabilityStabilizerArea.AddVelocity.Set(0,0,0);
                float quantity = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantity = 0.005f;
                }
                particleStabilityStabilizerArea.QuantityMul = quantity;
                manager.Spawn(particleStabilityStabilizerArea);
            }
        }

        /// <summary>
        /// Also the same as the eternal forge spawner: it writes the shared stabilizer-area object
        /// with the same flag mapping, offsets, zero velocity and 0.05 / 0.005 quantity.
        /// </summary>
        public void SpawnParticleArcaneRotor(
            IAsyncParticleManager manager,
            IWorldAccessor worldIn,
            BlockPos posIn,
            bool final, string typeIn)
        {
                        
                        
            if (worldIn.Side.IsServer()){
                        
                return;
                        
            }
            Random s1 = new Random();
            Random s2 = new Random();
            Random s3 = new Random();
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {

                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleStabilityStabilizerArea.IsPortalOn = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleStabilityStabilizerArea.IsPortalOnRequiresEssenceLight =false;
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


                // Same placement as the other stabilizer-area spawners, so changing it here alone
                // makes this block differ from them.
                particleStabilityStabilizerArea.BasePos.Set(posIn.X + 0.5f,posIn.Y + 0.5f,posIn.Z + 0.5f);
                particleStabilityStabilizerArea.AddPos.Set((float) s1.NextDouble() - 0.5f,(float) s2.NextDouble() - 0.5f,(float) s3.NextDouble() - 0.5f);
                particleStabilityStabilizerArea.AddVelocity.Set(0,0,0);
                float quantity = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantity = 0.005f;
                }
                particleStabilityStabilizerArea.QuantityMul = quantity;
                manager.Spawn(particleStabilityStabilizerArea);
            }
        }

        /// <summary>
        /// Spawns sinking particles above the block center. X and Z get a random offset in [-0.5,
        /// 0.5), Y a fixed 0.4, and the velocity points straight down at one of two speeds. The
        /// flag mapping from the power status string is the same as in the stabilizer spawners, but
        /// it targets particleMagicBridgeArea.
        /// </summary>
        public void SpawnParticleMagicBridge(
            IAsyncParticleManager manager,
            IWorldAccessor worldIn,
            BlockPos posIn,
            bool final, string typeIn)
        {
                        
                        
            if (worldIn.Side.IsServer()){
                        
                return;
                        
            }
            // Only X and Z need random draws, because the Y offset is fixed.
            Random s1 = new Random();
            Random s3 = new Random();
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {

                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleMagicBridgeArea.IsPortalOn = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleMagicBridgeArea.IsPortalOnRequiresEssenceLight =false;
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


                particleMagicBridgeArea.BasePos.Set(posIn.X + 0.5f,posIn.Y + 0.5f,posIn.Z + 0.5f);
                // For example, draws of 0.2 and 0.7 give an offset of (-0.3, 0.4, 0.2).
                particleMagicBridgeArea.AddPos.Set((float) s1.NextDouble() - 0.5f,0.4f,(float) s3.NextDouble() - 0.5f);
                // Next(1, 101) returns 1 to 100 inclusive, so r < 90 covers 89 of the 100 values.
                // About 89% of spawns drift down at 0.05, and about 11% fall faster at 0.25.
                int r = worldIn.Rand.Next(1, 100 + 1);
                if (r < 90)
                {
                    particleMagicBridgeArea.AddVelocity.Set(0,-0.05f,0);
                    
                }else
                {
                    particleMagicBridgeArea.AddVelocity.Set(0,-0.25f,0);
                }
                // Reduced mode divides by 20 here (0.0025), a larger cut than the tenfold one in
                // the stabilizer spawners.
                float quantity = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantity = 0.0025f;
                }
                particleMagicBridgeArea.QuantityMul = quantity;
                manager.Spawn(particleMagicBridgeArea);
            }
        }
        /// <summary>
        /// Spawns a dense cluster of still particles around the block center. An integer type picks
        /// the essence flag instead of a string. Values other than 1, 2 or 3 leave the three flags
        /// as the previous call set them.
        /// </summary>
        public void SpawnParticleRustCrystalConversion(
            IAsyncParticleManager manager,
            IWorldAccessor worldIn,
            BlockPos posIn,
            bool final, int typeIn)
        {
                        
                        
            if (worldIn.Side.IsServer()){
                        
                return;
                        
            }
            Random s1 = new Random();
            Random s2 = new Random();
            Random s3 = new Random();
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                
                //1 light
                //2 neutral
                //3 dark
                   
                if (typeIn.Equals(1))
                {
                    particleRustCrystalConversionArea.IsPortalOnRequiresEssenceLight = true;
                    particleRustCrystalConversionArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleRustCrystalConversionArea.IsPortalOnRequiresEssenceDark = false;
                }
                if (typeIn.Equals(2))
                {
                    particleRustCrystalConversionArea.IsPortalOnRequiresEssenceLight = false;
                    particleRustCrystalConversionArea.IsPortalOnRequiresEssenceNeutral = true;
                    particleRustCrystalConversionArea.IsPortalOnRequiresEssenceDark = false;
                }
                if (typeIn.Equals(3))
                {
                    particleRustCrystalConversionArea.IsPortalOnRequiresEssenceLight = false;
                    particleRustCrystalConversionArea.IsPortalOnRequiresEssenceNeutral = false;
                    particleRustCrystalConversionArea.IsPortalOnRequiresEssenceDark = true;
                }

                // difference and yareaIn are upper bounds for an extra whole-block spread. At 0,
                // Next(0, 0) returns 0, so each offset component reduces to NextDouble - 0.5 in
                // [-0.5, 0.5). For example, difference 3 would add 0, 1 or 2 blocks on X and Z,
                // while a negative bound makes Next throw.
                int difference = 0;
                
                int yareaIn = 0;
                int amountFix = 0;
                // w and amountFix move the base back by that many blocks on X/Z and down on Y.
                // With both at 0, the base stays at the block center.
                int w = 0;
                particleRustCrystalConversionArea.BasePos.Set(posIn.X + 0.5f - w,posIn.Y + 0.5f - amountFix,posIn.Z + 0.5f - w);
                particleRustCrystalConversionArea.AddPos.Set(
                    s1.Next(0,difference) + (float) s1.NextDouble() -0.5f, 
                    s2.Next(0,yareaIn) + (float) s2.NextDouble() -0.5f,
                    s3.Next(0,difference) + (float) s3.NextDouble() -0.5f);
                particleRustCrystalConversionArea.AddVelocity.Set(0,0,0);
                // 20 by default and 2 in reduced-particles mode, far more than the other area
                // spawners.
                float quantity = 20f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantity = 2f;
                }
                particleRustCrystalConversionArea.QuantityMul = quantity;
                manager.Spawn(particleRustCrystalConversionArea);
            }
        }
        /// <summary>
        /// Spawns particles from the bottom center of the block that fly off in random directions.
        /// Unlike the other spawners, it takes no type and sets no flags, so the object keeps
        /// whatever flag values it already has.
        /// </summary>
        public void SpawnParticleRiftbloomFastGrowing(
            IAsyncParticleManager manager,
            IWorldAccessor worldIn,
            BlockPos posIn,
            bool final)
        {
                        
                        
            if (worldIn.Side.IsServer()){
                        
                return;
                        
            }
            Random s1 = new Random();
            Random s3 = new Random();
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                
                int w = 0;
                // Y is posIn.Y without the 0.5 added in the other spawners, so the base sits on
                // the block's bottom face. AddPos then raises it by 0.1.
                particleRiftbloomFastGrowingArea.BasePos.Set(posIn.X + 0.5f - w,posIn.Y ,posIn.Z + 0.5f - w);
                particleRiftbloomFastGrowingArea.AddPos.Set(
                    0,
                    + 0 + 0.1f,
                    0 );
                // Each velocity component lies in [-0.5, 0.5). Y and Z both come from s3 but from
                // two successive draws, so they usually differ. For example, draws of 0.9, 0.2 and
                // 0.6 give (0.4, -0.3, 0.1).
                particleRiftbloomFastGrowingArea.AddVelocity.Set(
                    (float) s1.NextDouble() - 0.5f,
                    (float) s3.NextDouble() - 0.5f,
                    (float) s3.NextDouble() - 0.5f);
                // 0.5 by default, 0.05 in reduced-particles mode.
                float quantity = 0.5f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    quantity = 0.05f;
                }
                particleRiftbloomFastGrowingArea.QuantityMul = quantity;
                manager.Spawn(particleRiftbloomFastGrowingArea);
            }
        }
    }
    
}
