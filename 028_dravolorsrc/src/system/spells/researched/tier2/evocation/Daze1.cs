/*
 * Implements a light-essence evocation spell that stuns a targeted living creature by swapping its
 * AI for a daze task. While casting, OnCastStep only draws a particle sphere at whatever agent the
 * caster's ray trace hits. On release, OnCastStop checks the selection, liveness and reach, then
 * updates a crowd-control timer and counter stored in the target's WatchedAttributes. If the
 * target is not immune and not too strong, the server stops its active AI tasks and runs
 * AiTaskSpellEffectDazeRM against the caster. A success packet, the cast sound and the mana charge
 * follow.
 */
using dravolor.src.common.entity.aitask.unique;
using dravolor.src.system.enums;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Newtonsoft.Json.Linq;
using dravolor.src.system.abstracts;

namespace dravolor.src.system.spells.researched.tier2.evocation;

/// <summary>
/// Spell object whose values are fixed in the constructor and read by SpellBase; the cast callbacks
/// receive everything else as parameters.
/// </summary>
public class Daze1 : SpellBase
{
    /// <summary>
    /// Mana cost, cast time and range come from the DAZE1_* entries of DravoLor.configSpell, so
    /// balancing happens in config rather than here.
    /// </summary>
    public Daze1() : base(enums.spells.ESpellNames.daze1.ToString())
    {
        Tier = 2;
        EssenceType = enums.spells.ESpellEssenceType.light.ToString();
        School = enums.spells.ESpellSchool.evocation.ToString();
        ManaCost = DravoLor.configSpell.DAZE1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.DAZE1_BASE_CASTTIME;
        Range = DravoLor.configSpell.DAZE1_BASE_RANGE;
        MoveWhileCasting = true;
        RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();
        // School is "evocation", so the sound resolves to
        // dravolor:sounds/effects/castcomplete-evocation.ogg.
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }

