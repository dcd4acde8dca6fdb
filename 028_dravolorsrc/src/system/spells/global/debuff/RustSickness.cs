/*
 * Builds a hostile spell whose cost, timing, duration, damage, stats and range come from the spell
 * configuration. Only the stop of a cast does work. A player caster is checked first for immunity
 * through a blended stat, and an immune player is left alone. Otherwise the shared dictionary is
 * reset and the status effects are applied to that player for a timed span through the inherited
 * single-target routine.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;

namespace dravolor.src.system.spells.global.debuff
{
    public class RustSickness : SpellBase
    {
        /// <summary>
        /// The rustsickness enum value is passed to the base constructor as text. Configuration
        /// values are read here and nowhere else in this class.
        /// </summary>
        public RustSickness() : base(ESpellNames.rustsickness.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();
            ManaCost = DravoLor.configSpell.RUSTSICKNESS_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RUSTSICKNESS_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RUSTSICKNESS_BASE_DURATION;
            Damage = DravoLor.configSpell.RUSTSICKNESS_BASE_DAMAGE;
            Stats = DravoLor.configSpell.RUSTSICKNESS_BASE_STATS;
            Range = DravoLor.configSpell.RUSTSICKNESS_BASE_RANGE;
            // Timed debuff, so OnCastStop passes false as the last argument.
            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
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
            // Only an EntityPlayer is handled. Immunity is the blended value of the stat
            // immunitytorustsickness, and only a value strictly above 1 skips the debuff: a
            // blended 1.0 still applies it, while 1.2 does not. The check runs before dic is
            // cleared, so a skipped cast leaves dic as it was. The duration is
            // durationleftafterlogoutIn when positive, otherwise Duration; with 0 passed and
            // Duration 60 it is 60.
            if (byEntity is EntityPlayer player)
            {
                //check if entity is immune
                float immunity = player.Stats.GetBlended("immunitytorustsickness");

                //if immune, dont apply debuff
                if(immunity > 1) return;
                
                //clear dic
                dic.Clear();

                //prepare duration
                float d = durationleftafterlogoutIn > 0 ? durationleftafterlogoutIn : Duration;

                //apply changes
                ApplyChangesTypeBuffSingleTarget(d, StatusEffects, dic, player, isspellscrollIn, false);
            }
        }

        /// <summary>
        /// Returns true for every cancel reason and changes no state.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
