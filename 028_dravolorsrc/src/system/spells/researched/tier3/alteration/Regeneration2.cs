/*
 * Defines a timed, light-essence tier 3 alteration buff that is cast on a chosen creature, NPC or
 * player, and lands on the caster when no agent is chosen. While casting, each step ray-traces
 * within Range and draws a green particle sphere around any agent it finds. On stop, it resolves
 * the recipient and applies the buff through the shared routine. It then starts a temporary
 * particle effect on the recipient, plays the completion sound on the server and shows a
 * completion burst on the client. A dead recipient makes the cast fail with a message, and mana is
 * charged only on a fresh cast.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Regeneration2 : SpellBase
    {
        public Regeneration2() : base(ESpellNames.regeneration2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.alteration.ToString();

            ManaCost = DravoLor.configSpell.REGENERATION2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.REGENERATION2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.REGENERATION2_BASE_DURATION;
            Stats = DravoLor.configSpell.REGENERATION2_BASE_STATS;

            BuffType = EnumBuffType.buff;

            BuffDurationType = EnumBuffDurationType.timed;

            // Among these alteration spells, only this one sets MoveWhileCasting.
            MoveWhileCasting = true;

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
            //Particles around the selected target
            if (byEntity is EntityPlayer casterPlayer)
            {
                // The sphere appears only when the ray trace finds an agent; when it finds
                // nothing, the step draws nothing.
                if (RayTraceDestinationSelectedEntityAgent(casterPlayer, Range) != null)
                {
                    Vec3d targetposition = RayTraceDestinationSelectedEntityAgent(casterPlayer, Range).Pos.XYZ;
                    // RGBA 20, 210, 20, 220 is a mostly opaque green; the completion bursts below
                    // use the same colour.
                    int redcolor = 20;
                    int greencolor = 210;
                    int bluecolor = 20;
                    int alphacolor = 220;

                    TrySpawnParticlesEntitySelectionSphere(casterPlayer, 10, false, 250, targetposition, redcolor, greencolor, bluecolor, alphacolor, 155, 25, 155, 35, 0.75f);
                }
            }

            // This always returns false after the particle step, whether or not a target was
            // found.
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
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityPlayer = (EntityPlayer)byEntity;

                bool isrestoringexistingbuff = IsRestoringExistingBuff(durationleftafterlogoutIn);

                // This is the restore recipient: the caster by default, or a selected companion
                // when restoring.
                EntityAgent entityagent = entityPlayer;

                if (isrestoringexistingbuff && entitySel?.Entity is EntityCompanionRM entitycompanionrm)
                {
                    entityagent = entitycompanionrm;
                }

                float effectiveduration = GetEffectiveDuration(entityPlayer, durationleftafterlogoutIn);
                float effectiveamount = GetModifiedStats(entityPlayer, this.Id);

                Entity destinationentity = RayTraceDestinationSelectedEntityAgent(entityPlayer, Range);

                // Target priority: a restore always goes back to the caster or the restored
                // companion. A fresh cast prefers the entity in entitySel and ray-traces only when
                // there is no selection.
                if (isrestoringexistingbuff)
                {
                    destinationentity = entityagent;
                }
                else
                {
                    if (entitySel != null)
                    {
                        destinationentity = entitySel.Entity;
                    }
                    else
                    {
                        destinationentity = RayTraceDestinationSelectedEntityAgent(entityPlayer, Range);
                    }
                }

                // A null result, or a selection that is not an EntityAgent, falls through to the
                // self-cast branch below instead of failing.
                if (destinationentity != null && destinationentity is EntityAgent)
                {
                    EntityAgent entityAgent = destinationentity as EntityAgent;
                    // A dead agent ends the cast with "-targetisdead": no buff, no sound and no
                    // mana cost.
                    if (entityAgent.Alive)
                    {
                        //If situation happening directly after login after log off while affected but less time left.
                        //time left is deducted only on player entity not creature/npc since it doesnt exist before login.
                        //in short its impossible to target your own player for receiving the effect for time remaining properly
                        //so fallglack it is, a new effect cast but with less time left.
                        if (durationleftafterlogoutIn > 0f)
                        {
                            // Worked case: with 40 seconds left at logout,
                            // durationleftafterlogoutIn is 40 and replaces the computed duration;
                            // at 0 the computed duration stands.
                            effectiveduration = durationleftafterlogoutIn;
                        }

                        // The recipient here may be another player, a creature, an NPC or a
                        // companion, not only the caster.
                        ApplyChangesTypeBuff(effectiveduration, StatusEffects, dic, entityAgent, isspellscrollIn, applyAsInfiniteIn);

                        // The visual effect runs for the same duration as the buff, including the
                        // shortened one taken from logout.
                        StatusEffects.StartTemporaryParticleEffect(entityAgent, Id, effectiveduration);

                        //Sound play
                        if (entityPlayer.World.Side.IsServer())
                        {
                            // The sound plays at the caster's position, not the target's, and
                            // unlike the other buffs here it also plays on a restore.
                            entityPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1.0f, 16, 1f);
                        }

                        // The completion burst is drawn only on the client and is centred on the
                        // target agent rather than on the caster.
                        if (entityPlayer.World.Side.IsClient())
                        {
                            int redcolor = 20;
                            int greencolor = 210;
                            int bluecolor = 20;
                            int alphacolor = 220;
                            TrySpawnParticlesEntityCompletionSphere(entityPlayer, 100, true, entityAgent.Pos.XYZ, redcolor, greencolor, bluecolor, alphacolor, 155, 25, 155, 35, 0.75f
                                );
                        }

                        //Mana fatigue
                        if (!isrestoringexistingbuff)
                        {
                            // Mana is skipped on a restore, so reapplying a remaining buff costs
                            // nothing.
                            ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);
                        }
                    }
                    else
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                    }
                }
                else
                {
                    //If no creature/NPC select target the player himself
                    if (entityPlayer.Alive)
                    {
                        if (durationleftafterlogoutIn > 0f)
                        {
                            effectiveduration = durationleftafterlogoutIn;
                        }

                        // This path mirrors the target branch above with the caster as recipient,
                        // including the logout-duration override just before it.
                        ApplyChangesTypeBuff(effectiveduration, StatusEffects, dic, entityPlayer, isspellscrollIn, applyAsInfiniteIn);

                        StatusEffects.StartTemporaryParticleEffect(entityPlayer, Id, effectiveduration);

                        //Sound play
                        if (entityPlayer.World.Side.IsServer())
                        {
                            entityPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1.0f, 16, 1f);
                        }

                        if (entityPlayer.World.Side.IsClient())
                        {
                            int redcolor = 20;
                            int greencolor = 210;
                            int bluecolor = 20;
                            int alphacolor = 220;
                            TrySpawnParticlesEntityCompletionSphere(entityPlayer, 100, true, entityPlayer.Pos.XYZ, redcolor, greencolor, bluecolor, alphacolor, 155, 25, 155, 35, 0.75f
                                );
                        }

                        //Mana fatigue
                        if (!isrestoringexistingbuff)
                        {
                            ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);
                        }
                    }
                    else
                    {
                        // A dead caster gets the same "-targetisdead" message, and nothing is
                        // applied or charged.
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                    }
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
