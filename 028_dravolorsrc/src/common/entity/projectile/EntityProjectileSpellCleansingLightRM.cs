/*
 * Turns a stationary light spell entity into a one-shot rift cleanser. Initialize reads the tier
 * from the entity code and sets the radius and success chance. On the first tick that is not
 * despawning, OnGameTick closes every rift within that radius and may first spawn rift charge
 * items at each rift. About one second after Initialize, the tick despawns the entity. The tick
 * also draws a shell of inward-flying particles every tick on the client, and keeps the "stuck"
 * flag in sync through watched attributes.
 */
using System;
using System.IO;
using dravolor.src.system;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.projectile;

public class EntityProjectileSpellCleansingLightRM : Entity
{
    /// <summary>
    /// Serialized by ToBytes and read back by FromBytes, so both sides carry the same value.
    /// </summary>
    private bool beforeCollided;
    /// <summary>
    /// Recomputed each tick, but it also ORs in the watched "stuck" flag, so once it is true it
    /// stays true.
    /// </summary>
    private bool stuck;
    private CollisionTester collTester = new CollisionTester();

    public Entity FiredBy;
    public float Weight = 0.1f;
    public float Damage;
    public ItemStack ProjectileStack;
    public float DropOnImpactChance;
    public bool DamageStackOnImpact;
    Cuboidf collisionTestBox;
    EntityPartitioning ep;

    public static string NAME { get; } = nameof(EntityProjectileSpellCleansingLightRM);
    public string Element;

    /// <summary>
    /// Start of the lifetime window checked by TimeLapseLived and TimeLapseDamageEntities; set in
    /// Initialize.
    /// </summary>
    long lastLivedTotalMs;
    long lastCollidedTotalMs;

    /// <summary>
    /// Lets the rift pass in OnGameTick run only once; it is cleared at the end of that pass or
    /// when there are no rifts.
    /// </summary>
    private bool CanAttack { get; set; }
    private float Radius { get; set; }
    private int MaxEntitiesAttackable { get; set; }
    private int EntitiesAttackableCount { get; set; }
    /// <summary>
    /// Percent from 0 to 100 compared against a 1–100 roll; it stays 0 unless a tier branch sets
    /// it, and then no roll can succeed.
    /// </summary>
    private int SuccessPercentChance { get; set; }
    protected ModSystemRifts RiftSys;

    public override bool IsInteractable
    {
        get { return false; }
    }

    public override bool ApplyGravity
    {
        get { return false; }
    }

    public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
    {
        base.Initialize(properties, api, InChunkIndex3d);

        // Grown by 0.05 on every side, so contact with a block counts as stuck just before the
        // boxes overlap.
        collisionTestBox = SelectionBox.Clone().OmniGrowBy(0.05f);
        GetBehavior<EntityBehaviorPassivePhysics>().OnPhysicsTickCallback = onPhysicsTickCallback;
        ep = api.ModLoader.GetModSystem<EntityPartitioning>();
        (GetBehavior<EntityBehaviorPassivePhysics>()).CollisionYExtra = 0;

        // Element is the last dash-separated part of the entity code.
        var elementString = LastCodePart(0);
        Element = elementString;

        //logic
        CanAttack = true;
        Radius = 2.5f;
        MaxEntitiesAttackable = 3;
        EntitiesAttackableCount = 0;

        // The tier comes from the second code part, which is matched against the enum names; a
        // code with neither tier keeps the defaults of radius 2.5 and 0% success.
        if (FirstCodePart(1).Equals(EnumCorruptionTier.tier1.ToString()))
        {
            
            Radius = 2f;
            MaxEntitiesAttackable = 1;
            SuccessPercentChance = 50;
        }
        
        if (FirstCodePart(1).Equals(EnumCorruptionTier.tier2.ToString()))
        {
            Radius = 3f;
            MaxEntitiesAttackable = 5;
            SuccessPercentChance = 100;
        }

        RiftSys = api.ModLoader.GetModSystem<ModSystemRifts>(true);

        // Both timestamps start here, so the one-second lifetime counts from spawn.
        lastLivedTotalMs = World.ElapsedMilliseconds;
        lastCollidedTotalMs = World.ElapsedMilliseconds;
    }

    private void onPhysicsTickCallback(float dtFac)
    {
    }

