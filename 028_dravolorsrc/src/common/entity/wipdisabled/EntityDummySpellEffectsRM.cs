/*
 * Follows a caster or another entity with spell visual effects. Each tick, it resolves the target
 * from a player UID or an entity id, then runs a chain of checks that remove the effect. These
 * fire when the target is missing for five seconds or is dead, when the spell attribute or barrier
 * is gone, when the player is not fully connected, and when casting has stopped on a staff, wand
 * or scroll. When all checks pass, it snaps to the target's position, spawns particles on the
 * client and starts spin animations by code path. A TimeToLive, or a hard cap of 120 seconds, ends
 * it in any case.
 */
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.common.particle;
using dravolor.src.system.enums.spells;
using System.IO;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace dravolor.src.common.entity.wipdisabled
{
    public class EntityDummySpellEffectsRM : EntityAgent
    {
        public static string NAME { get; } = "EntityDummySpellEffectsRM";

        //Controls when the particles stop spawning
        public bool SpellcastingStop { get; set; }

        public float TimeToLive { get; set; }

        /// <summary>
        /// Not saved with its chunk, so these effects never survive an unload or a restart.
        /// </summary>
        public override bool StoreWithChunk => false;

        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

        /// <summary>
        /// Id of the entity to follow. When EntityPlayerToAttachTo is set, this is overwritten each
        /// tick from that player's current entity.
        /// </summary>
        public long EntityToAttachTo { get; set; }

        public string EntityPlayerToAttachTo { get; set; }

        public string SpecificSpellID { get; set; }

        /// <summary>
        /// oneSecAccum is the total lifetime, compared with TimeToLive; oneSecAccum2 is the
        /// lifetime used for the fixed 120 s cap.
        /// </summary>
        private float oneSecAccum { get; set; } = 0.0f;
        private float oneSecAccum2 { get; set; } = 0.0f;
        private float oneSecAccumMouseClick { get; set; } = 0.0f;

        /// <summary>
        /// Time in ms of the last reset of the no-right-click window; TimeLapseNoMouseClick
        /// measures against it.
        /// </summary>
        private long lastNoMouseClickMs = 0L;
        /// <summary>
        /// Seconds for which the target entity has been missing; reset whenever it is found again.
        /// </summary>
        private float missingAttachmentAccum;

        public EntityDummySpellEffectsRM() => SpellcastingStop = false;

        public override float MaterialDensity => 100f;

        public override bool ApplyGravity => false;

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);
            oneSecAccum = 0.0f;
            oneSecAccumMouseClick = 0.0f;
            oneSecAccum2 = 0.0f;
            missingAttachmentAccum = 0.0f;
            this.ParticleSystem.InitEntityParticles();
            // Starting the window at spawn time gives a new casting effect 100 ms before a
            // released mouse button can remove it.
            this.lastNoMouseClickMs = this.World.ElapsedMilliseconds;
        }

        public override void OnEntitySpawn() => base.OnEntitySpawn();

        public override void OnEntityDespawn(EntityDespawnData despawn)
        {
            this.AnimManager?.Dispose();
            base.OnEntityDespawn(despawn);
        }

        public override string GetInfoText() => null;

        /// <summary>
        /// Adds nothing to the serialized data; the attachment and spell properties are not written
        /// here.
        /// </summary>
        public override void ToBytes(BinaryWriter writer, bool forClient) => base.ToBytes(writer, forClient);

        public override void FromBytes(BinaryReader reader, bool fromServer) => base.FromBytes(reader, fromServer);

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
        {
        }

        public override void OnGameTick(float dt)
        {
            AnimationMetaData codeDragSpin;

            //Particle matrix animation
            if (this.AnimManager != null && this.Api?.World != null)
            {
                //Generic particle
                if (this.Code.Path.Contains("entitydummyspelleffectscastinggeneric"))
                {
                    // The spin animation starts once and is started again on any later tick where
                    // it is no longer active.
                    if (!this.AnimManager.ActiveAnimationsByAnimCode.ContainsKey("spin1"))
                    {
                        codeDragSpin = new AnimationMetaData()
                        {
                            Animation = "spin1",
                            Code = "spin1",
                            AnimationSpeed = 2f,
                            EaseInSpeed = 1000f,
                            EaseOutSpeed = 1000f
                        };
                        this.AnimManager.StartAnimation(codeDragSpin);
                    }
                }

                //Generic particle AOE
                if (this.Code.Path.Contains("entitydummyspelleffectscastingaoe"))
                {
                    if (!this.AnimManager.ActiveAnimationsByAnimCode.ContainsKey("spin4"))
                    {
                        codeDragSpin = new AnimationMetaData()
                        {
                            Animation = "spin4",
                            Code = "spin4",
                            AnimationSpeed = 1f,
                            EaseInSpeed = 1000f,
                            EaseOutSpeed = 1000f
                        };
                        this.AnimManager.StartAnimation(codeDragSpin);
                    }
                }
            }

            // Only the server removes the effect for an offline or missing player; a client just
            // keeps the last known entity id.
            if (!string.IsNullOrEmpty(this.EntityPlayerToAttachTo))
            {
                IPlayer playerByUId = this.World.PlayerByUid(this.EntityPlayerToAttachTo);
                if (this.Api.Side == EnumAppSide.Server
                    && (playerByUId == null || playerByUId.Entity == null
                    || !this.World.AllOnlinePlayers.Contains(playerByUId)))
                {
                    this.Die(EnumDespawnReason.Removed);
                    return;
                }

                if (playerByUId?.Entity != null)
                {
                    this.EntityToAttachTo = playerByUId.Entity.EntityId;
                }
            }

            Entity entityById = this.World.GetEntityById(this.EntityToAttachTo);
            if (entityById == null)
            {
                //Die after a failsafe if there's no entity present after it should've spawned (some communication times out)
                this.missingAttachmentAccum += dt;
                // A grace of 5 s allows for the target not having arrived yet; example: with dt =
                // 0.05 this ends after 100 missing ticks in a row.
                if (this.missingAttachmentAccum >= 5.0f)
                {
                    this.Die(EnumDespawnReason.Removed);
                }
                return;
            }

            this.missingAttachmentAccum = 0.0f;

            if (!entityById.Alive)
            {
                this.Die(EnumDespawnReason.Removed);
                return;
            }

            //Remove specific spell vfx once the attached entity no longer has the spell attribute (generic and AOE vfx are exempt)
            if (!this.Code.Path.Contains("entitydummyspelleffectscastinggeneric")
                && !this.Code.Path.Contains("entitydummyspelleffectscastingaoe"))
            {
                if (!string.IsNullOrEmpty(this.SpecificSpellID))
                {
                    if (!entityById.WatchedAttributes.HasAttribute(this.SpecificSpellID))
                    {
                        this.Die(EnumDespawnReason.Removed);
                        return;
                    }
                }
            }

            if (entityById is EntityPlayer entityPlayer)
            {
                float barrierHealthValue;

                // Barrier effects end as soon as the player's barrier health attribute drops to 0
                // or below.
                if (this.WatchedAttributes.GetString("entity-watchedattributes-spelleffects_rm", null)
                    .Equals(ESpellNames.barrier1.ToString())
                    || this.WatchedAttributes.GetString("entity-watchedattributes-spelleffects_rm", null)
                    .Equals(ESpellNames.barrier2.ToString()))
                {
                    barrierHealthValue = entityPlayer.WatchedAttributes
                        .GetFloat("entitybehavior-spell-healthbarrier_rm", 0.0f);
                    if (barrierHealthValue <= 0.0f)
                    {
                        this.Die(EnumDespawnReason.Removed);
                        return;
                    }
                }

                if (entityPlayer.World.Side == EnumAppSide.Client)
                {
                    ICoreClientAPI coreClientApi = entityPlayer.World.Api as ICoreClientAPI;
                    // On a client whose player is not ready yet, the effect removes itself.
                    if (coreClientApi == null || !coreClientApi.PlayerReadyFired)
                    {
                        this.Die(EnumDespawnReason.Removed);
                        return;
                    }
                }
                else
                {
                    // On the server, the effect ends unless the player's connection state is
                    // Playing.
                    if (!(entityPlayer.World.PlayerByUid(entityPlayer.PlayerUID) is IServerPlayer serverPlayer)
                        || !(serverPlayer.ConnectionState == EnumClientState.Playing))
                    {
                        this.Die(EnumDespawnReason.Removed);
                        return;
                    }
                }

                // A casting effect with the right button released is removed after 100 ms. Inside
                // that window it only stays on the tick when the player stands on a
                // duplicationarray block with "-normal" in its code and holds toolscrollofbinding
                // in the left hand. That case resets the window and keeps the effect alive.
                // Otherwise the early return skips following and particles for that tick.
                if (!entityPlayer.Controls.RightMouseDown
                    && this.WatchedAttributes.GetString("entity-watchedattributes-spelleffects_rm", null)
                    .Contains("casting"))
                {
                    if (!this.TimeLapseNoMouseClick())
                    {
                        this.Die(EnumDespawnReason.Removed);
                        return;
                    }

                    Block block = entityPlayer.World.BlockAccessor.GetBlock(entityPlayer.Pos.AsBlockPos);
                    if (block == null
                        || !block.Code.Path.Contains("duplicationarray")
                        || !block.Code.Path.Contains("-normal")
                        || entityPlayer.LeftHandItemSlot.Empty
                        || entityPlayer.LeftHandItemSlot.Itemstack.Collectible.Code.Path
                        != "toolscrollofbinding")
                    {
                        return;
                    }

                    this.lastNoMouseClickMs = this.World.ElapsedMilliseconds;
                }

                if (entityPlayer.RightHandItemSlot.Itemstack != null
                    && entityPlayer.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM)
                {
                    // Staff effects end when the player is no longer casting, stopping is allowed
                    // and the selected spell (looked up by name in the spell dictionary) cannot be
                    // cast while moving.
                    if (!entityPlayer.WatchedAttributes.GetBool(
                        "entitybehavior-iscastingspell_rm", false) && this.SpellcastingStop)
                    {
                        string currentspell = entityPlayer.WatchedAttributes.GetString(
                            "entitybehavior-castingtool-currentlyselectedspell-name_rm", null);
                        if (currentspell != null && DravoLor.FullSpellDictionary.ContainsKey(currentspell)
                            && !DravoLor.FullSpellDictionary[currentspell].MoveWhileCasting
                            && this.WatchedAttributes.GetString(
                                "entity-watchedattributes-spelleffects_rm", null)
                                .Contains("casting"))
                        {
                            this.Die(EnumDespawnReason.Removed);
                            return;
                        }
                    }
                }

                if (entityPlayer.RightHandItemSlot.Itemstack != null
                    && entityPlayer.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM)
                {
                    if (!entityPlayer.WatchedAttributes.GetBool(
                        "entitybehavior-iscastingspell_rm", false) && this.SpellcastingStop)
                    {
                        // For wands, the spell key is the last part of the item's code, and the
                        // effect text is not checked for "casting".
                        string lastCodePart = entityPlayer.RightHandItemSlot.Itemstack
                            .Collectible.LastCodePart(0);
                        if (DravoLor.FullSpellDictionary.ContainsKey(lastCodePart)
                            && !DravoLor.FullSpellDictionary[lastCodePart].MoveWhileCasting)
                        {
                            this.Die(EnumDespawnReason.Removed);
                            return;
                        }
                    }
                }

                if (entityPlayer.RightHandItemSlot.Itemstack != null
                    && entityPlayer.RightHandItemSlot.Itemstack.Item is ItemToolSpellScrollRM)
                {
                    string lastCodePart = entityPlayer.RightHandItemSlot.Itemstack.Collectible
                        .LastCodePart(0);
                    if (!entityPlayer.WatchedAttributes.GetBool(
                        "entitybehavior-iscastingspell_rm", false) && this.SpellcastingStop)
                    {
                        if (DravoLor.FullSpellDictionary.ContainsKey(lastCodePart)
                            && !DravoLor.FullSpellDictionary[lastCodePart].MoveWhileCasting
                            && this.WatchedAttributes
                                .GetString("entity-watchedattributes-spelleffects_rm", null)
                                .Contains("casting"))
                        {
                            this.Die(EnumDespawnReason.Removed);
                            return;
                        }
                    }

                    // With a scroll, jumping cancels any casting effect at once.
                    if (entityPlayer.ServerControls.Jump
                        && this.WatchedAttributes
                            .GetString("entity-watchedattributes-spelleffects_rm", null)
                            .Contains("casting"))
                    {
                        this.Die(EnumDespawnReason.Removed);
                        return;
                    }
                }

                // Following the target and zeroing motion each tick keeps the effect pinned to it,
                // since gravity is off and no motion of its own builds up.
                this.Pos.SetPos(entityPlayer.Pos);
            }
            else
            {
                this.Pos.SetPos(entityById.Pos);
            }

            this.Pos.Motion.Set(0.0, 0.0, 0.0);

            base.OnGameTick(dt);

            if (this.Api.Side == EnumAppSide.Client)
            {
                // Particles are spawned only on the client, chosen by the effect name stored in
                // the watched attributes.
                this.ParticleSystem.SpawnParticleSpellEffects(this.World, this, this.WatchedAttributes
                    .GetString("entity-watchedattributes-spelleffects_rm", null), true);
            }

            if (this.Api.Side == EnumAppSide.Client
                && this.WatchedAttributes.HasAttribute(
                    "entity-watchedattributes-spelleffects_rm")
                && this.WatchedAttributes.GetString(
                    "entity-watchedattributes-spelleffects_rm", null)
                    .Equals(ESpellSchool.world.ToString()))
            {
                this.ParticleSystem.SpawnParticleItemUseStep(this.World, this, true, 99);
            }

            this.oneSecAccum += dt;

            // Example: with TimeToLive 3 the effect expires after 3 s. With TimeToLive 0 it runs
            // until the 120 s cap in oneSecAccum2.
            if (this.TimeToLive > 0.0f
                && this.oneSecAccum >= this.TimeToLive)
            {
                this.Die(EnumDespawnReason.Expire);
            }
            else
            {
                this.oneSecAccum2 += dt;
                if (this.oneSecAccum2 > 120.0f)
                    this.Die(EnumDespawnReason.Expire);
            }
        }

        public bool TimeLapseNoMouseClick()
        {
            // True while less than 100 ms have passed since lastNoMouseClickMs.
            if (this.lastNoMouseClickMs + 100L > this.World.ElapsedMilliseconds)
            {
                return true;
            }
            return false;
        }

        public override void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource damageSourceForDeath = null)
        {
            // The animation manager is disposed on Die as well as on despawn, so either path
            // releases it.
            this.AnimManager?.Dispose();
            base.Die(reason, damageSourceForDeath);
        }
    }
}
