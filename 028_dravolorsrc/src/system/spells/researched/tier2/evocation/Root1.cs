/*
 * Roots a weak, living creature in place by swapping out its AI. While the cast is held,
 * OnCastStep traces the caster's aim and draws a particle sphere on the creature found within
 * Range. On release, OnCastStop checks the selection, distance, AI, repeat count and strength of
 * the target. Then, on the server only, it stops every running AI task and starts a root task
 * aimed at the caster. Repeat casts on one creature are tracked in two watched attributes, a timer
 * and a counter. The sound and mana cost follow for any live target except an immune one.
 */
using Newtonsoft.Json.Linq;
using dravolor.src.common.entity.aitask.unique;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.evocation;

/// <summary>
/// Stats are read from the spell config at construction. Range is used twice: as the aim trace
/// distance in OnCastStep and as both distance limits of the contact check in OnCastStop.
/// </summary>
public class Root1 : SpellBase
{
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
        // The path is built from the school name, so every evocation spell shares the
        // castcomplete-evocation.ogg sound.
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"{ModAPI.Domain}:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    /// <summary>
    /// Nothing happens when the cast starts; all the work is in the step and stop handlers.
    /// </summary>
    public override void OnCastStart(
        ItemSlot itemslot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool firstEvent,
        ref EnumHandHandling handling,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn
    ) { }

    /// <summary>
    /// Runs repeatedly while the cast is held and only draws feedback; it writes no game state.
    /// </summary>
    public override bool OnCastStep(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn
    )
    {
        // Only players get the preview, and only when the trace finds an entity agent within Range
        // of their aim.
        if (byEntity is EntityPlayer entityPlayer && RayTraceDestinationSelectedEntityAgent(entityPlayer, Range) is not null)
        {
            Vec3d selectedEntityPos = RayTraceDestinationSelectedEntityAgent(entityPlayer, Range).Pos.XYZ;

            int color_r = 100;
            int color_g = 60;
            int color_b = 30;
            int color_a = 220;

            // Draws a brownish sphere of particles at the traced creature's position, so the
            // caster can see which creature the release will act on.
            TrySpawnParticlesEntitySelectionSphere(entityPlayer,
                                                    10,
                                                    false,
                                                    250f,
                                                    selectedEntityPos,
                                                    color_r,
                                                    color_g,
                                                    color_b,
                                                    color_a,
                                                    15,
                                                    15,
                                                    5,
                                                    35,
                                                    0.75f);
        }

        return false;
    }

