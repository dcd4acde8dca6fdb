/*
 * Weighted defines a timed debuff spell whose mana cost, cast time, duration, damage, stats and
 * range come from the spell config. Start and step are empty, and cancel always succeeds. The stop
 * handler clears the instance's dic and applies the effect to the casting player for a chosen
 * duration.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;

using Vintagestory.API.Common;

namespace dravolor.src.system.spells.global.debuff
{
    public class Weighted : SpellBase
    {
        public Weighted() : base(ESpellNames.weighted.ToString())
        {
            this.Tier = 0;
            this.School = ESpellSchool.none.ToString();

            // Each value is assigned once here; nothing in this class reads configSpell again.
            this.ManaCost = DravoLor.configSpell.WEIGHTED_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.WEIGHTED_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.WEIGHTED_BASE_DURATION;
            this.Damage = DravoLor.configSpell.WEIGHTED_BASE_DAMAGE;
            this.Stats = DravoLor.configSpell.WEIGHTED_BASE_STATS;
            this.Range = DravoLor.configSpell.WEIGHTED_BASE_RANGE;

            this.BuffType = enums.EnumBuffType.debuff;
            this.BuffDurationType = enums.EnumBuffDurationType.timed;
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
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
            // Non-players are ignored outright.
            if (byEntity is EntityPlayer player)
            {
                // Cleared so that only what this call adds reaches the apply method, not what an
                // earlier cast left in the instance's dictionary.
                this.dic.Clear();

                // The remaining logout time is picked when it is above zero, so 1200 gives 1200;
                // zero or below gives the configured Duration.
                float durationMs = (durationleftafterlogoutIn > 0) ? durationleftafterlogoutIn : this.Duration;

                // The player is both caster and target, so the debuff lands on whoever cast it.
                this.ApplyChangesTypeBuffSingleTarget(durationMs, this.StatusEffects, this.dic, player, isspellscrollIn, false);

            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

    }
}
