/*
 * Acts as a delayed corpse blast. After Initialize sets the radius and target cap from the tier in
 * the entity code, each tick waits 500 ms and then, once, damages nearby living agents. That same
 * pass creates an explosion and, on the server, destroys the linked corpse entity. About one
 * second after Initialize, the tick removes the projectile. The "stuck" flag is kept in sync
 * through watched attributes, and nearToClaimedLand checks whether a cube around a position
 * touches any land claim.
 */
using System;
using System.Collections.Generic;
using System.IO;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.projectile;

public class EntityProjectileSpellCorpseExplosionRM : Entity
{
    private Vec3d motionBeforeCollide = new Vec3d();

    private bool beforeCollided;

    private bool stuck;

    private CollisionTester collTester = new CollisionTester();

    long msLaunch;
    
    long msCollide;

    public Entity FiredBy;

    public float Weight = 0.1f;

    public float Damage;

    public ItemStack ProjectileStack;

    public float DropOnImpactChance;

    public bool DamageStackOnImpact;

    Cuboidf collisionTestBox;

    EntityPartitioning ep;

    public static string NAME { get; } = nameof(EntityProjectileSpellCorpseExplosionRM);

    public string Element;

    long lastLivedTotalMs;
    long lastCollidedTotalMs;

    private bool CanAttack { get; set; }
    private float Radius { get; set; }
    private int MaxEntitiesAttackable { get; set; }
    private int EntitiesAttackableCount { get; set; }

    public override bool IsInteractable
    {
        get { return false; }
    }

    public override bool ApplyGravity
    {
        get { return false; }
    }
    /// <summary>
    /// Entity removed after the blast on the server, unless it is a player.
    /// </summary>
    public Entity CorpseEntity;

    public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
    {
        base.Initialize(properties, api, InChunkIndex3d);
        
        // msLaunch is recorded here, but the timers in OnGameTick use lastLivedTotalMs instead.
        msLaunch = World.ElapsedMilliseconds;

        collisionTestBox = SelectionBox.Clone().OmniGrowBy(0.05f);
        ep = api.ModLoader.GetModSystem<EntityPartitioning>();
        (GetBehavior<EntityBehaviorPassivePhysics>()).CollisionYExtra = 0;

        //logic
        CanAttack = true;
        Radius = 2.5f;
        MaxEntitiesAttackable = 4;
        EntitiesAttackableCount = 0;
        // Here the tier comes from the last code part. Tier1 gives radius 5.5 and 2 targets, tier2
        // gives radius 5.5 and 8 targets, and any other tier keeps 2.5 and 4.
        if (LastCodePart(0).Equals(EnumCorruptionTier.tier1.ToString()))
        {
            Radius = 5.5f;
            MaxEntitiesAttackable = 2;
        }
        if (LastCodePart(0).Equals(EnumCorruptionTier.tier2.ToString()))
        {
            Radius = 5.5f;
            MaxEntitiesAttackable = 8;
        }
        lastLivedTotalMs = World.ElapsedMilliseconds;
        lastCollidedTotalMs = World.ElapsedMilliseconds;
    }

    public override void OnGameTick(float dt)
    {
        base.OnGameTick(dt);

        if (ShouldDespawn) return;

        // register if stuck
        EntityPos pos = Pos;
        stuck = Collided || collTester.IsColliding(World.BlockAccessor, collisionTestBox, pos.XYZ) || WatchedAttributes.GetBool("stuck");
        if (Api.Side == EnumAppSide.Server)
        {
            WatchedAttributes.SetBool("stuck", stuck);
        }

        // damage
        if (TimeLapseDamageEntities()) return;

        // effect
        if (CanAttack)
        {
            foreach (EntityAgent entityInRegion in AOEGetAllEntitiesAttack(this, Radius))
            {
                // Every candidate visited counts toward the cap, including entities that had no
                // health behaviour.
                if (EntitiesAttackableCount >= MaxEntitiesAttackable) break;

                if ((entityInRegion != null) && entityInRegion.Alive)
                {
                    var healthBehaviour = entityInRegion.GetBehavior<EntityBehaviorHealth>();
                    // hurt enemies
                    if (healthBehaviour != null)
                    {
                        var causingEntity = entityInRegion;

                        // The damage is tier 4 rust elemental injury. It names this projectile as
                        // the source and FiredBy as the cause, so the kill is credited to the
                        // caster.
                        var damageSourceMagic = new ElementalDamageSource()
                        {
                            DamageTier = 4,
                            Source = EnumDamageSource.Entity,
                            SourceEntity = this,
                            CauseEntity = FiredBy,
                            Type = EnumDamageType.Injury,
                            ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), EnumMagicElement.rust.ToString())
                        };
                        // The damage is applied to the entity in range; the amount is the public
                        // Damage field set by whoever spawns the projectile.
                        causingEntity.ReceiveDamage(damageSourceMagic, Damage);
                    }

                }
                EntitiesAttackableCount++;
            }
            // The explosion and the corpse removal happen even when no entity was in range.
            TriggerExplosion(Api.World, Pos.AsBlockPos, true, false);

