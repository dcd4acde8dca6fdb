/*
 * Implements a dark-essence evocation spell that makes a targeted living creature flee or cower by
 * replacing its AI with a fear task. OnCastStep gives aiming feedback by drawing particles at the
 * agent under the caster's ray trace. OnCastStop validates the release-time selection, updates the
 * crowd-control timer and counter in the target's WatchedAttributes, and on the server stops the
 * creature's tasks and runs AiTaskSpellEffectFearRM aimed at the caster. Every failure returns
 * early, so the effect packet, sound and mana cost follow only an applied effect.
 */
using dravolor.src.common.entity.aitask.unique;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Newtonsoft.Json.Linq;
using dravolor.src.system.abstracts;

namespace dravolor.src.system.spells.researched.tier2.evocation;

/// <summary>
/// The constructor fixes its values and SpellBase reads them; the cast hooks take all remaining
/// state from their parameters.
/// </summary>
public class Fear1 : SpellBase
{
    /// <summary>
    /// Cost, cast time and range are read from the FEAR1_* config values, so they can be tuned
    /// without changing code.
    /// </summary>
    public Fear1() : base(enums.spells.ESpellNames.fear1.ToString())
    {
        Tier = 2;
        EssenceType = enums.spells.ESpellEssenceType.dark.ToString();
        School = enums.spells.ESpellSchool.evocation.ToString();
        ManaCost = DravoLor.configSpell.FEAR1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.FEAR1_BASE_CASTTIME;
        Range = DravoLor.configSpell.FEAR1_BASE_RANGE;
        MoveWhileCasting = true;
        RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
        // For the evocation school this yields dravolor:sounds/effects/castcomplete-evocation.ogg.
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }

    /// <summary>
    /// The fear spell does no work when the cast starts.
    /// </summary>
    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    { }

