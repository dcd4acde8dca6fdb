/*
 * Spawns particle effects around an entity for buffs and status effects. Each method either builds
 * AdvancedParticleProperties and passes them to IWorldAccessor.SpawnParticles, or hands colour and
 * size values to the shared Generate* and block-particle helpers of this partial class. Every
 * method takes a final flag: when it is true the spawn always happens and some effects get larger
 * or shorter-lived particles; otherwise a random roll lets only about one call in five through
 * (one in four for the slow effect). Orbiting effects take their angle from
 * worldIn.ElapsedMilliseconds instead of stored state, so separate calls still trace a turning
 * circle over time. Most methods return at once on the server side; the three generic buff methods
 * have no side check of their own.
 */
using System;
using dravolor.src.system.enums;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Random = System.Random;

namespace dravolor.src.common.particle;

public partial class ParticleSystemRM
{
    /// <summary>
    /// Passes fixed RGBA base values and per-channel random spreads to the int overload of
    /// GenerateAreaOfEffectType1. The Light and Dark variants below differ only in those colour
    /// numbers.
    /// </summary>
    public void TrySpawnParticleGenericBuffNeutral(IWorldAccessor worldIn, Entity entityIn, bool final)
    {
        // Passed as its own argument after the offsets, separate from the alpha value of 200 given
        // earlier.
        int alphaChannel = 250;

        // final forces the spawn; otherwise NextDouble() > 0.8 lets through about 20% of calls.
        // With no side check here, the roll runs on whichever side calls the method.
        if (final || entityIn.World.Rand.NextDouble() > 0.8)
        { 
            GenerateAreaOfEffectType1(
                worldIn,
                entityIn,
                20,//red
                200, //green
                190,//blue
                200, //alpha
                25,//rdmRed
                55,//rdmGreen
                55 ,//rdmBlue
                30,//rdmAlpha
                0.25f, //X
                0.25f, //Y   
                0.25f, //Z
                alphaChannel,
                0.5f, //entity radius modifier
                -0.25f//move up modifier
                );
        }
    }

    /// <summary>
    /// Same roll and geometry as the neutral buff, with near-equal base channels of 200.
    /// </summary>
    public void TrySpawnParticleGenericBuffLight(IWorldAccessor worldIn, Entity entityIn, bool final)
    {
        int alphaChannel = 250;

        if (final || entityIn.World.Rand.NextDouble() > 0.8)
        { 
            GenerateAreaOfEffectType1(
                worldIn,
                entityIn,
                200,//red
                200, //green
                200,//blue
                200, //alpha
                30,//rdmRed
                50,//rdmGreen
                50 ,//rdmBlue
                30,//rdmAlpha
                0.25f, //X
                0.25f, //Y   
                0.25f, //Z
                alphaChannel,
                0.5f, //entity radius modifier
                -0.25f//move up modifier
                );
        }
    }
    
    /// <summary>
    /// Same roll and geometry as the neutral buff, with a red and blue heavy base colour and
    /// smaller random spreads.
    /// </summary>
    public void TrySpawnParticleGenericBuffDark(IWorldAccessor worldIn, Entity entityIn, bool final)
    {
        int alphaChannel = 250;

        if (final || entityIn.World.Rand.NextDouble() > 0.8)
        { 
            GenerateAreaOfEffectType1(
                worldIn,
                entityIn,
                140,//red
                40, //green
                220,//blue
                200, //alpha
                40,//rdmRed
                20,//rdmGreen
                35 ,//rdmBlue
                30,//rdmAlpha
                0.25f, //X
                0.25f, //Y   
                0.25f, //Z
                alphaChannel,
                0.5f, //entity radius modifier
                -0.25f//move up modifier
                );
        }
    }

