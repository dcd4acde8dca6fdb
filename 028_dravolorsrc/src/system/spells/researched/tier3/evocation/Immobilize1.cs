/*
 * Builds a tier-3 neutral evocation area spell that roots up to six living creatures around the
 * caster. OnCastStep draws a particle sphere around the caster during the cast. OnCastStop gathers
 * the non-player entities within Range and walks them in order. For each living agent in direct
 * contact that has AI, it raises a crowd-control counter stored in watched attributes. While that
 * counter stays below four, it stops the agent's running AI tasks and starts an
 * AiTaskSpellEffectRootRM aimed at the caster. The timer and counter keys are the same ones
 * Delirium1 uses, so both spells add to one shared immunity count, and the sound and mana cost
 * happen once per cast.
 */
using Newtonsoft.Json.Linq;
using dravolor.src.common.entity.aitask.unique;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.evocation
{
    public class Immobilize1 : SpellBase
    {
        /// <summary>
        /// Mana cost, cast time and duration come from the ROOT1 config entries, while the range
        /// comes from the IMMOBILIZE1 entry.
        /// </summary>
        public Immobilize1() : base(ESpellNames.immobilize1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.evocation.ToString();
            ManaCost = DravoLor.configSpell.ROOT1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ROOT1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.ROOT1_BASE_DURATION;
            Range = DravoLor.configSpell.IMMOBILIZE1_BASE_RANGE;

            MoveWhileCasting = true;

            RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();

            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        // Run once per cast
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        // Run for a duration during a cast
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // ### new particles code
                int rmin = 100;
                int gmin = 60;
                int bmin = 30;
                int amin = 220;

                // The sphere is centred on the caster at a radius of Range - 0.5; a Range of 8
                // gives a radius of 7.5, just inside the area searched when the cast stops.
                TrySpawnParticlesEntityCompletionSphere(
                    player,
                    6,
                    false,
                    player.Pos.XYZ,
                    rmin,
                    gmin,
                    bmin,
                    amin,
                    15,
                    15,
                    5,
                    35,
                    Range - 0.5f
                    );
            }
            // OnCastStep returns false on every call.
            return false;
        }

        // Run once after successful cast
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // currentTargets counts every living agent that is reached, even ones with no line of
            // contact or no AI, so blocked creatures still use up some of the six slots. Immune
            // creatures are skipped before the count and use up none.
            int currentTargets = 0;
            int maxTargets = 6;

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // The loop walks a copy of the candidates, not the collection returned by
                // AOEGetAllNonPlayerEntities.
                List<Entity> candidates = new List<Entity>(AOEGetAllNonPlayerEntities(player, player.Pos.XYZ, Range));

                foreach (Entity entity in candidates)
                {
                    // After six agents have been counted, the loop breaks, and any remaining
                    // candidates are left untouched.
                    if (currentTargets < maxTargets)
                    {
                        // Entities that are not agents are skipped, and the agents listed after
                        // them are still processed.
                        if (!(entity is EntityAgent))
                        {
                            continue;
                        }
                        else
                        {
                            EntityAgent targetAgent = entity as EntityAgent;
                            // Dead agents are skipped and not counted.
                            if (targetAgent.Alive)
                            {
                                // Both distance arguments of the contact check are Range; agents
                                // that fail it get no root but still get particles and are
                                // counted.
                                if (hasDirectContact(targetAgent, byEntity, Range, Range))
                                {
                                    // add special status effect behavior if it doesn't have it
                                    if (!targetAgent.HasBehavior<EntityBehaviorSpecialStatusEffectRM>())
                                    {
                                        // The status-effect behavior is attached once, before any
                                        // crowd-control attributes are changed.
                                        targetAgent.AddBehavior(new EntityBehaviorSpecialStatusEffectRM(targetAgent));
                                    }

                                    if (targetAgent.HasBehavior<EntityBehaviorTaskAI>())
                                    {
                                        // backup crowd control removal timer
                                        if (targetAgent.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm") == 0)
                                        {
                                            // The timer is only set when it reads 0, so a repeated
                                            // hit does not restart a timer that is already
                                            // running.
                                            targetAgent.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 120);
                                        }

                                        // track crowd control counter
                                        targetAgent.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", targetAgent.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm") + 1);

                                        // check immunity
                                        if (targetAgent.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm") < 4)
                                        {
                                            // The task attributes are the JSON object
                                            // {"code":"EntityDecoBehavior"}, passed as both
                                            // configuration arguments of the root task.
                                            JToken entityDecoTokenSpellEffect = JToken.Parse("{\"code\":\"" + "EntityDecoBehavior" + "\"}");
                                            JsonObject entityDecoAttributesSpellEffect = new JsonObject(entityDecoTokenSpellEffect);

                                            if (targetAgent.HasBehavior<EntityBehaviorHealth>())
                                            {
                                                // max health modifier calculation
                                                float targetAgentMaxHealth = targetAgent.GetBehavior<EntityBehaviorHealth>().MaxHealth;

                                                // if target's max health is less than or equal to 50
                                                if (targetAgentMaxHealth <= 50)
                                                {
                                                    if (byEntity is EntityPlayer)
                                                    {
                                                        PlayerMessageGeneric(player, "msg-world-startspelleffect-fear1");
                                                    }

                                                    // run on server side
                                                    if (targetAgent.World.Side.IsServer())
                                                    {
                                                        AiTaskManager targetAgentTaskManager = targetAgent.GetBehavior<EntityBehaviorTaskAI>().TaskManager;
                                                        // revert all already running ai tasks
                                                        if (targetAgentTaskManager.ActiveTasksBySlot.Length != 0)
                                                        {
                                                            foreach (var comp in targetAgentTaskManager.ActiveTasksBySlot)
                                                            {
                                                                if (comp != null)
                                                                {
                                                                    targetAgentTaskManager.StopTask(comp.GetType());
                                                                }
                                                            }
                                                        }
                                                        // apply spell effect
                                                        var task = new AiTaskSpellEffectRootRM(targetAgent, entityDecoAttributesSpellEffect, entityDecoAttributesSpellEffect) { targetEntity = byEntity, };
                                                        targetAgentTaskManager.AddTask(task);
                                                        var task2 = targetAgentTaskManager.GetTask<AiTaskSpellEffectRootRM>();
                                                        task2.targetEntity = byEntity;
                                                        targetAgentTaskManager.ExecuteTask(task2, 0);
                                                        targetAgentTaskManager.RemoveTask(task);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Agents with AI but no health behavior are rooted
                                                // without any health limit.
                                                if (byEntity is EntityPlayer)
                                                {
                                                    PlayerMessageGeneric(player, "msg-world-startspelleffect-fear1");
                                                }

                                                // run on server side
                                                if (targetAgent.World.Side.IsServer())
                                                {
                                                    AiTaskManager targetAgentTaskManager = targetAgent.GetBehavior<EntityBehaviorTaskAI>().TaskManager;

                                                    if (targetAgentTaskManager.ActiveTasksBySlot.Length != 0)
                                                    {
                                                        foreach (var comp in targetAgentTaskManager.ActiveTasksBySlot)
                                                        {
                                                            if (comp != null)
                                                            {
                                                                targetAgentTaskManager.StopTask(comp.GetType());
                                                            }
                                                        }
                                                    }

                                                    var task = new AiTaskSpellEffectRootRM(targetAgent, entityDecoAttributesSpellEffect, entityDecoAttributesSpellEffect) { targetEntity = byEntity, };
                                                    targetAgentTaskManager.AddTask(task);
                                                    var task2 = targetAgentTaskManager.GetTask<AiTaskSpellEffectRootRM>();
                                                    task2.targetEntity = byEntity;
                                                    targetAgentTaskManager.ExecuteTask(task2, 0);
                                                    targetAgentTaskManager.RemoveTask(task);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // An immune creature is skipped, and the targets after
                                            // it are still processed.
                                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-yourtargetisimmune");
                                            // Skipping here also skips the particle packet and the
                                            // count, so immune agents use up no target slot.
                                            continue;
                                        }
                                    }
                                }
                                // ### SPAWN PARTICLES ###
                                RMHelpers.SendPacketSpellEffectEntityPos(targetAgent.World, targetAgent.Pos, targetAgent.EntityId, 6, Id, "");
                                currentTargets++;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                // The sound plays on the server only, while mana is consumed once per completed
                // cast on either side, even with no targets.
                if (byEntity is EntityPlayer)
                {
                    if (player.World.Side.IsServer())
                    {
                        player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 0.5f);
                    }

                    // Consume mana
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
            }
        }

        // Run if a cast was cancelled
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling always returns true and has no other effect.
            return true;
        }
    }
}