    /// <summary>
    /// Draws the aiming particles only when a player's ray trace within Range finds an agent; the
    /// trace is done once to check and again to read the position. It returns false whatever
    /// happens.
    /// </summary>
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        if (byEntity is EntityPlayer)
        {
            EntityPlayer entityPlayerCaster = (EntityPlayer)byEntity;
            if (RayTraceDestinationSelectedEntityAgent(entityPlayerCaster, Range) != null)
            {
                Vintagestory.API.MathTools.Vec3d spawnPos = RayTraceDestinationSelectedEntityAgent(entityPlayerCaster, Range).Pos.XYZ;
                int baseColorB = 20;
                int baseColorG = 10;
                int baseColorR = 20;
                int baseColorA = 220;
                // The colour components go in as B, G, R, A, and the numeric arguments after them
                // are passed to the particle helper unchanged.
                TrySpawnParticlesEntitySelectionSphere(entityPlayerCaster, 10, false, 250f, spawnPos, baseColorB, baseColorG, baseColorR, baseColorA, 15, 15, 55, 35, 0.75f);
            }
        }
        return false;
    }
    /// <summary>
    /// Works on entitySel as it is when the cast is released, which can differ from the agent the
    /// particles were drawn on. Each failure message suffix goes to the caster and ends the method.
    /// </summary>
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (entitySel != null)
        {
            EntityAgent agentEntity = entitySel.Entity as EntityAgent;
            if (agentEntity != null && agentEntity.Alive)
            {
                // A single Range value fills both distance parameters of the contact check.
                if (hasDirectContact(agentEntity, byEntity, Range, Range))
                {
                    // Adds the status-effect behaviour the first time this target is hit, giving
                    // the crowd-control attributes below an owning behaviour.
                    if (!entitySel.Entity.HasBehavior<dravolor.src.common.entitybehavior.EntityBehaviorSpecialStatusEffectRM>())
                    {
                        entitySel.Entity.AddBehavior(new dravolor.src.common.entitybehavior.EntityBehaviorSpecialStatusEffectRM(entitySel.Entity));
                    }
                    // Creatures without a task AI cannot be made to flee. They get
                    // "-notargetselected" and the method returns.
                    if (agentEntity.HasBehavior<Vintagestory.GameContent.EntityBehaviorTaskAI>())
                    {
                        // The timer is written as 120 only when it is currently 0, so stacking
                        // casts never resets a running timer.
                        if (entitySel.Entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 0) == 0)
                        {
                            entitySel.Entity.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 120 );
                        }
                        // The counter is raised before the immunity test, so refused casts still
                        // add to it. Example: the first three casts move it 0→1→2→3 and succeed;
                        // the fourth reaches 4 and gets "-yourtargetisimmune".
                        entitySel.Entity.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", entitySel.Entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", 0) + 1);

                        if (entitySel.Entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", 0) >= 4 )
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-yourtargetisimmune");
                            return;
                        }

                        // This parsed JSON object supplies both config parameters when the fear
                        // task is constructed.
                        string jsonstring = "{\"code\":\"EntityDecoBehavior\"}";
                        JToken jtoken = JToken.Parse(jsonstring);
                        JsonObject jobj = new JsonObject(jtoken);
                        if (agentEntity.HasBehavior<Vintagestory.GameContent.EntityBehaviorHealth>())
                        {
                            float targetMaximumHealth = agentEntity.GetBehavior<Vintagestory.GameContent.EntityBehaviorHealth>().MaxHealth;
                            // MaxHealth of exactly 50 is still affected, and anything above 50
                            // returns with "-targettoopowerful". Creatures that have no health
                            // behaviour bypass this limit.
                            if (targetMaximumHealth <= 50f)
                            {
                                if (byEntity is EntityPlayer)
                                {
                                    EntityPlayer entity = (EntityPlayer)byEntity;
                                    PlayerMessageGeneric(entity , "msg-world-startspelleffect-fear1");
                                }
                                // The AI task work happens on the server only; a client call gets
                                // no further than the message.
                                if (agentEntity.World.Side.IsServer())
                                {
                                    Vintagestory.GameContent.AiTaskManager taskmanager = agentEntity.GetBehavior<Vintagestory.GameContent.EntityBehaviorTaskAI>().TaskManager;
                                    // Stops each non-null task in ActiveTasksBySlot by its type so
                                    // that nothing competes with the fear task.
                                    if (taskmanager.ActiveTasksBySlot.Length > 0)
                                    {
                                        foreach (Vintagestory.API.Common.IAiTask task in taskmanager.ActiveTasksBySlot)
                                        {
                                            if (task != null)
                                            {
                                                taskmanager.StopTask(task.GetType());
                                            }
                                        }
                                    }

                                    // The caster becomes targetEntity, the entity the fear task is
                                    // built around.
                                    AiTaskSpellEffectFearRM knockbackPhysics = new AiTaskSpellEffectFearRM(agentEntity, jobj, jobj) { targetEntity = byEntity };
                                    taskmanager.AddTask(knockbackPhysics);

                                    // After registration the task is looked up by type,
                                    // targetEntity is set once more, and it is executed in slot 0.
                                    AiTaskSpellEffectFearRM executeknockbackPhysics = taskmanager.GetTask<AiTaskSpellEffectFearRM>();
                                    executeknockbackPhysics.targetEntity = byEntity;
                                    taskmanager.ExecuteTask(executeknockbackPhysics, 0);

                                    // The task is unregistered immediately after it starts, so
                                    // casts never accumulate fear task instances in the manager.
                                    taskmanager.RemoveTask(knockbackPhysics);
                                }
                            }
                            else
                            {
                                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targettoopowerful");
                                return;
                            }
                        }
                        else
                        {
                            // Identical steps to the health-gated branch, with no limit on how
                            // strong the target is.
                            if (byEntity is EntityPlayer)
                            {
                                EntityPlayer entity = (EntityPlayer)byEntity;
                               PlayerMessageGeneric(entity , "msg-world-startspelleffect-fear1");
                            }
                            if (agentEntity.World.Side.IsServer())
                            {
                                Vintagestory.GameContent.AiTaskManager taskmanager = agentEntity.GetBehavior<Vintagestory.GameContent.EntityBehaviorTaskAI>().TaskManager;
                                if (taskmanager.ActiveTasksBySlot.Length > 0)
                                {
                                    foreach (Vintagestory.API.Common.IAiTask task in taskmanager.ActiveTasksBySlot)
                                    {
                                        if (task != null)
                                        {
                                            taskmanager.StopTask(task.GetType());
                                        }
                                    }
                                }
                                AiTaskSpellEffectFearRM knockbackPhysics = new AiTaskSpellEffectFearRM(agentEntity, jobj, jobj) { targetEntity = byEntity };
                                taskmanager.AddTask(knockbackPhysics);

                                AiTaskSpellEffectFearRM executeknockbackPhysics = taskmanager.GetTask<AiTaskSpellEffectFearRM>();
                                executeknockbackPhysics.targetEntity = byEntity;
                                taskmanager.ExecuteTask(executeknockbackPhysics, 0);

                                taskmanager.RemoveTask(knockbackPhysics);
                            }
                        }

                    }
                    else
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                        return;
                    }
                }
                else
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targettoofar");
                    return;
                }
                // This runs only when the fear effect was applied to the target.
                RMHelpers.SendPacketSpellEffectEntityPos(entitySel.Entity.World, entitySel.Entity.Pos, entitySel.Entity.EntityId, 6.0f , Id, "");
                // The packet just above sends the target's position and id, 6.0 and the spell Id.
                // Sound and mana below apply only to a player caster.
                if (byEntity is EntityPlayer)
                {
                    EntityPlayer entity = (EntityPlayer)byEntity;
                    if (entity.World.Side.IsServer())
                    {
                        // The server plays this once at the caster's position with pitch 1, range
                        // 16 and volume 0.5.
                        entity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entity.Pos.X,entity.Pos.Y,entity.Pos.Z, null,1.0f,16f,0.5f);
                    }
                    // Mana is deducted after the effect is applied; isspellscrollIn tells the
                    // helper whether the cast came from a scroll.
                    ConsumeManaForSpell(entity, Id, isspellscrollIn);
                }
            }
            else
            {
                // Tells the two cases apart: a selection that is not an EntityAgent reports no
                // target, and a dead agent reports "-targetisdead".
                PlayerMessageSpellFailed(byEntity as EntityPlayer, agentEntity == null ? "-notargetselected" : "-targetisdead");
            }
        }
        else
        {
            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
        }
    }

    /// <summary>
    /// Cancelling is always permitted; neither cancelReason nor any other argument is examined.
    /// </summary>
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, Vintagestory.API.Common.EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
}
