/*
 * Spawns client-side particle effects for several blocks: a sphere of sparkles, element-coloured
 * bursts, an ambient area effect chosen by a power-status string, a ring of flame columns and
 * rising mana vault swirls. Every method returns at once on the server side. Each one then either
 * fills in one of the five shared template objects held in the fields and hands it to the async
 * particle manager, or builds its own AdvancedParticleProperties and spawns it once per loop pass.
 * The shared templates are rewritten in place on each call, so flags and positions left by one
 * call remain until a later call overwrites them. The methods that take a final flag fire on every
 * call when it is true and otherwise on about one call in five.
 */
using dravolor.src.client.particle.block.magicstation;
using dravolor.src.client.particle.block.utility;
using dravolor.src.system.enums;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.particle;

public partial class ParticleSystemRM
{
    /// <summary>
    /// Template effect objects shared by the methods below. Each is mutated in place and respawned
    /// rather than rebuilt, so it must be assigned before its method runs or the member access
    /// throws a NullReferenceException.
    /// </summary>
    public ParticleOculusPedestalBurst particleOculusPedestalBurst;
    public ParticleOculusPortalCreationBurst particleOculusPortalCreationBurst;
    public ParticleNexusLightProcessing particleNexusLightProcessing;
    public ParticleNexusDarkProcessing particleNexusDarkProcessing;
    public ParticleNexusOnArea particleNexusOnArea;
    /// <summary>
    /// Scatters loopIn tiny points inside a sphere of radius radiusIn. The sphere is centred on the
    /// block's horizontal middle, yoffsetIn above its base, and every point uses one colour given
    /// as RGB plus alpha. A loopIn of zero or less spawns nothing.
    /// </summary>
    public void SpawnParticleElementalCrystalSparkle(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn, float radiusIn, float yoffsetIn, int loopIn)
    {
        // Particles are visual only, so the server side does nothing and only the client spawns.
        if (worldIn.Side.IsServer())
        {
            return;
        }
        else
        {

            Vec3d center = new Vec3d(posIn.X + 0.5D, posIn.Y + yoffsetIn, posIn.Z + 0.5D);
            float sphereRadius = radiusIn;
            int r = rIn;
            int g = gIn;
            int b = bIn;
            int transparency = aIn;
            // The particle properties take colour as HSV, so the RGB input is converted once;
            // alpha goes in unchanged as the fourth channel.
            int[] hsvcolours = ColorUtil.RgbToHsvInts(r, g, b);
            // Built once and reused for every point. The loop below overwrites Velocity,
            // VelocityEvolve, Size, SizeEvolve, OpacityEvolve and LifeLength before the first
            // spawn, so the values given here for those fields never reach a particle.
            AdvancedParticleProperties secondHalf = new AdvancedParticleProperties
            {
                HsvaColor = new NatFloat[] {
            NatFloat.createUniform(hsvcolours[0],0),
            NatFloat.createUniform(hsvcolours[1],0),
            NatFloat.createUniform(hsvcolours[2],0),
            NatFloat.createUniform(transparency,0),
        },
                Quantity = NatFloat.createUniform(1.0F, 0.0F),
                VelocityEvolve = new EvolvingNatFloat[] { EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05F), EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5F), EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05F) },
                Size = NatFloat.createUniform(0.5F, 0.05f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.3f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                LifeLength = NatFloat.createUniform(0.1F, 0.05F),
                GravityEffect = NatFloat.createUniform(0F, 0F),
                DieInAir = false,
                DieInLiquid = false,
                SelfPropelled = true,
                ParticleModel = EnumParticleModel.Quad,
                VertexFlags = 250,
                TerrainCollision = false

            };
            int tempnumber = loopIn;

            double mmm = sphereRadius;

