/*
 * Builds a hostile spell whose mana cost, cast time, duration, damage, stats and range all come
 * from the spell configuration. Starting, stepping and cancelling a cast do nothing. When the cast
 * stops on a player, the status effects are applied to that player for a timed span through the
 * inherited single-target routine.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;

namespace dravolor.src.system.spells.global.debuff
{
    public class Overgrowth : SpellBase
    {
        /// <summary>
        /// The overgrowth enum value, as text, is passed to the base constructor. The configuration
        /// values are read here once and nowhere else in this class.
        /// </summary>
        public Overgrowth() : base(ESpellNames.overgrowth.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();
            ManaCost = DravoLor.configSpell.OVERGROWTH_BASE_MANACOST;
            CastTime = DravoLor.configSpell.OVERGROWTH_BASE_CASTTIME;
            Duration = DravoLor.configSpell.OVERGROWTH_BASE_DURATION;
            Damage = DravoLor.configSpell.OVERGROWTH_BASE_DAMAGE;
            Stats = DravoLor.configSpell.OVERGROWTH_BASE_STATS;
            Range = DravoLor.configSpell.OVERGROWTH_BASE_RANGE;
            // Debuff with a timed duration type, which is why OnCastStop passes false as its last
            // argument.
            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }

        /// <summary>
        /// Starting a cast does nothing and leaves handling untouched.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return;
        }

        /// <summary>
        /// Returns false on every step, regardless of secondsUsed.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only an EntityPlayer is affected; any other entity agent falls through with no
            // change. The instance field dic is cleared before use so entries from a previous cast
            // are not applied again. The duration is durationleftafterlogoutIn when positive,
            // otherwise Duration: with 0 passed and a Duration of 45 the effect gets 45, with 7
            // passed it gets 7, and zero or negative values fall back to Duration.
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
        /// Always returns true with no side effects, whatever the cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