    public override void OnGameTick(float dt)
    {
        base.OnGameTick(dt);

        if (ShouldDespawn) return;

        int red = 220 + Api.World.Rand.Next(25);
        int green = 200 + Api.World.Rand.Next(25);
        int blue = 130 + Api.World.Rand.Next(5);
        int alpha = 220 + Api.World.Rand.Next(35);
        int[] hsv = ColorUtil.RgbToHsvInts(red, green, blue);
        float particleRadius = 1.85f;
        int particleCount = 10;
        // Particle settings are chosen by a substring of the code path, separately from the tier
        // check in Initialize.
        if (Code.Path.Contains("-tier1"))
        {
            particleRadius = 1.85f;
            particleCount = 10;
        }
        if (Code.Path.Contains("-tier2"))
        {
            particleRadius = 2.85f;
            particleCount = 50;
        }

        TrySpawnSphereSelectParticlesOuterShellStationaryTier3(this, particleCount, true, hsv[0], hsv[1], hsv[2], alpha, particleRadius);

        // register if stuck
        EntityPos pos = Pos;
        // The flag is true if the physics step collided, if the grown box touches a block, or if
        // it was already stored as true.
        stuck = Collided || collTester.IsColliding(World.BlockAccessor, collisionTestBox, pos.XYZ) || WatchedAttributes.GetBool("stuck");
        // Only the server writes the watched attribute; clients receive it through the
        // watched-attribute sync.
        if (Api.Side == EnumAppSide.Server)
        {
            WatchedAttributes.SetBool("stuck", stuck);
        }

        // effect
        if (CanAttack)
        {
            // An empty rift list disables the effect for good, so rifts that appear later are
            // ignored.
            if (RiftSys?.nearestRifts?.Length == 0)
            {
                CanAttack = false;
                return;
            }
            for (int i = 0; i < RiftSys.nearestRifts.Length; i++)
            {
                // Distance runs from the rift position to the entity's exact position, with no
                // block-centre offset.
                if (RiftSys.nearestRifts[i].Position.DistanceTo(Pos.X, Pos.Y, Pos.Z) <= Radius)
                {
                    string itemcode = "dravolor:riftcharge";
                    int stackSize = 1;

                    // success chance roll
                    var roll = World.Rand.Next(1, 101); // min can be included, but max is ignored by the random number generator
                    var condition = false;
                    if (roll <= SuccessPercentChance)
                    {
                        condition = true;
                    }

                    if (condition)
                    {
                        // On success, rifts of size 9 or more drop three charges and size 6–8 drop
                        // two; any smaller rift drops one.
                        if (RiftSys.nearestRifts[i].Size >= 9)
                        {
                            RMHelpers.SendPacketSpawnNewItemStack(Api.World, itemcode, stackSize, RiftSys.nearestRifts[i].Position, false);
                            RMHelpers.SendPacketSpawnNewItemStack(Api.World, itemcode, stackSize, RiftSys.nearestRifts[i].Position, false);
                            RMHelpers.SendPacketSpawnNewItemStack(Api.World, itemcode, stackSize, RiftSys.nearestRifts[i].Position, false);


                        }
                        else if (RiftSys.nearestRifts[i].Size >= 6)
                        {
                            RMHelpers.SendPacketSpawnNewItemStack(Api.World, itemcode, stackSize, RiftSys.nearestRifts[i].Position, false);
                            RMHelpers.SendPacketSpawnNewItemStack(Api.World, itemcode, stackSize, RiftSys.nearestRifts[i].Position, false);

                        }
                        else if (RiftSys.nearestRifts[i].Size >= 3)
                        {
                            RMHelpers.SendPacketSpawnNewItemStack(Api.World, itemcode, stackSize, RiftSys.nearestRifts[i].Position, false);
                        }
                        else
                        {
                            RMHelpers.SendPacketSpawnNewItemStack(Api.World, itemcode, stackSize, RiftSys.nearestRifts[i].Position, false);
                        }
                    }
                    // Every rift in range is closed, whether or not the roll succeeded.
                    RMHelpers.SendPacketRiftClose(Api.World, RiftSys.nearestRifts[i].RiftId, 0, RiftSys.nearestRifts[i].Position.X, RiftSys.nearestRifts[i].Position.Y, RiftSys.nearestRifts[i].Position.Z);
                }
            }
            // Set after looping all rifts, so one pass can close several rifts.
            CanAttack = false;
        }

        // despawn
        if (TimeLapseLived()) return;
        Die(EnumDespawnReason.Removed, null);
        // Resets the timers after Die, which matters only if this entity keeps ticking.
        lastLivedTotalMs = World.ElapsedMilliseconds;
        lastCollidedTotalMs = World.ElapsedMilliseconds;
    }

    public override void OnCollided()
    {
        
    }
    public override bool CanCollect(Entity byEntity)
    {
        return false;
    }

