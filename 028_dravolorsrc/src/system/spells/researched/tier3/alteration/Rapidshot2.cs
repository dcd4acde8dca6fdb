/*
 * Defines a timed, light-essence tier 3 alteration buff that raises four ranged-weapon stats at
 * once: bow drawing strength, ranged damage, ranged speed and ranged accuracy. Its values come
 * from the spell config at construction, and only OnCastStop acts. It picks the recipient, which
 * is the caster, or a selected companion when restoring. It then computes one strength from the
 * caster, writes that same number under all four keys and applies the buff. The sound and the mana
 * cost happen only on a fresh cast, never when an existing buff is restored.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Rapidshot2 : SpellBase
    {
        public Rapidshot2() : base(ESpellNames.rapidshot2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.alteration.ToString();

            ManaCost = DravoLor.configSpell.RAPIDSHOT2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RAPIDSHOT2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RAPIDSHOT2_BASE_DURATION;
            Stats = DravoLor.configSpell.RAPIDSHOT2_BASE_STATS;

            BuffType = EnumBuffType.buff;

            BuffDurationType = EnumBuffDurationType.timed;

            EffectsOtherClosePlayers = true;

            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();

            // With School equal to "alteration", this resolves to
            // dravolor:sounds/effects/castcomplete-alteration.ogg.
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
            // Casters that are not EntityPlayer are ignored: no buff, no sound and no mana cost.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityPlayer = (EntityPlayer)byEntity;

                bool isrestoringexistingbuff = IsRestoringExistingBuff(durationleftafterlogoutIn);

                EntityAgent entityagent = entityPlayer;

                // The recipient switches to a selected EntityCompanionRM only while restoring; a
                // fresh cast always buffs the caster.
                if (isrestoringexistingbuff && entitySel?.Entity is EntityCompanionRM entitycompanionrm)
                {
                    entityagent = entitycompanionrm;
                }

                float effectiveduration = GetEffectiveDuration(entityPlayer, durationleftafterlogoutIn);
                // A single value feeds all four stats. If GetModifiedStats returns 0.2, each of
                // the four keys gets 0.2, so they cannot be tuned apart here.
                float effectiveamount = GetModifiedStats(entityPlayer, this.Id);
                // dic lives outside this method and is cleared first, so after these steps it
                // holds exactly the four ranged keys and nothing from a previous cast.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.bowDrawingStrength.ToString()))
                {
                    dic.Add(EPlayerStats.bowDrawingStrength.ToString(), effectiveamount);
                }
                if (!dic.ContainsKey(EPlayerStats.rangedWeaponsDamage.ToString()))
                {
                    dic.Add(EPlayerStats.rangedWeaponsDamage.ToString(), effectiveamount);
                }
                if (!dic.ContainsKey(EPlayerStats.rangedWeaponsSpeed.ToString()))
                {
                    dic.Add(EPlayerStats.rangedWeaponsSpeed.ToString(), effectiveamount);
                }
                if (!dic.ContainsKey(EPlayerStats.rangedWeaponsAcc.ToString()))
                {
                    dic.Add(EPlayerStats.rangedWeaponsAcc.ToString(), effectiveamount);
                }
                // The final argument is true only for a fresh cast and false when an existing buff
                // is being restored.
                ApplyChangesTypeBuff(effectiveduration, StatusEffects, dic, entityagent, isspellscrollIn, applyAsInfiniteIn, !isrestoringexistingbuff);

                //Sound play
                if (!isrestoringexistingbuff)
                {
                    // Only the server side starts the sound; on the client this step is skipped.
                    if (entityPlayer.World.Side.IsServer())
                    {
                        entityPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1.0f, 16, 1f);
                    }
                }

                //Mana fatigue
                if (!isrestoringexistingbuff)
                {
                    // Mana is charged only on a fresh cast, after the buff and the sound.
                    ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);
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
