/*
 * Spell scroll exhaustion is a timed, tier 0 debuff spell built from the SPELLSCROLLEXHAUSTION
 * config values. Its stop handler checks the blended immunitytospellscrollexhaustion stat of the
 * casting player and returns early when it is above 1. Otherwise it clears the working dictionary
 * and applies the debuff for either the time left from logout or the configured duration. It
 * forwards the scroll flag it was given.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;

using Vintagestory.API.Common;


namespace dravolor.src.system.spells.global.debuff.generic
{
    public class SpellScrollExhaustion : SpellBase
    {
        public SpellScrollExhaustion() : base(ESpellNames.spellscrollexhaustion.ToString())
        {
            this.Tier = 0;
            this.School = ESpellSchool.none.ToString();

            this.ManaCost = DravoLor.configSpell.SPELLSCROLLEXHAUSTION_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SPELLSCROLLEXHAUSTION_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.SPELLSCROLLEXHAUSTION_BASE_DURATION;
            this.Damage = DravoLor.configSpell.SPELLSCROLLEXHAUSTION_BASE_DAMAGE;
            this.Stats = DravoLor.configSpell.SPELLSCROLLEXHAUSTION_BASE_STATS;
            this.Range = DravoLor.configSpell.SPELLSCROLLEXHAUSTION_BASE_RANGE;

            this.BuffType = enums.EnumBuffType.debuff;
            this.BuffDurationType = enums.EnumBuffDurationType.timed;
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// The step handler reports false on every tick and does nothing else.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                // Checked first, so an immune player never reaches the dictionary clear or the
                // apply call.
                float immunity = player.Stats.GetBlended("immunitytospellscrollexhaustion");

                // A blended value of 1.0 is not enough to block; only values above 1, such as
                // 1.01, skip the debuff.
                if (immunity > 1)
                {
                    return;
                }

                // dic is instance state; clearing it keeps entries from earlier casts out of this
                // one.
                this.dic.Clear();

                // A leftover of 700 applies for 700; a leftover of 0 applies for this.Duration.
                float durationMs = (durationleftafterlogoutIn > 0) ? durationleftafterlogoutIn : this.Duration;

                this.ApplyChangesTypeBuffSingleTarget(durationMs, this.StatusEffects, this.dic, player, isspellscrollIn, false);

            }
        }

        /// <summary>
        /// Cancellation is always allowed, since nothing was prepared that would need undoing.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

    }
}
