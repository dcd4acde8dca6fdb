/*
 * Draws client-side particle effects: particles placed on a sphere shell around a block centre or
 * a point just above an entity, plus an aura around a meditating player drawn through a shared,
 * preconfigured particle provider. Every method returns at once on the server. Each sphere method
 * builds one AdvancedParticleProperties object and reuses it through a loop, moving its basePos
 * (and, for the inward bursts, its velocity) before each spawn. The aura methods mutate the shared
 * particleBotanicalMatrix2Area field in place, and halve its quantity multiplier when the
 * reduced-particles config is on.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.common.particle;

public partial class ParticleSystemRM
{

    /// <summary>
    /// Spawns maxloopIn particles in one fixed RGBA colour, each placed on a sphere of radius
    /// radiusIn around the centre of blockposIn. With maxloopIn at zero or below the loop never
    /// runs and nothing spawns. When finishedIn is true, each spawn also gets a longer lifetime,
    /// terrain collision turned off and a negative gravity multiplier. Those changes stay on the
    /// reused properties object for the rest of the loop.
    /// </summary>
    protected void TrySpawnSphereCompletionParticlesInner(
    IWorldAccessor worldIn,
    int maxloopIn,
    bool finishedIn,
    BlockPos blockposIn,
    int rIn,
    int gIn,
    int bIn,
    int aIn,
    float radiusIn
    )
    {
        // Only the client spawns these particles, so a server-side call does nothing.
        if (worldIn.Side.IsServer()) return;
        var startpos = blockposIn;
        int r = rIn;
        int g = gIn;
        int b = bIn;
        int alpha = aIn;
        // The colour is given as RGB but the properties take HSVA. Every channel has a variance of
        // 0, so each particle gets exactly this colour and alpha.
        var hsvradiant = ColorUtil.RgbToHsvInts(r, g, b);
        var radiance = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(hsvradiant[0], 0),
                NatFloat.createUniform(hsvradiant[1], 0),
                NatFloat.createUniform(hsvradiant[2], 0),
                NatFloat.createUniform(alpha, 0),
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[] {
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(0.35f, 0.12f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = (int)(150),
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        // This replaces the 0.8 average set in the initializer, so each spawn uses an average
        // quantity of 1.2.
        radiance.Quantity.avg = 1.2f;
        radiance.Velocity[1].avg = (float)(0.3 + 0.3 * worldIn.Rand.NextDouble()) * 2f;
        radiance.Velocity[0].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4f;
        radiance.Velocity[2].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4f;
        // Replaces the whole velocity array, so each axis is drawn around -0.4 with a spread of
        // 0.8. Only the finished branch below changes these averages later.
        radiance.Velocity = new NatFloat[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        // A position variance of zero makes each particle appear exactly at basePos, so the sphere
        // shape comes only from the offsets computed in the loop.
        radiance.PosOffset[0].var = 0f;
        radiance.PosOffset[1].var = 0f;
        radiance.PosOffset[2].var = 0f;
        for (int i = 0; i < maxloopIn; i++)
        {
            // The block position is its corner, so adding 0.5 on each axis centres the sphere
            // inside the block.
            var center = startpos.ToVec3d().Add(0.5, 0.5, 0.5);
            // Each component is drawn from [-0.5, 0.5) and the vector is then normalised, which
            // gives a random unit direction from the centre.
            var offset = new Vec3f((float)(worldIn.Rand.NextDouble() - 0.5),
                                    (float)(worldIn.Rand.NextDouble() - 0.5),
                                    (float)(worldIn.Rand.NextDouble() - 0.5)).Normalize();
            float radius = radiusIn;
            // Places the particle on the shell. For example, offset (1,0,0) with radius 2 gives
            // centre + (2,0,0).
            var pos = center.AddCopy(offset.X * radius, offset.Y * radius, offset.Z * radius);
            radiance.basePos.Set(pos.X, pos.Y, pos.Z);
            // Points from the particle back towards the centre. Since pos = centre +
            // offset·radius, a positive radius gives exactly -offset; offset (1,0,0) yields
            // (-1,0,0).
            var velocityDir = new Vec3f(
                (float)(center.X - pos.X),
                (float)(center.Y - pos.Y),
                (float)(center.Z - pos.Z)
            ).Normalize();
            // The finished branch writes the velocity averages from velocityDir scaled by speed,
            // overriding the -0.4 averages set above.
            if (finishedIn == true)
            {
                float speed = (float)(0f *worldIn.Rand.NextDouble());
                var velocity = velocityDir * speed;
                radiance.Velocity[0].avg = velocity.X;
                radiance.Velocity[1].avg = velocity.Y;
                radiance.Velocity[2].avg = velocity.Z;
                // Here lifetime is centred on 0.3 instead of the default short 0.05 centre, so
                // completion particles stay visible longer.
                radiance.LifeLength = NatFloat.createUniform(0.3f, 0.1f);
                radiance.TerrainCollision = false;
                // A negative gravity multiplier makes the finished particles rise instead of
                // falling.
                radiance.GravityEffect = NatFloat.createUniform(-1.9f, 0.3f);
            }
            // One AdvancedParticleProperties object is passed on every iteration, with basePos
            // changed in between. A null player argument sends the particles to no particular
            // player.
            worldIn.SpawnParticles(radiance, null);
        }

    }

    /// <summary>
    /// Same shell placement as TrySpawnSphereCompletionParticlesInner, with smaller particles (size
    /// around 0.15 instead of 0.35) and VertexFlags 250 instead of 150. When finishedIn is true it
    /// extends the lifetime and turns off terrain collision, but leaves gravity at zero.
    /// </summary>
    protected void TrySpawnSphereCompletionParticlesInner2(
    IWorldAccessor worldIn,
    int maxloopIn,
    bool finishedIn,
    BlockPos blockposIn,
    int rIn,
    int gIn,
    int bIn,
    int aIn,
    float radiusIn
    )
    {
        if (worldIn.Side.IsServer()) return;
        var startpos = blockposIn;
        int r = rIn;
        int g = gIn;
        int b = bIn;
        int alpha = aIn;
        var hsvradiant = ColorUtil.RgbToHsvInts(r, g, b);
        var radiance = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(hsvradiant[0], 0),
                NatFloat.createUniform(hsvradiant[1], 0),
                NatFloat.createUniform(hsvradiant[2], 0),
                NatFloat.createUniform(alpha, 0),
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[] {
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(0.15f, 0.05f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = (int)(250),
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        radiance.Quantity.avg = 1.2f;
        radiance.Velocity[1].avg = (float)(0.3 + 0.3 * worldIn.Rand.NextDouble()) * 2f;
        radiance.Velocity[0].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4f;
        radiance.Velocity[2].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4f;
        radiance.Velocity = new NatFloat[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        radiance.PosOffset[0].var = 0f;
        radiance.PosOffset[1].var = 0f;
        radiance.PosOffset[2].var = 0f;
        for (int i = 0; i < maxloopIn; i++)
        {
            var center = startpos.ToVec3d().Add(0.5, 0.5, 0.5);
            var offset = new Vec3f((float)(worldIn.Rand.NextDouble() - 0.5),
                                    (float)(worldIn.Rand.NextDouble() - 0.5),
                                    (float)(worldIn.Rand.NextDouble() - 0.5)).Normalize();
            float radius = radiusIn;
            var pos = center.AddCopy(offset.X * radius, offset.Y * radius, offset.Z * radius);
            radiance.basePos.Set(pos.X, pos.Y, pos.Z);
            var velocityDir = new Vec3f(
                (float)(center.X - pos.X),
                (float)(center.Y - pos.Y),
                (float)(center.Z - pos.Z)
            ).Normalize();
            if (finishedIn == true)
            {
                // velocityDir is zero-length only when radiusIn is zero, because the particle then
                // sits at the centre itself.
                float speed = (float)(0f *worldIn.Rand.NextDouble());
                var velocity = velocityDir * speed;
                radiance.Velocity[0].avg = velocity.X;
                radiance.Velocity[1].avg = velocity.Y;
                radiance.Velocity[2].avg = velocity.Z;
                radiance.LifeLength = NatFloat.createUniform(0.3f, 0.1f);
                radiance.TerrainCollision = false;
            }
            worldIn.SpawnParticles(radiance, null);
        }

    }
    
    /// <summary>
    /// Spawns the meditation aura around an entity through the async particle manager. Unless final
    /// is true, it spawns only when a world random draw exceeds 0.8, which happens on roughly one
    /// call in five. The shared provider is reset and positioned at the entity's feet before each
    /// spawn.
    /// </summary>
    public void SpawnParticlePlayerMeditationBasic(IAsyncParticleManager manager, Entity entityIn, bool final = false)
    {
        if (entityIn.World.Side.IsServer())
        {
            return;
        }

        Random ramx = new System.Random();
        Random ramy = new System.Random();
        Random ramz = new System.Random();
        // final forces a spawn, for example on the last tick of a meditation, regardless of the
        // random roll.
        if (final || (entityIn.World.Rand.NextDouble() > 0.8))
        {
            // Clearing every portal and essence flag keeps the shared provider in its plain aura
            // mode, whatever an earlier user of the field left set.
            particleBotanicalMatrix2Area.IsPortalOn = false;
            particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
            particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
            particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
            particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;

            // With both ranges at 0, Next(0, 0) returns 0. Each horizontal offset is therefore
            // NextDouble() - 0.5, within [-0.5, 0.5).
            int xoffsetrange = 0;
            int zoffsetrange = 0;

            particleBotanicalMatrix2Area.BasePos.Set(entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z);
            // All three axes get an offset in [-0.5, 0.5), so the aura is jittered by at most half
            // a block from the entity position.
            particleBotanicalMatrix2Area.AddPos.Set((float)(ramx.Next(0, xoffsetrange) + ramx.NextDouble() - 0.5), (float)(ramy.Next(0, 0) + ramy.NextDouble() - 0.5), (float)(ramz.Next(0, zoffsetrange) + ramz.NextDouble() - 0.5));
            particleBotanicalMatrix2Area.AddVelocity.Set(0, 0, 0);
            // The quantity multiplier is 4 normally and 2 in reduced-particles mode, which halves
            // the particle count.
            float quantityMul = 4.0f;
            if (DravoLor.config.REDUCEDPARTICLES_MODE)
            {
                quantityMul = 2.0f;
            }
            particleBotanicalMatrix2Area.QuantityMul = quantityMul;
            manager.Spawn(particleBotanicalMatrix2Area);
        }
    }

    /// <summary>
    /// World-accessor variant of the aura. It uses the same roll and reset, but the vertical offset
    /// is multiplied by 3, giving a range of [-1.5, 1.5). Particles are spawned through the world
    /// instead of an async manager.
    /// </summary>
    public void SpawnParticlePlayerMeditationBasic(IWorldAccessor worldIn, Entity entityIn, bool final = false)
    {
        if (entityIn.World.Side.IsServer())
        {
            return;
        }

        Random ramx = new System.Random();
        Random ramy = new System.Random();
        Random ramz = new System.Random();
        if (final || (entityIn.World.Rand.NextDouble() > 0.8))
        {
            particleBotanicalMatrix2Area.IsPortalOn = false;
            particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
            particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
            particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
            particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;

            int xoffsetrange = 0;
            int zoffsetrange = 0;

            particleBotanicalMatrix2Area.BasePos.Set(entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z);
            // Here (NextDouble() - 0.5) * 3 gives the vertical offset. For example, a draw of 0.9
            // becomes 1.2 blocks above the entity's feet.
            particleBotanicalMatrix2Area.AddPos.Set((float)(ramx.Next(0, xoffsetrange) + ramx.NextDouble() - 0.5), (float)((ramy.Next(0, 0) + ramy.NextDouble() - 0.5))*3f, (float)(ramz.Next(0, zoffsetrange) + ramz.NextDouble() - 0.5));
            particleBotanicalMatrix2Area.AddVelocity.Set(0, 0, 0);
            float quantityMul = 4.0f;
            if (DravoLor.config.REDUCEDPARTICLES_MODE)
            {
                quantityMul = 2.0f;
            }
            particleBotanicalMatrix2Area.QuantityMul = quantityMul;
            worldIn.SpawnParticles(particleBotanicalMatrix2Area, null);
        }
    }
    /// <summary>
    /// Spawns 30 pale particles on a sphere of radius 0.75 centred half a block above the entity's
    /// position. Each call picks one random colour for the whole batch. The final parameter is
    /// never read.
    /// </summary>
    public void SpawnParticlePlayerMeditationCreation(IAsyncParticleManager manager, Entity entityIn, bool final = false)
    {
        //with white sphere
        if (entityIn.World.Side.IsServer())
        {
            return;
        }
        // Raising the centre by 0.5 keeps the sphere around the body rather than the feet.
        var center = entityIn.Pos.XYZ.Add(0, 0.5, 0);
        int r = 0;
        int g = 0;
        int b = 0;
        int alpha = 0;
        // Next(125) returns 0 to 124, so each channel falls in 130 to 254. All three channels stay
        // bright, which keeps the colour near white with a slight random tint.
        r = 130 + entityIn.Api.World.Rand.Next(125);
        g = 130 + entityIn.Api.World.Rand.Next(125);
        b = 130 + entityIn.Api.World.Rand.Next(125);
        // Alpha falls in 220 to 254, so particles start almost opaque before the linear opacity
        // decay.
        alpha = 220 + entityIn.Api.World.Rand.Next(35);
        var hsvradiant = ColorUtil.RgbToHsvInts(r, g, b);
        var radiance = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(hsvradiant[0], 0),
                NatFloat.createUniform(hsvradiant[1], 0),
                NatFloat.createUniform(hsvradiant[2], 0),
                NatFloat.createUniform(alpha, 0),
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[] {
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(0.15f, 0.12f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = (int)(250),
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        radiance.Quantity.avg = 1.2f;
        radiance.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
        radiance.Velocity[1].avg = (float)(0.3 + 0.3 * entityIn.World.Rand.NextDouble()) * 2f;
        radiance.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
        radiance.Velocity = new NatFloat[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        radiance.PosOffset[0].var = 0f;
        radiance.PosOffset[1].var = 0f;
        radiance.PosOffset[2].var = 0f;
        // The count of 30 is fixed and ignores the reduced-particles setting.
        for (int i = 0; i < 30; i++)
        {
            var offset = new Vec3f((float)(entityIn.Api.World.Rand.NextDouble()-0.5),
                                     (float)(entityIn.Api.World.Rand.NextDouble()-0.5),
                                     (float)(entityIn.Api.World.Rand.NextDouble()-0.5)).Normalize();
            // A radius of 0.75 puts, for example, offset (0,1,0) at 1.25 above the entity
            // position.
            float radius = (float)(0.75f);
            var pos = center.AddCopy(offset.X * radius,offset.Y * radius, offset.Z * radius);
            radiance.basePos.Set(pos.X, pos.Y, pos.Z);
            // Terrain collision is off, so particles that start inside blocks next to the player
            // are neither stopped nor removed.
            radiance.TerrainCollision = false;
          manager.Spawn(radiance);
        }
    }
    /// <summary>
    /// Spawns 100 blue particles on a radius 0.8 shell around a point half a block above the
    /// entity. Each particle gets velocity towards the centre, so the shell collapses inwards. The
    /// final parameter is never read.
    /// </summary>
    public void SpawnParticlePlayerMeditationCreationFinishShell(IAsyncParticleManager manager, Entity entityIn, bool final = false)
    {
        //blue sphere
        if (entityIn.World.Side.IsServer())
        {
            return;
        }
        var center = entityIn.Pos.XYZ.Add(0, 0.5, 0);
        int r = 0;
        int g = 0;
        int b = 0;
        int alpha = 0;
        // 030 is a plain decimal 30 in C#, since C# has no octal literals. Red falls in 30 to 54,
        // green in 170 to 194 and blue in 200 to 224, giving a cyan-blue.
        r = 030 + entityIn.Api.World.Rand.Next(25);
        g = 170 + entityIn.Api.World.Rand.Next(25);
        b = 200 + entityIn.Api.World.Rand.Next(25);
        alpha = 220 + entityIn.Api.World.Rand.Next(35);
        var hsvradiant = ColorUtil.RgbToHsvInts(r, g, b);
        var radiance = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(hsvradiant[0], 0),
                NatFloat.createUniform(hsvradiant[1], 0),
                NatFloat.createUniform(hsvradiant[2], 0),
                NatFloat.createUniform(alpha, 0),
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[] {
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(0.35f, 0.12f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = (int)(250),
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        radiance.Quantity.avg = 1.2f;
        radiance.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
        radiance.Velocity[1].avg = (float)(0.3 + 0.3 * entityIn.World.Rand.NextDouble()) * 2f;
        radiance.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
        radiance.Velocity = new NatFloat[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        radiance.PosOffset[0].var = 0f;
        radiance.PosOffset[1].var = 0f;
        radiance.PosOffset[2].var = 0f;
        // The count of 100 is fixed and ignores the reduced-particles setting.
        for (int i = 0; i < 100; i++)
        {
            var offset = new Vec3f((float)(entityIn.Api.World.Rand.NextDouble()-0.5),
                                     (float)(entityIn.Api.World.Rand.NextDouble()-0.5),
                                     (float)(entityIn.Api.World.Rand.NextDouble()-0.5)).Normalize();
            float radius = (float)(0.8f);
            var pos = center.AddCopy(offset.X * radius, offset.Y * radius, offset.Z * radius);
            radiance.basePos.Set(pos.X, pos.Y, pos.Z);
            // Because pos lies on the shell, this direction is -offset. It sends each particle
            // straight at the centre.
            var velocityDir = new Vec3f(
                (float)(center.X - pos.X),
                (float)(center.Y - pos.Y),
                (float)(center.Z - pos.Z)
            ).Normalize();
            // Speed is drawn uniformly from [0, 250). For example, a draw of 0.4 gives 100 along
            // velocityDir, so the particles converge at different rates. The short lifetime limits
            // how far they travel.
            float speed = 250f* (float)entityIn.Api.World.Rand.NextDouble();
            var velocity = velocityDir * speed;
            radiance.Velocity[0].avg = velocity.X;
            radiance.Velocity[1].avg = velocity.Y;
            radiance.Velocity[2].avg = velocity.Z;
            radiance.TerrainCollision = false;
            manager.Spawn(radiance);
        }
    }
    
    /// <summary>
    /// Uses the same colour range, 0.8 shell radius, 100 particles and inward velocity of up to 250
    /// as SpawnParticlePlayerMeditationCreationFinishShell, centred half a block above the entity.
    /// The final parameter is never read.
    /// </summary>
    public void SpawnParticlePlayerMeditationCreationFinishMovement(IAsyncParticleManager manager, Entity entityIn, bool final = false)
    {
        //blue sphere
        if (entityIn.World.Side.IsServer())
        {
            return;
        }
        var center = entityIn.Pos.XYZ.Add(0, 0.5, 0);
        int r = 0;
        int g = 0;
        int b = 0;
        int alpha = 0;
        // Red falls in 30 to 54 (030 is decimal), green in 170 to 194, blue in 200 to 224, and
        // alpha in 220 to 254.
        r = 030 + entityIn.Api.World.Rand.Next(25);
        g = 170 + entityIn.Api.World.Rand.Next(25);
        b = 200 + entityIn.Api.World.Rand.Next(25);
        alpha = 220 + entityIn.Api.World.Rand.Next(35);
        var hsvradiant = ColorUtil.RgbToHsvInts(r, g, b);
        var radiance = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(hsvradiant[0], 0),
                NatFloat.createUniform(hsvradiant[1], 0),
                NatFloat.createUniform(hsvradiant[2], 0),
                NatFloat.createUniform(alpha, 0),
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[] {
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(0.35f, 0.12f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = (int)(250),
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        radiance.Quantity.avg = 1.2f;
        radiance.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
        radiance.Velocity[1].avg = (float)(0.3 + 0.3 * entityIn.World.Rand.NextDouble()) * 2f;
        radiance.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
        radiance.Velocity = new NatFloat[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        radiance.PosOffset[0].var = 0f;
        radiance.PosOffset[1].var = 0f;
        radiance.PosOffset[2].var = 0f;
        for (int i = 0; i < 100; i++)
        {
            var offset = new Vec3f((float)(entityIn.Api.World.Rand.NextDouble()-0.5),
                                     (float)(entityIn.Api.World.Rand.NextDouble()-0.5),
                                     (float)(entityIn.Api.World.Rand.NextDouble()-0.5)).Normalize();
            float radius = (float)(0.8f);
            var pos = center.AddCopy(offset.X * radius, offset.Y * radius, offset.Z * radius);
            radiance.basePos.Set(pos.X, pos.Y, pos.Z);
            var velocityDir = new Vec3f(
                (float)(center.X - pos.X),
                (float)(center.Y - pos.Y),
                (float)(center.Z - pos.Z)
            ).Normalize();
            // Each particle gets its own speed draw in [0, 250), written into the velocity
            // averages of the reused properties object before it spawns.
            float speed = 250f* (float)entityIn.Api.World.Rand.NextDouble();
            var velocity = velocityDir * speed;
            radiance.Velocity[0].avg = velocity.X;
            radiance.Velocity[1].avg = velocity.Y;
            radiance.Velocity[2].avg = velocity.Z;
            radiance.TerrainCollision = false;
            manager.Spawn(radiance);
        }
    }
}
