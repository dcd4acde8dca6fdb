/*
 * Builds a hostile spell whose cost, timing, duration, damage, stats and range are set from the
 * spell configuration. It is the one spell in this group with an infinite duration type. Start,
 * step and cancel do nothing. When the cast stops on a player, the status effects are applied
 * through the inherited single-target routine with its last argument set to true, after the shared
 * dictionary is cleared.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;

namespace dravolor.src.system.spells.global.debuff
{
    public class SoulDivision : SpellBase
    {
        /// <summary>
        /// The souldivision enum value is passed to the base constructor as text. Configuration is
        /// read here only.
        /// </summary>
        public SoulDivision() : base(ESpellNames.souldivision.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();
            ManaCost = DravoLor.configSpell.SOULDIVISION_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SOULDIVISION_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SOULDIVISION_BASE_DURATION;
            Damage = DravoLor.configSpell.SOULDIVISION_BASE_DAMAGE;
            Stats = DravoLor.configSpell.SOULDIVISION_BASE_STATS;
            Range = DravoLor.configSpell.SOULDIVISION_BASE_RANGE;
            BuffType = EnumBuffType.debuff;
            // The infinite duration type is paired with the true passed as the last argument in
            // OnCastStop. The other spells in this group pass false.
            BuffDurationType = EnumBuffDurationType.infinite;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }

        /// <summary>
        /// Starting a cast has no effect and leaves handling unchanged.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return;
        }

        /// <summary>
        /// Returns false on every step, whatever secondsUsed is.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only players are affected. dic is cleared first so entries from an earlier cast on
            // this instance are not passed on. A duration is still worked out and passed even
            // though the last argument is true. It is durationleftafterlogoutIn when above zero,
            // else Duration, so 0 passed with Duration 40 gives 40.
            if (byEntity is EntityPlayer player)
            {
                //clear dic
                dic.Clear();

                //prepare duration
                float d = durationleftafterlogoutIn > 0 ? durationleftafterlogoutIn : Duration;

                //apply changes
                ApplyChangesTypeBuffSingleTarget(d, StatusEffects, dic, player, isspellscrollIn, true);
            }
        }

        /// <summary>
        /// Returns true for every cancel reason, with no side effects.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
