/*
 * Grants a timed retaliation buff when the cast is released. OnCastStop picks the target, resolves
 * the duration and hands the stat dictionary to ApplyChangesTypeBuff. On a fresh cast only, it
 * also plays the success sound and charges mana. A positive leftover duration from a logout marks
 * a restore: the buff is then reapplied without cost and may land on a companion instead of the
 * caster.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using static System.Collections.Specialized.BitVector32;

namespace dravolor.src.system.spells.researched.tier2.evocation
{
    public class SpikeShield1 : SpellBase
    {
        /// <summary>
        /// Reads its base cost, cast time, duration and damage from the spell config.
        /// EffectsOtherClosePlayers is switched on, and the sound path resolves to
        /// castcomplete-evocation.ogg from the school.
        /// </summary>
        public SpikeShield1() : base(ESpellNames.spikeshield1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.evocation.ToString();

            this.ManaCost = DravoLor.configSpell.SPIKESHIELD1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SPIKESHIELD1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.SPIKESHIELD1_BASE_DURATION;
            this.Damage = DravoLor.configSpell.SPIKESHIELD1_BASE_DAMAGE;

            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                // This flag depends on durationleftafterlogoutIn alone. It is reused below to gate
                // the companion target, the sound, the last buff argument and the mana charge.
                bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent effectTarget = byPlayer;

                // The target is the caster unless a buff is being restored and the selected entity
                // is a companion. A fresh cast aimed at a companion still buffs the caster.
                if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM companionEntity)
                {
                    effectTarget = companionEntity;
                }

                float durationNew = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);
                float moddedDamageSpell = GetModifiedStats(byPlayer, this.Id);

                // Cleared so that stats from an earlier cast on this instance are not passed on.
                // Nothing is added afterwards, so the dictionary goes in empty.
                this.dic.Clear();

                ApplyChangesTypeBuff(durationNew, StatusEffects, dic, effectTarget, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

                if (!isRestoringExistingBuff && byPlayer.World.Side.IsServer()) byPlayer.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16f, 1f);

                // Skipping the charge on a restore means a buff brought back after a logout does
                // not cost mana a second time.
                if (!isRestoringExistingBuff) ConsumeManaForSpell(byPlayer, this.Id, isspellscrollIn);

            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }


    }
}