    /// <summary>
    /// Applies the root when the cast is released. A missing selection or a dead or non-agent
    /// target only sends a message and costs nothing. The no-AI and too-powerful branches send
    /// their message and then still fall through to the sound and mana step at the end. The
    /// too-far and immunity branches return early and skip both.
    /// </summary>
    public override void OnCastStop(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn,
        float durationleftafterlogoutIn,
        bool applyAsInfiniteIn = false
    )
    {
        //Ensure that there is a entityselection
        if (entitySel is not null)
        {
            //Get target entity
            EntityAgent targetEntity = entitySel.Entity as EntityAgent;

            //The target must be alive
            if (targetEntity is not null && targetEntity.Alive == true)
            {

                // Range is passed as both distance arguments. A target beyond it gets the too-far
                // message, but the cast still plays its sound and costs mana.
                if (hasDirectContact(targetEntity, byEntity, Range, Range) == true)
                {

                    // The special status behavior is attached on first use, before any
                    // crowd-control attributes are written. A creature that already has one is not
                    // given a second.
                    if (entitySel.Entity.HasBehavior<EntityBehaviorSpecialStatusEffectRM>() == false)
                    {
                        entitySel.Entity.AddBehavior(new EntityBehaviorSpecialStatusEffectRM(entitySel.Entity));
                    }

                    // The root works by replacing running AI tasks, so creatures without a task AI
                    // behavior cannot be rooted and get the no-target message instead.
                    if (targetEntity.HasBehavior<EntityBehaviorTaskAI>())
                    {

                        // The timer is set to 120 only when it reads 0, so a cast on a creature
                        // that is still affected does not restart it.
                        if (entitySel.Entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 0) == 0)
                        {
                            //Init timer
                            entitySel.Entity.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 120);
                        }

                        //Increment diminishing counter
                        entitySel.Entity.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", entitySel.Entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", 0) + 1);




                        // The counter is raised on every cast that reaches this point, including
                        // casts later refused as too powerful. Trace for a fresh creature: the
                        // counter goes 0 to 1, then 2, then 3, and each of those casts passes. The
                        // fourth cast makes it 4, fails this test and reports the target immune.
                        // Every further cast keeps raising it for as long as nothing resets it.
                        if (entitySel.Entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", 0) < 4)
                        {
                            //Prepare decoy-ai-package
                            JToken _decojsonai = JToken.Parse(@"{""code"":""EntityDecoBehavior""}");
                            // A minimal task config holding only a code field. It is handed to the
                            // root task constructor as both of its JSON arguments and is parsed
                            // again on every cast.
                            JsonObject aisettingjson = new JsonObject(_decojsonai);

                            //Check if enemy has health-behavior
                            if (targetEntity.HasBehavior<EntityBehaviorHealth>() == true)
                            {

                                //Get max health of targetEntity
                                float maxhealthTargetEntity = targetEntity.GetBehavior<EntityBehaviorHealth>().MaxHealth;

                                //Check if target is powerful; if so, root is not possible
                                if (maxhealthTargetEntity <= 50)
                                {
                                    // Reached only for a max health of 50 or less: a creature with
                                    // 50 is rooted, one with 50.5 is refused. The start message is
                                    // sent on whichever side runs this, while the AI change below
                                    // happens only on the server.
                                    if (byEntity is EntityPlayer byPlayer)
                                    {
                                        PlayerMessageGeneric(byPlayer, "msg-world-startspelleffect-root1");
                                    }

                                    // AI tasks are driven from the server, so the client skips the
                                    // task swap entirely.
                                    if (targetEntity.World.Side.IsServer() == true)
                                    {
                                        //Manager for AI-Task
                                        AiTaskManager taskManager = targetEntity.GetBehavior<EntityBehaviorTaskAI>().TaskManager;

                                        //Stop all AI-tasks
                                        if (taskManager.ActiveTasksBySlot.Length > 0)
                                        {
                                            // Each occupied slot's task is stopped by its type so
                                            // that nothing else keeps running alongside the root.
                                            // Slots may hold null and are skipped.
                                            foreach (var task in taskManager.ActiveTasksBySlot)
                                            {
                                                if (task is not null)
                                                {
                                                    taskManager.StopTask(task.GetType());
                                                }
                                            }
                                        }

                                        //Add new AI-Task
                                        AiTaskSpellEffectRootRM aimovementtask =
                                            new AiTaskSpellEffectRootRM(targetEntity, aisettingjson, aisettingjson) { targetEntity = byEntity };

                                        // The root task is created with the caster as its target
                                        // and registered, so the manager can hand it back below.
                                        taskManager.AddTask(aimovementtask);


                                        // The registered task is fetched back, its target is set
                                        // to the caster again, and it is started in slot 0.
                                        AiTaskSpellEffectRootRM? aimovementtaskref = taskManager.GetTask<AiTaskSpellEffectRootRM>();
                                        aimovementtaskref.targetEntity = byEntity;
                                        taskManager.ExecuteTask(aimovementtaskref, 0);
                                        // Removal comes last because GetTask above needs the task
                                        // still registered in order to find it.
                                        taskManager.RemoveTask(aimovementtask);
                                    }
                                }
                                else
                                {
                                    // A target above 50 max health is refused here, but the code
                                    // still falls through to the sound and the mana cost.
                                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targettoopowerful");
                                }

                            }
                            else
                            {
                                // Creatures without a health behavior skip the strength check and
                                // are rooted exactly like weak ones.
                                if (byEntity is EntityPlayer byPlayer)
                                {
                                    PlayerMessageGeneric(byPlayer, "msg-world-startspelleffect-root1");
                                }

                                if (targetEntity.World.Side.IsServer() == true)
                                {
                                    //Manager for AI-Task
                                    AiTaskManager taskManager = targetEntity.GetBehavior<EntityBehaviorTaskAI>().TaskManager;

                                    //Stop all AI-tasks
                                    if (taskManager.ActiveTasksBySlot.Length > 0)
                                    {
                                        foreach (var task in taskManager.ActiveTasksBySlot)
                                        {
                                            if (task is not null)
                                            {
                                                taskManager.StopTask(task.GetType());
                                            }
                                        }
                                    }

                                    //Add new AI-Task
                                    AiTaskSpellEffectRootRM aimovementtask =
                                        new AiTaskSpellEffectRootRM(targetEntity, aisettingjson, aisettingjson) { targetEntity = byEntity };

                                    taskManager.AddTask(aimovementtask);


                                    AiTaskSpellEffectRootRM? aimovementtaskref = taskManager.GetTask<AiTaskSpellEffectRootRM>();
                                    aimovementtaskref.targetEntity = byEntity;
                                    taskManager.ExecuteTask(aimovementtaskref, 0);
                                    taskManager.RemoveTask(aimovementtask);
                                }



                            }


                        }
                        else
                        {
                            // The immune case is the only failure after a live target that returns
                            // here, so it plays no sound and costs no mana.
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-yourtargetisimmune");
                            return;
                        }
                    }
                    else
                    {
                        // Reached when the creature has no task AI behavior.
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                    }



                }
                else
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targettoofar");
                    return;
                }

                //Play sound
                if (byEntity is EntityPlayer player)
                {
                    // The completion sound is issued only by the server.
                    if (player.World.Side.IsServer() == true)
                    {
                        player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful,
                                                        player.Pos.X,
                                                        player.Pos.Y,
                                                        player.Pos.Z,
                                                        null,
                                                        1,
                                                        16,
                                                        0.5f);
                    }

                    // Mana is charged for every live, non-immune target in range, whether or not
                    // the root was applied. isspellscrollIn is passed through to
                    // ConsumeManaForSpell.
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }

            }
            else
            {
                // Also reached when the selected entity is not an EntityAgent, since the as cast
                // above then gives null.
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
            }


        }
        else
        {
            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
        }

    }

    /// <summary>
    /// Always returns true and does no cleanup, because nothing is set up before OnCastStop.
    /// </summary>
    public override bool OnCastCancel(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        EnumItemUseCancelReason cancelReason,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn
    )
    {
        return true;
    }
}
