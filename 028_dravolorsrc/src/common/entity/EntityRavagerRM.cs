/*
 * Runs a creature that lights a fuse near a visible player and then blows itself up. On each tick,
 * OnGameTick reads the shared watched attribute "event-watchedattribute-trigger_rm". While that
 * value is not 1, the fuse start time follows the world clock and the fuse sound is re-armed. Once
 * it is 1, AbilityInitiate looks for a player in sight within 4 blocks, stops the creature and
 * calls TriggerAbilitySequence. That method waits AbilityTimer milliseconds, then on the server
 * spawns fire particles and a blast, damages nearby players, kills the creature and clears the
 * attribute. If the target is lost, the attribute is cleared and the countdown starts again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity;

public class EntityRavagerRM : EntityAgent
{
    private double mul1_nh;
    private double mul2_nh;
    public static string NAME { get; } = "EntityRavagerRM";

    public double BlastRadiusDamageBlock { get; set; }
    public double BlastRadiusDamageEntity { get; set; }
    public TriggerEventsRM TriggerEvents;
    protected EntityPartitioning? partitionUtil;
    private ICachingBlockAccessor? BlockAccess;
    /// <summary>
    /// AbilityTimer is the fuse length in milliseconds (2000, set in Initialize).
    /// lastAbilityStartTimerMs is the world time at the last tick before the fuse was lit.
    /// </summary>
    private long AbilityTimer { get; set; }
    private long lastAbilityStartTimerMs;
    /// <summary>
    /// Makes the fuse sound play once for each lighting. It is re-armed on every tick while the
    /// trigger attribute is off.
    /// </summary>
    private bool canPlayTriggerSound { get; set; }

    protected readonly Vec3d rayTraceFrom = new Vec3d();
    protected readonly Vec3d rayTraceTo = new Vec3d();
    protected readonly Vec3d tmpPos = new();
    protected BlockSelection blockSel = new BlockSelection();
    protected EntitySelection entitySel = new EntitySelection();

    public EntityRavagerRM() : base()
    {
        TriggerEvents = new TriggerEventsRM(this);
        // BlastRadiusDamageBlock only sizes the claim check in nearToClaimedLand. The radius for
        // damaging players is passed to RunApplyDamageToPlayers separately.
        BlastRadiusDamageBlock = 5.0f;
        BlastRadiusDamageEntity = 8.0f;
    }

    public override float MaterialDensity => 100;
    public override bool ApplyGravity => true;

    public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
    {
        base.Initialize(properties, api, InChunkIndex3d);
        AbilityTimer = 2000;
        canPlayTriggerSound = false;

        partitionUtil = Api.ModLoader.GetModSystem<EntityPartitioning>();
        // The watched attributes are set up on the server only, both here and in OnEntitySpawn.
        if (World.Api.Side == EnumAppSide.Server)
            TriggerEvents.SetWatchedAttributes();

        // Caching accessor from the world, created without synchronised or relight options.
        BlockAccess = api.World.GetCachingBlockAccessor(false, false);
    }

    public override void OnEntityDespawn(EntityDespawnData despawn)
    {
        base.OnEntityDespawn(despawn);
        BlockAccess?.Dispose();
    }

    public override void OnEntitySpawn()
    {
        base.OnEntitySpawn();
        if (World.Api.Side == EnumAppSide.Server)
            TriggerEvents.SetWatchedAttributes();
    }


    public override void OnGameTick(float dt)
    {
        base.OnGameTick(dt);

        // The trigger attribute lives in WatchedAttributes, so both sides see the same value. Only
        // 1 lights the fuse; any other value, including the default 0, counts as idle.
        if (WatchedAttributes.GetInt("event-watchedattribute-trigger_rm", 0) == 1)
        {
            AbilityInitiate(dt);
        }
        else
        {
            if (!canPlayTriggerSound)
                canPlayTriggerSound = true;

            // While idle, the start time keeps moving to the current clock. When the fuse lights,
            // it stays frozen at the last idle tick. Example: idle at 50,000 ms and lit on the
            // next tick, the creature explodes on the first tick at or after 52,000 ms.
            lastAbilityStartTimerMs = World.ElapsedMilliseconds;
        }
    }

    public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
    {
        base.OnInteract(byEntity, itemslot, hitPosition, mode);
    }

    private bool AbilityIsTargetWithinRange()
    {
        // The partition search is limited to 4 blocks. IsTargetableEntity ignores its range
        // argument and applies its own 30-block contact test, so this 4 is the distance that
        // counts.
        var nearest = partitionUtil.GetNearestInteractableEntity(base.Pos.XYZ, 4, e => IsTargetableEntity(e, 4f, false));
        return nearest != null;
    }

    public void AbilityInitiate(float dt)
    {
        if (AbilityIsTargetWithinRange())
        {
            if (Api.Side == EnumAppSide.Server)
            {
                // The sound plays on the first tick with a target after the fuse lights. Clearing
                // the flag prevents a repeat on every tick of the countdown.
                if (canPlayTriggerSound)
                {
                    World.PlaySoundAt(
                    new AssetLocation("game:sounds/effect/fuse"),
                    this,
                    null,
                    true,
                    16, 0.25f
                    );
                    canPlayTriggerSound = false;
                }
            }

            Pos.SetPos(Pos);
            // Motion is zeroed on every tick of the countdown, so the creature stays put while the
            // fuse burns.
            Pos.Motion.Set(0, 0, 0);
            TriggerAbilitySequence(dt);
            return;
        }

        // With no target in range, the fuse is put out. The next OnGameTick then sees an idle
        // value, resets the start time and re-arms the sound.
        WatchedAttributes.SetInt("event-watchedattribute-trigger_rm", 0);
    }

    public void TriggerAbilitySequence(float dt)
    {
        // TimeLapseAbilityTimer returns true while the fuse is still burning. The explosion branch
        // below therefore runs only once it returns false.
        var abilityEnded = TimeLapseAbilityTimer();
        if (!abilityEnded)
        {
            if (World.Api.Side == EnumAppSide.Server)
            {
                SimpleParticleProperties smallFlames = ExplosionParticles.ExplosionFireParticles;
                int radius = 15;
                // radius 15 gives multiplier 5. MinQuantity becomes 500, and AddQuantity becomes
                // (int)(20 × 15^0.75) ≈ (int)(20 × 7.62) = 152.
                float multiplier = radius / 3f;
                SimpleParticleProperties particles = smallFlames;
                particles.MinPos.Set(base.Pos.X, base.Pos.Y, base.Pos.Z);
                particles.MinQuantity = 100f * multiplier;
                particles.AddQuantity = (int)(20 * Math.Pow(radius, 0.75));


                World.SpawnParticles(particles, null);

                AdvancedParticleProperties smallFlamesTrailTrailParticles = ExplosionParticles.ExplosionFireTrailCubicles;
                var properties2 = smallFlamesTrailTrailParticles;
                // With multiplier 5, horizontal speed is uniform around 0 with spread 13, and
                // vertical speed is centred on 8 with spread 8.
                properties2.Velocity = new NatFloat[] { NatFloat.createUniform(0, 8 + multiplier), NatFloat.createUniform(3 + multiplier, 3 + multiplier), NatFloat.createUniform(0, 8 + multiplier) };
                properties2.basePos.Set(base.Pos.X + 0.5, base.Pos.Y + 0.5, base.Pos.Z + 0.5);
                properties2.GravityEffect = NatFloat.createUniform(0.5f, 0);
                properties2.LifeLength = NatFloat.createUniform(1.5f * multiplier, 0.5f);
                properties2.Quantity = NatFloat.createUniform(30 * multiplier, 10);
                // durfloat = 5^0.75 ≈ 3.34, so the main trail size centres near 1.67 with spread
                // 0.67. The first secondary particle centres near 0.25 × √5 ≈ 0.56.
                var durfloat = (float)Math.Pow(multiplier, 0.75);
                properties2.Size = NatFloat.createUniform(0.5f * durfloat, 0.2f * durfloat);
                properties2.SecondaryParticles[0].Size = NatFloat.createUniform(0.25f * (float)Math.Pow(multiplier, 0.5), 0.05f * durfloat);
                World.SpawnParticles(properties2, null);

                ((IServerWorldAccessor)Api.World).CreateExplosion(
                    new BlockPos((int)base.Pos.X, (int)base.Pos.Y, (int)base.Pos.Z, base.Pos.Dimension),
                    EnumBlastType.EntityBlast, 0, 0, 1f, null);
                // The explosion call above passes 0 for both radius arguments, so player damage
                // comes from this call instead. A range of 5 becomes a 5.5-block search box in
                // RunApplyDamageToPlayers.
                RunApplyDamageToPlayers(5, Api.World, base.Pos.AsBlockPos);
                // Dying with the Combusted reason ends the entity right after its blast.
                Die(EnumDespawnReason.Combusted, null);
            }

            // Cleared on both sides, so the client stops its fuse state as well as the server.
            WatchedAttributes.SetInt("event-watchedattribute-trigger_rm", 0);
        }
    }

    public bool nearToClaimedLand()
    {
        // The ceiling turns the 5.0 block radius into whole blocks. The check box then spans from
        // -5 to +5 blocks on each axis around the creature.
        var radius = (int)Math.Ceiling(BlastRadiusDamageBlock);
        Cuboidi checkArea = new Cuboidi(
                base.Pos.XYZ.AddCopy(-radius, -radius, -radius).AsBlockPos,
                base.Pos.XYZ.AddCopy(radius, radius, radius).AsBlockPos
        );
        // Land claims are read from the server world manager. The method returns true on the first
        // claim whose area overlaps the box, and false when there are no claims.
        var claims = (Api as ICoreServerAPI).WorldManager.LandClaims;

        for (int i = 0; i < claims.Count; i++)
        {
            if (claims[i].Intersects(checkArea))
            {
                return true;
            }
        }
        return false;
    }

    public virtual bool IsTargetableEntity(Entity e, float range, bool ignoreEntityCode = false)
    {
        // Dead or non-interactable entities, and the creature itself, are never targets.
        if (e.Alive == false || e.IsInteractable == false || e.EntityId == this.EntityId)
            return false;


        // Only players count, and only if hasDirectContact finds them within 30 blocks in both
        // total and vertical distance with a clear line of sight.
        if (e is EntityPlayer && this.hasDirectContact(e, 30f, 30f))
        {
            return true;
        }

        return false;
    }

    public bool TimeLapseAbilityTimer()
    {
        // This is true while less than AbilityTimer milliseconds have passed since
        // lastAbilityStartTimerMs. Example: start 50,000, timer 2000, clock 51,999 gives true;
        // clock 52,000 gives false.
        if ((lastAbilityStartTimerMs + AbilityTimer) > World.ElapsedMilliseconds)
        return true;
        return false;
    }

    protected virtual bool hasDirectContact(Entity? targetEntity, float minDist, float minVerDist)
    {
        if (targetEntity == null) return false;
        // The target's selection box is moved to world coordinates so that distances are measured
        // to its edges rather than to its centre.
        var targetSelectionBox = targetEntity.SelectionBox.ToDouble().Translate(targetEntity.Pos.X, targetEntity.Pos.Y, targetEntity.Pos.Z);

        // In 3D, make sure to look at the selectionbox from the correct eye position, so we get a feeling
        // of the height of the selectionboxes top corner, seen from the point of the current entity
        tmpPos.Set(base.Pos).Add(0, SelectionBox.Y2 / 2, 0).Ahead(SelectionBox.XSize / 2, 0, base.Pos.Yaw);

        double distance = targetSelectionBox.ShortestDistanceFrom(tmpPos);
        double verDistance = Math.Abs(targetSelectionBox.ShortestVerticalDistanceFrom(tmpPos.Y));

        // The test fails when either distance reaches its limit, so a target exactly 30 blocks
        // away is rejected.
        if (distance >= minDist || verDistance >= minVerDist) return false;

        rayTraceFrom.Set(base.Pos);
        // Both ends start 1/32 block above the feet, so the first ray skims the ground instead of
        // starting inside the floor block.
        rayTraceFrom.Y += 0.03125;
        rayTraceTo.Set(targetEntity.Pos);
        rayTraceTo.Y += 0.03125;
        bool haslowinglinaofsight = false;
        World.RayTraceForSelection(rayTraceFrom, rayTraceTo, ref blockSel, ref entitySel);

        // The ref call overwrites blockSel. A null result means no block lies between the two
        // points, which counts as line of sight.
        haslowinglinaofsight = blockSel == null;
        if (!haslowinglinaofsight)
        {
            // When a block is in the way, each end is raised by 7/16 of its own box height and the
            // ray is cast again. Example: for a box 2 blocks tall, it is raised 0.875 on the first
            // retry and 1.75 in total on the second.
            rayTraceFrom.Y += SelectionBox.Y2 * 7 / 16;
            rayTraceTo.Y += targetEntity.SelectionBox.Y2 * 7 / 16;
            World.RayTraceForSelection(rayTraceFrom, rayTraceTo, ref blockSel, ref entitySel);
            haslowinglinaofsight = blockSel == null;
        }

        if (!haslowinglinaofsight)
        {
            rayTraceFrom.Y += SelectionBox.Y2 * 7 / 16;
            rayTraceTo.Y += targetEntity.SelectionBox.Y2 * 7 / 16;
            World.RayTraceForSelection(rayTraceFrom, rayTraceTo, ref blockSel, ref entitySel);
            haslowinglinaofsight = blockSel == null;
        }

        // Any one of the three rays (feet, lower body, upper body) being clear is enough.
        if (!haslowinglinaofsight) return false;

        return true;
    }


    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
    {
        // The same seasonal drop logic as the other creatures: a 4% roll per death, then one
        // random item from the list, spawned into the world apart from the returned drops.
        bool isHalloweenDrop = (DateTime.Today.Month == 10 && DateTime.Today.Day >= 15) || (DateTime.Today.Month == 11 && DateTime.Today.Day <= 5);
        if (isHalloweenDrop)
        {
            int randomChance = Api.World.Rand.Next(1, 101);
            if (randomChance <= 4)
            {
                List<(string holidayFace, bool holidayLight)> dropFaceOptions = new()
                {
                    ("dravolor:holidayhead-halloween1", false),
                    ("dravolor:holidayhead-halloween2", false),
                    ("dravolor:holidayhead-halloween3", false),
                    ("dravolor:holidayhead-halloween4", false),
                    ("dravolor:holidayhead-halloween5", false),
                    ("dravolor:holidayhead-halloween6", false),
                    ("dravolor:holidayhead-halloween7", false),
                    ("dravolor:holidayhead-halloween8", false),
                    ("dravolor:pumpkin-normal-lantern-up", true),
                    ("dravolor:pumpkin-purple-lantern-up", true),
                    ("dravolor:pumpkin-green-lantern-up", true),
                };
                (string holidayFace, bool holidayLight) randomFaceOption = dropFaceOptions[Api.World.Rand.Next(dropFaceOptions.Count)];
                RMUtilities.SpawnHolidayDrop(world: world, pos: pos, (randomFaceOption.holidayFace, randomFaceOption.holidayLight));
            }
        }

        bool isChristmasDrop = (DateTime.Today.Month == 12 && DateTime.Today.Day >= 15) ||
        (DateTime.Today.Month == 1 && DateTime.Today.Day == 1);
        if (isChristmasDrop)
        {
            int randomChance = Api.World.Rand.Next(1, 101);
            if (randomChance <= 4)
            {
                List<(string holidayFace, bool holidayLight)> dropFaceOptions = new()
                {
                    ("dravolor:holidayhead-christmas1", false),
                    ("dravolor:holidayhead-christmas2", false),
                };
                (string holidayFace, bool holidayLight) randomFaceOption = dropFaceOptions[Api.World.Rand.Next(dropFaceOptions.Count)];
                RMUtilities.SpawnHolidayDrop(world: world, pos: pos, (randomFaceOption.holidayFace, randomFaceOption.holidayLight));
            }
        }

        return base.GetDrops(world, pos, byPlayer);
    }



    /// <summary>
    /// The pos argument is not read. The search is centred on the creature's own position.
    /// </summary>
    public void RunApplyDamageToPlayers(int range, IWorldAccessor world, BlockPos pos)
    {
        {
            // A range of 0 deals no damage.
            if (range == 0) return;

            // A range of 5 gives 5.5, used as both the horizontal and the vertical search
            // distance.
            float size = 1 * range + 0.5f;

            // The filter already keeps only living players, so the type check in the loop always
            // passes for these results.
            Entity[] entities = Api.World.GetEntitiesAround(base.Pos.XYZ, size, size, (e) => e is EntityPlayer && e.Alive == true);

            if (entities != null)
            {
                for (int i = 0; i < entities.Count(); i++)
                {
                    Entity entity = (Entity)entities.GetValue(i);
                    if (entity is EntityPlayer)
                    {
                        EntityPlayer player = (EntityPlayer)entity;
                        float damage = 10f;
                        // The damage is an injury from this creature as both source and cause,
                        // tagged with the rust element, and each player receives a flat 10.
                        var rdam = new ElementalDamageSource()
                        {
                            Source = EnumDamageSource.Entity,
                            SourceEntity = this,
                            CauseEntity = this,
                            Type = EnumDamageType.Injury,
                            ElementalType = EnumMagicElement.rust
                        };
                        player.ReceiveDamage(rdam, damage);

                        // The added motion points from the creature towards the player, reduced
                        // by the player's knockback resistance and scaled by knockbackForce.
                        float knockbackForce = 1.0f;
                        float resistance = player.Properties.KnockbackResistance;
                        Vec3d pushDir = player.Pos.XYZ.Sub(base.Pos.XYZ).Normalize();
                        player.Pos.Motion.Add(
                            x: (1 - resistance) * pushDir.X * knockbackForce,
                            y: (1 - resistance) * pushDir.Y * knockbackForce,
                            z: (1 - resistance) * pushDir.Z * knockbackForce
                        );
                    }
                }
            }
        }
    }
}
