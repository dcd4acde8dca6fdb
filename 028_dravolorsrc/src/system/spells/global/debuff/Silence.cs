/*
 * Builds a hostile spell whose mana cost, cast time, duration, damage, stats and range are read
 * from the spell configuration. The start, step and cancel hooks do nothing. When the cast stops
 * on a player, the inherited single-target routine applies the status effects to that player for a
 * timed span, after the instance's shared dictionary is emptied.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;

namespace dravolor.src.system.spells.global.debuff
{
    public class Silence : SpellBase
    {
        /// <summary>
        /// The silence enum value, as text, is passed to the base constructor. Configuration is
        /// read only during construction.
        /// </summary>
        public Silence() : base(ESpellNames.silence.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();
            ManaCost = DravoLor.configSpell.SILENCE_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SILENCE_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SILENCE_BASE_DURATION;
            Damage = DravoLor.configSpell.SILENCE_BASE_DAMAGE;
            Stats = DravoLor.configSpell.SILENCE_BASE_STATS;
            Range = DravoLor.configSpell.SILENCE_BASE_RANGE;
            // Timed debuff, matching the false passed as the final argument in OnCastStop.
            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }

        /// <summary>
        /// Starting a cast does nothing; handling is left as it is.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return;
        }

        /// <summary>
        /// Returns false on every step, regardless of elapsed time.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Other entity agents are ignored, so only players receive the effect. dic is an
            // instance field and is cleared before use so that data from a previous cast does not
            // leak into this one. The duration is durationleftafterlogoutIn when above zero,
            // otherwise Duration: 0 passed with Duration 25 gives 25, 4 passed gives 4, and a
            // negative value gives Duration.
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
        /// Always returns true and leaves state alone, for any cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
