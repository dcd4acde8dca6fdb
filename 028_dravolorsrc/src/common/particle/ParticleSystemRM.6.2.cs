/*
 * Spawns client-side particle effects for a matrix block and a mana vault by configuring shared
 * particle property fields of this class and handing them to a spawner. Each method returns at
 * once on the server side. It then spawns either when the final flag is set or on a random roll.
 * Before placing and sizing the particles, it copies the typeIn power status string into five
 * mutually exclusive flags. Four methods reuse the same particleBotanicalMatrixBurst field, so
 * each one rewrites every property it relies on before spawning. The first three methods spawn
 * through an IAsyncParticleManager; the last three spawn through the world accessor.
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
        /// Spawns a small, short-lived burst just above the block centre, with a random drift
        /// velocity. It writes the power flags, position, velocity, quantity, life, size and vertex
        /// flags of particleBotanicalMatrixBurst in place before passing it to the async manager.
        /// </summary>
        public void SpawnParticlePermafrostMatrixBurst(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            // Only the client renders particles, so a server-side call ends here with no effect
            // and leaves the shared particle properties untouched.
            if (worldIn.Side.IsServer())
            {
                return;
            }

            // One generator per axis. Here rand1, rand2 and rand3 supply the x, y and z velocity
            // components.
            Random rand1 = new Random();
            Random rand2 = new Random();
            Random rand3 = new Random();

            float rand;

            // With final set, the burst always spawns. Otherwise NextDouble falls in [0, 1), so
            // the check passes on roughly one call in five.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                // typeIn is matched by exact, case-sensitive string equality against the enum
                // names. Each matching branch sets exactly one flag true, or none for off. A
                // string that matches no name skips every branch and leaves the flags from the
                // previous user of this shared field. A null typeIn throws here, because Equals is
                // called on it.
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

                // The base sits at the horizontal centre of the block and 0.8 up from its bottom
                // face.
                particleBotanicalMatrixBurst.BasePos.Set(posIn.X + 0.5f, posIn.Y + 0.8f, posIn.Z + 0.5f);
                // Each component is (NextDouble - 0.5) * 0.5, which lies in [-0.25, 0.25). A draw
                // of 0.9 on x, for example, gives (0.9 - 0.5) * 0.5 = 0.2.
                particleBotanicalMatrixBurst.AddVelocity.Set(((float)rand1.NextDouble() - 0.5f) * 0.5f, ((float)rand2.NextDouble() - 0.5f) * 0.5f, ((float)rand3.NextDouble() - 0.5f) * 0.5f);
                rand = 1.05f;
                // Reduced-particle mode drops the multiplier from 1.05 to 1. The chance gate above
                // still applies.
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true) rand = 1f;
                particleBotanicalMatrixBurst.QuantityMul = rand;
                // These three multipliers are set on every call because the manavault methods
                // below write different values into the same field; leaving them out would carry
                // those values over.
                particleBotanicalMatrixBurst.LifeLengthMul = 0.15f;
                particleBotanicalMatrixBurst.SizeMul = 0.25f;
                particleBotanicalMatrixBurst.VertexFlagsMul = 250;

                // The properties object is passed by reference and is mutated again by the next
                // call, so each call reconfigures it fully first.
                manager.Spawn(particleBotanicalMatrixBurst);
            }
        }

        /// <summary>
        /// Spawns particles scattered over a box around the block. The box size depends on
        /// runestonetierIn, and the particles have no velocity. It writes into
        /// particleBotanicalMatrix2Area, which only this method configures, and it sets only the
        /// flags, BasePos, AddPos, AddVelocity and QuantityMul.
        /// </summary>
        public void SpawnParticlePermafrostMatrixOuterArea(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn, int runestonetierIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            Random rand1 = new Random();
            Random rand2 = new Random();
            Random rand3 = new Random();

            float rand;

            // Same gate as the burst: every final call, otherwise about one call in five.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
                // The power flags are written into particleBotanicalMatrix2Area with the same
                // exclusive mapping as the burst. An unmatched or null typeIn behaves as described
                // there.
                if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    particleBotanicalMatrix2Area.IsPortalOn = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
                }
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
                if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                {
                    particleBotanicalMatrix2Area.IsPortalOn = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = true;
                }

                // radius1 is the x/z span, radius2 the y span, radius3 the downward shift and
                // radius4 the horizontal shift. Any tier other than 1 to 4 keeps all four at zero.
                // Random.Next(0, 0) returns 0, so such a tier yields a one-block area centred on
                // the block.
                int radius1 = 0;
                int radius2 = 0;
                int radius3 = 0;
                int radius4 = 0;

                // Tier 1 example: BasePos x = X + 0.5 - 2 = X - 1.5, and the AddPos x drawn lies
                // in [-0.5, 4.5), so base plus offset covers [X - 2, X + 3). That is five blocks
                // wide, centred on the block.
                if (runestonetierIn == 1)
                {
                    radius1 = 5;
                    radius2 = 3;
                    radius3 = 1;
                    radius4 = 2;
                }
                // Tier 2 example: BasePos x = X - 3.5, and Next(0, 9) + NextDouble - 0.5 lies in
                // [-0.5, 8.5), so base plus offset covers [X - 4, X + 5). That is nine blocks
                // wide, centred on X + 0.5.
                if (runestonetierIn == 2)
                {
                    radius1 = 9;
                    radius2 = 3;
                    radius3 = 1;
                    radius4 = 4;
                }
                if (runestonetierIn == 3)
                {
                    radius1 = 13;
                    radius2 = 3;
                    radius3 = 1;
                    radius4 = 6;
                }
                // Tier 4 uses the same radii as tier 3, so both spread over [X - 6, X + 7)
                // horizontally.
                if (runestonetierIn == 4)
                {
                    radius1 = 13;
                    radius2 = 3;
                    radius3 = 1;
                    radius4 = 6;
                }

                // The base is shifted by radius4 horizontally and radius3 down, so that the
                // non-negative AddPos range below spreads evenly around the block centre.
                // Vertically the base is Y - 0.5 for tiers 1 to 4.
                particleBotanicalMatrix2Area.BasePos.Set(posIn.X + 0.5f - radius4, posIn.Y + 0.5f - radius3, posIn.Z + 0.5f - radius4);
                // Each axis adds an integer cell from Next(0, span), which excludes span itself,
                // plus a jitter in [-0.5, 0.5). The y span of 3 with base Y - 0.5 gives [Y - 1, Y
                // + 2). The offset is drawn once per call, not once per particle.
                particleBotanicalMatrix2Area.AddPos.Set(rand1.Next(0, radius1) + (float)rand1.NextDouble() - 0.5f, rand2.Next(0, radius2) + (float)rand2.NextDouble() - 0.5f, rand3.Next(0, radius1) + (float)rand3.NextDouble() - 0.5f);
                // Zero velocity is set explicitly so that the area particles hang still regardless
                // of earlier settings.
                particleBotanicalMatrix2Area.AddVelocity.Set(0, 0, 0);
                rand = 4f;
                // A multiplier of 4 normally, or 1 in reduced-particle mode; this is the largest
                // normal-to-reduced ratio among the async spawners.
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true) rand = 1f;
                particleBotanicalMatrix2Area.QuantityMul = rand;

                // The area particles are queued on the async manager, like the burst.
                manager.Spawn(particleBotanicalMatrix2Area);
            }
        }

        /// <summary>
        /// Spawns a sparse haze within half a block of the block centre. It writes only into
        /// particleBotanicalMatrix1Area and sets the flags, position, a jitter offset, zero
        /// velocity and quantity.
        /// </summary>
        public void SpawnParticlePermafrostMatrix(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            Random rand1 = new Random();
            Random rand2 = new Random();
            Random rand3 = new Random();

            float rand;

            // Same final-or-one-in-five gate as the other spawners.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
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

                // The base is the exact centre of the block, half a block up from its bottom face.
                particleBotanicalMatrix1Area.BasePos.Set(posIn.X + 0.5f, posIn.Y + 0.5f, posIn.Z + 0.5f);
                // Each axis gets a jitter of NextDouble - 0.5, which lies in [-0.5, 0.5), so the
                // offset stays inside the block.
                particleBotanicalMatrix1Area.AddPos.Set((float)rand1.NextDouble() - 0.5f, (float)rand2.NextDouble() - 0.5f, (float)rand3.NextDouble() - 0.5f);
                particleBotanicalMatrix1Area.AddVelocity.Set(0f, 0f, 0f);
                rand = 0.05f;
                // The multiplier is 0.05, or 0.005 in reduced mode, a tenfold cut. These are the
                // smallest quantity values in this class.
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true) rand = 0.005f;
                particleBotanicalMatrix1Area.QuantityMul = rand;

                // Unlike the area spawner, this one leaves LifeLengthMul, SizeMul and
                // VertexFlagsMul as whatever particleBotanicalMatrix1Area already holds.
                manager.Spawn(particleBotanicalMatrix1Area);
            }
        }

        /// <summary>
        /// Spawns particles at a point above the block centre and flings them outward along a
        /// random direction. It reuses particleBotanicalMatrixBurst and spawns directly through the
        /// world instead of an async manager.
        /// </summary>
        public void SpawnParticleManaVaultRetrieval(IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            Random rand1 = new Random();
            Random rand2 = new Random();
            Random rand3 = new Random();

            float rand;

            // Same gate: always when final, otherwise about one call in five.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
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

                // The direction comes from RandomPointOnSphere with 0.3 and uses the world's own
                // random source. rand1 to rand3 take no part in this method's placement.
                Vec3f vec3Random = RandomPointOnSphere(worldIn.Rand, 0.3f);

                particleBotanicalMatrixBurst.BasePos.Set(posIn.X + 0.5f, posIn.Y + 0.9f, posIn.Z + 0.5f);
                // The velocity is four times the returned vector. A component of 0.3 becomes 1.2,
                // and a component of -0.1 becomes -0.4.
                particleBotanicalMatrixBurst.AddVelocity.Set(vec3Random.X*4, vec3Random.Y * 4, vec3Random.Z * 4);
                // The multiplier is 2, or 1 in reduced-particle mode.
                rand = 2f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true) rand = 1f;
                particleBotanicalMatrixBurst.QuantityMul = rand;
                // Life and size are rewritten here, because the burst and the other vault methods
                // set their own values on this shared field.
                particleBotanicalMatrixBurst.LifeLengthMul = 0.15f;
                particleBotanicalMatrixBurst.SizeMul = 0.05f;
                particleBotanicalMatrixBurst.VertexFlagsMul = 200;

                // The world accessor spawns the particles directly; no IAsyncParticleManager is
                // used by this method or the two below.
                worldIn.SpawnParticles(particleBotanicalMatrixBurst);
            }
        }

        /// <summary>
        /// Places particles on a shell around a point above the block centre and sends them back
        /// toward that point. Like the retrieval spawner it runs in reverse, and it uses the shared
        /// particleBotanicalMatrixBurst field.
        /// </summary>
        public void SpawnParticleManaVaultStorage(IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            Random rand1 = new Random();
            Random rand2 = new Random();
            Random rand3 = new Random();

            float rand;

            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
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

                // The shell offset comes from RandomPointOnSphere with 0.5.
                Vec3f vec3Random = RandomPointOnSphere(worldIn.Rand, 0.5f);

                // A scale of 1 leaves the offset exactly as returned.
                float rad = 1f;

                particleBotanicalMatrixBurst.BasePos.Set(posIn.X + 0.5f + (vec3Random.X * rad), posIn.Y + 0.9f + (vec3Random.Y * rad), posIn.Z + 0.5f + (vec3Random.Z * rad));
                // The velocity is the offset negated and doubled, so it points from the spawn
                // point back at the centre. An offset of (0.3, 0, -0.4) gives a velocity of (-0.6,
                // 0, 0.8).
                particleBotanicalMatrixBurst.AddVelocity.Set(-vec3Random.X * 2, -vec3Random.Y * 2, -vec3Random.Z * 2);
                // The multiplier is 11.05 normally, the largest in this class, or 1 in reduced
                // mode.
                rand = 11.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true) rand = 1f;
                particleBotanicalMatrixBurst.QuantityMul = rand;
                // Life, size and vertex flags match the retrieval spawner.
                particleBotanicalMatrixBurst.LifeLengthMul = 0.15f;
                particleBotanicalMatrixBurst.SizeMul = 0.05f;
                particleBotanicalMatrixBurst.VertexFlagsMul = 200;

                worldIn.SpawnParticles(particleBotanicalMatrixBurst);
            }
        }

        /// <summary>
        /// Places motionless particles on a shell whose radius and height the caller chooses.
        /// radiusIn is passed to RandomPointOnSphere, and posYOffsetIn replaces the fixed vertical
        /// offset of 0.9 that the other vault spawners use.
        /// </summary>
        public void SpawnParticleManaVaultLacrima(IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn, float radiusIn, float posYOffsetIn)
        {
            if (worldIn.Side.IsServer())
            {
                return;
            }

            Random rand1 = new Random();
            Random rand2 = new Random();
            Random rand3 = new Random();

            float rand;

            // Same final-or-one-in-five gate as the other methods.
            if (final || worldIn.Rand.NextDouble() > 0.8)
            {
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

                // The caller's radius decides the shell size; the same world random source is
                // used.
                Vec3f vec3Random = RandomPointOnSphere(worldIn.Rand, radiusIn);

                // A scale of 1 applies the returned offset unchanged.
                float rad = 1f;

                // AddVelocity is cleared here, so no velocity left by another burst user applies.
                // The shell particles stay where they are placed on the sphere.
                particleBotanicalMatrixBurst.BasePos.Set(posIn.X + 0.5f + (vec3Random.X * rad), posIn.Y + posYOffsetIn + (vec3Random.Y * rad), posIn.Z + 0.5f + (vec3Random.Z * rad));
                particleBotanicalMatrixBurst.AddVelocity.Set(0f, 0f, 0f);
                // The multiplier is 10.05 normally, or 1 in reduced-particle mode.
                rand = 10.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE == true) rand = 1f;
                particleBotanicalMatrixBurst.QuantityMul = rand;
                // A life multiplier of 0.25 is longer than the 0.15 used by the other users of
                // this field, so these still particles linger a little longer.
                particleBotanicalMatrixBurst.LifeLengthMul = 0.25f;
                particleBotanicalMatrixBurst.SizeMul = 0.05f;
                particleBotanicalMatrixBurst.VertexFlagsMul = 200;

                // Spawned straight through the world accessor, like the storage and retrieval
                // effects.
                worldIn.SpawnParticles(particleBotanicalMatrixBurst);
            }
        }
    }
}
