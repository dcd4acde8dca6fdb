/*
 * Defines a tier 2 evocation spell that roots a single living creature in place for the caster.
 * While the cast runs, OnCastStep draws particles toward whatever creature the player's ray trace
 * finds within Range. When the cast ends, OnCastStop checks the selected entity and, on the
 * server, stops the creature's active AI tasks and starts a root task aimed at the caster. A
 * crowd-control timer and counter kept in the target's watched attributes limit repeat
 * applications. Messages, an effect packet, the success sound and the mana cost follow these
 * checks.
 */
using Newtonsoft.Json.Linq;
using dravolor.src.common.entity.aitask;
using dravolor.src.common.entity.aitask.unique;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.registry.json;
using System;
using System.Xml.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.evocation
{
    public class Root1 : SpellBase
    {
        /// <summary>
        /// Cost, cast time and range come from the spell config when the spell is constructed. The
        /// success sound path is built from the lowercased school, so evocation gives
        /// dravolor:sounds/effects/castcomplete-evocation.ogg.
        /// </summary>
        public Root1() : base(ESpellNames.root1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.evocation.ToString();
            ManaCost = DravoLor.configSpell.ROOT1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ROOT1_BASE_CASTTIME;
            Range = DravoLor.configSpell.ROOT1_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Nothing is prepared at cast start; all work happens in OnCastStep and OnCastStop.
            return;
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer byEntityPlayer)
            {
                // The ray trace runs twice: once to test for a creature within Range and again to
                // read that creature's position for the particles.
                if (RayTraceDestinationSelectedEntityAgent(byEntityPlayer, Range) != null)
                {
                    Vec3d destinationIn = RayTraceDestinationSelectedEntityAgent(byEntityPlayer, Range).Pos.XYZ;
                    int breakLimitIn = 100;
                    int iterationsIn = 60;
                    int randomPointsDistanceAwayIn = 30;
                    int alphaIn = 220;
                    // Particles head toward the traced creature's position on each step; nothing
                    // is spawned while no creature is in sight or the caster is not a player.
                    TrySpawnParticlesEntitySelectionSphere(byEntityPlayer, 10, false, 250f, destinationIn, breakLimitIn, iterationsIn, randomPointsDistanceAwayIn, alphaIn, 15, 15, 5, 35, 0.75f);
                }
            }
            // Returns false on every path, whether or not particles were drawn.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Checks run in order: something selected, a living EntityAgent, then direct contact
            // within Range. Each of these failures sends its own message and never reaches the
            // packet or mana cost.
            if (entitySel != null)
            {
                if (entitySel.Entity is EntityAgent entity && entity.Alive)
                {
                    if (hasDirectContact(entity, byEntity, Range, Range))
                    {
                        // The status behavior is attached once; later casts on the same creature
                        // find it already present.
                        if (!entitySel.Entity.HasBehavior<EntityBehaviorSpecialStatusEffectRM>())
                        {
                            entitySel.Entity.AddBehavior(new EntityBehaviorSpecialStatusEffectRM(entitySel.Entity));
                        }
                        // Only creatures with task AI can be rooted; any other living target ends
                        // in the no-target message at the bottom of this branch.
                        if (entity.HasBehavior<EntityBehaviorTaskAI>())
                        {
                            // The timer is set to 120 only when it reads 0, so repeat casts while
                            // it is nonzero do not restart it.
                            if (entitySel.Entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm") == 0)
                            {
                                entitySel.Entity.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 120);
                            }
                            // The counter rises before the strength check, so a cast refused as
                            // too powerful still adds to it.
                            entitySel.Entity.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", entitySel.Entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm") + 1);
                            // Counts 1 to 3 let the cast go on; the cast that brings the count to
                            // 4 stops here, before the effect packet and mana cost.
                            if (entitySel.Entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm") >= 4)
                            {
                                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-yourtargetisimmune");
                                return;
                            }
                            // One config object holding only a code field is built and passed as
                            // both configuration arguments of the root task.
                            JToken myDecoToken = JToken.Parse("{\"code\":\"EntityDecoBehavior\"}");
                            JsonObject configDeco = new(myDecoToken);
                            if (entity.HasBehavior<EntityBehaviorHealth>())
                            {
                                float entityMaxHealth = entity.GetBehavior<EntityBehaviorHealth>().MaxHealth;
                                // MaxHealth up to 50 inclusive is accepted: a creature with 50 is
                                // rooted, one with 50.5 is refused as too powerful.
                                if (entityMaxHealth <= 50)
                                {
                                    if (byEntity is EntityPlayer entityPlayer)
                                    {
                                        // The start message is sent on whichever side runs this
                                        // code; the AI changes below happen only on the server.
                                        PlayerMessageGeneric(entityPlayer, "msg-world-startspelleffect-root1");
                                    }
                                    if (entity.World.Side.IsServer())
                                    {
                                        AiTaskManager tasks = entity.GetBehavior<EntityBehaviorTaskAI>().TaskManager;
                                        // Every non-null active task is stopped by its type before
                                        // the root task starts.
                                        if (tasks.ActiveTasksBySlot.Length > 0)
                                        {
                                            foreach (var task in tasks.ActiveTasksBySlot)
                                            {
                                                if (task != null)
                                                    tasks.StopTask(task.GetType());
                                            }
                                        }
                                        // The root task gets the caster as its target. It is
                                        // added, fetched back by type, given the caster again,
                                        // executed in slot 0, then removed from the manager's task
                                        // list.
                                        var myTaskAITest = new AiTaskSpellEffectRootRM(entity, configDeco, configDeco) { targetEntity = byEntity };
                                        tasks.AddTask(myTaskAITest);
                                        var aiTask = tasks.GetTask<AiTaskSpellEffectRootRM>();
                                        aiTask.targetEntity = byEntity;
                                        tasks.ExecuteTask(aiTask, 0);
                                        tasks.RemoveTask(myTaskAITest);
                                    }
                                }
                                else
                                {
                                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targettoopowerful");
                                }
                            }
                            else
                            {
                                // Creatures without a health behavior skip the MaxHealth limit and
                                // are rooted the same way as weak ones.
                                if (byEntity is EntityPlayer entityPlayer)
                                {
                                    PlayerMessageGeneric(entityPlayer, "msg-world-startspelleffect-root1");
                                }
                                if (entity.World.Side.IsServer())
                                {
                                    AiTaskManager tasks = entity.GetBehavior<EntityBehaviorTaskAI>().TaskManager;
                                    if (tasks.ActiveTasksBySlot.Length > 0)
                                    {
                                        foreach (var task in tasks.ActiveTasksBySlot)
                                        {
                                            if (task != null)
                                                tasks.StopTask(task.GetType());
                                        }
                                    }
                                    var myTaskAITest = new AiTaskSpellEffectRootRM(entity, configDeco, configDeco) { targetEntity = byEntity };
                                    tasks.AddTask(myTaskAITest);
                                    var aiTask = tasks.GetTask<AiTaskSpellEffectRootRM>();
                                    aiTask.targetEntity = byEntity;
                                    tasks.ExecuteTask(aiTask, 0);
                                    tasks.RemoveTask(myTaskAITest);
                                }
                            }                        
                        }
                        else
                        {
                            // Reached when the living target has no task AI.
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                        }
                    }
                    else
                    {
                        // Too far returns at once, so no packet, sound or mana cost follows.
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targettoofar");
                        return;
                    }
                    // The effect packet and the mana cost apply to every living target in range
                    // past the immunity check, including those refused for strength or missing AI.
                    RMHelpers.SendPacketSpellEffectEntityPos(entitySel.Entity.World, entitySel.Entity.Pos, entitySel.Entity.EntityId, 6.0f, this.Id, "");
                    // Only player casters get the success sound and pay mana. The sound plays only
                    // on the server side, while mana is charged on whichever side runs this.
                    if (byEntity is EntityPlayer entityplayer)
                    {
                        if (entityplayer.World.Side.IsServer())
                        {
                            entityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1f, 16, 0.5f);
                        }
                        ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
                    }
                }
                else
                {
                    // Selections that are not an EntityAgent, or whose agent is dead, end here
                    // without a packet or mana cost.
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                }
            }
            else
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for every cancel reason.
            return true;
        }
    }
}