    /// <summary>
    /// Spawns one particle at each of several evenly spaced points on a ring at the entity's feet,
    /// each drifting along the ring. Unlike the other methods, it takes its randomness from
    /// worldIn.Rand, not entityIn.World.Rand.
    /// </summary>
    public void TrySpawnParticlesSlow1(IWorldAccessor worldIn, Entity entityIn, bool final)
    {
        // Returns on the server, for a null entity or for a dead one. A null entity makes the left
        // operand true, so the || short-circuits before Alive is read.
        if (!(!worldIn.Side.IsServer() && entityIn != null) || !entityIn.Alive) return;

        // A non-final call continues only when NextDouble() > 0.75, which is about one call in
        // four.
        if (!final && worldIn.Rand.NextDouble() <= 0.75) return;

        // Two points give opposite sides of the ring (a step of π). Six points are 60° apart.
        int ringCount = final ? 6 : 2;
        const float ringRadius = 0.5f;
        const float baseOrbitSpeed = 0.0012f;

        // The ring turns at 0.0012 rad per millisecond, so a full turn takes about 5.2 s and stays
        // smooth across calls without stored state.
        double baseAngle = worldIn.ElapsedMilliseconds * 0.0012;

        // Random.Next(n) returns 0 to n−1, so the ranges are r 95–119, g 150–179, b 190–224 and a
        // 140–194. These are picked once per call and shared by every point.
        int r = 95 + worldIn.Rand.Next(25);  
        int g = 150 + worldIn.Rand.Next(30);
        int b = 190 + worldIn.Rand.Next(35);
        
        int a = 140 + worldIn.Rand.Next(55);
        
        // The particle colour is set in HSV, so the RGB pick is converted once here and reused as
        // the average for each point.
        int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
        
        
        for (int i = 0; i < ringCount; i++)
        {
            // Example with ringCount 6 and baseAngle 1.0: point 2 sits at 1.0 + 2·(π/3) ≈ 3.09
            // rad.
            double angle = baseAngle + (2 * Math.PI / ringCount) * i;

            // NextDouble() − 0.5 lies in [−0.5, 0.5), so each point's radius varies by about ±0.04
            // around 0.5.
            double currentRadius = ringRadius
                                   + (worldIn.Rand.NextDouble() - 0.5) * 0.08;

            double offsetX = Math.Cos(angle) * currentRadius;
            double offsetZ = Math.Sin(angle) * currentRadius;

            // (−sin, cos) is perpendicular to the radius vector (cos, sin), so the start velocity
            // points along the ring in the direction of increasing angle, matching the orbit.
            float tangentVx = (float)(-Math.Sin(angle) * 0.008);
            float tangentVz = (float)( Math.Cos(angle) * 0.008);

            // Each point gets its own property object because basePos and the tangent velocity
            // differ per point. Hue, saturation, value and alpha get small per-particle spreads
            // around the shared pick.
            AdvancedParticleProperties p = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(1f, 0f),

                Velocity = new[]
                {
                    NatFloat.createUniform(tangentVx, 0.003f),
                    NatFloat.createUniform(0.003f, 0.003f),
                    NatFloat.createUniform(tangentVz, 0.003f)
                },
                VelocityEvolve = new[]
                {
                    EvolvingNatFloat.create(0.UnEvolve(), 0f),
                    EvolvingNatFloat.create(0.UnEvolve(), -0.005f),
                    EvolvingNatFloat.create(0.UnEvolve(), 0)
                },

                Size = NatFloat.createUniform(final ? 0.25f : 0.045f, 0.01f),
                SizeEvolve = EvolvingNatFloat.create(0.UnEvolve(), -0.035f),
                OpacityEvolve = EvolvingNatFloat.create(0.UnEvolve(), -0.8f),
                VertexFlags = 250,
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(final ? 0.55f : 0.35f, 0.08f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false,
                TerrainCollision = false,
                
                HsvaColor = new[]
                {
                    NatFloat.createUniform(hsv[0], 2),
                    NatFloat.createUniform(hsv[1], 4),
                    NatFloat.createUniform(hsv[2], 6),
                    NatFloat.createUniform(a, 12)
                },

            };

            // A 0.01 spread around basePos keeps particles from stacking exactly on the ring
            // points.
            p.PosOffset[0].var = 0.01f;
            p.PosOffset[1].var = 0.01f;
            p.PosOffset[2].var = 0.01f;

            // Raised 0.08 above the entity position, so the ring sits just above ground level.
            p.basePos.Set(entityIn.Pos.X + offsetX,entityIn.Pos.Y + 0.08,entityIn.Pos.Z + offsetZ);

            worldIn.SpawnParticles(p);
        }
    }

