/*
 * GlobalCooldown is a timed debuff spell built from the GLOBALCOOLDOWN config values, and it is
 * applied to a player when its stop handler runs. No immunity check guards it, so any player
 * caster gets the effect. The effect lasts the leftover logout time when that is positive and the
 * configured Duration otherwise.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;

using Vintagestory.API.Common;

namespace dravolor.src.system.spells.global.debuff.generic
{
    public class GlobalCooldown : SpellBase
    {
        public GlobalCooldown() : base(ESpellNames.globalcooldown.ToString())
        {
            this.Tier = 0;
            this.School = ESpellSchool.none.ToString();

            this.ManaCost = DravoLor.configSpell.GLOBALCOOLDOWN_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.GLOBALCOOLDOWN_BASE_CASTTIME;
            // Duration here is the fallback length used in OnCastStop whenever no positive
            // leftover time is passed in.
            this.Duration = DravoLor.configSpell.GLOBALCOOLDOWN_BASE_DURATION;
            this.Damage = DravoLor.configSpell.GLOBALCOOLDOWN_BASE_DAMAGE;
            this.Stats = DravoLor.configSpell.GLOBALCOOLDOWN_BASE_STATS;
            this.Range = DravoLor.configSpell.GLOBALCOOLDOWN_BASE_RANGE;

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
            // A caster that is not an EntityPlayer leaves the method without any effect.
            if (byEntity is EntityPlayer player)
            {
                // The dictionary is owned by the instance; emptying it keeps entries from earlier
                // casts out of this apply call.
                this.dic.Clear();

                // A leftover of 6000 applies for 6000; a leftover of 0 or -1 applies for Duration.
                float durationMs = (durationleftafterlogoutIn > 0) ? durationleftafterlogoutIn : this.Duration;

                // The caster is also the target, and the scroll flag is forwarded as given.
                this.ApplyChangesTypeBuffSingleTarget(durationMs, this.StatusEffects, this.dic, player, isspellscrollIn, false);

            }
        }

        /// <summary>
        /// Cancellation always succeeds, as start and step leave nothing behind.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

    }
}
