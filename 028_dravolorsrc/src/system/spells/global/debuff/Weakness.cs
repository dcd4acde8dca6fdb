/*
 * Weakness is a timed debuff with tier 0 and no school, and it takes every numeric setting from
 * the spell config at construction. The cast completes in the stop handler. That handler puts the
 * effect on a player caster for either the configured duration or the time left over from logout.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;

using Vintagestory.API.Common;

namespace dravolor.src.system.spells.global.debuff
{
    public class Weakness : SpellBase
    {
        public Weakness() : base(ESpellNames.weakness.ToString())
        {
            this.Tier = 0;
            this.School = ESpellSchool.none.ToString();

            this.ManaCost = DravoLor.configSpell.WEAKNESS_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.WEAKNESS_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.WEAKNESS_BASE_DURATION;
            this.Damage = DravoLor.configSpell.WEAKNESS_BASE_DAMAGE;
            this.Stats = DravoLor.configSpell.WEAKNESS_BASE_STATS;
            this.Range = DravoLor.configSpell.WEAKNESS_BASE_RANGE;

            this.BuffType = enums.EnumBuffType.debuff;
            this.BuffDurationType = enums.EnumBuffDurationType.timed;
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// The step handler does no work per tick and reports false whatever secondsUsed is.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // The pattern match both filters and casts: a non-player caster gets nothing, and
            // player is the target passed to the apply call.
            if (byEntity is EntityPlayer player)
            {
                // Emptied first because the dictionary lives on this object and would otherwise
                // still hold what the previous cast put in it.
                this.dic.Clear();

                // With 2500 left over from logout the effect runs for 2500; with 0 it runs for
                // this.Duration.
                float durationMs = (durationleftafterlogoutIn > 0) ? durationleftafterlogoutIn : this.Duration;

                this.ApplyChangesTypeBuffSingleTarget(durationMs, this.StatusEffects, this.dic, player, isspellscrollIn, false);

            }
        }

        /// <summary>
        /// Cancellation is always accepted; no state was built up earlier that would need
        /// releasing.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

    }
}