    public override void OnCollideWithLiquid()
    {
        base.OnCollideWithLiquid();
    }

    public override void ToBytes(BinaryWriter writer, bool forClient)
    {
        base.ToBytes(writer, forClient);
        // The write order must match the read order in FromBytes.
        writer.Write(beforeCollided);
    }
    public override void FromBytes(BinaryReader reader, bool fromServer)
    {
        base.FromBytes(reader, fromServer);
        beforeCollided = reader.ReadBoolean();
    }

    //timer set so that the projectile has a chance to travel
    public bool TimeLapseLived()
    {
        // Returns true while less than 1000 ms have passed since lastLivedTotalMs.
        if (lastLivedTotalMs + 1000L > World.ElapsedMilliseconds)
        {
            return true;
        }
        return false;
    }

    //timer set extended so that the projectile has a chance to travel, else it despawns
    public bool TimeLapseDamageEntities()
    {
        // Same check as TimeLapseLived, but with a 2000 ms window.
        if (lastLivedTotalMs + 2000L > World.ElapsedMilliseconds)
        {
            return true;
        }
        return false;
    }

    private void TrySpawnSphereSelectParticlesOuterShellStationaryTier3(Entity entityIn, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
    {
        // particles are spawned client side only
        if (entityIn.World.Side.IsServer()) return;

        // Particles centre on the block the entity occupies, not on its exact position.
        BlockPos pos = Pos.AsBlockPos;

        int r = rIn;
        int g = gIn;
        int b = bIn;
        int a = aIn;

        // The h, s, v and a channels are fixed with zero variance, so random variation in colour
        // comes only from the caller's randomized RGB.
        var particles = new AdvancedParticleProperties()
        {
            HsvaColor = [
        NatFloat.createUniform(r, 0), //h
                NatFloat.createUniform(g, 0), //s 
                NatFloat.createUniform(b, 0), //v
                NatFloat.createUniform(a, 0)],

            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity =
            [
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f) //y - affects particles spread
            ],

            VelocityEvolve =
            [
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
            ],

            Size = NatFloat.createUniform(0.4f, 0.15f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1), //transparency rate

            VertexFlags = 150,
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.45f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false,

        };

        // The average velocities set here are replaced by the new Velocity array below; when
        // finishedIn is true, the loop sets them again.
        particles.Quantity.avg = 1.2f;
        particles.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;
        particles.Velocity[1].avg = (float)(0.3 + 0.3 * (entityIn.World.Rand.NextDouble())) * 2f;
        particles.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;
        particles.Velocity =
        [
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f) //y - affects particles spread
        ];

        // With zero offset variance, each particle starts exactly at basePos on the sphere.
        particles.PosOffset[0].var = 0;
        particles.PosOffset[1].var = 0;
        particles.PosOffset[2].var = 0;

        for (int i = 0; i < maxloopIn; i++)
        {
            // Block centre: the entity's block position plus 0.5 on each axis.
            Vec3d p = pos.ToVec3d().Add(0.5, 0.5, 0.5);
            // A random direction is normalized to unit length, so start lies on a sphere of radius
            // radiusIn.
            Vec3f dirRandom = new Vec3f(
                (float)(Api.World.Rand.NextDouble() - 0.5),
                (float)(Api.World.Rand.NextDouble() - 0.5),
                (float)(Api.World.Rand.NextDouble() - 0.5)
            ).Normalize();
            float dist = 0.75f; //Sphere radius

            dist = radiusIn;

            Vec3d start = p.AddCopy(dirRandom.X * dist, dirRandom.Y * dist, dirRandom.Z * dist);
            particles.basePos.Set(start.X, start.Y, start.Z);

            // Unit vector from the sphere point back to the centre, so particles fly inward.
            Vec3f dirToTarget = new Vec3f(
                (float)(p.X - start.X),
                (float)(p.Y - start.Y),
                (float)(p.Z - start.Z)
            ).Normalize();

            if (finishedIn)
            {
                // Inward speed is random from 0 up to 100, and life is cut to about 0.25 s, so
                // particles collapse toward the centre.
                float speed = 100 * (float)Api.World.Rand.NextDouble();
                Vec3f finalVelocity = dirToTarget * speed;
                particles.Velocity[0].avg = finalVelocity.X;
                particles.Velocity[1].avg = finalVelocity.Y;
                particles.Velocity[2].avg = finalVelocity.Z;

                particles.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                // Without terrain collision, inward particles pass through blocks on their way to
                // the centre.
                particles.TerrainCollision = false;
            }

            entityIn.World.SpawnParticles(particles, null);
        }
    }
}
