/*
 * Builds a hostile spell whose cost, timing, duration, damage, stats and range are set from the
 * spell configuration. Only the stop of a cast does any work. When the caster is a player, its
 * status effects are applied to that player for a limited time through the inherited single-target
 * routine, after the shared dictionary is reset.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;

namespace dravolor.src.system.spells.global.debuff
{
    public class Paralysis : SpellBase
    {
        /// <summary>
        /// The paralysis enum value is passed as text to the base constructor. Each configuration
        /// value is read here only, so the other methods work from these fields.
        /// </summary>
        public Paralysis() : base(ESpellNames.paralysis.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();
            ManaCost = DravoLor.configSpell.PARALYSIS_BASE_MANACOST;
            CastTime = DravoLor.configSpell.PARALYSIS_BASE_CASTTIME;
            Duration = DravoLor.configSpell.PARALYSIS_BASE_DURATION;
            Damage = DravoLor.configSpell.PARALYSIS_BASE_DAMAGE; ;
            Stats = DravoLor.configSpell.PARALYSIS_BASE_STATS;
            Range = DravoLor.configSpell.PARALYSIS_BASE_RANGE;
            // A timed debuff, matching the false passed as the last argument in OnCastStop.
            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }

        /// <summary>
        /// Starting a cast has no effect; handling is not changed.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return;
        }

        /// <summary>
        /// Returns false on every step, whatever time has passed.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // The whole effect is skipped for entity agents that are not players. dic is a field
            // of this instance, so it is cleared first so that nothing left from an earlier cast
            // is passed on. The duration is durationleftafterlogoutIn when above zero, else
            // Duration: with 0 passed and Duration 20 the result is 20, with 3.5 passed it is 3.5,
            // and a negative value also gives Duration.
            if (byEntity is EntityPlayer player)
            {
                //clear dic
                dic.Clear();

                //prepare duration
                float d = durationleftafterlogoutIn > 0 ? durationleftafterlogoutIn : Duration;

                //apply changes
                ApplyChangesTypeBuffSingleTarget(d, StatusEffects, dic, player, isspellscrollIn, false);
            }
        }

        /// <summary>
        /// Returns true for every cancel reason and changes nothing.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
