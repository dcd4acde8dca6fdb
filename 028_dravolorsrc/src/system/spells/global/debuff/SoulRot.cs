/*
 * Builds a hostile spell that reads its mana cost, cast time, duration, damage, stats and range
 * from the spell configuration. Nothing happens at start, step or cancel. When a cast stops with a
 * player caster, the shared dictionary is reset, a duration is chosen, and the status effects are
 * applied to that player as a timed effect through the inherited single-target routine.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;

namespace dravolor.src.system.spells.global.debuff
{
    public class SoulRot : SpellBase
    {
        /// <summary>
        /// The soulrot enum value goes to the base constructor as text. The configuration is read
        /// only here.
        /// </summary>
        public SoulRot() : base(ESpellNames.soulrot.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();
            ManaCost = DravoLor.configSpell.SOULROT_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SOULROT_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SOULROT_BASE_DURATION;
            Damage = DravoLor.configSpell.SOULROT_BASE_DAMAGE;
            Stats = DravoLor.configSpell.SOULROT_BASE_STATS;
            Range = DravoLor.configSpell.SOULROT_BASE_RANGE;
            // Timed debuff, which is why the last argument in OnCastStop is false.
            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }

        /// <summary>
        /// Starting a cast does nothing and leaves handling as it was.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return;
        }

        /// <summary>
        /// Returns false on every step, independent of secondsUsed.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Entity agents that are not players pass through with no change. The instance field
            // dic is cleared first so an earlier cast's entries are not applied again. The
            // duration is durationleftafterlogoutIn when greater than zero, otherwise Duration: 0
            // passed with Duration 50 gives 50, 18 passed gives 18, and negative values fall back
            // to Duration.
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
        /// Always returns true and changes nothing, for any cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
