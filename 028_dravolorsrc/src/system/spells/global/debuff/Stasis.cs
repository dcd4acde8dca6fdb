/*
 * Builds a hostile spell whose cost, timing, duration, damage, stats and range all come from the
 * spell configuration. Only the stop of a cast does any work. When the caster is a player, the
 * shared dictionary is cleared and the status effects are applied to that player for a limited
 * time through the inherited single-target routine.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;

namespace dravolor.src.system.spells.global.debuff
{
    public class Stasis : SpellBase
    {
        /// <summary>
        /// The stasis enum value is passed as text to the base constructor. Configuration values
        /// are read during construction and nowhere else here.
        /// </summary>
        public Stasis() : base(ESpellNames.stasis.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();
            ManaCost = DravoLor.configSpell.STASIS_BASE_MANACOST;
            CastTime = DravoLor.configSpell.STASIS_BASE_CASTTIME;
            Duration = DravoLor.configSpell.STASIS_BASE_DURATION;
            Damage = DravoLor.configSpell.STASIS_BASE_DAMAGE;
            Stats = DravoLor.configSpell.STASIS_BASE_STATS;
            Range = DravoLor.configSpell.STASIS_BASE_RANGE;
            // Timed debuff, matching the false passed last in OnCastStop.
            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }

        /// <summary>
        /// Starting a cast has no effect; handling stays unchanged.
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
            // Only an EntityPlayer receives the effect. dic belongs to this instance and is
            // cleared so that leftovers from a previous cast are not passed on. The duration is
            // durationleftafterlogoutIn when positive, otherwise Duration: 0 passed with Duration
            // 10 gives 10, 2.5 passed gives 2.5, and a negative value gives Duration.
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
        /// Returns true for every cancel reason and leaves state untouched.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
