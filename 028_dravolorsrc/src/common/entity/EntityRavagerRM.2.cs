/*
 * Implements a creature that counts down and then blows itself up once its synced trigger
 * attribute reads FIRE and a player it can see is within four blocks. While counting down it holds
 * still and plays a fuse sound once. After two seconds the server spawns fire particles, creates
 * an explosion, damages and knocks back nearby living players, then kills the entity. OnGameTick
 * drives everything: each tick without FIRE re-arms the sound and restarts the delay, and losing
 * the target sets the attribute back to NONE, which cancels the countdown. Drops may add a
 * seasonal head item before the base drops.
 */
using dravolor.src.common.particle;
using dravolor.src.system.blockentities;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.announcements;
using dravolor.src.system.enums.colors;
using dravolor.src.system.enums.spells;
using dravolor.src.system.events.types.tick;
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity
{
    public class EntityRavagerRM : EntityAgent
    {
        public static string NAME { get; } = "EntityRavagerRM";

        /// <summary>
        /// Built fresh in Initialize for each entity instance.
        /// </summary>
        public ParticleSystemRM ParticlesRM;

        /// <summary>
        /// Half-size of the cube nearToClaimedLand checks: ceil(5) gives a block cube 10 wide
        /// around the entity.
        /// </summary>
        public double BlastRadiusDamageBlock { get; set; } = 5;
        public double BlastRadiusDamageEntity { get; set; } = 8;

        /// <summary>
        /// Countdown length in milliseconds, set to 2000 in Initialize and read by
        /// TimeLapseAbilityTimer.
        /// </summary>
        private long AbilityTimer { get; set; }
        /// <summary>
        /// Latch so the fuse sound plays once per arming: set on every tick without FIRE, cleared
        /// after the sound plays.
        /// </summary>
        private bool canPlayTriggerSound { get; set; }

        double mul1_nh = default(double);
        double mul2_nh = default(double);


        /// <summary>
        /// Created in the constructor for this entity; the server pushes its watched attributes in
        /// both Initialize and OnEntitySpawn.
        /// </summary>
        public TriggerEventsRM TriggerEvents;
        /// <summary>
        /// Looked up in Initialize; AbilityIsTargetWithinRange needs it, so it must not run before
        /// initialization.
        /// </summary>
        protected EntityPartitioning partitionUtil;

        public EntityRavagerRM()
        {
            TriggerEvents = new(this);

        }

        /// <summary>
        /// Scratch vectors and selections that hasDirectContact overwrites on every call; they hold
        /// no meaning between calls.
        /// </summary>
        protected readonly Vec3d rayTraceFrom = new Vec3d();
        protected readonly Vec3d rayTraceTo = new Vec3d();
        protected readonly Vec3d tmpPos = new Vec3d();
        protected BlockSelection blockSel = new BlockSelection();
        protected EntitySelection entitySel = new EntitySelection();

        /// <summary>
        /// Caching accessor created in Initialize and disposed in OnEntityDespawn.
        /// </summary>
        private ICachingBlockAccessor BlockAccess;

        public override float MaterialDensity => 100;
        public override bool ApplyGravity { get => true; }

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            AbilityTimer = 2000;
            canPlayTriggerSound = false;

            partitionUtil = Api.ModLoader.GetModSystem<EntityPartitioning>(true);

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
            if (World.Api.Side == EnumAppSide.Server)
            {
                TriggerEvents.SetWatchedAttributes();
            }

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
            {
                TriggerEvents.SetWatchedAttributes();
            }
        }

        /// <summary>
        /// World time in ms of the last tick whose trigger was not FIRE, so the countdown starts on
        /// the first FIRE tick.
        /// </summary>
        long lastAbilityStartTimerMs = -1;
        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);
            // Reads the synced attribute, so client and server both run this branch; server-only
            // work is gated further down.
            if (WatchedAttributes.GetInt("event-watchedattribute-trigger_rm", 0) == (int)EnumEntityTriggerEventsRM.FIRE)
            {
                AbilityInitiate(dt);
            }
            else
            {
                if (canPlayTriggerSound == false)
                {
                    canPlayTriggerSound = true;
                }
                
                // Restarting the start time here means the two-second delay counts only FIRE ticks
                // in a row.
                lastAbilityStartTimerMs = World.ElapsedMilliseconds;
            }
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
        {
            base.OnInteract(byEntity, itemslot, hitPosition, mode);
        }

        public void TriggerAbilitySequence(float dt)
        {

            // Proceeds only once the delay has passed, e.g. start 10000 ms: at 11500 still
            // waiting, at 12000 it fires.
            if (!TimeLapseAbilityTimer())
            {

                if (World.Api.Side == EnumAppSide.Server)
                {


                    // Size works out to 15 / 3 = 5, which scales every particle setting below.
                    int blastRadius = 15;
                    float size = blastRadius / 3f;

                    SimpleParticleProperties ExplosionFireParticles = ExplosionParticles.ExplosionFireParticles;
                    ExplosionFireParticles.MinPos.Set(Pos.X, Pos.Y, Pos.Z);
                    ExplosionFireParticles.MinQuantity = 100 * size;
                    // With radius 15: 15^0.75 ≈ 7.62, so 20 × 7.62 truncates to 152 extra
                    // particles on top of MinQuantity 500.
                    ExplosionFireParticles.AddQuantity = (int)(20 * Math.Pow((double)blastRadius, 0.75));
                    World.SpawnParticles(ExplosionFireParticles);

                    AdvancedParticleProperties ExplosionFireTrailCubicles = ExplosionParticles.ExplosionFireTrailCubicles;
                    ExplosionFireTrailCubicles.Velocity = new NatFloat[]
                    {
                NatFloat.createUniform(0f, 8 + size),
                NatFloat.createUniform(3 + size, 3 + size),
                NatFloat.createUniform(0f, 8 + size)
                    };
                    ExplosionFireTrailCubicles.basePos.Set(
                        Pos.X + 1 * .5f,
                        Pos.Y + 1 * .5f,
                        Pos.Z + 1 * .5f
                    );

                    ExplosionFireTrailCubicles.GravityEffect = NatFloat.createUniform(0.5f, 0f);
                    ExplosionFireTrailCubicles.LifeLength = NatFloat.createUniform(1.5f * size, 0.5f);
                    ExplosionFireTrailCubicles.Quantity = NatFloat.createUniform(30 * size, 10);
                    // 5^0.75 ≈ 3.34, so the trail particle size is set from 1.67 and 0.67.
                    float sizeSqrt = (float)Math.Pow(size, 0.75f);
                    ExplosionFireTrailCubicles.Size = NatFloat.createUniform(0.5f * sizeSqrt, 0.2f * sizeSqrt);
                    ExplosionFireTrailCubicles.SecondaryParticles[0].Size = NatFloat.createUniform(0.25f * (float)Math.Pow(size, 0.5f), 0.05f * sizeSqrt);

                    World.SpawnParticles(ExplosionFireTrailCubicles);
                    ((IServerWorldAccessor)Api.World).CreateExplosion(new BlockPos((int)Pos.X, (int)Pos.Y, (int)Pos.Z, 0), EnumBlastType.EntityBlast, 0, 0, 1, null);

                    // The explosion call passes zero for both of its radius arguments, so this
                    // call deals the player damage, using range 5.
                    RunApplyDamageToPlayers(5, Api.World, Pos.AsBlockPos);

                    // Removes the creature after the blast so the sequence cannot repeat.
                    Die(EnumDespawnReason.Combusted);
                    
                }

                // Runs on both sides, so a client's copy also stops the sequence after the delay.
                WatchedAttributes.SetInt("event-watchedattribute-trigger_rm", (int)EnumEntityTriggerEventsRM.NONE);
            }
        }

        public bool nearToClaimedLand()
        {
            // Cube from entity position minus 5 to plus 5 on each axis; any intersecting claim
            // returns true at once.
            int searchRadius = (int)Math.Ceiling(BlastRadiusDamageBlock);
            Cuboidi searchCuboid = new Cuboidi(Pos.XYZ.AddCopy(-searchRadius, -searchRadius, -searchRadius).AsBlockPos, Pos.XYZ.AddCopy(searchRadius, searchRadius, searchRadius).AsBlockPos);
            // The cast yields null on a client, so this method needs the server side.
            var landClaims = (Api as ICoreServerAPI).WorldManager.LandClaims;
            for (int i = 0; i < landClaims.Count; i++)
            {
                if (landClaims[i].Intersects(searchCuboid))
                {
                    return true;
                }
            }
            return false;
        }

        public void AbilityInitiate(float dt) {
            // Losing the target on any tick drops to the else branch and resets the trigger, which
            // cancels the countdown.
            if (AbilityIsTargetWithinRange())
            {
                if (Api.Side == EnumAppSide.Server)
                {
                    // Sound plays on the server only, once per arming because of the latch.
                    if (canPlayTriggerSound)
                    {
                        World.PlaySoundAt(new AssetLocation("game:sounds/effect/fuse"), this, null, true, 16, 0.25f);
                        canPlayTriggerSound = false;
                    }
                }
                Pos.SetPos(Pos);
                // Clearing motion each tick holds the creature in place while the fuse burns.
                Pos.Motion.Set(0, 0, 0);

                TriggerAbilitySequence(dt);
            }
            else
            {
                WatchedAttributes.SetInt("event-watchedattribute-trigger_rm", (int)EnumEntityTriggerEventsRM.NONE);
            }
        }

        private bool AbilityIsTargetWithinRange()
        {
            // Nearest interactable entity within 4 blocks that passes IsTargetableEntity; any
            // match counts as in range.
            return partitionUtil.GetNearestInteractableEntity(Pos.XYZ, 4d, (e => IsTargetableEntity(e, 4)))!=null;

        }

        public virtual bool IsTargetableEntity(Entity e, float range, bool ignoreEntityCode = false)
        {
            // Excludes dead, non-interactable entities and the creature itself.
            if (!e.Alive || !e.IsInteractable || e.EntityId == EntityId)
            {
                return false;
            }
            // Only players qualify, and only with a clear line found by hasDirectContact within 30
            // blocks.
            if (e is EntityPlayer && hasDirectContact(e, 30f, 30f))
            {
                return true;
            }
            return false;
        }

        public bool TimeLapseAbilityTimer()
        {
            // True while fewer than AbilityTimer ms have passed since lastAbilityStartTimerMs;
            // equality already counts as elapsed.
            if (lastAbilityStartTimerMs + AbilityTimer > World.ElapsedMilliseconds)
            {
                return true;
            }
            return false;
        }

        protected virtual bool hasDirectContact(Entity targetEntity, float minDist, float minVerDist)
        {
            // Target box in world space; distance is measured from a point at half this entity's
            // height, half its box width ahead along its yaw.
            Cuboidd cuboidd = targetEntity.SelectionBox.ToDouble().Translate(targetEntity.Pos.X, targetEntity.Pos.Y, targetEntity.Pos.Z);
            tmpPos.Set(Pos).Add(0, base.SelectionBox.Y2 / 2f, 0).Ahead(base.SelectionBox.XSize / 2f, 0f, Pos.Yaw);
            double num = cuboidd.ShortestDistanceFrom(tmpPos);
            double num2 = Math.Abs(cuboidd.ShortestVerticalDistanceFrom(tmpPos.Y));
            // Either distance at or past its limit rejects the target before any ray trace.
            if (num >= (double)minDist || num2 >= (double)minVerDist)
            {
                return false;
            }
            rayTraceFrom.Set(Pos);
            // First ray runs just above both entities' feet, offset by 1/32.
            rayTraceFrom.Y += 1.0 / 32.0;
            rayTraceTo.Set(targetEntity.Pos);
            rayTraceTo.Y += 1.0 / 32.0;
            bool flag = false;
            World.RayTraceForSelection(rayTraceFrom, rayTraceTo, ref blockSel, ref entitySel);
            // Contact means the ray hit no block; entity hits do not block it.
            flag = blockSel == null;

            if (!flag)
            {
                // Each retry raises both ends by 7/16 of each box height, e.g. a 2-high box moves
                // up 0.875 per step, so three rays sample feet, middle and upper body.
                rayTraceFrom.Y += base.SelectionBox.Y2 * 7f / 16f;
                rayTraceTo.Y += targetEntity.SelectionBox.Y2 * 7f / 16f;
                World.RayTraceForSelection(rayTraceFrom, rayTraceTo, ref blockSel, ref entitySel);
                flag = blockSel == null;
            }
            if (!flag)
            {
                rayTraceFrom.Y += base.SelectionBox.Y2 * 7f / 16f;
                rayTraceTo.Y += targetEntity.SelectionBox.Y2 * 7f / 16f;
                World.RayTraceForSelection(rayTraceFrom, rayTraceTo, ref blockSel, ref entitySel);
                flag = blockSel == null;
            }

            if (flag)
            {
                return true;
            }

            return false;
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
        {
            // Seasonal drop window checked against the local calendar date.
            if ((DateTime.Today.Month == 10 && DateTime.Today.Day >= 15) || (DateTime.Today.Month == 11 && DateTime.Today.Day <= 5))
            {
                int randomValue = Api.World.Rand.Next(1, 101);
                // Rand.Next(1, 101) yields 1 to 100, so values 96 to 100 give a 5 in 100 chance.
                if (randomValue >= 96)
                {
                    // Values 1 to 115 split into bands: 100 and up gets 16 values, 85, 45, 30 and
                    // 15 each get 15, 60 gets 25, and the last head gets 14.
                    int randomPumpkin = Api.World.Rand.Next(1, 116);
                    if (randomPumpkin >= 100)
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween1"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    else if (randomPumpkin >= 85)
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween2"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    else if (randomPumpkin >= 60)
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween3"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    else if (randomPumpkin >= 45)
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween4"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    else if (randomPumpkin >= 30)
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween5"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    else if (randomPumpkin >= 15)
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween6"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    else
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween7"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    
                }
            }

            // Second seasonal window; the same 5 in 100 roll applies.
            if (DateTime.Today.Month == 12 && (DateTime.Today.Day >= 15 && DateTime.Today.Day <= 31))
            {
                int randomValue = Api.World.Rand.Next(1, 101);
                if (randomValue >= 96)
                {
                    // 50 and up covers 51 of 100 values, so the first head is slightly likelier.
                    int randomChristmas = Api.World.Rand.Next(1, 101);
                    if (randomChristmas >= 50)
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-christmas1"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    else
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-christmas2"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                }
            }
            // Seasonal items are spawned directly in the world, so the base drop list is returned
            // unchanged.
            return base.GetDrops(world, pos, byPlayer);
        }

        public void RunApplyDamageToPlayers(int range, IWorldAccessor world, BlockPos pos)
        {
            // A range of zero skips the whole search.
            if (range == 0)
            {
                return;
            }

            // Range 5 gives a search of 5.5 blocks horizontally and vertically.
            float r = (float)(range * 1 + 0.5f);
            // The filter already limits results to living players, so the type check inside the
            // loop always passes.
            Entity[] entitiesAround = Api.World.GetEntitiesAround(Pos.XYZ, r, r, (Entity e) => (e is EntityPlayer) && e.Alive);
            if (entitiesAround != null)
            {
                for (int i = 0; i < entitiesAround.Count(); i++)
                {
                    Entity e = (Entity)entitiesAround.GetValue(i);
                    if (e is EntityPlayer)
                    {
                        EntityPlayer playerTemp = (EntityPlayer)e;

                        // Each player in range takes a flat 10 injury damage tagged with the rust
                        // element, whatever their distance.
                        float damage = 10F;

                        playerTemp.ReceiveDamage(
                            new ElementalDamageSource()
                            {
                                Source = EnumDamageSource.Entity,
                                SourceEntity = this,
                                CauseEntity = this,
                                Type = EnumDamageType.Injury,
                                ElementalType = EnumMagicElement.rust
                            },
                            damage
                        );

                        float knockbackForce = 1 * 1;
                        float knockbackResistance = playerTemp.Properties.KnockbackResistance;
                        Vec3d knockbackDir = playerTemp.Pos.XYZ.SubCopy(Pos.X, Pos.Y, Pos.Z).Normalize();
                        // Push is 1 scaled by the player's resistance, e.g. resistance 0.25 adds
                        // 0.75 along the unit vector from creature to player.
                        float knockbackScale = knockbackForce * (1 - knockbackResistance);
                        playerTemp.Pos.Motion.Add(knockbackDir.X * knockbackScale, knockbackDir.Y * knockbackScale, knockbackDir.Z * knockbackScale);
                    }
                    continue;
                }
            }
        }
    }
}
