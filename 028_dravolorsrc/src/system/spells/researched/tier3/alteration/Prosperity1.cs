/*
 * Defines a timed, neutral-essence tier 3 alteration buff that adds one stat entry, oreDropRate,
 * and passes it to the shared buff routine. Mana cost, cast time, duration and strength are all
 * read from the spell config at construction. Only OnCastStop does any work. It picks the
 * recipient, builds the stat dictionary from the caster's modified strength and applies the buff.
 * On a fresh cast it also plays the completion sound on the server and charges mana; when an
 * existing buff is being restored, the sound and the mana cost are both skipped.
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
    public class Prosperity1 : SpellBase
    {
        public Prosperity1() : base(ESpellNames.prosperity1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.alteration.ToString();

            ManaCost = DravoLor.configSpell.PROSPERITY1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.PROSPERITY1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.PROSPERITY1_BASE_DURATION;
            Stats = DravoLor.configSpell.PROSPERITY1_BASE_STATS;

            BuffType = EnumBuffType.buff;

            BuffDurationType = EnumBuffDurationType.timed;

            EffectsOtherClosePlayers = true;

            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();

            // School holds "alteration" here, so the path resolves to
            // dravolor:sounds/effects/castcomplete-alteration.ogg; every spell in this set
            // builds its sound path the same way from its school.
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
            // A caster that is not an EntityPlayer gets nothing: no buff, no sound and no mana
            // cost.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityPlayer = (EntityPlayer)byEntity;

                bool isrestoringexistingbuff = IsRestoringExistingBuff(durationleftafterlogoutIn);

                EntityAgent entityagent = entityPlayer;

                // Only a restore call can send the buff to a selected EntityCompanionRM; on a
                // fresh cast the recipient is always the caster, whatever is selected.
                if (isrestoringexistingbuff && entitySel?.Entity is EntityCompanionRM entitycompanionrm)
                {
                    entityagent = entitycompanionrm;
                }

                float effectiveduration = GetEffectiveDuration(entityPlayer, durationleftafterlogoutIn);
                // The strength is always computed from the caster, even when a companion receives
                // the buff.
                float effectiveamount = GetModifiedStats(entityPlayer, this.Id);
                // dic is state held outside this method; clearing it first keeps entries from an
                // earlier cast out, so the buff carries exactly the oreDropRate key.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.oreDropRate.ToString()))
                {
                    dic.Add(EPlayerStats.oreDropRate.ToString(), effectiveamount);
                }
                // The last argument is true only on a fresh cast, so the shared routine can tell a
                // new cast from a restore.
                ApplyChangesTypeBuff(effectiveduration, StatusEffects, dic, entityagent, isspellscrollIn, applyAsInfiniteIn, !isrestoringexistingbuff);

                //Sound play
                if (!isrestoringexistingbuff)
                {
                    if (entityPlayer.World.Side.IsServer())
                    {
                        entityPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1.0f, 16, 1f);
                    }
                }

                //Mana fatigue
                if (!isrestoringexistingbuff)
                {
                    // Mana is charged after the buff is applied, with the scroll flag passed
                    // through unchanged.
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
