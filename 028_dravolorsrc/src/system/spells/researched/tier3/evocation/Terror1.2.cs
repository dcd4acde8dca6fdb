/*
 * Casts a dark fear spell around the caster. While the spell is held, each step spawns a particle
 * sphere just inside Range. On stop, it gathers non-player entities within Range and handles up to
 * six living agents. An agent in direct contact gets a status-effect behaviour. If it has task AI,
 * a crowd-control counter is raised and the target becomes immune at 4. Otherwise a fear AI task
 * aimed at the caster is run on the server. Particles are sent for each handled agent. The sound
 * and mana charge happen once per cast.
 */
using Newtonsoft.Json.Linq;
using dravolor.src.common.blocks.custom;
using dravolor.src.common.entity.aitask.unique;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.evocation
{
    public class Terror1 : SpellBase
    {
        /// <summary>
        /// Mana cost, cast time and duration come from the FEAR1 config entries, and range comes
        /// from TERROR1.
        /// </summary>
        public Terror1() : base(ESpellNames.terror1.ToString())
        {
            Tier = (int)ESpellTier.Tier3;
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

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Particles are spawned on every cast step for a player caster. The sphere radius is
            // Range - 0.5, so a Range of 10 gives 9.5.
            if (byEntity is EntityPlayer player)
            {
                int mincircle = 20;
                int maxcircle = 10;
                int minrange = 20;
                int maxrange = 220;
                TrySpawnParticlesEntityCompletionSphere(player, 6, false, player.Pos.XYZ, mincircle, maxcircle, minrange, maxrange, 15, 15, 55, 35, Range - 0.5f);
            }
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // anzmob counts every living EntityAgent reached, up to the six slots.
            int anzmob = 0;
            // Once six agents have been counted, the next entity reached ends the loop through the
            // break below.
            int maxmob = 6;
            if (byEntity is EntityPlayer player)
            {
                // The candidates are all non-player entities that AOEGetAllNonPlayerEntities
                // returns within Range of the caster's position.
                foreach (Entity item in this.AOEGetAllNonPlayerEntities(player, player.Pos.XYZ, Range))
                {
                    if (anzmob < maxmob)
                    {
                        // Non-agent entities are skipped without taking one of the six slots.
                        if (item is not EntityAgent)
                        {
                            continue;
                        }
                        EntityAgent entity = item as EntityAgent;
                        {
                            // Dead agents get no effect and no particles, and they do not take a
                            // slot.
                            if (entity.Alive)
                            {
                                // Only targets with direct contact within Range in both axes are
                                // affected. Others still get particles further down.
                                if (hasDirectContact(entity, byEntity, Range, Range))
                                {
                                    // The status-effect behaviour is attached only if it is
                                    // missing, so repeated casts reuse the one already there.
                                    if (!entity.HasBehavior<EntityBehaviorSpecialStatusEffectRM>())
                                    {
                                        entity.AddBehavior(new EntityBehaviorSpecialStatusEffectRM(entity));
                                    }
                                    // Agents without task AI keep the added behaviour and still
                                    // get particles, but get no counter and no fear.
                                    if (entity.HasBehavior<EntityBehaviorTaskAI>())
                                    {
                                        // The timer is set to 120 only when it reads 0, so a hit
                                        // on a target whose timer is already running does not
                                        // restart it.
                                        if (entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 0) == 0)
                                        {
                                            entity.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 120);
                                        }
                                        // The counter is raised before the check. Hits 1 to 3 go
                                        // on to fear, and the hit that brings it to 4, and every
                                        // hit after, is refused.
                                        entity.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", 0) + 1);
                                        if (entity.WatchedAttributes.GetInt("entity-watchedattribute-specialstatus-crowdcontrol-counter_rm", 0) >= 4) // max 4 crowd control effects, then immune
                                        {
                                            // The refusal message goes to the caster, and the rest
                                            // of the cast continues.
                                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-yourtargetisimmune");
                                            // An immune target is skipped. Later entities in the
                                            // list are still processed for this cast.
                                            anzmob++;
                                            continue;
                                        }
                                        // A single JSON object with code "EntityDecoBehavior" is
                                        // passed as both config arguments of the fear task.
                                        var selectedJson = JToken.Parse("{\"code\":\"EntityDecoBehavior\"}");
                                        JsonObject json = new JsonObject(selectedJson);
                                        // With a health behaviour, only targets with MaxHealth of
                                        // 50 or less are feared. A target with 60 gets no fear and
                                        // no message, but its counter was already raised and it
                                        // still gets particles.
                                        if (entity.HasBehavior<EntityBehaviorHealth>()) //hp blow 50 fear
                                        {
                                            float maxhealth = entity.GetBehavior<EntityBehaviorHealth>().MaxHealth;
                                            if (maxhealth <= 50)
                                            {
                                                // Inside the player branch this check always passes,
                                                // so the caster is messaged for every feared target.
                                                if (byEntity is EntityPlayer)
                                                {
                                                    PlayerMessageGeneric(player, "msg-world-startspelleffect-fear1");
                                                }
                                                // The AI task changes run only on the server.
                                                if (entity.World.Side.IsServer())
                                                {
                                                    AiTaskManager taskManager = entity.GetBehavior<EntityBehaviorTaskAI>().TaskManager;
                                                    // Every non-null active task is stopped by its type
                                                    // before the fear task starts.
                                                    if (taskManager.ActiveTasksBySlot.Length != 0)
                                                    {
                                                        foreach (var task in taskManager.ActiveTasksBySlot) //clean shooting task for spell effegt
                                                        {
                                                            if (task != null)
                                                            {
                                                                taskManager.StopTask(task.GetType());
                                                            }
                                                        }
                                                    }
                                                    // The fear task is added, fetched back by type,
                                                    // given the caster as target, executed in slot 0,
                                                    // and then removed. Registering it only around
                                                    // ExecuteTask keeps fear tasks from piling up in the
                                                    // manager across casts.
                                                    AiTaskSpellEffectFearRM bar = new AiTaskSpellEffectFearRM(entity, json, json);
                                                    bar.targetEntity = byEntity;
                                                    taskManager.AddTask(bar);
                                                    var as2 = taskManager.GetTask<AiTaskSpellEffectFearRM>();
                                                    as2.targetEntity = byEntity;
                                                    taskManager.ExecuteTask(as2, 0);
                                                    taskManager.RemoveTask(bar);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Agents without a health behaviour are feared
                                            // whatever their health, using the same task sequence.
                                            if (byEntity is EntityPlayer)
                                            {
                                                PlayerMessageGeneric(player, "msg-world-startspelleffect-fear1");
                                            }
                                            if (entity.World.Side.IsServer())
                                            {
                                                AiTaskManager taskManager = entity.GetBehavior<EntityBehaviorTaskAI>().TaskManager;
                                                if (taskManager.ActiveTasksBySlot.Length != 0)
                                                {
                                                    foreach (var task in taskManager.ActiveTasksBySlot) //clean shooting task for spell effegt
                                                    {
                                                        if (task != null)
                                                        {
                                                            taskManager.StopTask(task.GetType());
                                                        }
                                                    }
                                                }
                                                AiTaskSpellEffectFearRM bar = new(entity, json, json);
                                                bar.targetEntity = byEntity;
                                                taskManager.AddTask(bar);
                                                var as2 = taskManager.GetTask<AiTaskSpellEffectFearRM>();
                                                as2.targetEntity = byEntity;
                                                taskManager.ExecuteTask(as2, 0);
                                                taskManager.RemoveTask(bar);
                                            }
                                        }

                                    }
                                }
                                // Particles are sent for every living agent processed, including
                                // out-of-contact ones.
                                RMHelpers.SendPacketSpellEffectEntityPos(entity.World, entity.Pos, entity.EntityId, delay: 6, Id); //paket to play paritcles
                                // The slot count rises for every living agent reached, whether in
                                // contact or not, so out-of-contact agents also use up the six
                                // slots.
                                anzmob++;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                // The sound plays and mana is consumed once per cast, whatever the number of targets.
                if (byEntity is EntityPlayer)
                {
                    if (player.World.Side.IsServer())
                    {
                        player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, pitch: 1, range: 16, volume: 0.5f);
                    }
                }
                // Mana is charged even when no entity was affected.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling a cast is always allowed.
            return true;
        }
    }
}