    /// <summary>
    /// Spawns a single particle 0.65 above the entity's position, placed on a circle of radius 0.5
    /// by the clock. Repeated calls trace the orbit over time.
    /// </summary>
    public void TrySpawnParticlesSwiftness1(IWorldAccessor worldIn, Entity entityIn, bool final)
    {
        // Client only. A non-final call then passes only when NextDouble() > 0.8, about 20% of the
        // time.
        if (worldIn.Side.IsServer()) return;

        if (final == false)
        {
            if (entityIn.World.Rand.NextDouble() <= 0.8) return;
        }

        Vec3d feetPos = entityIn.Pos.XYZ.AddCopy(0, 0.65, 0);

        AdvancedParticleProperties p = new AdvancedParticleProperties()
        {
            Quantity             = NatFloat.createUniform(1,0f),
            Velocity             = new NatFloat[] 
            { 
                NatFloat.createUniform(0, 0),
                NatFloat.createUniform(0.02f, 0.01f), 
                NatFloat.createUniform(0,0)
            },
            VelocityEvolve = new[] 
            {
                EvolvingNatFloat.create(0.UnEvolve(), 0),
                EvolvingNatFloat.create(0.UnEvolve(), 0),
                EvolvingNatFloat.create(0.UnEvolve(), 0)
            },
            Size                 = NatFloat.createUniform(0.4f, 0),
            SizeEvolve           = EvolvingNatFloat.create(0.UnEvolve(), -0.2f),
            OpacityEvolve        = EvolvingNatFloat.create(0.UnEvolve(), -1),
            VertexFlags          = 250,
            GravityEffect        = NatFloat.createUniform(0, 0),
            LifeLength           = NatFloat.createUniform(0.5f, 0),
            ParticleModel        = EnumParticleModel.Quad,
            SelfPropelled        = true,
            DieInLiquid          = false,
            DieInAir             = false,
            TerrainCollision     = false
        };

        p.PosOffset[0].var = 0f;
        p.PosOffset[1].var = 0f;
        p.PosOffset[2].var = 0f;

        // The colour spreads in HsvaColor are zero, so one call gives one exact colour: r 180–189,
        // g 50–59, b 10–19, a 190–254.
        int r = 180 + worldIn.Rand.Next(10);
        int g = 50 + worldIn.Rand.Next(10);
        int b = 10 + worldIn.Rand.Next(10);
        int a = 190 + worldIn.Rand.Next(65);

        int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
        p.HsvaColor = new[]
        {
            NatFloat.createUniform(hsv[0], 0),
            NatFloat.createUniform(hsv[1], 0),
            NatFloat.createUniform(hsv[2], 0),
            NatFloat.createUniform(a, 0)
        };
        float radius = 0.5f;

        double now = worldIn.ElapsedMilliseconds;

        // ~6.3 s per full orbit
        double orbitSpeed = 0.001; 
        double angle = now * orbitSpeed;

        // circular orbit
        double ox = Math.Cos(angle) * radius;
        double oz = Math.Sin(angle) * radius;

        // small vertical bob
        double oy = Math.Sin(angle * 1.5) * 0.1;

        // basePos is fixed at spawn time. After that, only the upward velocity of 0.02 ± 0.01
        // moves the particle, so it does not follow the entity.
        p.basePos.Set(feetPos.X + ox,feetPos.Y + oy,feetPos.Z + oz);

        // The final particle shrinks faster (−0.3 instead of −0.2) and lives 0.4 s instead of 0.5
        // s.
        if (final == true)
        {
            p.SizeEvolve = EvolvingNatFloat.create(0.UnEvolve(), -0.3f);
            p.LifeLength.avg = 0.4f;
            p.LifeLength.var = 0;
        }
            
        worldIn.SpawnParticles(p);
    }
    