            for (int i = 0; i < tempnumber; i++)
            {
               
                // Angle around the vertical axis, uniform over a full turn.
                double azimuth = (worldIn.Rand.NextDouble() * MathF.PI * 2.0);               

                // Vertical offset is uniform in [-radius, radius], so each height band gets the
                // same share of points no matter how wide the sphere is there.
                double height = (worldIn.Rand.NextDouble() * 2.0 - 1.0) * mmm;

                // Radius of the sphere's horizontal slice at this height, from radius² = height² +
                // slice². With radius 1 and height 0.6 this is 0.8; at height ±radius it is 0.
                double maxRadiusAtThisHeight = Math.Sqrt(mmm * mmm - height * height);
                // Taking the square root of a uniform draw spreads points evenly over the slice's
                // area instead of crowding its middle. Continuing the example, a draw of 0.25
                // gives 0.5 × 0.8 = 0.4.
                double localRadius = Math.Sqrt(worldIn.Rand.NextDouble()) * maxRadiusAtThisHeight;               

                double offsetX = Math.Cos(azimuth) * localRadius;
                double offsetY = height;
                double offsetZ = Math.Sin(azimuth) * localRadius;               

                Vec3d particlePos = new Vec3d(center.X + offsetX, center.Y + offsetY, center.Z + offsetZ);

                // bhs is a second reference to the same object, not a copy, so every pass rewrites
                // the one instance.
                AdvancedParticleProperties bhs = secondHalf;

                // Zero velocity and zero velocity evolution keep each sparkle where it spawned, so
                // it only shrinks and fades.
                bhs.Velocity = new NatFloat[]
                {
                        NatFloat.createUniform(0,0),
                        NatFloat.createUniform(0,0),
                        NatFloat.createUniform(0,0),
                };
                bhs.VelocityEvolve = new EvolvingNatFloat[]
                {
                           EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                           EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                           EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0)
                };

