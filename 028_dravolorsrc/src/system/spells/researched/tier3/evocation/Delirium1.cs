/*
 * Builds a tier-3 light evocation area spell that dazes up to six living creatures around the
 * caster. OnCastStep draws a particle sphere around the caster during the cast. OnCastStop
 * collects the non-player entities within Range of the caster. For each living agent in direct
 * contact that has AI, it raises a crowd-control counter kept in the agent's watched attributes.
 * While that counter stays below four, it stops the agent's active AI tasks and runs an
 * AiTaskSpellEffectDazeRM aimed at the caster. Immobilize1 uses the same timer and counter
 * attribute keys, so casts of either spell add to one shared immunity count. The completion sound
 * and the mana cost happen once per cast, however many creatures were hit.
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
    public class Delirium1 : SpellBase
    {
        /// <summary>
        /// Mana cost and cast time are read from the DAZE1 config entries, while the range comes
        /// from the DELIRIUM1 entry; no Element is set for this spell.
        /// </summary>
        public Delirium1() : base(ESpellNames.delirium1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            ManaCost = DravoLor.configSpell.DAZE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.DAZE1_BASE_CASTTIME;
            Range = DravoLor.configSpell.DELIRIUM1_BASE_RANGE;

            MoveWhileCasting = true;

            RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();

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

                // ### new particles code yellow
                int rmin = 150;
                int gmin = 150;
                int bmin = 100;
                int amin = 220;

                // The sphere is centred on the caster and drawn at a radius of Range - 0.5, so a
                // Range of 10 gives a sphere of radius 9.5, just inside the area OnCastStop
                // searches.
                TrySpawnParticlesEntityCompletionSphere(
                    player,
                    6,
                    false,
                    player.Pos.XYZ,
                    rmin,
                    gmin,
                    bmin,
                    amin,
                    155,
                    125,
                    15,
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

                // The candidates are copied into a new list before the loop, so the loop walks
                // this copy and not the collection returned by AOEGetAllNonPlayerEntities.
                List<Entity> candidates = new List<Entity>(AOEGetAllNonPlayerEntities(player, player.Pos.XYZ, Range));

                foreach (Entity entity in candidates)
                {
                    // Once six agents have been counted, the else branch breaks out of the loop,
                    // and entities later in the list are never looked at.
                    if (currentTargets < maxTargets)
                    {
                        // An entity that is not an agent is skipped with continue, so any agents
                        // after it in the list are still processed.
                        if (!(entity is EntityAgent))
                        {
                            continue;
                        }
                        else
                        {
                            EntityAgent targetAgent = entity as EntityAgent;
                            // Dead agents are neither affected nor counted.
                            if (targetAgent.Alive)
                            {
                                bool affected = false;
                                // Range is passed for both distance arguments of the contact
                                // check; an agent that fails the check gets no effect and no
                                // particles but is still counted below.
                                if (hasDirectContact(targetAgent, byEntity, Range, Range))
                                {
                                    // add special status effect behavior if it doesn't have it
                                    if (!targetAgent.HasBehavior<EntityBehaviorSpecialStatusEffectRM>())
                                    {
                                        // The status-effect behavior is added at most once per
                                        // agent, and it is added before any effect runs.
                                        targetAgent.AddBehavior(new EntityBehaviorSpecialStatusEffectRM(targetAgent));
                                    }

                                    if (targetAgent.HasBehavior<EntityBehaviorTaskAI>())
                                    {
                                        affected = true;
                                        // backup crowd control removal timer
                                        if (targetAgent.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm") == 0)
                                        {
                                            targetAgent.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 120);
                                        }

                                        // track crowd control counter
                                        targetAgent.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", targetAgent.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm") + 1);

                                        // check immunity
                                        if (targetAgent.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm") < 4)
                                        {

                                            // The task attributes are a JSON object
                                            // {"code":"EntityDecoBehavior"}, and the same object
                                            // is passed as both configuration arguments of the
                                            // task constructor.
                                            JToken entityDeco1TokenEntityTask = JToken.Parse("{\"code\":\"" + "EntityDecoBehavior" + "\"}");
                                            JsonObject entityDeco1AttributesEntityTask = new JsonObject(entityDeco1TokenEntityTask);

                                            if (targetAgent.HasBehavior<EntityBehaviorHealth>())
                                            {
                                                // max health modifier calculation
                                                float targetAgentMaxHealth = targetAgent.GetBehavior<EntityBehaviorHealth>().MaxHealth;

                                                // if target's max health is less than or equal to 50
                                                if (targetAgentMaxHealth <= 50)
                                                {
                                                    if(byEntity is EntityPlayer)
                                                    {
                                                        // The message is sent on either side, while the task
                                                        // work below runs only on the server.
                                                        PlayerMessageGeneric(player, "msg-world-startspelleffect-fear1");
                                                    }

                                                    // run on server side
                                                    if (targetAgent.World.Side.IsServer())
                                                    {
                                                        // apply spell effect
                                                        AiTaskManager targetAgentTaskManager = targetAgent.GetBehavior<EntityBehaviorTaskAI>().TaskManager;
                                                        if (targetAgentTaskManager.ActiveTasksBySlot.Length != 0)
                                                        {
                                                            // Each non-null task in the active slots is stopped
                                                            // by its type before the daze task is added, so no
                                                            // earlier behavior keeps running alongside it.
                                                            foreach (var comp in targetAgentTaskManager.ActiveTasksBySlot)
                                                            {
                                                                if (comp != null)
                                                                {
                                                                    targetAgentTaskManager.StopTask(comp.GetType());
                                                                }
                                                            }
                                                        }
                                                        // The daze task is added, fetched back by type,
                                                        // given the caster as its target, executed in slot 0
                                                        // and then removed from the manager's task list.
                                                        var stask = new AiTaskSpellEffectDazeRM(targetAgent, entityDeco1AttributesEntityTask, entityDeco1AttributesEntityTask) { targetEntity = byEntity, };
                                                        targetAgentTaskManager.AddTask(stask);
                                                        var stask2 = targetAgentTaskManager.GetTask<AiTaskSpellEffectDazeRM>();
                                                        stask2.targetEntity = byEntity;
                                                        targetAgentTaskManager.ExecuteTask(stask2, 0);
                                                        targetAgentTaskManager.RemoveTask(stask);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Agents with AI but no health behavior skip the
                                                // health limit and are always dazed while below the
                                                // immunity count.
                                                if (byEntity is EntityPlayer)
                                                {
                                                    PlayerMessageGeneric(player, "msg-world-startspelleffect-fear1");
                                                }

                                                // run on server side
                                                if (targetAgent.World.Side.IsServer())
                                                {
                                                    // apply spell effect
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
                                                    var stask = new AiTaskSpellEffectDazeRM(targetAgent, entityDeco1AttributesEntityTask, entityDeco1AttributesEntityTask) { targetEntity = byEntity, };
                                                    targetAgentTaskManager.AddTask(stask);
                                                    var stask2 = targetAgentTaskManager.GetTask<AiTaskSpellEffectDazeRM>();
                                                    stask2.targetEntity = byEntity;
                                                    targetAgentTaskManager.ExecuteTask(stask2, 0);
                                                    targetAgentTaskManager.RemoveTask(stask);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // An immune creature is skipped with continue, so
                                            // later targets are still processed.
                                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-yourtargetisimmune");
                                            continue;
                                        }
                                    }
                                }
                                // affected is true only for agents that had AI, so agents without
                                // AI or out of contact get no particle packet.
                                if (affected)
                                {
                                    // ### SPAWN PARTICLES ###
                                    RMHelpers.SendPacketSpellEffectEntityPos(targetAgent.World, targetAgent.Pos, targetAgent.EntityId, 6, Id, "");
                                }

                                // The count goes up for every living agent reached, whether or not
                                // it was affected.
                                currentTargets++;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                // Play the sound and consume mana once per cast
                if (byEntity is EntityPlayer)
                {
                    // The completion sound at the caster plays only on the server.
                    if (player.World.Side.IsServer())
                    {
                        player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 0.5f);
                    }
                }
                // Mana is consumed once per completed cast, even when no creature was in range.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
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
