/*
 * Provides the shared base for spells: stat properties set up with defaults in the constructor,
 * abstract cast lifecycle hooks, and helpers that subclasses call while casting. Each
 * modified-stat getter looks a spell up by name in DravoLor.FullSpellDictionary and hands
 * the calculation to the instance's SpellcastingModifierSystemRM. The mana, cooldown and damage
 * helpers act only on the server. They store results in the player's WatchedAttributes, apply
 * status effects, or call ReceiveDamage. The targeting helpers choose entities with
 * GetEntitiesAround or RayTraceForSelection. Several of them reuse instance fields (dic, tmpPos,
 * the ray endpoints and the block/entity selections) as scratch buffers, so each call overwrites
 * what the previous call left there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using dravolor.src.common.entity.projectile;
using dravolor.src.common.particle;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using System.Security.Cryptography;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Config;
using dravolor.src.system.spells;
using Vintagestory.GameContent;

namespace dravolor.src.system.abstracts
{
    public abstract partial class SpellBase:ISpell
    {
        /// <summary>
        /// Get-only, so it is fixed by the constructor; it also forms the language keys for Name
        /// and Description and the status-effect key in RunGlobalCooldown.
        /// </summary>
        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
        public int Tier { get; set; }
        public string Acquired { get; set; }
        public string Element { get; set; }
        public string EssenceType { get; set; }
        public string School { get; set; }
        /// <summary>
        /// Base cost before modifiers; GetModifiedManaCost is what the mana helpers actually
        /// subtract.
        /// </summary>
        public int ManaCost { get; set; }
        public float CastTime { get; set; }
        public float Duration { get; set; }
        public float Damage { get; set; }
        public float Range { get; set; }
        public float Stats { get; set; }
        public float Effect { get; set; }
        public bool EffectsOtherClosePlayers { get; set; }
        public EnumBuffType BuffType { get; set; }
        public EnumBuffDurationType BuffDurationType { get; set; }
        public string RunParticlesCasting { get; set; }
        public string RunParticlesComplete { get; set; }
        public string RunParticlesEffect { get; set; }
        public bool MoveWhileCasting { get; set; }
        public bool CanUseAttributeModifiers { get; set; }
        public bool HasElementalVariants { get; set; }
        public AssetLocation SoundAssetLocationSpellCastingSuccessful { get; set; }
        public bool ResearchableBySpellforge { get; set; }

        /// <summary>
        /// Created fresh in the constructor and used for every modified-stat calculation and for
        /// the experience amount granted when mana is spent.
        /// </summary>
        public SpellcastingModifierSystemRM SpellcastingModifiersRM;

        /// <summary>
        /// Scratch dictionary handed to ApplyStatusEffect; RunGlobalCooldown clears it before each
        /// use so entries from an earlier call are not passed along.
        /// </summary>
        public Dictionary<string, float> dic = new Dictionary<string, float>();
        protected readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();
        protected readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();
        /// <summary>
        /// Reusable buffers for hasDirectContact, which overwrites them on every call instead of
        /// allocating new vectors.
        /// </summary>
        protected readonly Vec3d tmpPos = new Vec3d();
        protected readonly Vec3d rayTraceFrom = new Vec3d();
        protected readonly Vec3d rayTraceTo = new Vec3d();
        /// <summary>
        /// Instance-level selections filled by hasDirectContact's ray traces; the
        /// RayTraceDestination helpers declare locals with the same names, which hide these fields,
        /// so they leave them untouched.
        /// </summary>
        protected BlockSelection blockSel = new BlockSelection();
        protected EntitySelection entitySel = new EntitySelection();
        protected float OnStepChannelingTicker { get; set; }

        /// <summary>
        /// Sets every stat to a neutral default (zero costs and timings, "none" element, essence
        /// and school) so a subclass only overrides what it uses.
        /// </summary>
        protected SpellBase(string idIn)
        {
            Id = idIn;
            // Name and Description are looked up at construction time from language keys built
            // from the Id.
            Name = Lang.Get("dravolor:spell-name-" + Id);
            Description = Lang.Get("dravolor:spell-description-" + Id);
            Acquired = ESpellAcquired.researched.ToString();
            Element = EnumMagicElement.none.ToString();
            EssenceType = ESpellEssenceType.none.ToString();
            School = ESpellEssenceType.none.ToString();
            ManaCost = 0;
            CastTime = 0f; 
            Duration = 0f;
            Damage = 0f;
            Stats = 0f;
            Effect = 0f;

            // Defaults to the game's standard picking range, the same reach used for ordinary
            // block and entity selection.
            Range = GlobalConstants.DefaultPickingRange;

            MoveWhileCasting = false;
            CanUseAttributeModifiers = true;
            EffectsOtherClosePlayers = false;
            ResearchableBySpellforge = true;
            HasElementalVariants = false;
            BuffType = EnumBuffType.none;
            BuffDurationType = EnumBuffDurationType.none;

            OnStepChannelingTicker = 0f;

            ParticleSystem = new ParticleSystemRM();
            SpellcastingModifiersRM = new dravolor.src.system.spells.SpellcastingModifierSystemRM();

            // Built once from School, which is still the "none" default here, so the path ends in
            // "castcomplete-none.ogg"; a subclass that changes School afterwards must reassign
            // this property to get a different sound.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Subclasses implement the cast lifecycle as start, repeated step, stop and cancel; the
        /// three prism flags are passed through every stage so each one can react to them.
        /// </summary>
        public abstract void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn);

        public void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float casttimeforparticlesIn, string spellnameIn)
        {
        }

        public abstract bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn);

        public abstract void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false);

        public abstract bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn);

        /// <summary>
        /// Gathers entities within 4.5 blocks horizontally and vertically of a point offset half a
        /// block from the caster on each axis, keeping those accepted by
        /// EntityMatchesBuffFilterLogic.
        /// </summary>
        protected Entity[] AOEGetFriendlyBuffTargets(EntityAgent byEntityIn) 
        {
            EntityPlayer? entityPlayer = byEntityIn as EntityPlayer;

            float aoeradius = 4.5f;
            // Stays empty when the caster is not a player, so the filter gets an empty UID for
            // non-player casters.
            string casterPlayerUID = "";
            if (entityPlayer != null)
            {
                casterPlayerUID = (byEntityIn as EntityPlayer).PlayerUID;

            }

            Entity[] entities = byEntityIn.World.GetEntitiesAround(byEntityIn.Pos.XYZ.AddCopy(0.5f, 0.5f, 0.5f), aoeradius, aoeradius, (e) => 
            {
                return EntityMatchesBuffFilterLogic(e, byEntityIn, casterPlayerUID);
            });
            return entities;
        }

        /// <summary>
        /// The block a transmutation pulse puts at a marked position; a spell that transmutes
        /// names it, the base spell names none.
        /// </summary>
        public virtual Block SubParticleBlockIDInfo(BlockPos posIn) => null;

        /// <summary>
        /// A friendly buff target is another player, or a companion bound to the casting player;
        /// the caster itself is left out, as it takes the buff directly.
        /// </summary>
        protected bool EntityMatchesBuffFilterLogic(Entity entityIn, EntityAgent byEntityIn, string casterPlayerUIDIn)
        {
            if (entityIn == null || entityIn.EntityId == byEntityIn.EntityId) return false;
            if (entityIn is EntityPlayer) return true;
            return entityIn is dravolor.src.common.entity.EntityCompanionRM companion && casterPlayerUIDIn != "" && companion.OwnerPlayerUID == casterPlayerUIDIn;
        }

        /// <summary>
        /// Uses the same 4.5-block radius and half-block offset as AOEGetFriendlyBuffTargets.
        /// </summary>
        protected Entity[] AOEGetEntityPlayers(EntityAgent byEntityIn)
        {
            float aoeradius = 4.5f;
            Entity[] entities = byEntityIn.World.GetEntitiesAround(byEntityIn.Pos.XYZ.AddCopy(0.5f, 0.5f, 0.5f), aoeradius, aoeradius, (e) =>
            {
                return e is EntityPlayer;
            });
            return entities;
        }

        /// <summary>
        /// The lookup uses spellnameIn rather than this instance's Id, so one spell can ask for
        /// another spell's cost; the dictionary indexer throws when the name is absent, and the
        /// null check only returns 0 when a null is stored under the name.
        /// </summary>
        public int GetModifiedManaCost(EntityPlayer playerIn, string spellnameIn)
        {
            int mana = 0;
            SpellBase spell = DravoLor.FullSpellDictionary[spellnameIn];
            if (spell != null)
            {
                mana = SpellcastingModifiersRM.CalculateModifiedSpellAttributeManaCost(playerIn, spellnameIn);
            }

            return mana;
        }

        /// <summary>
        /// Same lookup pattern as GetModifiedManaCost; only the calculation method differs, and a
        /// stored null yields 0.
        /// </summary>
        public float GetModifiedCastTime(EntityPlayer playerIn, string spellnameIn)
        {
            float casttime = 0f;
            SpellBase spell = DravoLor.FullSpellDictionary[spellnameIn];
            if (spell != null)
            {
                casttime = SpellcastingModifiersRM.CalculateModifiedSpellAttributeCastTime(playerIn, spellnameIn);
            }
            return casttime;
        }

        /// <summary>
        /// Used by GetEffectiveDuration with this spell's own Id; a stored null yields 0.
        /// </summary>
        public float GetModifiedDuration(EntityPlayer playerIn, string spellnameIn)
        {
            float durationtime = 0f;
            SpellBase spell = DravoLor.FullSpellDictionary[spellnameIn];
            if (spell != null)
            {
                durationtime = SpellcastingModifiersRM.CalculateModifiedSpellAttributeDuration(playerIn, spellnameIn);
            }
            return durationtime;
        }

        /// <summary>
        /// Same lookup pattern; a stored null yields a damage of 0.
        /// </summary>
        public float GetModifiedDamage(EntityPlayer playerIn, string spellnameIn)
        {
            float damageamount = 0;
            SpellBase spell = DravoLor.FullSpellDictionary[spellnameIn];
            if (spell != null)
            {
                damageamount = SpellcastingModifiersRM.CalculateModifiedSpellAttributeDamage(playerIn, spellnameIn);
            }
            return damageamount;
        }

        /// <summary>
        /// Same lookup pattern; a stored null yields a stats value of 0.
        /// </summary>
        public float GetModifiedStats(EntityPlayer playerIn, string spellnameIn)
        {
            float statsamount = 0;
            SpellBase spell = DravoLor.FullSpellDictionary[spellnameIn];
            if (spell != null)
            {
                statsamount = SpellcastingModifiersRM.CalculateModifiedSpellAttributeStats(playerIn, spellnameIn);
            }
            return statsamount;
        }

        /// <summary>
        /// A positive leftover from a logout takes precedence: passing 12.5 returns 12.5 with no
        /// modifiers applied, while 0 or a negative value falls through to the modified duration
        /// for this spell.
        /// </summary>
        protected float GetEffectiveDuration(EntityPlayer player, float durationLeftAfterLogout)
        {
            if (durationLeftAfterLogout > 0f) return durationLeftAfterLogout;
            return GetModifiedDuration(player, Id);
        }

        /// <summary>
        /// Server-only; on the client the call does nothing. A custom cost above zero replaces the
        /// modified cost, so custommanacostIn 12 spends 12 whatever the modifiers say, while 0
        /// keeps the modified cost.
        /// </summary>
        public void ConsumeManaForSpell(EntityPlayer byPlayer, string idIn, int custommanacostIn)
        {
            if (byPlayer.World.Side.IsServer())
            {
                int manacost = GetModifiedManaCost(byPlayer, idIn);

                if (custommanacostIn > 0)
                {
                    manacost = custommanacostIn;
                }

                // Example: 50 current mana with a cost of 12 stores 38; the value is written back
                // without any lower bound.
                int currentmana = byPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0);
                byPlayer.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", currentmana - manacost);
                // Marking the path dirty makes the watched attribute sync to clients, so their
                // mana display follows the server value.
                byPlayer.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");

                // Mana-level experience grows by an amount derived from the cost actually spent,
                // including a custom cost.
                byPlayer.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", byPlayer.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0.0f) + SpellcastingModifiersRM.CalculateExpSpellTierAmount(byPlayer.World, manacost));
                byPlayer.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
            }
        }

        //added overload for isspellscrollin, don't want to consume mana for spell scrolls
        public void ConsumeManaForSpell(EntityPlayer byPlayer, string idIn, bool isspellscrollIn)
        {
            // Scrolls leave both mana and experience untouched on either side.
            if (isspellscrollIn)
            {
                //don't do anything if it's a spell scroll;
            }
            else
            {
                if (byPlayer.World.Side.IsServer())
                {
                    // Unlike the other overload there is no custom cost here; the modified cost
                    // for idIn is always used.
                    int manacost = GetModifiedManaCost(byPlayer, idIn);

                    int currentmana = byPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0);
                    byPlayer.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", currentmana - manacost);
                    byPlayer.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");


                    byPlayer.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", byPlayer.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0.0f) + SpellcastingModifiersRM.CalculateExpSpellTierAmount(byPlayer.World, manacost));
                    byPlayer.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
                }
            }
        }

        /// <summary>
        /// Applies the shared global cooldown as a status effect keyed on this spell, for example
        /// "dravolor-fireball" for an Id of fireball, with 0.5 passed as the timing argument.
        /// </summary>
        protected void RunGlobalCooldown(EntityPlayer byPlayer)
        {
            // Cooldowns are server-authoritative.
            if (byPlayer.World.Side != EnumAppSide.Server) return;

            dic.Clear();
            StatusEffects.ApplyStatusEffect(byPlayer, dic,"dravolor-" + Id.ToString(), 0.5f, ESpellNames.globalcooldown.ToString(), false);
         
        }

        /// <summary>
        /// Two checks must both pass. First, a point at the player's mid-height, pushed half the
        /// player's width ahead along yaw, must lie closer than minDist to the target's world-space
        /// box, and its vertical gap to the box must be under minVerDist. Second, at least one of
        /// up to three rays from player to target must reach the target without hitting a block.
        /// </summary>
        protected bool hasDirectContact(Entity targetEntity, Entity playerEntity, float minDist, float minVerDist)
        {
            // The selection box is in entity-local coordinates, so it is translated by the
            // entity's position before any distance is measured.
            Cuboidd targetBox = targetEntity.SelectionBox.ToDouble().Translate(targetEntity.Pos.X, targetEntity.Pos.Y, targetEntity.Pos.Z);
            tmpPos.Set(playerEntity.Pos).Add(0, playerEntity.SelectionBox.Y2 / 2f, 0).Ahead(playerEntity.SelectionBox.XSize / 2f, 0, playerEntity.Pos.Yaw);
            double distance = targetBox.ShortestDistanceFrom(tmpPos);
            double verDistance = Math.Abs(targetBox.ShortestVerticalDistanceFrom(tmpPos.Y));
            // Distances equal to a limit fail, so the limits are exclusive.
            if (distance >= minDist || verDistance >= minVerDist) return false;

            rayTraceFrom.Set(playerEntity.Pos);
            // The first ray starts 1/32 of a block above both entities' feet positions, just above
            // floor level.
            rayTraceFrom.Y += 1 / 32.0;
            rayTraceTo.Set(targetEntity.Pos);
            rayTraceTo.Y += 1 / 32.0;

            bool blocked = false;
            playerEntity.World.RayTraceForSelection(rayTraceFrom, rayTraceTo, ref blockSel, ref entitySel);
            // Only a block hit counts as blocking; an entity hit in entitySel is ignored.
            blocked = blockSel != null;

            if (blocked)
            {
                // Each retry lifts both ends by 7/16 of each entity's box height; for a 1.85-tall
                // player the start rises about 0.81 per retry, so the third ray runs near head
                // height.
                rayTraceFrom.Y += playerEntity.SelectionBox.Y2 * 7 / 16.0f;
                rayTraceTo.Y += targetEntity.SelectionBox.Y2 * 7 / 16.0f;
                playerEntity.World.RayTraceForSelection(rayTraceFrom, rayTraceTo, ref blockSel, ref entitySel);
                blocked = blockSel != null;
            }
            if (blocked)
            {
                rayTraceFrom.Y += playerEntity.SelectionBox.Y2 * 7 / 16.0f;
                rayTraceTo.Y += targetEntity.SelectionBox.Y2 * 7 / 16.0f;
                playerEntity.World.RayTraceForSelection(rayTraceFrom, rayTraceTo, ref blockSel, ref entitySel);
                blocked = blockSel != null;
            }

            if (blocked) return false;

            return true;
        }

        /// <summary>
        /// Returns the point the entity is looking at: the exact block hit point if a block is
        /// struck, otherwise the position of the first other entity hit, otherwise the point
        /// maxDist ahead along pitch and yaw from the eyes.
        /// </summary>
        protected Vec3d RayTraceDestination(Entity sourceentityIn, float maxDist)
        {
            sourceentityIn.Pos.Yaw = sourceentityIn.Pos.Yaw;
            sourceentityIn.Pos.Pitch = sourceentityIn.Pos.Pitch;
            // The ray starts at eye height, the entity position plus its local eye offset.
            Vec3d pos = sourceentityIn.Pos.XYZ.Add(sourceentityIn.LocalEyePos);
            float maxDistance = maxDist;

            //create a new block selection
            BlockSelection blockSel = new BlockSelection();
            EntitySelection entitySel = new EntitySelection();

            // Every block may stop the ray, and the caster itself is excluded so the ray does not
            // hit its own hitbox.
            sourceentityIn.World.RayTraceForSelection(pos, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw, maxDistance, ref blockSel, ref entitySel,
                (pos, block) => true,
                (e) => { return e.EntityId != sourceentityIn.EntityId; }
            );
            Vec3d blockPos = pos;
            if (blockSel != null) {
                // FullPosition is the precise hit point on the block face, not the block's corner.
                blockPos = blockSel.FullPosition;
            } else if (entitySel != null) {
                blockPos = entitySel.Position;
            } else {
                // If the ray trace hits nothing, project towards max distance
                blockPos = pos.AheadCopy(maxDist, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw);
            }
            return blockPos;
        }

        /// <summary>
        /// Returns the first living agent along the view ray other than the caster, or null when
        /// none lies within maxDist.
        /// </summary>
        protected Entity RayTraceDestinationSelectedEntityAgent(Entity sourceentityIn, float maxDist)
        {
            sourceentityIn.Pos.Yaw = sourceentityIn.Pos.Yaw;
            sourceentityIn.Pos.Pitch = sourceentityIn.Pos.Pitch;
            Vec3d pos = sourceentityIn.Pos.XYZ.Add(sourceentityIn.LocalEyePos);
            float maxDistance = maxDist;

            //create a new block selection
            BlockSelection blockSel = new BlockSelection();
            EntitySelection entitySel = new EntitySelection();

            // The block filter rejects everything, so walls do not stop this ray and agents behind
            // them can be selected; only EntityAgent instances count as hits.
            sourceentityIn.World.RayTraceForSelection(pos, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw, maxDistance, ref blockSel, ref entitySel,
                (pos, block) => false,
                (e) => { return (e.EntityId != sourceentityIn.EntityId && e is EntityAgent); }
            );
            Entity entity = null;
            if (entitySel != null)
            {
                entity = entitySel.Entity;
            }

            return entity;
        }

        /// <summary>
        /// Returns the block the view ray hits, or the block containing the point maxDist ahead
        /// when nothing is hit; entity hits are not used in the result.
        /// </summary>
        protected BlockPos RayTraceDestinationSelectedBlockPosition(Entity sourceentityIn, float maxDist)
        {
            sourceentityIn.Pos.Yaw = sourceentityIn.Pos.Yaw;
            sourceentityIn.Pos.Pitch = sourceentityIn.Pos.Pitch;
            Vec3d pos = sourceentityIn.Pos.XYZ.Add(sourceentityIn.LocalEyePos);
            float maxDistance = maxDist;

            //create a new block selection
            BlockSelection blockSel = new BlockSelection();
            EntitySelection entitySel = new EntitySelection();

            sourceentityIn.World.RayTraceForSelection(pos, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw, maxDistance, ref blockSel, ref entitySel,
                (pos, block) => true,
                (e) => { return e.EntityId != sourceentityIn.EntityId; }
            );
            Vec3d blockPos = pos;
            if (blockSel != null)
            {
                // Position is the integer block coordinate, so the result is the block's corner,
                // unlike FullPosition in RayTraceDestination.
                blockPos = blockSel.Position.ToVec3d();
            } else {
                // If the ray trace hits nothing, project towards max distance
                blockPos = pos.AheadCopy(maxDist, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw);
            }
            // AsBlockPos turns the fallback point into integer block coordinates; a block hit is
            // already whole-numbered.
            return blockPos.AsBlockPos;
        }

        /// <summary>
        /// Injures up to maxamountIn entities within radiusIn of the point, skipping the caster.
        /// Only entities that pass CanDamageTarget and receive damage count toward the limit, so
        /// with a limit of 3, rejected targets do not use up slots.
        /// </summary>
        protected void DamageEntitiesWithArea(EntityPlayer playerIn, Vec3d blockSelIn, float radiusIn, int maxamountIn, float damageIn, string elementIn, float knockbackstrengthIn)
        {
            int amount = 0;
            int maxamount = maxamountIn;

            if ( blockSelIn != null )
            {
                Entity[] entities = AOEGetAllEntities(playerIn, blockSelIn, radiusIn);

                foreach(Entity entity in entities)
                {
                    // The caster is skipped before the limit check, so it never uses up a slot.
                    if(entity.EntityId == playerIn.EntityId)
                    {
                        continue;
                    }

                    if (amount < maxamount)
                    {

                        // Damage is dealt only on the server; on the client the loop runs but
                        // changes nothing and never reaches the limit.
                        if (playerIn.World.Side.IsServer())
                        {
                            if (CanDamageTarget(playerIn, entity))
                            {
                                entity.ReceiveDamage(
                                        new ElementalDamageSource
                                        {
                                            Source = EnumDamageSource.Player,
                                            SourceEntity = playerIn,
                                            CauseEntity = playerIn,
                                            Type = EnumDamageType.Injury,
                                            ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), elementIn),
                                            KnockbackStrength = knockbackstrengthIn,
                                        },
                                        damageIn);
                                amount += 1;
                            }

                        }
                    }
                    else
                    {
                        break;
                    }
                }

            }

        }

        /// <summary>
        /// Unlike DamageEntitiesWithArea, this does not skip the caster, so a caster inside the
        /// radius is healed along with other players. Every processed entity counts toward
        /// maxamountIn, whether it is healed or damaged.
        /// </summary>
        protected void DamageEntitiesAndHealPlayersWithArea(EntityPlayer playerIn, Vec3d blockSelIn, float radiusIn,int maxamountIn, float damageIn, string elementIn, float knockbackstrengthIn)
        {
            int amount = 0;
            int maxamount = maxamountIn;

            if (blockSelIn != null )
            {
                Entity[] entities = AOEGetAllEntities(playerIn, blockSelIn, radiusIn);
                foreach(Entity entity in entities)
                {
                    if(amount < maxamount)
                    {
                        if (playerIn.World.Side.IsServer())
                        {
                            // Players and animated-object entities are healed by the full amount;
                            // with damageIn 8 they get 8 healing, and every other entity takes 4
                            // elemental injury.
                            if(entity is EntityPlayer || entity is EntitySpellAnimateObjectRM)
                            {
                                entity.ReceiveDamage(
                                    new ElementalDamageSource
                                    {
                                        Source = EnumDamageSource.Player,
                                        SourceEntity = playerIn,
                                        CauseEntity = playerIn,
                                        Type = EnumDamageType.Heal,
                                    },
                                    damageIn);

                            }
                            else
                            {
                            entity.ReceiveDamage(
                                new ElementalDamageSource
                                {
                                    Source = EnumDamageSource.Player,
                                    SourceEntity = playerIn,
                                    CauseEntity = playerIn,
                                    Type = EnumDamageType.Injury,
                                    ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), elementIn),
                                    KnockbackStrength = knockbackstrengthIn,
                                },
                                (float)(damageIn * 0.5f));
                            }
                        }
                        else
                        {
                            //particles nothing right here
                        }
                        // The counter also advances on the client, so the loop stops at the same
                        // number of entities on both sides.
                        amount += 1;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Adding 0.5 on each axis turns a block coordinate into the centre of that block; the same
        /// radius is used horizontally and vertically. entityIn supplies only the world.
        /// </summary>
        protected Entity[] AOEGetAllEntities(EntityAgent entityIn, Vec3d posIn, float distance)
        {
            float aoeradius = distance;
            Entity[] entities = entityIn.World.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f), aoeradius, aoeradius, (e) =>
            {
                return true;
            });
            return entities;
        }

        /// <summary>
        /// Same centre offset and radius as AOEGetAllEntities, but every EntityPlayer is excluded.
        /// </summary>
        protected Entity[] AOEGetAllNonPlayerEntities(EntityAgent entityIn, Vec3d posIn, float distance)
        {
            float aoeradius = distance;
            Entity[] entities = entityIn.World.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f), aoeradius, aoeradius, (e) =>
            {
                return !(e is EntityPlayer);
            });
            return entities;
        }

        //replacement main method for item animation when picked up and consumed
        protected Entity[] AOEGetAllItemEntitiesForAnimateObject(EntityAgent entityIn, Vec3d posIn, float distance)
        {
            float aoeradius = distance;
            // Three conditions must all hold: the runtime type name contains "EntityItem", the
            // carried item's code matches the summoned-object list, and the synced item tree reports
            // the class "item". The entity is cast to EntityItem, so the call binds to the
            // EntityItem overload of ItemMatchesRequiredStringsForAnimateObject.
            Entity[] entities = entityIn.World.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f), aoeradius, aoeradius, (e) =>
            {
                // A missing item or itemstack tree makes the null-conditional chain produce null,
                // which is not equal to "item", so such entities are excluded.
                return (e.GetType().Name.Contains("EntityItem") && ItemMatchesRequiredStringsForAnimateObject(e as EntityItem) && e.WatchedAttributes.GetTreeAttribute("item")?.GetTreeAttribute("itemstack")?.GetString("class") == "item");
            });
            return entities;
        }

        /// <summary>
        /// Tests the carried collectible's code path. It must contain "summonedobject-" plus one of
        /// the listed fragments, for example a path containing "summonedobject-" and "knife1". A
        /// missing item, stack, collectible or code returns false.
        /// </summary>
        protected bool ItemMatchesRequiredStringsForAnimateObject(EntityItem item)
        {

            if (item?.Itemstack?.Collectible?.Code == null) return false;


            string code = item.Itemstack.Collectible.Code.Path;


            // The fragments are matched as substrings, so "axe1" is also satisfied by any path
            // containing "pickaxe1".
            return (code.Contains("summonedobject-") && (
                code.Contains("bag1") ||
                code.Contains("food1") || code.Contains("food2") ||
                code.Contains("-summonerssoul1") ||
                code.Contains("-summonerssoul2") ||
                code.Contains("knife1") ||
                code.Contains("knife2") ||
                code.Contains("pickaxe1") ||
                code.Contains("pickaxe2") ||
                code.Contains("axe1") ||
                code.Contains("axe2") ||
                code.Contains("shovel1") ||
                code.Contains("shovel2") ||
                code.Contains("hoe1") ||
                code.Contains("hoe2") ||
                code.Contains("saw1") ||
                code.Contains("saw2") ||
                code.Contains("-weapon1") ||
                code.Contains("-weapon2") ||
                code.Contains("elementalweaponfire") ||
                code.Contains("elementalweaponwater") ||
                code.Contains("elementalweaponwind") ||
                code.Contains("elementalweaponearth") ||
                code.Contains("elementalweaponlightning") ||
                code.Contains("elementalweaponfrost") ||
                code.Contains("elementalweaponnature") ||
                code.Contains("elementalweaponarcane") ||
                code.Contains("ultimateweaponfire") ||
                code.Contains("ultimateweaponwater") ||
                code.Contains("ultimateweaponwind") ||
                code.Contains("ultimateweaponearth") ||
                code.Contains("ultimateweaponlightning") ||
                code.Contains("ultimateweaponfrost") ||
                code.Contains("ultimateweaponnature") ||
                code.Contains("ultimateweaponarcane")));


        }

        /// <summary>
        /// Applies the same fragment list to the entity's own code rather than to the item it
        /// carries; an entity without a code returns false.
        /// </summary>
        protected bool ItemMatchesRequiredStringsForAnimateObject(Entity entityIn)
        {
            if (entityIn?.Code == null) return false;


            string code = entityIn?.Code.Path;


            return (code.Contains("summonedobject-") && (
                code.Contains("bag1") ||
                code.Contains("food1") || code.Contains("food2") ||
                code.Contains("-summonerssoul1") ||
                code.Contains("-summonerssoul2") ||
                code.Contains("knife1") ||
                code.Contains("knife2") ||
                code.Contains("pickaxe1") ||
                code.Contains("pickaxe2") ||
                code.Contains("axe1") ||
                code.Contains("axe2") ||
                code.Contains("shovel1") ||
                code.Contains("shovel2") ||
                code.Contains("hoe1") ||
                code.Contains("hoe2") ||
                code.Contains("saw1") ||
                code.Contains("saw2") ||
                code.Contains("-weapon1") ||
                code.Contains("-weapon2") ||
                code.Contains("elementalweaponfire") ||
                code.Contains("elementalweaponwater") ||
                code.Contains("elementalweaponwind") ||
                code.Contains("elementalweaponearth") ||
                code.Contains("elementalweaponlightning") ||
                code.Contains("elementalweaponfrost") ||
                code.Contains("elementalweaponnature") ||
                code.Contains("elementalweaponarcane") ||
                code.Contains("ultimateweaponfire") ||
                code.Contains("ultimateweaponwater") ||
                code.Contains("ultimateweaponwind") ||
                code.Contains("ultimateweaponearth") ||
                code.Contains("ultimateweaponlightning") ||
                code.Contains("ultimateweaponfrost") ||
                code.Contains("ultimateweaponnature") ||
                code.Contains("ultimateweaponarcane")));


        }
    }
}