            //a summoned corpse could be an original living entity.
            if (Vintagestory.API.Common.EnumAppSideExtensions.IsServer(Api.World.Side) && CorpseEntity != null && !(CorpseEntity is EntityPlayer))
            {
                CorpseEntity.Die(EnumDespawnReason.Combusted, null);
            }

            // Keeps the damage and explosion from repeating on later ticks before despawn.
            CanAttack = false;

        }

        // despawn
        if (TimeLapseLived()) return;
        Die(EnumDespawnReason.Removed, null);
        lastLivedTotalMs = World.ElapsedMilliseconds;
        lastCollidedTotalMs = World.ElapsedMilliseconds;
    }

    protected Entity[] AOEGetAllEntitiesAttack(Entity byEntityIn, float radius)
    {
        float range = radius;
        // The search centre is offset by 0.5 on each axis, and other corpse explosion projectiles
        // are filtered out so they are not hit.
        var entitiesRegion = byEntityIn.World.GetEntitiesAround(byEntityIn.Pos.XYZ.AddCopy(0.5f, 0.5f, 0.5f), range, range, e => e is EntityAgent && e.Alive && !(e is EntityProjectileSpellCorpseExplosionRM));
        return entitiesRegion;
    }

    public override bool CanCollect(Entity byEntity)
    {
        return false;
    }

    public override void ToBytes(BinaryWriter writer, bool forClient)
    {
        base.ToBytes(writer, forClient);
        // Must mirror FromBytes: one boolean after the base data.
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
        // Returns true until 1000 ms after lastLivedTotalMs, which keeps the entity alive for 500
        // ms after the blast.
        if (lastLivedTotalMs + 1000L > World.ElapsedMilliseconds)
        {
            return true;
        }
        return false;
    }
    //timer set extended so that the projectile has a chance to travel, else it despawns
    public bool TimeLapseDamageEntities()
    {
        // Returns true until 500 ms after lastLivedTotalMs, which delays the damage pass.
        if (lastLivedTotalMs + 500L > World.ElapsedMilliseconds)
        {
            return true;
        }
        return false;
    }
    
    //Triggers the explosion
    public void TriggerExplosion(IWorldAccessor worldIn, BlockPos posIn, bool effecthealthIn, bool effectblocksIn)
    {
        // Runs on the server only; on clients this method does nothing.
        if (worldIn.Api.Side == EnumAppSide.Server)
        {
            if (effecthealthIn)
            {
                (worldIn as IServerWorldAccessor).CreateExplosion(posIn, EnumBlastType.EntityBlast, Radius + 3f, Radius + 3f + 1d, 1f);
            }
        }
    }

    public bool nearToClaimedLand(IWorldAccessor worldIn, BlockPos posIn)
    {
        // Rounds the radius up to whole blocks. For example, 5.5 becomes 6, giving a 12-block cube
        // from pos−6 to pos+6.
        int r = (int)Math.Ceiling(Radius);

        //Cuboidi region
        Cuboidi region = new Cuboidi(posIn.AddCopy(-r, -r, -r), posIn.AddCopy(r, r, r));

        //lands
        List<LandClaim> lands = (worldIn.Api as ICoreServerAPI).WorldManager.LandClaims;
        for (int i = 0; i < lands.Count; i++)
        {
            if (lands[i].Intersects(region))
            {
                //stop on first claim
                return true;
            }
        }

        // Reached only when no claim intersects the cube, including when the claim list is empty.
        return false;
    }
}