    /// <summary>
    /// Draws the heal effect as a fixed sequence of shared helper calls, alternating green and
    /// darkgreen colour names that come from EParticleSpellColors via ToString.
    /// TrySpawnParticlesFlashHeal2 has an identical body, so a change here does not carry over to
    /// it.
    /// </summary>
    public void TrySpawnParticlesFlashHeal1(IWorldAccessor worldIn, Entity entityIn, bool final)
    {
        // Client only; a non-final call passes only when NextDouble() > 0.8.
        if (worldIn.Side.IsServer()) return;

        if (final == false)
        {
            if (entityIn.World.Rand.NextDouble() <= 0.8) return;
        }

        int alphaChannel = 250;
        
        // The rising ring variants take one more trailing argument (0.1f) than the plain rotating
        // rings called after them.
        GenerateRotatingRingMoveUpType1(
            worldIn,
            entityIn,
            EParticleSpellColors.green.ToString(), 
            0.3f,
            1,
            0.5f,
            alphaChannel,
            0.1f
        );

        GenerateRotatingRingMoveUpType2(
            worldIn, 
            entityIn, 
            EParticleSpellColors.darkgreen.ToString(),
            0.6f,
            1,
            0.35f,
            alphaChannel,
            0.1f
        );

        GenerateRotatingRingType1(
            worldIn,
            entityIn,
            EParticleSpellColors.green.ToString(), 
            0.3f,
            1,
            0.5f,
            alphaChannel
        );

        GenerateRotatingRingType2(
            worldIn, 
            entityIn, 
            EParticleSpellColors.darkgreen.ToString(),
            0.6f,
            1,
            0.35f,
            alphaChannel
        );

        // This is the overload that takes a colour name and three offsets, not the RGB and spread
        // overload used by the buff methods.
        GenerateAreaOfEffectType1(
            worldIn,
            entityIn,
            EParticleSpellColors.green.ToString(),
            0.5f, 
            0.25f,
            0.5f,
            alphaChannel
        );

        GenerateAreaOfEffectType2(
            worldIn,
            entityIn,
            EParticleSpellColors.darkgreen.ToString(),
            0.5f, 
            0.5f,
            0.5f,
            alphaChannel
        );

        GenerateBottomBurstType1(
            worldIn,
            entityIn,
            EParticleSpellColors.darkgreen.ToString(),
            0.75f,
            1.05f,
            0.5f,
            alphaChannel
        );
    }

    /// <summary>
    /// Same client check, roll and helper sequence as TrySpawnParticlesFlashHeal1, with the same
    /// arguments.
    /// </summary>
    public void TrySpawnParticlesFlashHeal2(IWorldAccessor worldIn, Entity entityIn, bool final)
    {
        if (worldIn.Side.IsServer()) return;

        if (final == false)
        {
            if (entityIn.World.Rand.NextDouble() <= 0.8) return;
        }

        int alphaChannel = 250;
        
        GenerateRotatingRingMoveUpType1(
            worldIn,
            entityIn,
            EParticleSpellColors.green.ToString(), 
            0.3f,
            1,
            0.5f,
            alphaChannel,
            0.1f
        );

        GenerateRotatingRingMoveUpType2(
            worldIn, 
            entityIn, 
            EParticleSpellColors.darkgreen.ToString(),
            0.6f,
            1,
            0.35f,
            alphaChannel,
            0.1f
        );

        GenerateRotatingRingType1(
            worldIn,
            entityIn,
            EParticleSpellColors.green.ToString(), 
            0.3f,
            1,
            0.5f,
            alphaChannel
        );

        GenerateRotatingRingType2(
            worldIn, 
            entityIn, 
            EParticleSpellColors.darkgreen.ToString(),
            0.6f,
            1,
            0.35f,
            alphaChannel
        );

        GenerateAreaOfEffectType1(
            worldIn,
            entityIn,
            EParticleSpellColors.green.ToString(),
            0.5f, 
            0.25f,
            0.5f,
            alphaChannel
        );

        GenerateAreaOfEffectType2(
            worldIn,
            entityIn,
            EParticleSpellColors.darkgreen.ToString(),
            0.5f, 
            0.5f,
            0.5f,
            alphaChannel
        );

        GenerateBottomBurstType1(
            worldIn,
            entityIn,
            EParticleSpellColors.darkgreen.ToString(),
            0.75f,
            1.05f,
            0.5f,
            alphaChannel
        );
    }
    
