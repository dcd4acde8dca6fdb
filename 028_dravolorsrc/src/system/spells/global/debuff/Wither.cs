/*
 * Wither is a tier 0, schoolless timed debuff built from the WITHER values in the spell config.
 * Its only active path is the stop handler, which targets the casting player. That handler first
 * empties the instance's working dictionary, then applies the effect for either the leftover
 * logout time or the configured duration.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;

using Vintagestory.API.Common;

namespace dravolor.src.system.spells.global.debuff
{
    public class Wither : SpellBase
    {
        public Wither() : base(ESpellNames.wither.ToString())
        {
            this.Tier = 0;
            this.School = ESpellSchool.none.ToString();

            this.ManaCost = DravoLor.configSpell.WITHER_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.WITHER_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.WITHER_BASE_DURATION;
            this.Damage = DravoLor.configSpell.WITHER_BASE_DAMAGE;
            this.Stats = DravoLor.configSpell.WITHER_BASE_STATS;
            this.Range = DravoLor.configSpell.WITHER_BASE_RANGE;

            this.BuffType = enums.EnumBuffType.debuff;
            this.BuffDurationType = enums.EnumBuffDurationType.timed;
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Returns false on every step, however long the cast has been held.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only an EntityPlayer caster gets the effect; the pattern variable is then reused as
            // the target.
            if (byEntity is EntityPlayer player)
            {
                // dic is an instance field, so without this the apply call would see entries from
                // whatever cast last ran on this object.
                this.dic.Clear();

                // Leftover values above zero win, so 800 gives 800; a leftover of 0 means the
                // effect starts fresh at this.Duration.
                float durationMs = (durationleftafterlogoutIn > 0) ? durationleftafterlogoutIn : this.Duration;

                this.ApplyChangesTypeBuffSingleTarget(durationMs, this.StatusEffects, this.dic, player, isspellscrollIn, false);

            }
        }

        /// <summary>
        /// No rollback is needed on cancel because nothing was prepared in start or step.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

    }
}
