/*
 * A homing magic missile that steers toward targetEntity on the server, leaving a trail of
 * particles each tick, and expires when it has no target. Two paths lead to a hit. The
 * passive-physics callback sweeps the projectile's box along its motion and strikes the first
 * entity it touches. A block collision runs OnCollided, then IsColliding, then TryAttackEntity,
 * which looks for an entity near the stopping point. Both paths end in impactOnEntity, which
 * checks PvP and privilege rules and then applies elemental damage and knockback. msCollide and
 * beforeCollided are shared between these paths and block repeat hits.
 */
using System;
using System.IO;
using System.Xml.Linq;
using dravolor.src.common.item;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.projectile
{
    public class EntityProjectileSpellMagicMissilesRM : Entity
    {
        /// <summary>
        /// Set after the first block collision is handled, so IsColliding acts only once; it is
        /// written to and read from the byte stream so both sides agree.
        /// </summary>
        bool beforeCollided;
        bool stuck;
        long msLaunch;
        /// <summary>
        /// World time of the last impact; the physics sweep and IsColliding ignore contacts within
        /// 500 ms of it, and TryAttackEntity within 250 ms.
        /// </summary>
        long msCollide;
        public Entity FiredBy;
        public float Damage;
        public ItemStack ProjectileStack;
        public float DropOnImpactChance;
        public bool DamageStackOnImpact;
        /// <summary>
        /// Scales the motion at impact into knockback on the entity that is hit.
        /// </summary>
        public float Weight = 0.1f;
        CollisionTester collTester = new CollisionTester();
        Vec3d motionBeforeCollide = new Vec3d();
        Cuboidf collisionTestBox;
        EntityPartitioning ep;
        /// <summary>
        /// Taken from the last part of the entity code; impactOnEntity maps "none" to rust and
        /// parses any other value as an EnumMagicElement name.
        /// </summary>
        public string Element;

        /// <summary>
        /// Start time for the 6000 ms lifetime checked by TimeLapseLived.
        /// </summary>
        long lastLivedTotalMs;
        /// <summary>
        /// Start time for the 500 ms window checked by TimeLapseCollided.
        /// </summary>
        long lastCollidedTotalMs;
        public long TimeToLive;
        public Entity targetEntity;

        public static string NAME { get; } = "EntityProjectileSpellMagicMissilesRM";
        public override bool IsInteractable { get { return false; } }
        public override bool ApplyGravity
        {
            get { return false; }
        }

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            // Launch time; for the first 500 ms after it the shooter is skipped as a target, so
            // the missile cannot hit whoever cast it.
            msLaunch = World.ElapsedMilliseconds;

            // The selection box grown by 0.05 on every side is what the block collision test in
            // OnGameTick uses.
            collisionTestBox = SelectionBox.Clone().OmniGrowBy(0.05f);

            // Sends the physics tick to the entity sweep below, so hits are found between
            // positions as well as at them.
            GetBehavior<EntityBehaviorPassivePhysics>().OnPhysicsTickCallback = onPhysicsTickCallback;
            ep = api.ModLoader.GetModSystem<EntityPartitioning>();
            GetBehavior<EntityBehaviorPassivePhysics>().CollisionYExtra = 0;
            string ElementIn = this.LastCodePart();
            Element = ElementIn;
            lastLivedTotalMs = World.ElapsedMilliseconds;
            lastCollidedTotalMs = World.ElapsedMilliseconds;
        }

        private void onPhysicsTickCallback(float dtFac)
        {
            if (ShouldDespawn || !Alive)
            {
                return;
            }

            // Stops a second hit within 500 ms of the last impact.
            if (World.ElapsedMilliseconds <= msCollide + 500)
            {
                return;
            }

            EntityPos pos = Pos;

            if (pos.Motion.X == 0 && pos.Motion.Y == 0 && pos.Motion.Z == 0)
            {
                return;
            }

            // The box is stretched only on the side it is moving toward. For example, Motion.X =
            // -0.2 and dtFac = 1 moves X1 back by 0.2 and leaves X2 alone.
            Cuboidd projectileBox = SelectionBox.ToDouble().Translate(pos.X, pos.Y, pos.Z);
            if (pos.Motion.X < 0) projectileBox.X1 += pos.Motion.X * dtFac; else projectileBox.X2 += pos.Motion.X * dtFac;
            if (pos.Motion.Y < 0) projectileBox.Y1 += pos.Motion.Y * dtFac; else projectileBox.Y2 += pos.Motion.Y * dtFac;
            if (pos.Motion.Z < 0) projectileBox.Z1 += pos.Motion.Z * dtFac; else projectileBox.Z2 += pos.Motion.Z * dtFac;

            // Returning false from the walker ends the walk, so at most one entity within 5 blocks
            // is hit per tick.
            ep.WalkEntities(pos.XYZ, 5, delegate (Entity e)
            {
                if (e.EntityId == this.EntityId) return true;
                if (FiredBy != null && e.EntityId == FiredBy.EntityId && World.ElapsedMilliseconds - msLaunch < 500) return true;
                if (e.SelectionBox.ToDouble().Translate(e.Pos.X, e.Pos.Y, e.Pos.Z).IntersectsOrTouches(projectileBox))
                {
                    impactOnEntity(e);
                    return false;
                }
                return true;
            });
        }
        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);

            if (ShouldDespawn) { return; }

            // Steering and the particle trail run only on the server; the motion reaches clients
            // through normal entity sync.
            if (World.Side.IsServer())
            {
                // Without a target the missile cannot home, so it expires at once.
                if (targetEntity == null)
                {
                    Die(EnumDespawnReason.Expire);
                    return;
                }
                Vintagestory.API.MathTools.Vec3d pos = Pos.XYZ;
                Vintagestory.API.MathTools.Vec3d dir = (targetEntity.Pos.XYZ - pos).Normalize();
                double speed = 0.1;
                // New motion is mostly the fixed 0.1 step toward the target plus 10% of the old
                // motion. For example, old motion (0.1, 0, 0) with the target straight along +Z
                // gives (0.01, 0, 0.1).
                Vintagestory.API.MathTools.Vec3d newMotion = dir * speed + Pos.Motion * 0.1;
                Pos.Motion.Set(newMotion.X, newMotion.Y, newMotion.Z);
                motionBeforeCollide.Set(newMotion.X, newMotion.Y, newMotion.Z);
                // A copy of the shared particle template is taken and adjusted here every tick, so
                // other users of the template keep its original settings.
                var particles = ExplosionParticles.ExplosionFireTrailCubicles.Clone();
                particles.Velocity = new NatFloat[] { NatFloat.createUniform(0,0), NatFloat.createUniform(0, 0), NatFloat.createUniform(0, 0) };
                particles.basePos.Set(Pos.X, Pos.Y, Pos.Z);
                particles.GravityEffect = NatFloat.createUniform(0f, 0f);
                particles.LifeLength = NatFloat.createUniform(1.5f, 0.5f);
                particles.Quantity = NatFloat.createUniform(5, 10);
                particles.VertexFlags = 100;
                // k = 0.3^0.75 ≈ 0.405, which scales the particle size arguments 0.5 and 0.72 down
                // to about 0.20 and 0.29.
                float k = (float)Math.Pow(0.3, 0.75);
                particles.Size = NatFloat.createUniform(0.5f * k, 0.72f * k);
                particles.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(0.3, 0.15), 0.015f * k);
                World.SpawnParticles(particles);
            }

            EntityPos entityPos = Pos;

            // A missile counts as stuck once physics reports a collision, once its grown box
            // overlaps blocks, or once the synced flag is already set; because the flag is read
            // back, a stuck missile stays stuck.
            stuck = Collided || collTester.IsColliding(World.BlockAccessor, collisionTestBox, entityPos.XYZ) || WatchedAttributes.GetBool("stuck", false);
            if (Api.Side == EnumAppSide.Server)
            {
                WatchedAttributes.SetBool("stuck", stuck);

                WatchedAttributes.MarkPathDirty("stuck");
            }

            if (this.stuck)
            {
                if (Api.Side == EnumAppSide.Client)
                {
                    Pos.SetFrom(Pos);
                }

                // Once stuck, the missile lives only while fewer than 500 ms have passed since
                // lastCollidedTotalMs. That time is set only in Initialize, so a missile that gets
                // stuck after its first half second dies on that tick.
                if (!TimeLapseCollided())
                {
                    Die(EnumDespawnReason.Expire);
                }
            }
            else
            {
                // A missile that is not stuck keeps flying until 6000 ms have passed since
                // lastLivedTotalMs, then expires.
                if (TimeLapseLived())
                {
                    return;
                }

                if (!stuck)
                {
                    Die(EnumDespawnReason.Expire);
                }

                lastLivedTotalMs = World.ElapsedMilliseconds;
                lastCollidedTotalMs = World.ElapsedMilliseconds;

            }
        }

        public override void OnCollided()
        {
            EntityPos pos = Pos;

            // The larger of the stored motion and the current motion is used as the impact speed.
            IsColliding(pos, Math.Max(this.motionBeforeCollide.Length(), pos.Motion.Length()));

            this.motionBeforeCollide.Set(pos.Motion.X, pos.Motion.Y, pos.Motion.Z);
        }

        private void IsColliding(EntityPos pos, double impactSpeed)
        {
            // Motion is zeroed on every block collision, on client and server alike, before the
            // checks that decide whether to attack.
            pos.Motion.Set(0, 0, 0);

            // Only the first block collision, on the server, goes on to look for an entity to hit.
            if (beforeCollided || World is IServerWorldAccessor == false)
            {
                return;
            }

            if (this.World.ElapsedMilliseconds <= msCollide + 500)
            {
                return;
            }

            TryAttackEntity(impactSpeed);

            msCollide = this.World.ElapsedMilliseconds;
            beforeCollided = true;
        }

        /// <summary>
        /// Looks for an entity near the stopping point after a block collision, and hits the
        /// nearest one that qualifies. It returns true only if impactOnEntity was called.
        /// </summary>
        bool TryAttackEntity(double impactSpeed)
        {
            if (World is IClientWorldAccessor || World.ElapsedMilliseconds <= msCollide + 250)
            {
                return false;
            }

            // At or below 0.01 the missile is treated as already at rest, so nothing is hit.
            if (impactSpeed <= 0.01)
            {
                return false;
            }

            EntityPos pos = Pos;
            Cuboidd projectileBox = SelectionBox.ToDouble().Translate(Pos.X, Pos.Y, Pos.Z);
            // The box is stretched by 1.5 times the motion toward the direction of travel. Because
            // IsColliding zeroes the motion before it calls this method, the box is usually just
            // the missile's own box.
            if (Pos.Motion.X < 0) projectileBox.X1 += 1.5 * Pos.Motion.X; else projectileBox.X2 += 1.5 * Pos.Motion.X;
            if (Pos.Motion.Y < 0) projectileBox.Y1 += 1.5 * Pos.Motion.Y; else projectileBox.Y2 += 1.5 * Pos.Motion.Y;
            if (Pos.Motion.Z < 0) projectileBox.Z1 += 1.5 * Pos.Motion.Z; else projectileBox.Z2 += 1.5 * Pos.Motion.Z;

            // The nearest entity within 5 blocks horizontally and 5 vertically is chosen among
            // those that are interactable, are not this missile, are not the shooter within 500 ms
            // of launch, and touch the box.
            Entity entity = World.GetNearestEntity(Pos.XYZ, 5, 5, delegate (Entity e)
            {
                if (e.EntityId == this.EntityId || !e.IsInteractable)
                {
                    return false;
                }

                if (FiredBy != null && e.EntityId == FiredBy.EntityId && World.ElapsedMilliseconds - msLaunch < 500)
                {
                    return false;
                }

                return e.SelectionBox.ToDouble().Translate(e.Pos.X, e.Pos.Y, e.Pos.Z).IntersectsOrTouches(projectileBox);
            });

            if (entity != null)
            {
                impactOnEntity(entity);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stops the missile at the entity and, on the server, deals damage and knockback and then
        /// removes the missile. When the permission checks forbid damage, the missile is stopped
        /// but not removed here.
        /// </summary>
        private void impactOnEntity(Entity entity)
        {
            if (!Alive)
            {
                return;
            }

            EntityPos pos = Pos;

            IServerPlayer fromPlayer = null;
            if (FiredBy is EntityPlayer)
            {
                fromPlayer = (FiredBy as EntityPlayer).Player as IServerPlayer;
            }
            bool targetIsPlayer = entity is EntityPlayer;
            bool targetIsAgent = entity is EntityAgent;

            bool canDamage = true;

            ICoreServerAPI sapi = World.Api as ICoreServerAPI;
            // The permission checks apply only when a player fired the missile; missiles from
            // other entities, or with no shooter, can always damage.
            if (fromPlayer != null)
            {
                if (entity is EntityPlayer && fromPlayer.PlayerUID.Equals((entity as EntityPlayer).PlayerUID))
                {
                    canDamage = false;
                }
                if (targetIsPlayer && (!sapi.Server.Config.AllowPvP || !fromPlayer.HasPrivilege(Privilege.attackplayers)))
                {
                    canDamage = false;
                }
                // EntityPlayer derives from EntityAgent, so a player target also needs the shooter
                // to have the attackcreatures privilege.
                if (targetIsAgent && !fromPlayer.HasPrivilege(Privilege.attackcreatures))
                {
                    canDamage = false;
                }
            }
            // The impact time is recorded even when no damage is dealt, which pauses the physics
            // sweep for 500 ms.
            msCollide = World.ElapsedMilliseconds;

            Vec3d motionAtImpact = pos.Motion.Clone();
            pos.Motion.Set(0, 0, 0);

            if (canDamage && World.Side == EnumAppSide.Server)
            {

                float damage = Damage;
                bool didDamage = false;
                // Element "none" still deals rust-typed elemental damage; any other value must
                // exactly match an EnumMagicElement name, or Enum.Parse throws.
                if (Element.Equals(EnumMagicElement.none.ToString()))
                {
                    didDamage = entity.ReceiveDamage(new ElementalDamageSource()
                    {
                        Source = fromPlayer != null ? EnumDamageSource.Player : EnumDamageSource.Entity,
                        SourceEntity = this,
                        CauseEntity = FiredBy,
                        Type = EnumDamageType.Injury,
                        ElementalType = EnumMagicElement.rust
                    }, damage);
                }
                else
                {
                    didDamage = entity.ReceiveDamage(new ElementalDamageSource()
                    {
                        Source = fromPlayer != null ? EnumDamageSource.Player : EnumDamageSource.Entity,
                        SourceEntity = this,
                        CauseEntity = FiredBy,
                        Type = EnumDamageType.Injury,
                        ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), Element)
                    }, damage);
                }



                // With KnockbackResistance 0.5, impact motion (0.1, 0, 0) and Weight 0.1, the
                // target gains 0.005 on X.
                float kbresist = 1 - entity.Properties.KnockbackResistance;
                // The push uses the motion from just before it was zeroed above, and is reduced by
                // KnockbackResistance.
                entity.Pos.Motion.Add(kbresist * motionAtImpact.X * Weight, kbresist * motionAtImpact.Y * Weight, kbresist * motionAtImpact.Z * Weight);


                if (FiredBy is EntityPlayer && didDamage)
                {
                    // The impact sound is played only for the shooting player, and only when the
                    // target actually took damage.
                    World.PlaySoundFor(new AssetLocation("dravolor:sounds/energyball-impact"), (FiredBy as EntityPlayer).Player, true, 24, 0.8f);
                }

                Die();
            }
        }

        /// <summary>
        /// Points the model along its motion; the cosine and sine of (time since launch / 200) add
        /// a ±0.03 radian wobble to yaw and roll. Below a speed of 0.01 the angles are left as they
        /// are.
        /// </summary>
        public virtual void SetRotation()
        {
            EntityPos pos = World is IServerWorldAccessor ? Pos : Pos;
            double speed = pos.Motion.Length();

            if (speed > 0.01)
            {
                pos.Pitch = 0;
                pos.Yaw = GameMath.Pi + (float)Math.Atan2(pos.Motion.X / speed, pos.Motion.Z / speed) + GameMath.Cos(((World.ElapsedMilliseconds - msLaunch) / 200f)) * 0.03f;
                pos.Roll = 0 - (float)Math.Asin(GameMath.Clamp(-pos.Motion.Y / speed, -1, 1)) + GameMath.Sin(((World.ElapsedMilliseconds - msLaunch) / 200f)) * 0.03f;
            }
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
            // FromBytes must read the same fields in the same order as they are written here.
            writer.Write(beforeCollided);
        }

        public override void FromBytes(BinaryReader reader, bool fromServer)
        {
            base.FromBytes(reader, fromServer);
            beforeCollided = reader.ReadBoolean();
        }

        /// <summary>
        /// True while fewer than 6000 ms have passed since lastLivedTotalMs.
        /// </summary>
        public bool TimeLapseLived()
        {
            if ((this.lastLivedTotalMs + 6000) > World.ElapsedMilliseconds)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True while fewer than 500 ms have passed since lastCollidedTotalMs.
        /// </summary>
        public bool TimeLapseCollided()
        {
            if ((this.lastCollidedTotalMs + 500) > World.ElapsedMilliseconds)
            {
                return true;
            }
            return false;
        }
    }

}
