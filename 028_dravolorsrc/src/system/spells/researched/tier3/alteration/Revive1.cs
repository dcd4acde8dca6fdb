/*
 * Defines a tier 3 light-essence alteration spell that brings a dead creature, NPC or player back
 * to life with 1 health. Unlike the buff spells, it sets no duration or stats; it has only a mana
 * cost, a cast time and a range from config. During casting, each step ray-traces within Range and
 * draws a grey particle sphere on any agent it finds. The revive in OnCastStop, however, looks
 * only at entitySel, not at the ray trace. The revive itself runs on the server, animations are
 * reset on both sides, and mana is charged only when the revive goes ahead.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.alteration
{

    public class Revive1 : SpellBase
    {
        public Revive1() : base(ESpellNames.revive1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.alteration.ToString();

            ManaCost = DravoLor.configSpell.REVIVE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.REVIVE1_BASE_CASTTIME;
            // Range limits the ray trace that places the casting preview in OnCastStep.
            Range = DravoLor.configSpell.REVIVE1_BASE_RANGE;

            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();

            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(
          ItemSlot itemslot,
          EntityAgent byEntity,
          BlockSelection blockSel,
          EntitySelection entitySel,
          bool firstEvent,
          ref EnumHandHandling handling,
          bool isspellscrollIn,
          bool inprismofmagnificationIn,
          bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed,
          ItemSlot slot,
          EntityAgent byEntity,
          BlockSelection blockSel,
          EntitySelection entitySel,
          bool isspellscrollIn,
          bool inprismofmagnificationIn,
          bool inprismofduplicationIn)
        {
            //Easy particle test
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityPlayer = (EntityPlayer)byEntity;

                // The preview appears over any agent in range, alive or dead, so it does not show
                // whether the target can be revived.
                if (RayTraceDestinationSelectedEntityAgent(entityPlayer, Range) != null)
                {
                    Vintagestory.API.MathTools.Vec3d positon = RayTraceDestinationSelectedEntityAgent(entityPlayer, Range).Pos.XYZ;
                    // All four channels at 120 give a translucent grey, set apart from the green
                    // that Regeneration2 uses.
                    int redcolor = 120;
                    int greencolor = 120;
                    int bluecolor = 120;
                    int alphacolor = 120;

                    TrySpawnParticlesEntitySelectionSphere(entityPlayer, 10, false, 250, positon, redcolor, greencolor, bluecolor, alphacolor, 55, 55, 155, 135, 0.75f);
                }
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed,
          ItemSlot slot,
          EntityAgent byEntity,
          BlockSelection blockSel,
          EntitySelection entitySel,
          bool isspellscrollIn,
          bool inprismofmagnificationIn,
          bool inprismofduplicationIn,
          float durationleftafterlogoutIn,
          bool applyAsInfiniteIn = false)
        {
            // A caster that is not an EntityPlayer makes the spell do nothing at all.
            bool entityIsPlayer = byEntity is EntityPlayer;
            if (entityIsPlayer)
            {
                EntityPlayer entityPlayer = (EntityPlayer)byEntity;
                // entitySel must be non-null and hold an EntityAgent; a missing or non-agent
                // selection ends with "-notargetselected" and no mana cost.
                bool normalTargetSelection = entitySel != null && entitySel.Entity is EntityAgent;
                if (normalTargetSelection)
                {
                    //Entity agent (which can include Player, you should handle appropriately)
                    EntityAgent targetEntity = entitySel.Entity as EntityAgent;

                    //!targetEntity.Alive No especification of WHY target is dead so we allow this spell to come alive
                    //an entity with killed or starved reason
                    bool targetEntityNotAlive = !targetEntity.Alive;
                    // Any dead agent qualifies, whatever the cause of death; the only refusal is
                    // the harvested check below.
                    if (targetEntityNotAlive)
                    {
                        //No animals that were meat+hide+use with knife in this state, target invalid
                        if (targetEntity is not EntityPlayer && targetEntity.WatchedAttributes.HasAttribute("harvested"))
                        {
                            // Players are never refused by this check. Only non-player corpses
                            // with "harvested" among their watched attributes are rejected, and no
                            // mana is charged.
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                            return;
                        }

                        //On Server only the actual revive happen
                        if (entityPlayer.World.Side.IsServer())
                        {
                            //Revive ej change Alive
                            targetEntity.Revive();

                            //Set health float 1f will not do anything unless EntityBehaviorHealthSpawned behavior added this is needed also
                            EntityBehaviorHealth ebh = targetEntity.GetBehavior<EntityBehaviorHealth>();
                            // Health is set only when the entity has EntityBehaviorHealth; without
                            // that behavior, Revive() is the only change made.
                            if (ebh is not null)
                            {
                                // At 1 health, the revived entity is alive but left at minimal
                                // health.
                                ebh.Health = 1f;
                            }
                        }

                        // Both animation codes are stopped. These calls run on client and server
                        // alike, and the ?. operator skips an entity that has no AnimManager.
                        targetEntity.AnimManager?.StopAnimation("death");
                        targetEntity.AnimManager?.StopAnimation("die");
                        if (targetEntity.AnimManager != null)
                        {
                            // AnimationsDirty is flagged after the stops, so the manager sees that
                            // its animation state changed.
                            targetEntity.AnimManager.AnimationsDirty = true;
                        }

                        //Duration is 5 seconds fixed to make animation come back to idle, nothing said to depend on spell effect level
                        StatusEffects.StartTemporaryParticleEffect(targetEntity, Id, 5f);

                        //Not temporary revive of living entity is easily noticeable, chat message is needed
                        PlayerMessageGeneric(entityPlayer, "msg-world-startspelleffect-revive1");

                        // The sound plays at the target's position, whereas the buff spells play
                        // it at the caster.
                        if (targetEntity.World.Side.IsServer())
                        {
                            targetEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, targetEntity.Pos.X, targetEntity.Pos.Y, targetEntity.Pos.Z, null, 1.0f, 16, 1f);
                        }

                        //Mana fatigue
                        ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);
                    }
                    else
                    {
                        // A living target is rejected with "-targetisalive", and no mana is
                        // charged.
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisalive");
                    }
                }
                else
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed,
          ItemSlot slot,
          EntityAgent byEntity,
          BlockSelection blockSel,
          EntitySelection entitySel,
          EnumItemUseCancelReason cancelReason,
          bool isspellscrollIn,
          bool inprismofmagnificationIn,
          bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
