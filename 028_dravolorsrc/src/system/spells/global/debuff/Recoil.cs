/*
 * Builds a hostile spell that takes its mana cost, cast time, duration, damage, stats and range
 * from the spell configuration. Start, step and cancel are inert. When a cast stops with a player
 * as the caster, the spell clears its shared dictionary, picks a duration, and hands the status
 * effects to the inherited single-target routine as a timed effect.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;

namespace dravolor.src.system.spells.global.debuff
{
    public class Recoil : SpellBase
    {
        /// <summary>
        /// The recoil enum value goes to the base constructor as text. Configuration is read at
        /// construction only.
        /// </summary>
        public Recoil() : base(ESpellNames.recoil.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();
            ManaCost = DravoLor.configSpell.RECOIL_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RECOIL_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RECOIL_BASE_DURATION;
            Damage = DravoLor.configSpell.RECOIL_BASE_DAMAGE;
            Stats = DravoLor.configSpell.RECOIL_BASE_STATS;
            Range = DravoLor.configSpell.RECOIL_BASE_RANGE;
            // Timed debuff; OnCastStop passes false as the last argument to match.
            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }

        /// <summary>
        /// Starting a cast does nothing and leaves handling as it is.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return;
        }

        /// <summary>
        /// Returns false for every step, independent of secondsUsed.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Entity agents that are not players get nothing. Clearing the instance field dic
            // first keeps entries from an earlier cast out of this application. The duration is
            // durationleftafterlogoutIn when greater than zero, otherwise Duration: passing 0 with
            // Duration 15 gives 15, passing 9 gives 9, and negative values fall back to Duration.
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
        /// Always returns true, for any cancel reason, without touching state.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