    /// <summary>
    /// Nothing needs to happen when the cast begins; all feedback comes from the step and stop
    /// callbacks.
    /// </summary>
    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    { }
    /// <summary>
    /// Visual feedback only: the ray trace is run once as a null check and again for the position,
    /// and particles appear only for a player caster who is aiming at an agent within Range. It
    /// returns false on every path.
    /// </summary>
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        if (byEntity is EntityPlayer)
        {
            EntityPlayer entityPlayerCaster = (EntityPlayer)byEntity;
            if (RayTraceDestinationSelectedEntityAgent(entityPlayerCaster, Range) != null)
            {
                Vintagestory.API.MathTools.Vec3d spawnPos = RayTraceDestinationSelectedEntityAgent(entityPlayerCaster, Range).Pos.XYZ;
                int baseColorB = 150;
                int baseColorG = 150;
                int baseColorR = 100;
                int baseColorA = 220;
                // The four base colour components are handed over in B, G, R, A order, matching
                // the helper's parameter order. The count, radius and the trailing numbers are
                // passed through unchanged.
                TrySpawnParticlesEntitySelectionSphere(entityPlayerCaster, 10, false, 250f, spawnPos, baseColorB, baseColorG, baseColorR, baseColorA, 155, 125, 15, 35, 0.75f);
            }
        }
        return false;
    }
    /// <summary>
    /// Resolves the cast against entitySel, the entity selected at release time, not the particle
    /// ray trace. Each rejection sends a PlayerMessageSpellFailed suffix to the caster.
    /// </summary>
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (entitySel != null)
        {
            EntityAgent agentEntity = entitySel.Entity as EntityAgent;
            // A selection that is not an EntityAgent, or one that is dead, falls to the
            // "-targetisdead" message at the bottom.
            if (agentEntity != null && agentEntity.Alive)
            {
                // Range is passed as both distance arguments, so a single config value limits the
                // reach in both.
                if (hasDirectContact(agentEntity, byEntity, Range, Range))
                {
                    // The status-effect behaviour is attached on first contact so the
                    // crowd-control attributes below have an owner on the target; later casts
                    // reuse it.
                    if (!entitySel.Entity.HasBehavior<dravolor.src.common.entitybehavior.EntityBehaviorSpecialStatusEffectRM>())
                    {
                        entitySel.Entity.AddBehavior(new dravolor.src.common.entitybehavior.EntityBehaviorSpecialStatusEffectRM(entitySel.Entity));
                    }
                    // Only creatures driven by the task AI can be dazed. Targets without it, such
                    // as players, get "-notargetselected".
                    if (agentEntity.HasBehavior<Vintagestory.GameContent.EntityBehaviorTaskAI>())
                    {
                        // The timer is seeded to 120 only when it reads 0, so repeat casts do not
                        // extend an existing window.
                        if (entitySel.Entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 0) == 0)
                        {
                            entitySel.Entity.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 120 );
                        }
                        // The counter goes up before the immunity check, so casts that are
                        // rejected as immune still count. Example: counts 0, 1 and 2 become 1, 2
                        // and 3 and the daze applies; the fourth cast turns 3 into 4 and is
                        // refused.
                        entitySel.Entity.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", entitySel.Entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", 0) + 1);

                        if (entitySel.Entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", 0) >= 4 )
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-yourtargetisimmune");
                            return;
                        }

                        // A minimal JSON config, parsed into a JsonObject, is used as both
                        // configuration arguments of the AI task constructor.
                        string jsonstring = "{\"code\":\"EntityDecoBehavior\"}";
                        JToken jtoken = JToken.Parse(jsonstring);
                        JsonObject jobj = new JsonObject(jtoken);
                        if (agentEntity.HasBehavior<Vintagestory.GameContent.EntityBehaviorHealth>())
                        {
                            float targetMaximumHealth = agentEntity.GetBehavior<Vintagestory.GameContent.EntityBehaviorHealth>().MaxHealth;
                            // The strength gate is inclusive: MaxHealth 50 passes and 50.5 gets
                            // "-targettoopowerful". Targets with no health behaviour skip the gate
                            // and take the branch below.
                            if (targetMaximumHealth <= 50f)
                            {
                                if (byEntity is EntityPlayer)
                                {
                                    EntityPlayer entity = (EntityPlayer)byEntity;
                                    PlayerMessageGeneric(entity , "msg-world-startspelleffect-daze1");
                                }
                                // AI tasks run on the server, so on the client this branch only
                                // sends the chat message.
                                if (agentEntity.World.Side.IsServer())
                                {
                                    Vintagestory.GameContent.AiTaskManager taskmanager = agentEntity.GetBehavior<Vintagestory.GameContent.EntityBehaviorTaskAI>().TaskManager;
                                    // Every non-null active task is stopped by its type, which
                                    // clears whatever the creature was doing before the daze takes
                                    // over.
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

                                    // The daze task receives the caster as its targetEntity.
                                    AiTaskSpellEffectDazeRM knockbackPhysics = new AiTaskSpellEffectDazeRM(agentEntity, jobj, jobj) { targetEntity = byEntity };
                                    taskmanager.AddTask(knockbackPhysics);

                                    // The task is fetched back from the manager by type and its
                                    // target is assigned again before it is started in slot 0.
                                    AiTaskSpellEffectDazeRM executeknockbackPhysics = taskmanager.GetTask<AiTaskSpellEffectDazeRM>();
                                    executeknockbackPhysics.targetEntity = byEntity;
                                    taskmanager.ExecuteTask(executeknockbackPhysics, 0);

                                    // The task is unregistered right after ExecuteTask, so each
                                    // cast adds and removes its own instance rather than leaving
                                    // one in the task list.
                                    taskmanager.RemoveTask(knockbackPhysics);
                                }
                            }
                            else
                            {
                                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targettoopowerful");
                            }
                        }
                        else
                        {
                            // Same sequence as the health-checked branch, applied without any
                            // strength limit.
                            if (byEntity is EntityPlayer)
                            {
                                EntityPlayer entity = (EntityPlayer)byEntity;
                               PlayerMessageGeneric(entity , "msg-world-startspelleffect-daze1");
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
                                AiTaskSpellEffectDazeRM knockbackPhysics = new AiTaskSpellEffectDazeRM(agentEntity, jobj, jobj) { targetEntity = byEntity };
                                taskmanager.AddTask(knockbackPhysics);

                                AiTaskSpellEffectDazeRM executeknockbackPhysics = taskmanager.GetTask<AiTaskSpellEffectDazeRM>();
                                executeknockbackPhysics.targetEntity = byEntity;
                                taskmanager.ExecuteTask(executeknockbackPhysics, 0);

                                taskmanager.RemoveTask(knockbackPhysics);
                            }
                        }

                    }
                    else
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                    }
                }
                else
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targettoofar");
                }
                // Reached for every living target except after the immunity return, including
                // after the too-far, too-powerful and no-AI messages above. The packet carries the
                // target's position and id, 6.0 and this spell's Id.
                RMHelpers.SendPacketSpellEffectEntityPos(entitySel.Entity.World, entitySel.Entity.Pos, entitySel.Entity.EntityId, 6.0f , Id, "");
                if (byEntity is EntityPlayer)
                {
                    EntityPlayer entity = (EntityPlayer)byEntity;
                    if (entity.World.Side.IsServer())
                    {
                        // Played once by the server at the caster's position with pitch 1, range
                        // 16 and volume 0.5.
                        entity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entity.Pos.X,entity.Pos.Y,entity.Pos.Z, null,1.0f,16f,0.5f);
                    }
                    // Mana is charged only for player casters; isspellscrollIn is passed along so
                    // the helper can treat scroll casts differently.
                    ConsumeManaForSpell(entity, Id, isspellscrollIn);
                }
            }
            else
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
            }
        }
        else
        {
            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
        }
    }

    /// <summary>
    /// Always allows the cast to be cancelled, whatever cancelReason says.
    /// </summary>
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, Vintagestory.API.Common.EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
}
