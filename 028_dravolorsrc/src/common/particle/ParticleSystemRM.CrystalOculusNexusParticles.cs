/*
 * Spawns client-side particle effects around blocks in the world, with one public method per
 * effect that its caller runs repeatedly, passing a particle manager, the world and a position.
 * Every method returns without spawning when the world runs on the server side. The two sparkle
 * effects and the neutral processing stream build their AdvancedParticleProperties anew on each
 * call. The portal area, pedestal burst, creation burst and light processing effects instead reuse
 * particle objects held in this class's public fields, rewriting flags, position, spread and
 * quantity before each Spawn. Those shared objects keep whatever flags the last call set, so a
 * type string that matches no branch reuses the previous look.
 */
using dravolor.src.client.particle.block.magicstation;
using dravolor.src.system.enums;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.particle
{
    #region Summary
    // -----------------------------------------------------------------------------------
    // Summary
    // -----------------------------------------------------------------------------------
    // Particle System *
    // Handles calling each particle function to spawn within a world *
    // -----------------------------------------------------------------------------------
    #endregion

    public partial class ParticleSystemRM
    {

        /// <summary>
        /// Scatters loopIn tiny, motionless sparkles of one colour inside a sphere of radius
        /// radiusIn, centred horizontally on the block and raised yoffsetIn above its base. rIn,
        /// gIn and bIn are converted to HSV, aIn is passed straight through as the alpha channel,
        /// and a loopIn of zero or less spawns nothing.
        /// </summary>
        public void SpawnParticleElementalCrystalSparkle(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn, float radiusIn, float yoffsetIn, int loopIn)
        {
            // The server has no particle rendering, so the call does nothing there and all work
            // happens in the else branch.
            if (worldIn.Side.IsServer())
            {
                //Do Nothing
            }
            else
            {
                // X and Z are shifted to the block centre but Y is not, so yoffsetIn is measured
                // from the block's bottom face; for example block Y 64 with yoffsetIn 0.5 centres
                // the sphere at 64.5.
                Vec3d pPos = new Vec3d(posIn.X + 0.5, (posIn.Y + yoffsetIn), posIn.Z + 0.5);
                float pRadius = radiusIn;
                int r = rIn;
                int g = gIn;
                int b = bIn;
                int a = aIn;
                // The particle colour is given in HSV, so the RGB input is converted once here and
                // reused for every sparkle of the call.
                int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
                // Velocity evolve, size, size evolve, opacity evolve and life length from this
                // initializer are all set again inside the loop before each spawn, so the values
                // in effect are the ones written there.
                AdvancedParticleProperties pTemplate = new AdvancedParticleProperties
                {
                    HsvaColor = new NatFloat[]
                        {
                            NatFloat.createUniform(hsv[0], 0),
                            NatFloat.createUniform(hsv[1], 0),
                            NatFloat.createUniform(hsv[2], 0),
                            NatFloat.createUniform(a, 0)
                        },
                    Quantity = NatFloat.createUniform(1, 0),
                    VelocityEvolve = new EvolvingNatFloat[]
                        {
                            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f),
                            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),
                            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f),
                        },
                    Size = NatFloat.createUniform(0.5f, 0.05f),
                    SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.3f),
                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                    LifeLength = NatFloat.createUniform(0.1f, 0.05f),
                    GravityEffect = NatFloat.createUniform(0, 0),
                    DieInAir = false,
                    DieInLiquid = false,
                    SelfPropelled = true,
                    ParticleModel = EnumParticleModel.Quad,
                    VertexFlags = 250,
                    TerrainCollision = false,
                };
                int loopCount = loopIn;
                double radius = pRadius;
                for (int i = 0; i < loopCount; i++)
                {
                    // Random horizontal angle, uniform over the full circle.
                    double theta = worldIn.Rand.NextDouble() * 2 * (float)Math.PI;
                    // Height offset drawn uniformly across the sphere's full diameter, from minus
                    // radius to plus radius.
                    double y = (worldIn.Rand.NextDouble() * 2 - 1) * radius;
                    // Radius of the sphere's horizontal slice at that height; y is never larger
                    // than radius in size, so the square root stays real. With radius 0.5 and y
                    // 0.3 this gives sqrt(0.25 - 0.09) = 0.4.
                    double maxR = Math.Sqrt(radius * radius - y * y);
                    // Taking the square root of the random number spreads points evenly over the
                    // slice's area instead of bunching them at its centre; continuing the example,
                    // a draw of 0.25 gives 0.5 x 0.4 = 0.2. Because y itself is uniform, every
                    // slice gets an equal share, so the top and bottom of the sphere end up denser
                    // per volume than its middle.
                    double rParticle = Math.Sqrt(worldIn.Rand.NextDouble()) * maxR;
                    // The chosen distance and angle become X and Z offsets from the centre, so
                    // every point lies inside the sphere.
                    Vec3d particlePos = new Vec3d(
                        pPos.X + Math.Cos(theta) * rParticle,
                        pPos.Y + y,
                        pPos.Z + Math.Sin(theta) * rParticle
                    );
                    AdvancedParticleProperties particle = pTemplate;
                    // Velocity and its evolution are zeroed, so each sparkle stays where it
                    // appears and only shrinks and fades.
                    particle.Velocity = new NatFloat[]
                        {
                            NatFloat.createUniform(0, 0),
                            NatFloat.createUniform(0, 0),
                            NatFloat.createUniform(0, 0)
                        };
                    particle.VelocityEvolve = new EvolvingNatFloat[]
                    {
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                        EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0)
                    };
                    // Final look of each sparkle: size 0.075 plus or minus 0.01, shrinking and
                    // fading linearly, with a life of 0.25 plus or minus 0.1.
                    particle.Size = NatFloat.createUniform(0.075f, 0.01f);
                    particle.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.05f);
                    particle.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.75f);
                    particle.LifeLength = NatFloat.createUniform(0.25f, 0.1f);
                    // The position is written on every pass, so each spawn uses the point chosen
                    // above.
                    particle.basePos.Set(particlePos.X, particlePos.Y, particlePos.Z);
                    // One Spawn per pass with Quantity fixed at 1, so loopIn sets the sparkle
                    // count directly.
                    manager.Spawn(particle);
                }
            }
        }

        /// <summary>
        /// Same sphere scatter and sparkle look as SpawnParticleElementalCrystalSparkle, with
        /// identical parameters and values; the two are separate entry points, so a change made to
        /// one is not picked up by the other. Without a loop count one sparkle is spawned.
        /// </summary>
        public void SpawnParticleMagicRuneSparkle(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn, float radiusIn, float yoffsetIn, int loopIn = 1)
        {
            // Nothing is drawn on the server side.
            if (worldIn.Side.IsServer())
            {
                //Do Nothing
            }
            else
            {
                // Sphere centre: block centre in X and Z, base plus yoffsetIn in Y.
                Vec3d pPos = new Vec3d(posIn.X + 0.5, (posIn.Y + yoffsetIn), posIn.Z + 0.5);
                float pRadius = radiusIn;
                int r = rIn;
                int g = gIn;
                int b = bIn;
                int a = aIn;
                // Converted once per call because the colour is supplied as HsvaColor.
                int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
                AdvancedParticleProperties pTemplate = new AdvancedParticleProperties
                {
                    HsvaColor = new NatFloat[]
                        {
                            NatFloat.createUniform(hsv[0], 0),
                            NatFloat.createUniform(hsv[1], 0),
                            NatFloat.createUniform(hsv[2], 0),
                            NatFloat.createUniform(a, 0)
                        },
                    Quantity = NatFloat.createUniform(1, 0),
                    VelocityEvolve = new EvolvingNatFloat[]
                        {
                            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f),
                            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f),
                            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f),
                        },
                    Size = NatFloat.createUniform(0.5f, 0.05f),
                    SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.3f),
                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                    LifeLength = NatFloat.createUniform(0.1f, 0.05f),
                    GravityEffect = NatFloat.createUniform(0, 0),
                    DieInAir = false,
                    DieInLiquid = false,
                    SelfPropelled = true,
                    ParticleModel = EnumParticleModel.Quad,
                    VertexFlags = 250,
                    TerrainCollision = false,
                };
                int loopCount = loopIn;
                double radius = pRadius;
                // Each pass places one sparkle at a random point in the sphere, using the same
                // angle, height and square-root slice sampling as the crystal sparkle.
                for (int i = 0; i < loopCount; i++)
                {
                    double theta = worldIn.Rand.NextDouble() * 2 * (float)Math.PI;
                    double y = (worldIn.Rand.NextDouble() * 2 - 1) * radius;
                    double maxR = Math.Sqrt(radius * radius - y * y);
                    double rParticle = Math.Sqrt(worldIn.Rand.NextDouble()) * maxR;
                    Vec3d particlePos = new Vec3d(
                        pPos.X + Math.Cos(theta) * rParticle,
                        pPos.Y + y,
                        pPos.Z + Math.Sin(theta) * rParticle
                    );
                    // Zero velocity, size 0.075 and life 0.25 are applied below before the spawn,
                    // replacing the initializer's values.
                    AdvancedParticleProperties particle = pTemplate;
                    particle.Velocity = new NatFloat[]
                        {
                            NatFloat.createUniform(0, 0),
                            NatFloat.createUniform(0, 0),
                            NatFloat.createUniform(0, 0)
                        };
                    particle.VelocityEvolve = new EvolvingNatFloat[]
                    {
                            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0)
                    };
                    particle.Size = NatFloat.createUniform(0.075f, 0.01f);
                    particle.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.05f);
                    particle.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.75f);
                    particle.LifeLength = NatFloat.createUniform(0.25f, 0.1f);
                    particle.basePos.Set(particlePos.X, particlePos.Y, particlePos.Z);
                    // Quantity is 1 per spawn, so loopIn is the sparkle count.
                    manager.Spawn(particle);
                }
            }
        }

        /// <summary>
        /// Sets the shared portal-area particle to match the power status named by typeIn, places
        /// it on the block centre with a random offset of up to half a block per axis, and spawns
        /// it with a small quantity multiplier. Its body matches SpawnParticleOculusPortal, and
        /// both write to the same particleOculusPortalArea.
        /// </summary>
        public void SpawnParticleThaumicFoundryPortal(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            // Server side: nothing to draw.
            if (worldIn.Side.IsServer())
            {
                //Do Nothing
            }
            else
            {
                // Three Random instances supply one offset axis each.
                Random randomX = new Random();
                Random randomY = new Random();
                Random randomZ = new Random();
                // NextDouble returns values in [0, 1), so a call without final passes about one
                // time in five; final forces a spawn regardless.
                if (final || worldIn.Rand.NextDouble() > 0.8)
                {
                    // Each branch compares typeIn with an EOculusCorePowerStatus member name and
                    // sets the five flags so at most one is true, with off clearing them all.
                    // typeIn must not be null here, since Equals is called on it, and a string
                    // matching no member leaves the flags as the last call set them.
                    if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                    {
                        particleOculusPortalArea.IsPortalOn = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                    }
                    if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                    {
                        particleOculusPortalArea.IsPortalOn = true;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                    }
                    if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                    {
                        particleOculusPortalArea.IsPortalOn = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = true;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                    }
                    if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                    {
                        particleOculusPortalArea.IsPortalOn = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceLight = true;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                    }
                    if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                    {
                        particleOculusPortalArea.IsPortalOn = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceDark = true;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                    }
                    if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                    {
                        particleOculusPortalArea.IsPortalOn = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = true;
                    }

                    // Base position is the exact centre of the block, with 0.5 added on all three
                    // axes.
                    particleOculusPortalArea.BasePos.Set((float)posIn.X + 0.5f, (float)posIn.Y + 0.5f, (float)posIn.Z + 0.5f);
                    // Each offset component is a fresh draw in [-0.5, 0.5); for example a draw of
                    // 0.8 gives 0.3.
                    particleOculusPortalArea.AddPos.Set((float)randomX.NextDouble() - 0.5f, (float)randomY.NextDouble() - 0.5f, (float)randomZ.NextDouble() - 0.5f);
                    particleOculusPortalArea.AddVelocity.Set(0f, 0f, 0f);
                    // Quantity multiplier is 0.05 normally and drops tenfold to 0.005 when the
                    // reduced-particles setting is on; the config is read on every call, so
                    // toggling it takes effect on the next spawn.
                    float quantity = 0.05f;
                    if (DravoLor.config.REDUCEDPARTICLES_MODE)
                    {
                        quantity = 0.005f;
                    }
                    particleOculusPortalArea.QuantityMul = quantity;
                    // One Spawn per accepted call, after flags, position and multiplier have all
                    // been written.
                    manager.Spawn(particleOculusPortalArea);
                }
            }
        }

        /// <summary>
        /// Sets the shared pedestal-burst particle's element for neutral, light or dark essence and
        /// spawns it twice, one block above posIn and centred on it in X and Z. Only these three
        /// statuses are handled; any other typeIn, including off, on or anything, leaves the
        /// element flags as the previous call left them.
        /// </summary>
        public void SpawnParticleOculusPedestalBurst(IAsyncParticleManager manager, IWorldAccessor worldIn, Vec3d posIn, bool final, string typeIn)
        {
            // Server side: no effect.
            if (worldIn.Side.IsServer())
            {
                //Do Nothing
            }
            else
            {
                Random randomX = new Random();
                Random randomY = new Random();
                // Spawns about one call in five unless final is set.
                if (final || worldIn.Rand.NextDouble() > 0.8)
                {
                    // Each branch sets exactly one element flag true. typeIn is dereferenced, so
                    // it must not be null once the gate passes.
                    if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                    {
                        particleOculusPedestalBurst.IsElementNeutral = true;
                        particleOculusPedestalBurst.IsElementLight = false;
                        particleOculusPedestalBurst.IsElementDark = false;
                    }
                    if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                    {
                        particleOculusPedestalBurst.IsElementNeutral = false;
                        particleOculusPedestalBurst.IsElementLight = true;
                        particleOculusPedestalBurst.IsElementDark = false;
                    }
                    if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                    {
                        particleOculusPedestalBurst.IsElementNeutral = false;
                        particleOculusPedestalBurst.IsElementLight = false;
                        particleOculusPedestalBurst.IsElementDark = true;
                    }
                    
                    // The offsets are added to posIn as given; a posIn of (10, 64, 10) puts the
                    // burst at (10.5, 65, 10.5).
                    particleOculusPedestalBurst.BasePos.Set(posIn.X + 0.5, posIn.Y + 1, posIn.Z + 0.5);
                    // No positional spread, so every burst starts from the same point.
                    particleOculusPedestalBurst.AddPos.Set(0, 0, 0);
                    // 0.05 normally, 0.005 with reduced particles.
                    float quantity = 0.05f;
                    if (DravoLor.config.REDUCEDPARTICLES_MODE)
                    {
                        quantity = 0.005f;
                    }
                    particleOculusPedestalBurst.QuantityMul = quantity;
                    // The same object is spawned twice per accepted call, doubling the output of a
                    // single spawn.
                    int loopCount = 2;
                    for (int i = 0; i < loopCount; i++)
                    {
                        manager.Spawn(particleOculusPedestalBurst);
                    }
                }
            }
        }


        /// <summary>
        /// Sets the shared creation-burst particle for on or one required essence, places it one
        /// and a half blocks below the centre of posIn and gives it a random velocity spread, then
        /// spawns it once. off and anything are not handled, so those values keep the previous
        /// flags.
        /// </summary>
        public void SpawnParticleOculusPortalCreationBurstRandom(IAsyncParticleManager manager, IWorldAccessor worldIn, Vec3f posIn, bool final, string colorIn)
        {
            // Nothing happens on the server side.
            if (worldIn.Side.IsServer())
            {
                //Do Nothing
            }
            else
            {
                Random randomX = new Random();
                Random randomY = new Random();
                Random randomZ = new Random();
                // Same one-in-five gate as the other effects unless final is set.
                if (final || worldIn.Rand.NextDouble() > 0.8)
                {

                    // colorIn is compared against power status names, not colours, and each branch
                    // leaves exactly one of the four flags true; a null colorIn would throw here.
                    if (colorIn.Equals(EOculusCorePowerStatus.on.ToString()))
                    {
                        particleOculusPortalCreationBurst.IsPortalOn = true;
                        particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceNeutral = false;
                        particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceLight = false;
                        particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceDark = false;
                    }
                    if (colorIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                    {
                        particleOculusPortalCreationBurst.IsPortalOn = false;
                        particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceNeutral = true;
                        particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceLight = false;
                        particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceDark = false;
                    }
                    if (colorIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                    {
                        particleOculusPortalCreationBurst.IsPortalOn = false;
                        particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceNeutral = false;
                        particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceLight = true;
                        particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceDark = false;
                    }
                    if (colorIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                    {
                        particleOculusPortalCreationBurst.IsPortalOn = false;
                        particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceNeutral = false;
                        particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceLight = false;
                        particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceDark = true;
                    }
                    // Y gets 0.5 - 2, so a posIn of (10, 64, 10) yields (10.5, 62.5, 10.5), below
                    // the given position.
                    particleOculusPortalCreationBurst.BasePos.Set((float)posIn.X + 0.5f, (float)posIn.Y + 0.5f - 2f, (float)posIn.Z + 0.5f);
                    // Each component is (NextDouble - 0.5) x 0.5, a value in [-0.25, 0.25); a draw
                    // of 0.9 gives 0.4 x 0.5 = 0.2.
                    particleOculusPortalCreationBurst.AddVelocity.Set(((float)(randomX.NextDouble() - 0.5)) * 0.5f, ((float)(randomY.NextDouble() - 0.5)) * 0.5f, ((float)(randomZ.NextDouble() - 0.5)) * 0.5f);
                    // 0.05 normally, 0.005 with reduced particles.
                    float quantity = 0.05f;
                    if (DravoLor.config.REDUCEDPARTICLES_MODE)
                    {
                        quantity = 0.005f;
                    }
                    particleOculusPortalCreationBurst.QuantityMul = quantity;
                    // A single spawn per accepted call.
                    int loopCount = 1;
                    for (int i = 0; i < loopCount; i++)
                    {
                        manager.Spawn(particleOculusPortalCreationBurst);
                    }
                }
            }
        }

        /// <summary>
        /// Same portal-area effect as SpawnParticleThaumicFoundryPortal, writing to the same shared
        /// particleOculusPortalArea; calls from either method overwrite each other's flags and
        /// position before each spawn.
        /// </summary>
        public void SpawnParticleOculusPortal(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, string typeIn)
        {
            // Server side: nothing to draw.
            if (worldIn.Side.IsServer())
            {
                //Do Nothing
            }
            else
            {
                Random randomX = new Random();
                Random randomY = new Random();
                Random randomZ = new Random();
                // About one call in five spawns unless final is set.
                if (final || worldIn.Rand.NextDouble() > 0.8)
                {
                    // At most one flag ends up true per matching branch, and off clears all five;
                    // unmatched or null typeIn behaves as in the foundry portal method.
                    if (typeIn.Equals(EOculusCorePowerStatus.off.ToString()))
                    {
                        particleOculusPortalArea.IsPortalOn = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                    }
                    if (typeIn.Equals(EOculusCorePowerStatus.on.ToString()))
                    {
                        particleOculusPortalArea.IsPortalOn = true;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                    }
                    if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                    {
                        particleOculusPortalArea.IsPortalOn = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = true;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                    }
                    if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                    {
                        particleOculusPortalArea.IsPortalOn = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceLight = true;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                    }
                    if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                    {
                        particleOculusPortalArea.IsPortalOn = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceDark = true;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = false;
                    }
                    if (typeIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                    {
                        particleOculusPortalArea.IsPortalOn = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceNeutral = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceLight = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceDark = false;
                        particleOculusPortalArea.IsPortalOnRequiresEssenceAnything = true;
                    }

                    // Block centre on all three axes.
                    particleOculusPortalArea.BasePos.Set((float)posIn.X + 0.5f, (float)posIn.Y + 0.5f, (float)posIn.Z + 0.5f);
                    // Offset per axis in [-0.5, 0.5).
                    particleOculusPortalArea.AddPos.Set((float)randomX.NextDouble() - 0.5f, (float)randomY.NextDouble() - 0.5f, (float)randomZ.NextDouble() - 0.5f);
                    particleOculusPortalArea.AddVelocity.Set(0f, 0f, 0f);
                    // Tenfold thinning when reduced particles is on.
                    float quantity = 0.05f;
                    if (DravoLor.config.REDUCEDPARTICLES_MODE)
                    {
                        quantity = 0.005f;
                    }
                    particleOculusPortalArea.QuantityMul = quantity;
                    // One Spawn per accepted call.
                    manager.Spawn(particleOculusPortalArea);
                }
            }
        }

        /// <summary>
        /// Raises six thin columns of cyan-toned particles on a ring about one block out from the
        /// block centre, each column made of six particles stacked 0.01 apart and pushed straight
        /// up. It builds a new AdvancedParticleProperties for every particle, so nothing carries
        /// over between calls, and the count is fixed at 36 per accepted call whatever the
        /// reduced-particles setting.
        /// </summary>
        public void SpawnParticleNexusNeutralProcessing(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, float lifelengthmodifierIn)
        {
            // Empty server branch: particles are only produced on the client.
            if (worldIn.Side.IsServer()) { }
            else
            {
                Random random = new Random();

                // Spawns about one call in five unless final is set.
                if (final || worldIn.Rand.NextDouble() > 0.8)
                {
                    // Colour is drawn once per accepted call, so all 36 particles share it: red is
                    // 0, and green and blue each fall in 200 to 254, since Next(55) returns 0 to
                    // 54.
                    int r = 0;
                    int g = 200 + worldIn.Rand.Next(55);
                    int b = 200 + worldIn.Rand.Next(55);
                    int a = 220 + worldIn.Rand.Next(35);
                    // Converted to HSV because the particle colour is set as HsvaColor, whose
                    // alpha is fixed at 255 below.
                    int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);

                    // Ring centre sits at the block centre, 0.1 above its base.
                    Vec3d pPos = new Vec3d(posIn.X + 0.5, posIn.Y + 0.1, posIn.Z + 0.5);

                    // loopCount is the number of columns, and particlePerLayer the number of
                    // particles in each.
                    int loopCount = 6;
                    int particlePerLayer = 6;
                    float yLayerSpacing = 1.1f;
                    // With six particles 0.01 apart, a column spans 0.05 from its lowest to
                    // highest particle.
                    float yParticleSpacing = 0.01f;

                    for (int i = 0; i < loopCount; i++)
                    {
                        // Each column gets its own random angle, so columns can land close
                        // together or overlap.
                        double theta = worldIn.Rand.NextDouble() * 2 * (float)Math.PI;

                        float minRadius = 1.0f;
                        float maxRadius = 1.2f;
                        // Distance from the centre lies between 1.0 and 1.2, and the square root
                        // pulls draws toward the outer edge; for example a draw of 0.25 gives 1.0
                        // + 0.2 x 0.5 = 1.1.
                        float radius = minRadius + (maxRadius - minRadius) * (float)Math.Sqrt(worldIn.Rand.NextDouble());

                        // The column's X and Z offsets stay fixed for all six of its particles.
                        float xOffset = (float)Math.Cos(theta) * radius;
                        float zOffset = (float)Math.Sin(theta) * radius;

                        for (int n = 0; n < particlePerLayer; n++)
                        {
                            // Particle n sits n x 0.01 above the ring base, from 0 up to 0.05.
                            float yOffset = n * yParticleSpacing;
                            Vec3d particlePos = new Vec3d(
                                pPos.X + xOffset,
                                pPos.Y + yOffset,
                                pPos.Z + zOffset
                            );

                            // Upward speed between 0.75 and 0.80, drawn separately for each
                            // particle.
                            float velocity = 0.75f + 0.05f * (float)worldIn.Rand.NextDouble();

                            // Size stays at 0.25, zero gravity and a linear Y velocity evolve of 1
                            // keep the particle rising, and the quadratic opacity evolve of -16
                            // fades it within its life of 0.5 plus or minus 0.1.
                            AdvancedParticleProperties particleTemplate = new AdvancedParticleProperties
                            {
                                basePos = particlePos,
                                Quantity = NatFloat.createUniform(1, 0),
                                Velocity = new NatFloat[]
                                {
                                    NatFloat.createUniform(0, 0),
                                    NatFloat.createUniform(velocity, 0),
                                    NatFloat.createUniform(0, 0)
                                },
                                VelocityEvolve = new EvolvingNatFloat[]
                                {
                                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 1f),
                                    EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0)
                                },
                                Size = NatFloat.createUniform(0.25f, 0f),
                                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0f),
                                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -16f),
                                LifeLength = NatFloat.createUniform(0.5f, 0.1f),
                                GravityEffect = NatFloat.createUniform(0, 0),
                                TerrainCollision = false,
                                ParticleModel = EnumParticleModel.Quad,
                                DieInLiquid = false,
                                DieInAir = false,
                                SelfPropelled = true,
                                VertexFlags = 250,
                                HsvaColor = new NatFloat[]
                                {
                                    NatFloat.createUniform(hsv[0], 0),
                                    NatFloat.createUniform(hsv[1], 0),
                                    NatFloat.createUniform(hsv[2], 0),
                                    NatFloat.createUniform(255, 0)
                                }
                            };
                            // Each particle is its own object, spawned with Quantity 1.
                            manager.Spawn(particleTemplate);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places the shared light-processing particle at the block centre with a random velocity
        /// spread and spawns it, passing lifelengthmodifierIn straight through as its
        /// LifeLengthModifier.
        /// </summary>
        public void SpawnParticleNexusLightProcessing(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, float lifelengthmodifierIn)
        {
            // Nothing is spawned on the server side.
            if (worldIn.Side.IsServer())
            {
                // Do Nothing
            }
            else
            {
                // One Random instance supplies all three velocity components.
                Random random = new Random();
                // Spawns about one call in five unless final is set.
                if (final || worldIn.Rand.NextDouble() > 0.8)
                {
                    particleNexusLightProcessing.BasePos.Set((float)posIn.X + 0.5f, (float)posIn.Y + 0.5f, (float)posIn.Z + 0.5f);
                    // Each velocity component is NextDouble - 0.5, in [-0.5, 0.5); a draw of 0.2
                    // gives -0.3.
                    particleNexusLightProcessing.AddVelocity.Set((float)(random.NextDouble() - 0.5), (float)(random.NextDouble() - 0.5), (float)(random.NextDouble() - 0.5));
                    // The multiplier is fixed at 1 here, with no reduced-particles thinning.
                    particleNexusLightProcessing.QuantityMul = 1f;
                    // Overwritten on every accepted call, so the value from the most recent call
                    // applies to this spawn.
                    particleNexusLightProcessing.LifeLengthModifier = lifelengthmodifierIn;
                    manager.Spawn(particleNexusLightProcessing);
                }
            }
        }
    }
}