                bhs.Size = NatFloat.createUniform(0.075f, 0.01F);
                bhs.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.05f);
                bhs.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.75f);
                bhs.LifeLength = NatFloat.createUniform(0.25F, 0.1F);               
                
                // Only the base position changes from one point to the next.
                bhs.basePos.Set(particlePos.X, particlePos.Y, particlePos.Z);

                manager.Spawn(bhs);
            }

        }
    }

     /// <summary>
     /// Fires the pedestal burst one block above the centre of posIn, choosing its element flag
     /// from typeIn.
     /// </summary>
     public void SpawnParticleOculusPedestalBurst(IAsyncParticleManager manager, IWorldAccessor worldIn, Vec3d posIn, bool final, string typeIn)
    {
        if (worldIn.Side.IsServer())
        {
            return;
        }
        else
        {
            Random generator = new Random();
            Random generatorx = new Random();
            // When final is false, NextDouble is above 0.8 on roughly 20% of calls, which thins
            // out repeated calls; final forces the burst.
            if (final || (worldIn.Rand.NextDouble() > 0.8D))
            {
                // typeIn is compared with enum names, and a null typeIn throws here. A string that
                // matches none of the three names leaves the element flags as the previous call
                // set them.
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
                // Horizontal centre of the block, one block above posIn. AddPos is zeroed so this
                // call adds no position spread.
                particleOculusPedestalBurst.BasePos.Set(posIn.X + 0.5D, posIn.Y + 1.0D, posIn.Z + 0.5D);
                particleOculusPedestalBurst.AddPos.Set(0.0D, 0.00D, 0.0D);
                // QuantityMul scales the template's particle count. Reduced-particles mode cuts it
                // tenfold, from 0.05 to 0.005.
                float quanlessmod = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE is true)
                {
                    quanlessmod = 0.005f;
                }
                particleOculusPedestalBurst.QuantityMul = quanlessmod;

                // Spawns the same configured template twice.
                for (int i = 0; i < 2; ++i)
                {
                    manager.Spawn(particleOculusPedestalBurst);
                }
            }
        }
    }

    /// <summary>
    /// Fires the portal creation burst centred 1.5 below posIn's Y, with a small random drift. It
    /// picks one of four portal flags from colorIn.
    /// </summary>
    public void SpawnParticleOculusPortalCreationBurstRandom(IAsyncParticleManager manager, IWorldAccessor worldIn, Vec3f posIn, bool final, string colorIn)
    {
        if (worldIn.Side.IsServer())
        {
            return;
        }
        else
        {
            Random generator = new Random();
            Random generatorx = new Random();
            Random generatory = new Random();
            if (final || (worldIn.Rand.NextDouble() > 0.8D))
            {
                // As with the pedestal, a status string that matches none of the four names keeps
                // the flags from the previous call, and null throws.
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
                // Y is posIn.Y + 0.5 - 2.0, so the burst starts 1.5 below posIn.Y.
                particleOculusPortalCreationBurst.BasePos.Set(posIn.X + 0.5f, posIn.Y + 0.5f - 2.0f, posIn.Z + 0.5f);
                // Each axis gets (NextDouble - 0.5) × 0.5, a drift in [-0.25, 0.25); for example,
                // a draw of 0.9 gives 0.2.
                particleOculusPortalCreationBurst.AddVelocity.Set((float)(generator.NextDouble() - 0.5D) * 0.5F, (float)(generatorx.NextDouble() - 0.5D) * 0.5F, (float)(generatory.NextDouble() - 0.5D) * 0.5F);
                float quanlessmod = 0.05f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE is true)
                {
                    quanlessmod = 0.005f;
                }
                // Same tenfold cut in reduced-particles mode as the pedestal burst.
                particleOculusPortalCreationBurst.QuantityMul = quanlessmod;

                // The loop runs once, so this spawns a single template.
                for (int i = 0; i < 1; ++i)
                {
                    manager.Spawn(particleOculusPortalCreationBurst);
                }
            }
        }
    }

   
    
    /// <summary>
    /// Builds a ring of rising flame columns around the block. There are 6 rays, each at a random
    /// angle and 1.0 to 1.2 from the block's centre, with 6 particles stacked per ray, so each
    /// firing spawns 36 particles.
    /// </summary>
    public void SpawnParticleNexusNeutralProcessing(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, float lifelengthmodifierIn)
    {
        if (worldIn.Side.IsServer())
        {
            return;
        }
        else
        {
            Random generator = new Random();
            if (final || (worldIn.Rand.NextDouble() > 0.8D))
            {
                // Colour is red 0, with green and blue each 200 to 254, since Next(55) returns 0
                // to 54. It is converted to HSV once and shared by every flame in this firing.
                int mod = 0;
                int mod2 = 200+worldIn.Rand.Next(55);
                int mod3 = 200+worldIn.Rand.Next(55);
                int mod4 = 220+worldIn.Rand.Next(35);
                int[] hsv = ColorUtil.RgbToHsvInts( mod,  mod2,  mod3);

                // Base point is the block's horizontal centre, 0.1 above its bottom face.
                Vec3d baseE = new Vec3d(posIn.X + 0.5, posIn.Y + 0.1, posIn.Z + 0.5);
                int rayCount = 6;
                int flamesPerRay = 6;
                float rayLength = 1.10f;
                // Each step is 0.01, so the 6 flames of a ray sit at 0, 0.01 ... 0.05 above the
                // base and overlap into a short column.
                float heightStep = 0.1f * 0.1f;
                for (int entry = 0; entry < rayCount; entry++)
                {
                    double rayAngle = worldIn.Rand.NextDouble() * Math.PI * 2;

                    float minRadius = 1.00F;
                    float maxRadius = 1.20F;
                    // The square root pushes draws toward the outer edge; a draw of 0.25 gives 1.0
                    // + 0.2 × 0.5 = 1.1. Since the radius is at least 1.0, every ray lies outside
                    // the block's own half-block footprint.
                    float randomRadius = minRadius + (maxRadius - minRadius) * (float)Math.Sqrt(worldIn.Rand.NextDouble());

                    // Cos and sin of the same angle place the ray at the chosen distance in the
                    // x-z plane.
                    float xStep = (float)Math.Cos(rayAngle) * randomRadius;
                    float zStep = (float)Math.Sin(rayAngle) * randomRadius;                

                    for (int e = 0; e < flamesPerRay; e++)
                    {
                        float currentHeight = e * heightStep;

                        Vec3d flamePos = new Vec3d(baseE.X + xStep, baseE.Y + currentHeight, baseE.Z + zStep);

                        // Upward speed of 0.75 to 0.8, fixed for each flame with no variance,
                        // while X and Z velocity stay 0.
                        float speed1 = 0.75f + (0.05F * ((float)worldIn.Rand.NextDouble()));
                        // Unlike the sparkle and mana vault methods, this builds a fresh
                        // properties object for every flame, so no flame shares state with
                        // another.
                        AdvancedParticleProperties nextFlamePos = new AdvancedParticleProperties()
                        {      
                            basePos = flamePos,      
                            

                            Quantity = NatFloat.createUniform(1f, 0f),

                            Velocity = new NatFloat[]
                            {
                                NatFloat.createUniform(0, 0),
                            NatFloat.createUniform(speed1, 0),
                                NatFloat.createUniform(0, 0),
                            },
                            VelocityEvolve = new EvolvingNatFloat[]
                            {
                                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 1.0f),
                            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                            },

                            Size = NatFloat.createUniform(0.25f, 0f),
                            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0),
                            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -16.0f),

                            LifeLength = NatFloat.createUniform(0.5f, 0.1f),
                            GravityEffect = NatFloat.createUniform((float)0, (float)0),
                            TerrainCollision = false,
                            ParticleModel = EnumParticleModel.Quad,
                            DieInLiquid = false,
                            DieInAir = false,
                            SelfPropelled = true,
                            VertexFlags = 250,
                            HsvaColor = new NatFloat[] {
                            NatFloat.createUniform(hsv[0],0),
                            NatFloat.createUniform(hsv[1],0),
                            NatFloat.createUniform(hsv[2],0),
                            NatFloat.createUniform((float)255,0),
                            }
                        };
                        manager.Spawn(nextFlamePos);
                    }

                }
            }

        }
    }

    /// <summary>
    /// Fires the light processing template from the block's centre, with a random drift of up to
    /// 0.5 per axis and the caller's life-length modifier.
    /// </summary>
    public void SpawnParticleNexusLightProcessing(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, float lifelengthmodifierIn)
    {
        if (worldIn.Side.IsServer())
        {
            return;
        }
        else
        {         
            Random generator = new Random();
            if (final || (worldIn.Rand.NextDouble() > 0.8D))
            {
                particleNexusLightProcessing.BasePos.Set(posIn.X + 0.5f, posIn.Y + 0.5f, posIn.Z + 0.5f);
                // Each axis is NextDouble - 0.5, in [-0.5, 0.5); unlike the portal burst there is
                // no extra 0.5 scale.
                particleNexusLightProcessing.AddVelocity.Set((float)(generator.NextDouble() - 0.5), (float)(generator.NextDouble() - 0.5), (float)(generator.NextDouble() - 0.5));
                // The quantity multiplier is fixed at 1 here, with none of the reduced-particles
                // check the burst methods apply.
                particleNexusLightProcessing.QuantityMul = 1f;
                particleNexusLightProcessing.LifeLengthModifier = lifelengthmodifierIn;

                manager.Spawn(particleNexusLightProcessing);
            }
        }
    }

    /// <summary>
    /// Same steps as the light processing method, applied to the dark template.
    /// </summary>
    public void SpawnParticleNexusDarkProcessing(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, float lifelengthmodifierIn)
    {
        if (worldIn.Side.IsServer())
        {
            return;
        }
        else
        {           
            Random generator = new Random();
            if (final || (worldIn.Rand.NextDouble() > 0.8D))
            {
                particleNexusDarkProcessing.BasePos.Set(posIn.X + 0.5f, posIn.Y + 0.5f, posIn.Z + 0.5f);
                particleNexusDarkProcessing.AddVelocity.Set((float)(generator.NextDouble() - 0.5), (float)(generator.NextDouble() - 0.5), (float)(generator.NextDouble() - 0.5));
                particleNexusDarkProcessing.QuantityMul = 1f;
                particleNexusDarkProcessing.LifeLengthModifier = lifelengthmodifierIn;

                manager.Spawn(particleNexusDarkProcessing);
            }
        }
    }
    /// <summary>
    /// Drives the area effect template. typeIn either sets exactly one of five status flags or, for
    /// the off status, clears them all, and the template is then spawned around the block centre
    /// with the caller's life-length modifier.
    /// </summary>
    public void SpawnParticleNexusOn(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, bool final, float lifelengthmodifierIn, string typeIn)
    {
        if (worldIn.Side.IsServer())
        {
            return;
        }
        else
        {    
            Random generator = new Random();
            Random generatorx = new Random();
            Random generatory = new Random();
            if (final || (worldIn.Rand.NextDouble() > 0.8D))
            {
                // Because each branch sets exactly one flag, or none for off, the flags are
                // mutually exclusive after a matching string. An unmatched string keeps the
                // previous call's flags, and null throws.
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
                particleNexusOnArea.BasePos.Set(posIn.X + 0.5f, posIn.Y + 0.5f, posIn.Z + 0.5f);
                // AddPos gets x and z in [-0.5, 0.5) and y in [-0.95, 0.05), so the vertical
                // spread leans downward. For example, a y draw of 0.2 gives -0.75.
                particleNexusOnArea.AddPos.Set(((float)generator.NextDouble() - 0.5f), ((float)generatorx.NextDouble() - 0.95f), ((float)generatory.NextDouble() - 0.5f));
                // Velocity spread is cleared so this call adds no random drift.
                particleNexusOnArea.AddVelocity.Set(0f, (0f), 0f);
                // This effect runs at double quantity normally and drops to 1 in reduced-particles
                // mode. That is a halving, not the tenfold cut used by the bursts.
                float quanlessmod = 2f;
                if (DravoLor.config.REDUCEDPARTICLES_MODE is true)
                {
                    quanlessmod = 1f;
                }
                particleNexusOnArea.QuantityMul = quanlessmod;
                particleNexusOnArea.LifeLengthModifier = lifelengthmodifierIn;

                manager.Spawn(particleNexusOnArea);

            }
        }
    }

    /// <summary>
    /// Shoots three coloured particles per call from a ring just above the block's centre. Each
    /// starts 0.33 to 0.38 out and moves along the ring and outward while climbing fast. There is
    /// no chance gate, so every call spawns.
    /// </summary>
    public void SpawnParticleManaVaultProcessing(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn)
    {
        if (worldIn.Side.IsServer())
        {
            return;
        }
        else
        {
            Vec3d basep = new Vec3d(posIn.X + 0.5D, posIn.Y + 0.5D, posIn.Z + 0.5D);
        // Start height is 0.85 above the block's base, higher than basep's 0.5.
        float startH = (float)(posIn.Y + 0.85f);

        int r = rIn;
        int g = gIn;
        int b = bIn;
        int transparency = aIn;
        int[] hsvcolours = ColorUtil.RgbToHsvInts(r, g, b);

        // One instance is reused for all three passes. Velocity, VelocityEvolve and LifeLength are
        // rewritten each pass, so the 1.0 life given here is replaced by 0.5 before any spawn.
        AdvancedParticleProperties swirlBase = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[] {
            NatFloat.createUniform(hsvcolours[0], 0),
            NatFloat.createUniform(hsvcolours[1], 0),
            NatFloat.createUniform(hsvcolours[2], 0),
            NatFloat.createUniform(transparency, 0),
        },
            Quantity = NatFloat.createUniform(1.0f, 0.0f),                      
            Size = NatFloat.createUniform(0.25f, 0.05f),            
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1.0f),
            GravityEffect = NatFloat.createUniform(0.0f, 0.0f),
            LifeLength = NatFloat.createUniform(1.0f, 0.3f),
            ParticleModel = EnumParticleModel.Quad,
            DieInAir = false,
            DieInLiquid = false,
            SelfPropelled = true,
            VertexFlags = 250
        };

        for (int i = 0; i < 3; i++)
        {           
           double angle = worldIn.Rand.NextDouble() * Math.PI * 2.0;
            // Used both as the start ring radius and as a factor on the sideways speed, so
            // particles that start farther out also swirl faster.
            float velocityRadius = 0.33f + (0.05F * ((float)worldIn.Rand.NextDouble()));
            float offsetX = (float)(Math.Cos(angle) * velocityRadius);
            float offsetZ = (float)(Math.Sin(angle) * velocityRadius);

            Vec3d particlePos = new Vec3d(basep.X + offsetX, startH, basep.Z + offsetZ);
           
            // (-sin, cos) is the radius direction (cos, sin) turned a quarter turn in the x-z
            // plane, which gives the swirl direction along the ring.
            float normalX = -(float)Math.Sin(angle);
            float normalZ = (float)Math.Cos(angle);

            const float horizontalMultiplier = 1f;

            float maxUpwardsVel = 3.2f + (0.1f * ((float)worldIn.Rand.NextDouble()));           

            // Example: a radius of 0.35 and an upward speed of 3.25 give a sideways speed of about
            // 1.14.
            float outwardSpeed = velocityRadius * (maxUpwardsVel * horizontalMultiplier);

            Vec3f finalVelocity = new Vec3f(
                normalX * outwardSpeed,
                (maxUpwardsVel),
                normalZ * outwardSpeed
            );

            // Direction from the particle to the centre, normalised and then flipped by -2.5, so
            // it pushes 2.5 away from the centre. The start offset is never shorter than 0.33, so
            // the vector being normalised is never zero.
            Vec3f particleCenterPull = new Vec3f(
                (float)(basep.X - particlePos.X),
                0f,
                (float)(basep.Z - particlePos.Z)
            ).Normalize() * -2.5f;

            // The sum leans outward more than along the ring: in the example, 1.14 along the ring
            // plus 2.5 outward, with 3.2 to 3.3 upward.
            finalVelocity += particleCenterPull;
           
            swirlBase.basePos.Set(particlePos.X, particlePos.Y, particlePos.Z);

            // Y has a variance of 0.5 so climb speeds differ, while X and Z are exact.
            swirlBase.Velocity = new NatFloat[]
            {
                NatFloat.createUniform(finalVelocity.X, 0),
                NatFloat.createUniform(finalVelocity.Y, 0.5f),
                NatFloat.createUniform(finalVelocity.Z, 0)
            };
            swirlBase.VelocityEvolve = new EvolvingNatFloat[]
            {
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.1f),
                EvolvingNatFloat.create(EnumTransformFunction.SMOOTHSTEP, 0.0f),
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.1f)
            };
            // Replaces the smoothstep Y entry just set, so Y evolves quadratically by 0.4 and the
            // smoothstep never takes effect.
            swirlBase.VelocityEvolve[1] = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.4f);
         
            swirlBase.SelfPropelled = true;
            swirlBase.LifeLength = NatFloat.createUniform(0.5f, 0.05f);
            swirlBase.TerrainCollision = false;

            manager.Spawn(swirlBase);
        }
        }      
    }

    /// <summary>
    /// Spawns three idle particles per call at random points in a disc of radius 0.38, 0.66 above
    /// the block's base, all in one RGBA colour. Every call spawns.
    /// </summary>
    public void SpawnParticleManaVaultIdle(IAsyncParticleManager manager, IWorldAccessor worldIn, BlockPos posIn, int rIn, int gIn, int bIn, int aIn)
    {
        if (worldIn.Side.IsServer())
        {
            return;
        }
        else
        {
            Vec3d basep = new Vec3d(posIn.X + 0.5D, posIn.Y + 0.66D, posIn.Z + 0.5D);
            float searchRadius = 0.38F;

            int r = rIn;
            int g = gIn;
            int b = bIn;
            int transparency = aIn;
            int[] hsvcolours = ColorUtil.RgbToHsvInts(r, g, b);

            AdvancedParticleProperties start = new AdvancedParticleProperties
            {
                HsvaColor = new NatFloat[] {
            NatFloat.createUniform(hsvcolours[0], 0),
            NatFloat.createUniform(hsvcolours[1], 0),
            NatFloat.createUniform(hsvcolours[2], 0),
            NatFloat.createUniform(transparency, 0),
        },
                Quantity = NatFloat.createUniform(1.0F, 0.0F),               

                VelocityEvolve = new EvolvingNatFloat[] {
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05F),
            EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5F),
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.05F)
        },

                Size = NatFloat.createUniform(0.35F, 0.15f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.3f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),

                LifeLength = NatFloat.createUniform(0.3F, 0.1F),
                GravityEffect = NatFloat.createUniform(0F, 0F),

                DieInAir = false,
                DieInLiquid = false,
                SelfPropelled = true,
                ParticleModel = EnumParticleModel.Quad,
                VertexFlags = 250,
                TerrainCollision = false
            };

            for (int i = 0; i < 3; i++)
            {              
                double angle = worldIn.Rand.NextDouble() * Math.PI * 2.0;
                // The square root of a uniform draw spreads points evenly over the disc's area; a
                // draw of 0.25 gives 0.38 × 0.5 = 0.19.
                double radiusWithDensity = searchRadius * Math.Sqrt(worldIn.Rand.NextDouble());                               

                float offsetX = (float)(Math.Cos(angle) * radiusWithDensity);
                float offsetZ = (float)(Math.Sin(angle) * radiusWithDensity);

                Vec3d particlePos = new Vec3d(basep.X + offsetX, basep.Y, basep.Z + offsetZ);

                Vec3f upwardsVel = new Vec3f(
                    0f,
                    (0.1f + (0.05F * (float)worldIn.Rand.NextDouble())),
                    0f
                );
                // Random value of 1.1 to 1.15, used below as the Y velocity, with X and Z velocity
                // left at 0.
                float outwardVelMultiplier = (1.1f + (0.05F * (float)worldIn.Rand.NextDouble()));

                
                // The instance built above is shared by all passes; only Velocity and basePos
                // change from pass to pass.
                start.Velocity = new NatFloat[]
                {
                    NatFloat.createUniform(0,0),
                    NatFloat.createUniform(outwardVelMultiplier, 0),
                    NatFloat.createUniform(0, 0)
                };
                start.basePos.Set(particlePos.X, particlePos.Y, particlePos.Z);                

                manager.Spawn(start);
            }
        }
    }
}
