/*
 * An area fear effect: while casting, a dark particle sphere shows the reach around the caster.
 * When the cast stops, nearby non-player creatures in contact are each given the special status
 * behavior and a crowd-control counter. Creatures whose counter reaches four are reported as
 * immune, and processing stops there. The others, with low max health or no health behavior, have
 * their running AI tasks stopped and a temporary fear task started against the caster, on the
 * server only. At most six entities are examined per cast.
 */
using dravolor.src.common.entitybehavior;
using dravolor.src.common.entity.aitask.unique;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.evocation;

public class Terror1 : SpellBase
{
    public Terror1() :
        base(ESpellNames.terror1.ToString())
    {
        Tier = 3;
        EssenceType = ESpellEssenceType.dark.ToString();
        School = ESpellSchool.evocation.ToString();
        ManaCost = DravoLor.configSpell.FEAR1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.FEAR1_BASE_CASTTIME;
        Duration = DravoLor.configSpell.FEAR1_BASE_DURATION;
        Range = DravoLor.configSpell.TERROR1_BASE_RANGE;
        MoveWhileCasting = true;
        RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }
    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
    }
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        if (byEntity is EntityPlayer player)
        {
            int red = 20;
            int green = 10;
            int blue = 20;
            int alpha = 220;

            // The sphere is drawn around the caster with a radius of Range minus 0.5, so it sits
            // just inside the area that OnCastStop scans.
            TrySpawnParticlesEntityCompletionSphere(player, 6, false, player.Pos.XYZ, red, green, blue, alpha, 15, 15, 55, 35, Range - 0.5f);
        }

        return false;
    }
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        // affectedCount counts every living agent the loop reaches, and is compared against the
        // cap of 6 before each one.
        int affectedCount = 0;
        int affectedCountCap = 6;

        if (byEntity is EntityPlayer player)
        {
            // Only entities that AOEGetAllNonPlayerEntities returns within Range of the caster's
            // position are considered.
            foreach (var entity in AOEGetAllNonPlayerEntities(player, player.Pos.XYZ, Range))
            {
                if (affectedCount < affectedCountCap)
                {

                    if (entity is not EntityAgent entityAgent) continue;

                    if (entityAgent.Alive)
                    {
                        // hasDirectContact is checked with Range for both distance arguments;
                        // entities that fail it get no status or fear.
                        if (hasDirectContact(entityAgent, byEntity, Range, Range))
                        {
                            // The special status behavior is added once, on first contact, so
                            // repeated casts don't stack duplicate behaviors.
                            if (!entityAgent.HasBehavior<EntityBehaviorSpecialStatusEffectRM>())
                            {
                                entityAgent.AddBehavior(new EntityBehaviorSpecialStatusEffectRM(entityAgent));
                            }



                            // Only creatures with a task AI can be feared, since the fear works by
                            // injecting an AI task.
                            if (entityAgent.HasBehavior<EntityBehaviorTaskAI>())
                            {
                                // The crowd-control timer is set to 120 only when it reads 0, so
                                // casting again while it runs doesn't restart it.
                                if (entityAgent.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 0) == 0)
                                {
                                    entityAgent.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 120);
                                }

                                // The counter rises by one on every contact cast, whatever the
                                // creature's health. On casts 1 to 3 the counter reads 1 to 3 and
                                // the fear applies; on the 4th cast it reaches 4 and the creature
                                // counts as immune.
                                entityAgent.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", entityAgent.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", 0) + 1);

                                if (entityAgent.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", 0) >= 4)
                                {
                                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-yourtargetisimmune");

                                    // An immune target is skipped; the others are still processed.
                                    affectedCount++;
                                    continue;
                                }

                                // One attribute object holding code EntityDecoBehavior is passed
                                // as both configuration arguments of the fear task.
                                JToken token = JToken.Parse("{\"code\":\"EntityDecoBehavior\"}");
                                var attributes = new JsonObject(token);

                                if (entityAgent.HasBehavior<EntityBehaviorHealth>())
                                {
                                    var entityhealth = entityAgent.GetBehavior<EntityBehaviorHealth>().MaxHealth;

                                    // Only creatures with max health of 50 or less are feared. For
                                    // example, a creature with 40 max health flees, while one with
                                    // 80 gets nothing beyond the counter increment.
                                    if (entityhealth <= 50)
                                    {
                                        if (byEntity is EntityPlayer)
                                        {
                                            PlayerMessageGeneric(player, "msg-world-startspelleffect-fear1");
                                        }

                                        if (entityAgent.World.Side.IsServer())
                                        {
                                            var tasks = entityAgent.GetBehavior<EntityBehaviorTaskAI>().TaskManager;

                                            // Every active task in every slot is stopped by type
                                            // first, so the fear task isn't overridden by a
                                            // higher-priority task already running.
                                            if (tasks.ActiveTasksBySlot.Length > 0)
                                            {
                                                foreach (var task in tasks.ActiveTasksBySlot)
                                                {
                                                    if (task != null) //stops tasks of moving to the target and other stuff which all the highest prio ones seem to do and it allows the flee to work an not get blocked by something else
                                                    {
                                                        tasks.StopTask(task.GetType());
                                                    }
                                                }
                                            }

                                            // The fear task is built with the caster as the entity
                                            // to flee from and is registered with the task
                                            // manager.
                                            var temptask = new AiTaskSpellEffectFearRM(entityAgent, attributes, attributes);
                                            temptask.targetEntity = byEntity;

                                            tasks.AddTask(temptask);

                                            // GetTask returns a registered task of this type,
                                            // which may be another instance than temptask, so its
                                            // target is set as well before it is run in slot 0.
                                            var temptask2 = tasks.GetTask<AiTaskSpellEffectFearRM>();
                                            temptask2.targetEntity = byEntity;

                                            tasks.ExecuteTask(temptask2, 0);

                                            // temptask is removed from the manager's task list
                                            // right after it is started, so the fear task isn't
                                            // kept among the creature's registered tasks.
                                            tasks.RemoveTask(temptask);
                                        }
                                    }
                                }
                                else
                                {
                                    if (byEntity is EntityPlayer)
                                    {
                                        PlayerMessageGeneric(player, "msg-world-startspelleffect-fear1");
                                    }

                                    if (entityAgent.World.Side.IsServer())
                                    {
                                        var tasks = entityAgent.GetBehavior<EntityBehaviorTaskAI>().TaskManager;

                                        if (tasks.ActiveTasksBySlot.Length > 0)
                                        {
                                            foreach (var task in tasks.ActiveTasksBySlot)
                                            {
                                                if (task != null) //stops tasks of moving to the target and other stuff which all the highest prio ones seem to do and it allows the flee to work an not get blocked by something else
                                                {
                                                    tasks.StopTask(task.GetType());
                                                }
                                            }
                                        }

                                        var temptask = new AiTaskSpellEffectFearRM(entityAgent, attributes, attributes);
                                        temptask.targetEntity = byEntity;

                                        tasks.AddTask(temptask);

                                        var temptask2 = tasks.GetTask<AiTaskSpellEffectFearRM>();
                                        temptask2.targetEntity = byEntity;

                                        tasks.ExecuteTask(temptask2, 0);

                                        tasks.RemoveTask(temptask);
                                    }
                                }

                            }

                        }

                        affectedCount++;
                    }
                }
                else
                {
                    break;
                }
            }

            // The sound plays and mana is consumed once per cast.
            if (byEntity is EntityPlayer)
            {

                if (player.World.Side.IsServer())
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 0.5f);
                }
            }

            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }

    }
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Cancelling is always allowed and needs no cleanup.
        return true;
    }
}
