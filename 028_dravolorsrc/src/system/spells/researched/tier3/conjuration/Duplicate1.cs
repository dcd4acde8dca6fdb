/*
 * Runs a tier-3 conjuration spell that spawns one copy of the selected living creature. OnCastStop
 * refuses a missing target, a dead or non-agent target, players, pets, creatures without a health
 * behavior and creatures whose max health is above 50. It also refuses creatures that are already
 * duplicates or that still have a positive duplicate timer. On success, the original gets a
 * special-status behavior and a 60 timer, and the copy gets the original's Attributes and position
 * and is flagged as a duplicate. The copy is spawned on the server only. A player caster gets a
 * message and pays mana only on this success path.
 */
using dravolor.src.common.entity.familiar;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace dravolor.src.system.spells.researched.tier3.conjuration
{
    public class Duplicate1 : SpellBase
    {
        public Duplicate1() : base(enums.spells.ESpellNames.duplicate1.ToString())
        {
            Tier = 3;
            EssenceType = enums.spells.ESpellEssenceType.neutral.ToString();
            School = enums.spells.ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.DUPLICATE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.DUPLICATE1_BASE_CASTTIME;
            Range = DravoLor.configSpell.DUPLICATE1_BASE_RANGE;

            //NOT RECCOMENDING CHANGING ANYTHING BELOW
            RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        //cast start
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        // Called frequently to check cast.
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        // Called when cast is completed.
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (entitySel != null)
            {
                // The target must be a living EntityAgent; anything else, including a dead
                // creature, gets "-targetisinvalid".
                if (entitySel.Entity is EntityAgent aen2 && entitySel.Entity.Alive)
                {
                    AssetLocation duplicatedentcode = entitySel.Entity.Code.Clone();

                    // Players and pets are rejected before any duplicate checks are made.
                    if (entitySel.Entity is EntityPlayer)
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                    }
                    else if (entitySel.Entity is EntityPetRM)
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                    }
                    else if (!entitySel.Entity.WatchedAttributes.GetBool("entity-watchedattribute-spellduplicate-isaduplicate_rm") && entitySel.Entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-spellduplicate-timer_rm") == 0)
                    {
                        // Creatures without a health behavior have no max health to test and are
                        // rejected as invalid.
                        if (aen2.HasBehavior<EntityBehaviorHealth>())
                        {
                            // get the max hp
                            EntityBehaviorHealth entityBehaviorHealth = aen2.GetBehavior<EntityBehaviorHealth>();
                            float maxhpofentity = entityBehaviorHealth.MaxHealth;

                            // The limit includes 50: a creature with 50 max health can be copied,
                            // but one with 50.5 gets "-targettoopowerful".
                            if (maxhpofentity <= 50)
                            {
                                // The special-status behavior is added only once, so a creature
                                // duplicated again later does not get a second instance.
                                if (!entitySel.Entity.HasBehavior<EntityBehaviorSpecialStatusEffectRM>())
                                {
                                    entitySel.Entity.AddBehavior(new EntityBehaviorSpecialStatusEffectRM(entitySel.Entity));
                                }
                                // The timer on the original is set to 60 (1 * 60). While it is
                                // positive, the else branch below blocks another duplication of
                                // this creature.
                                entitySel.Entity.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-spellduplicate-timer_rm", 1 * 60);

                                // entity spawn
                                AssetLocation entitylocation = entitySel.Entity.Code.Clone();
                                // The copy is created from the same entity type code as the
                                // original.
                                EntityProperties entityType = byEntity.World.GetEntityType(entitylocation);

                                if (byEntity.World.ClassRegistry.CreateEntity(entityType) is Entity entity)
                                {
                                    // Copy all entity attributes into the new entity
                                    entity.Attributes.FromBytes(entitySel.Entity.Attributes.ToBytes());

                                    entity.Pos.Yaw = entitySel.Entity.Pos.Yaw;

                                    // SetPos places the copy 0.21 behind the original at eye
                                    // height, but SetFrom on the next line copies the original's
                                    // whole position, so the copy ends up at the original's spot
                                    // and facing.
                                    entity.Pos.SetPos(entitySel.Entity.Pos.BehindCopy(0.21).XYZ.Add(0.0, entitySel.Entity.LocalEyePos.Y, 0.0));
                                    entity.Pos.SetFrom(entitySel.Entity.Pos);
                                    entity.World = entitySel.Entity.World;
                                    // This flag is what the check above reads, so a copy can never
                                    // be duplicated in turn.
                                    entity.WatchedAttributes.SetBool("entity-watchedattribute-spellduplicate-isaduplicate_rm", true);

                                    // The entity is spawned only on the server. The special-status
                                    // behavior is then added to the instance found by ID, if that
                                    // instance does not already have it.
                                    if (byEntity.World.Side.IsServer())
                                    {
                                        // Add to server
                                        byEntity.World.SpawnEntity(entity);

                                        // apply buff after spawned
                                        Entity loadedEntity = byEntity.World.GetEntityById(entity.EntityId);
                                        //add special status behavior
                                        if (loadedEntity != null && !loadedEntity.HasBehavior<EntityBehaviorSpecialStatusEffectRM>())
                                        {
                                            loadedEntity.AddBehavior(new EntityBehaviorSpecialStatusEffectRM(entity));
                                        }
                                    }
                                }
                                //play sound when spawned
                                if (entitySel.Entity.World.Side == EnumAppSide.Server)
                                {
                                    // The success sound plays only on the server, at the
                                    // original's position, within range 16.
                                    entitySel.Entity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entitySel.Entity.Pos.X, entitySel.Entity.Pos.Y, entitySel.Entity.Pos.Z, null, 1f, 16, 1);
                                }

                                //particles
                                RunParticlesForSpellTypeBuff(entitySel.Entity as EntityAgent, EParticleSpellEffects.neutralbuffeffect.ToString(), "", Id);

                                // The message and mana charge apply only when the caster is a
                                // player; other casters spend nothing.
                                if (byEntity is EntityPlayer)
                                {
                                    EntityPlayer player = (EntityPlayer)byEntity;
                                    PlayerMessageGeneric(player, "msg-world-startspelleffect-duplicate1");
                                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                                }
                            }
                            else
                            {
                                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targettoopowerful");
                            }
                        }
                        else
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                        }
                    }
                    else
                    {
                        // Both failure messages can appear together when a target is a duplicate
                        // and also has a running timer.
                        if (entitySel.Entity.WatchedAttributes.GetBool("entity-watchedattribute-spellduplicate-isaduplicate_rm", false))
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisaduplicate");
                        }
                        if (entitySel.Entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-spellduplicate-timer_rm", 0) > 0)
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targethasbeenduplicated");
                        }
                    }
                }
                else
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                }
            }
            else
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
            }
        }

        // Called when casting is cancelled.
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
