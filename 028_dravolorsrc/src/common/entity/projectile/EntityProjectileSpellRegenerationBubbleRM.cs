/*
 * A regeneration bubble that gives off light and heals every EntityAgent near it. It heals once on
 * its first server tick and again after each second that follows, and it despawns when its
 * lifetime runs out. Its tier is read from the entity code in Initialize and sets its brightness,
 * base lifetime and radius. When a player cast the bubble, that lifetime is replaced each server
 * tick with the spell duration from SpellcastingModifierSystemRM. A block collision stops the
 * bubble and plays an impact sound once.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using dravolor.src.common.item;
using dravolor.src.system.interfaces;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.projectile
{

    public class EntityProjectileSpellRegenerationBubbleRM : Entity
    {
        bool beforeCollided;
        bool stuck;
        long msLaunch;
        long msCollide;
        public Entity FiredBy;
        public float Damage;
        public ItemStack ProjectileStack;
        public float DropOnImpactChance;
        public bool DamageStackOnImpact;
        Vec3d motionBeforeCollide = new Vec3d();
        CollisionTester collTester = new CollisionTester();
        Cuboidf collisionTestBox;
        EntityPartitioning ep;
        public string Element;
        public static string NAME { get; } = "EntityProjectileSpellRegenerationBubbleRM";
        long lastLivedTotalMs;
        long lastCollidedTotalMs;
        /// <summary>
        /// Brightness used in the default light value; at 0, OnGameTick returns before doing
        /// anything else.
        /// </summary>
        int tierBrightness { get; set; }
        /// <summary>
        /// Lifetime in milliseconds, measured from lastLivedTotalMs by TimeLapseLivedNotCollided.
        /// </summary>
        long tierTimeToLiveBubble { get; set; }
        /// <summary>
        /// Horizontal and vertical reach of the area heal.
        /// </summary>
        float tierRadius { get; set; }
        public float ModifiedDuration { get; set; }
        public string SpellName { get; set; }
        bool ShouldRunOnce { get; set; }
        bool ShouldRunOnceHeal { get; set; }
        public override bool IsInteractable { get { return false; } }
        byte[] lightHsv;
        public float Weight = 0.1f;
        /// <summary>
        /// Seconds gathered since the last periodic heal.
        /// </summary>
        float oneSecAccum = 0f;
        public SpellcastingModifierSystemRM SpellcastingModifiersRM;
        public override bool ApplyGravity
        {
            get { return false; }
        }
        public override byte[] LightHsv
        {
            get
            {
                return lightHsv;
            }
        }
        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            ShouldRunOnce = true;
            ShouldRunOnceHeal = true;
            SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
            // Codes containing "-tier1" use the tier-1 lifetime. Every other code uses the tier-2
            // lifetime but the tier-1 brightness, and both use a radius of 2.5.
            if (Code.Path.Contains("-tier1"))
            {
                tierBrightness = DravoLor.configSpell.REGENERATION1_BASE_BRIGHTNESS;
                tierTimeToLiveBubble = DravoLor.configSpell.REGENERATION1_BASE_TIMETOLIVEBUBBLE;
                tierRadius = 2.5f;
            }
            else
            {
                tierBrightness = DravoLor.configSpell.REGENERATION1_BASE_BRIGHTNESS;
                tierTimeToLiveBubble = DravoLor.configSpell.REGENERATION2_BASE_TIMETOLIVEBUBBLE;
                tierRadius = 2.5f;
            }
            // Falls back to hue 0, saturation 0 and the tier brightness as value when the
            // properties have no lightHsv attribute. This is set before base.Initialize, so
            // LightHsv is ready from the start.
            lightHsv = properties.Attributes["lightHsv"].AsObject<byte[]>(new byte[] { 0, 0, (byte)tierBrightness });
            base.Initialize(properties, api, InChunkIndex3d);

            msLaunch = World.ElapsedMilliseconds;

            collisionTestBox = SelectionBox.Clone().OmniGrowBy(0.05f);

            GetBehavior<EntityBehaviorPassivePhysics>().OnPhysicsTickCallback = onPhysicsTickCallback;
            ep = api.ModLoader.GetModSystem<EntityPartitioning>();
            GetBehavior<EntityBehaviorPassivePhysics>().CollisionYExtra = 0;
            string ElementIn = this.LastCodePart();
            // Capitalises the first letter of the last code part; an empty last part would throw
            // here.
            Element = char.ToUpper(ElementIn[0]) + ElementIn.Substring(1);
            collisionTestBox = SelectionBox.Clone().OmniGrowBy(0.05f);
            lastLivedTotalMs = World.ElapsedMilliseconds;
            lastCollidedTotalMs = World.ElapsedMilliseconds;
        }

        private void onPhysicsTickCallback(float dtFac)
        {
            if (ShouldDespawn || !Alive)
            {
                return;
            }

            if (World.ElapsedMilliseconds <= msCollide + 500)
            {
                return;
            }

            EntityPos pos = Pos;

            if (pos.Motion.X == 0 && pos.Motion.Y == 0 && pos.Motion.Z == 0)
            {
                return;
            }

            Cuboidd projectileBox = SelectionBox.ToDouble().Translate(pos.X, pos.Y, pos.Z);
            if (pos.Motion.X < 0) projectileBox.X1 += pos.Motion.X * dtFac; else projectileBox.X2 += pos.Motion.X * dtFac;
            if (pos.Motion.Y < 0) projectileBox.Y1 += pos.Motion.Y * dtFac; else projectileBox.Y2 += pos.Motion.Y * dtFac;
            if (pos.Motion.Z < 0) projectileBox.Z1 += pos.Motion.Z * dtFac; else projectileBox.Z2 += pos.Motion.Z * dtFac;

            // The walk stops at the first entity that meets the swept box, and no other action is
            // taken on it.
            ep.WalkEntities(pos.XYZ, 5, delegate (Entity e)
            {
                if (e.EntityId == this.EntityId) return true;
                if (FiredBy != null && e.EntityId == FiredBy.EntityId && World.ElapsedMilliseconds - msLaunch < 500) return true;
                if (e.SelectionBox.ToDouble().Translate(e.Pos.X, e.Pos.Y, e.Pos.Z).IntersectsOrTouches(projectileBox))
                {
                    return false;
                }
                return true;
            });

        }
        public override void OnGameTick(float dt)
        {
            // A bubble with zero brightness skips even the base tick.
            if (tierBrightness == 0) { return; }
            base.OnGameTick(dt);
            EntityPos entityPos = Pos;
            stuck = Collided || collTester.IsColliding(World.BlockAccessor, collisionTestBox, entityPos.XYZ) || WatchedAttributes.GetBool("stuck", false);
            if (Api.Side == Vintagestory.API.Common.EnumAppSide.Server) WatchedAttributes.SetBool("stuck", stuck);
            if (Api.Side == Vintagestory.API.Common.EnumAppSide.Server) WatchedAttributes.MarkPathDirty("stuck");
            // While the bubble is not stuck, the collided timestamp keeps moving forward.
            if (!stuck)
            {
                lastCollidedTotalMs = World.ElapsedMilliseconds;
            }
            if (Api.Side == Vintagestory.API.Common.EnumAppSide.Client) return;
            else
            {
                if (Api.Side == Vintagestory.API.Common.EnumAppSide.Server)
                {
                    if (ShouldRunOnceHeal)
                    {
                        // The first heal happens on the first server tick instead of waiting a
                        // full second.
                        foreach (EntityAgent entity in AOEGetEntityAgents())
                        {
                            if (entity != null)
                            {
                                entity.ReceiveDamage(new DamageSource() { Type = EnumDamageType.Heal }, Damage);
                            }
                        }
                        ShouldRunOnceHeal = false;
                    }
                    oneSecAccum += dt;
                    // The accumulator is reset to 0, not reduced by 1, so any time past one second
                    // is dropped; heals come a little over a second apart.
                    if (oneSecAccum > 1)
                    {
                        oneSecAccum = 0;
                        foreach (EntityAgent entity in AOEGetEntityAgents())
                        {
                            if (entity != null)
                            {
                                entity.ReceiveDamage(new DamageSource() { Type = EnumDamageType.Heal }, Damage);
                            }
                        }
                    }
                }
                // Runs once, on the first server tick.
                if (ShouldRunOnce)
                {
                    // The duration in seconds is stored as whole milliseconds for clients, so 12.5
                    // becomes 12500.
                    WatchedAttributes.SetLong("timetolive", (long)(ModifiedDuration * 1000f));
                    WatchedAttributes.MarkPathDirty("timetolive");
                    ShouldRunOnce = false;
                }
                if (FiredBy != null && FiredBy is EntityPlayer)
                {
                    // The lifetime is recomputed every tick from the caster's current modifiers,
                    // so a change in those modifiers changes how long this bubble lasts.
                    tierTimeToLiveBubble = (long)(GetRemainingTime((EntityPlayer)FiredBy, SpellName) * 1000f);
                }

                // While lastLivedTotalMs plus the lifetime is still ahead of the current time, the
                // bubble stays; after that it expires.
                if (TimeLapseLivedNotCollided())
                {
                    return;
                }
                Die(EnumDespawnReason.Expire);
                lastLivedTotalMs = World.ElapsedMilliseconds;
                lastCollidedTotalMs = World.ElapsedMilliseconds;
            }
        }

        public override void OnCollided()
        {
            EntityPos pos = Pos;

            IsColliding(pos, Math.Max(this.motionBeforeCollide.Length(), pos.Motion.Length()));

            this.motionBeforeCollide.Set(pos.Motion.X, pos.Motion.Y, pos.Motion.Z);
        }

        private void IsColliding(EntityPos pos, double impactSpeed)
        {
            // Motion is zeroed on every block collision, so the bubble stays where it first hits.
            pos.Motion.Set(0, 0, 0);

            // The sound plays only on the server, only for the first collision, and not within 500
            // ms of a previous one.
            if (beforeCollided || World is IServerWorldAccessor == false)
            {
                return;
            }

            if (this.World.ElapsedMilliseconds <= msCollide + 500)
            {
                return;
            }

            World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-impact"), this, null, false);
            msCollide = this.World.ElapsedMilliseconds;
            beforeCollided = true;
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

        public bool TimeLapseLivedNotCollided()
        {
            if ((this.lastLivedTotalMs + tierTimeToLiveBubble) > World.ElapsedMilliseconds)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the entities of type EntityAgent within tierRadius both horizontally and
        /// vertically, centred half a block up and over from the bubble's position.
        /// </summary>
        protected Entity[] AOEGetEntityAgents()
        {
            Entity[] entities = World.GetEntitiesAround(Pos.XYZ.AddCopy(0.5f, 0.5f, 0.5f), tierRadius, tierRadius, (e) =>
            {
                if (e is EntityAgent) return true;
                return false;
            });
            return entities;
        }
        /// <summary>
        /// Returns the result of CalculateModifiedSpellAttributeDuration for this player and spell,
        /// in seconds; OnGameTick multiplies it by 1000 to get milliseconds.
        /// </summary>
        public float GetRemainingTime(EntityPlayer playerIn, string spellnameIn)
        {
            float modifiedDuration = SpellcastingModifiersRM.CalculateModifiedSpellAttributeDuration(playerIn, spellnameIn);
            system.abstracts.SpellBase hupass = DravoLor.FullSpellDictionary[spellnameIn];
            float duration = 0;
            if (hupass != null)
            {
                duration = DravoLor.FullSpellDictionary[spellnameIn].Duration;
            }
            return modifiedDuration;
        }
    }
}