    /// <summary>
    /// Spawns four particles on a ring of radius 0.55 around the entity. The ring both turns and
    /// climbs, driven only by ElapsedMilliseconds.
    /// </summary>
    public void TrySpawnParticlesRegeneration1(IWorldAccessor worldIn, Entity entityIn, bool final)
    {
        if (worldIn.Side.IsServer()) return;

        if (final == false)
        {
            if (entityIn.World.Rand.NextDouble() <= 0.8) return;
        }

        float ringRadius = 0.55f;
        int particlesPerTick = 4;

        double cycleMs = 1000;
        // t is the fraction of the current second, in [0, 1). For example, 12250 ms gives t =
        // 0.25.
        double t = (worldIn.ElapsedMilliseconds % cycleMs) / cycleMs;

        double startHeight = 0.1;
        double endHeight = 0.6;

        // Linear climb from 0.1 to 0.6 each second, then a jump back to 0.1. With t = 0.25 the
        // offset is 0.1 + 0.25 · 0.5 = 0.225.
        double yOffset = startHeight + (t * (endHeight - startHeight));

        Vec3d center = entityIn.Pos.XYZ.AddCopy(0, yOffset, 0);

        // 0.002 rad per millisecond is a full turn about every 3.1 s. This is independent of the
        // one-second climb cycle.
        double time = worldIn.ElapsedMilliseconds * 0.002;

        // Random.Next(1) always returns 0, so green is always 160; the other ranges are r 0–19, b
        // 50–79 and a 190–254. All four particles share this pick.
        int r = worldIn.Rand.Next(20);
        int g = 160 + worldIn.Rand.Next(1);
        int b = 50 + worldIn.Rand.Next(30);
        int a = 190 + worldIn.Rand.Next(65);
        
        int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
        
        for (int i = 0; i < particlesPerTick; i++)
        {
            // The four points are 90° apart, offset together by the clock angle.
            double angle = (2 * Math.PI / particlesPerTick) * i + time;

            double offsetX = Math.Cos(angle) * ringRadius;
            double offsetZ = Math.Sin(angle) * ringRadius;

            AdvancedParticleProperties p = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(1, 0f),
                Velocity = new[]
                {
                    NatFloat.createUniform(0, 0),
                    NatFloat.createUniform(0.02f, 0.01f),
                    NatFloat.createUniform(0, 0)
                },
                VelocityEvolve = new[]
                {
                    EvolvingNatFloat.create(0.UnEvolve(), 0f),
                    EvolvingNatFloat.create(0.UnEvolve(), 0f),
                    EvolvingNatFloat.create(0.UnEvolve(), 0f)
                },
                Size = NatFloat.createUniform(0.3f, 0.02f),
                SizeEvolve = EvolvingNatFloat.create(0.UnEvolve(), -0.3f),
                OpacityEvolve = EvolvingNatFloat.create(0.UnEvolve(), -1f),
                VertexFlags = 250,
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(0.25f, 0),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false,
                TerrainCollision = false,
                                HsvaColor = new[]
                {
                    NatFloat.createUniform(hsv[0], 0),
                    NatFloat.createUniform(hsv[1], 0),
                    NatFloat.createUniform(hsv[2], 0),
                    NatFloat.createUniform(a, 0)
                }
            };

            p.PosOffset[0].var = 0;
            p.PosOffset[1].var = 0;
            p.PosOffset[2].var = 0;

            // All four points share the climbing height. Each then rises at 0.02 ± 0.01 for its
            // 0.25 s life while shrinking and fading.
            p.basePos.Set(center.X + offsetX,center.Y,center.Z + offsetZ);

            worldIn.SpawnParticles(p);
        }
    }
    
    /// <summary>
    /// Identical to TrySpawnParticlesRegeneration1 in roll, ring, climb cycle and colour ranges.
    /// </summary>
    public void TrySpawnParticlesRegeneration2(IWorldAccessor worldIn, Entity entityIn, bool final)
    {
        if (worldIn.Side.IsServer()) return;

        if (final == false)
        {
            if (entityIn.World.Rand.NextDouble() <= 0.8) return;
        }
        
        float ringRadius = 0.55f;
        int particlesPerTick = 4;

        double cycleMs = 1000;
        double t = (worldIn.ElapsedMilliseconds % cycleMs) / cycleMs;

        double startHeight = 0.1;
        double endHeight = 0.6;

        double yOffset = startHeight + (t * (endHeight - startHeight));

        Vec3d center = entityIn.Pos.XYZ.AddCopy(0, yOffset, 0);

        double time = worldIn.ElapsedMilliseconds * 0.002;
        
        int r = worldIn.Rand.Next(20);
        int g = 160 + worldIn.Rand.Next(1);
        int b = 50 + worldIn.Rand.Next(30);
        int a = 190 + worldIn.Rand.Next(65);
        
        int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
        
        for (int i = 0; i < particlesPerTick; i++)
        {
            double angle = (2 * Math.PI / particlesPerTick) * i + time;

            double offsetX = Math.Cos(angle) * ringRadius;
            double offsetZ = Math.Sin(angle) * ringRadius;


            AdvancedParticleProperties p = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(1, 0f),
                Velocity = new[]
                {
                    NatFloat.createUniform(0, 0),
                    NatFloat.createUniform(0.02f, 0.01f),
                    NatFloat.createUniform(0, 0)
                },
                VelocityEvolve = new[]
                {
                    EvolvingNatFloat.create(0.UnEvolve(), 0f),
                    EvolvingNatFloat.create(0.UnEvolve(), 0f),
                    EvolvingNatFloat.create(0.UnEvolve(), 0f)
                },
                Size = NatFloat.createUniform(0.3f, 0.02f),
                SizeEvolve = EvolvingNatFloat.create(0.UnEvolve(), -0.3f),
                OpacityEvolve = EvolvingNatFloat.create(0.UnEvolve(), -1f),
                VertexFlags = 250,
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(0.25f, 0),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false,
                TerrainCollision = false,
                                HsvaColor = new[]
                {
                    NatFloat.createUniform(hsv[0], 0),
                    NatFloat.createUniform(hsv[1], 0),
                    NatFloat.createUniform(hsv[2], 0),
                    NatFloat.createUniform(a, 0)
                }
            };

            p.PosOffset[0].var = 0;
            p.PosOffset[1].var = 0;
            p.PosOffset[2].var = 0;

            p.basePos.Set(center.X + offsetX,center.Y,center.Z + offsetZ);

            worldIn.SpawnParticles(p);
        }
    }

    /// <summary>
    /// Client-only revive effect. After the usual 20% roll for non-final calls, it delegates
    /// entirely to BlockParticlesForMeditationInsightResearch.
    /// </summary>
    public void TrySpawnParticlesRevive1(IWorldAccessor worldIn, Entity entityIn, bool final)
    {
        if (worldIn.Side.IsServer()) return;

        if (final == false)
        {
            if (entityIn.World.Rand.NextDouble() <= 0.8) return;
        }
        
        // The position is shifted by half a block on each axis from the entity position. Unlike
        // the slow effect, no Alive check is made first.
        BlockParticlesForMeditationInsightResearch(
            worldIn,
            100,
            true,
            -40,
            entityIn.Pos.XYZ.AddCopy(0.5f, 0.5f, 0.5f),
            120,
            120,
            120,
            120,
            55, 
            55,
            155,
            135,
            1.5f
        );
    }
    
    /// <summary>
    /// A parameterised version of the swiftness orbit. The caller supplies the base RGBA and
    /// per-channel spreads, and particleTypeIn picks one of nine phase slots so that several orbs
    /// can circle the same entity without overlapping.
    /// </summary>
    public void TrySpawnParticleResistBuffRotatingOrb(IWorldAccessor worldIn, Entity entityIn, bool final, int particleTypeIn, int redIn, int greenIn, int blueIn, int alphaIn, int rngredIn, int rnggreenIn, int rngblueIn, int rngalphaIn)
    {
        // Client only; a non-final call passes only when NextDouble() > 0.8.
        if (worldIn.Side.IsServer()) return;
        if (final == false)
        {
            if (entityIn.World.Rand.NextDouble() <= 0.8) return;
        } 
        
        Vec3d feetPos = entityIn.Pos.XYZ.AddCopy(0, 0.65, 0);

        AdvancedParticleProperties p = new AdvancedParticleProperties()
        {
            Quantity             = NatFloat.createUniform(1,0f),
            Velocity             = new NatFloat[] 
            { 
                NatFloat.createUniform(0, 0),
                NatFloat.createUniform(0.02f, 0.01f), 
                NatFloat.createUniform(0,0)
            },
            VelocityEvolve = new[] 
            {
                EvolvingNatFloat.create(0.UnEvolve(), 0),
                EvolvingNatFloat.create(0.UnEvolve(), 0),
                EvolvingNatFloat.create(0.UnEvolve(), 0)
            },
            Size                 = NatFloat.createUniform(0.4f, 0),
            SizeEvolve           = EvolvingNatFloat.create(0.UnEvolve(), -0.2f),
            OpacityEvolve        = EvolvingNatFloat.create(0.UnEvolve(), -1),
            VertexFlags          = 250,
            GravityEffect        = NatFloat.createUniform(0, 0),
            LifeLength           = NatFloat.createUniform(0.25f, 0),
            ParticleModel        = EnumParticleModel.Quad,
            SelfPropelled        = true,
            DieInLiquid          = false,
            DieInAir             = false,
            TerrainCollision     = false
        };

        p.PosOffset[0].var = 0f;
        p.PosOffset[1].var = 0f;
        p.PosOffset[2].var = 0f;

        // Random.Next throws for a negative bound and returns 0 for a bound of 0, so each rng
        // argument must be zero or positive; 0 gives that channel no jitter.
        int r = redIn + worldIn.Rand.Next(rngredIn);
        int g = greenIn + worldIn.Rand.Next(rnggreenIn);
        int b = blueIn + worldIn.Rand.Next(rngblueIn);
        int a = alphaIn + worldIn.Rand.Next(rngalphaIn);

        int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
        p.HsvaColor = new[]
        {
            NatFloat.createUniform(hsv[0], 0),
            NatFloat.createUniform(hsv[1], 0),
            NatFloat.createUniform(hsv[2], 0),
            NatFloat.createUniform(a, 0)
        };
        float radius = 0.5f;

        double now = worldIn.ElapsedMilliseconds;

        double orbitSpeed = 0.0008; 
        // Values outside 0–8 are clamped, so a type of 12 takes slot 8 and −1 takes slot 0.
        int safeParticleType = Math.Clamp(particleTypeIn, 0, 8);
        // The nine slots are 2π/9 (40°) apart. For example, type 3 starts 120° ahead of type 0.
        double phaseOffset = safeParticleType * (2 * Math.PI / 9.0); 
        
        // 0.0008 rad per millisecond is about 7.9 s per turn. All slots turn at the same rate, so
        // their spacing holds.
        double angle = (now * orbitSpeed) + phaseOffset;

        double ox = Math.Cos(angle) * radius;
        double oz = Math.Sin(angle) * radius;

        double oy = Math.Sin(angle * 1.5) * 0.1;

        // One particle per call at the orb's current slot position, 0.65 above the entity, with
        // the same ±0.1 bob as the swiftness effect.
        p.basePos.Set(feetPos.X + ox,feetPos.Y + oy,feetPos.Z + oz);

        // The final variant only shrinks faster. Its lifetime stays at 0.25 s, unlike the
        // swiftness effect, which also changes its lifetime.
        if (final == true)
        {
            p.SizeEvolve = EvolvingNatFloat.create(0.UnEvolve(), -0.3f);
        }
            
        worldIn.SpawnParticles(p);
    }
}
