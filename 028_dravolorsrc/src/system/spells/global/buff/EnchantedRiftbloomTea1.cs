/*
 * Makes a tier-0 spell with no school that gives the player who cast it a timed buff once casting
 * ends. The constructor copies cost, timing and stats from the spell config. Only OnCastStop does
 * any work. It clears the inherited dic, then passes the configured Duration and StatusEffects to
 * ApplyChangesTypeBuffSingleTarget, with the caster as the only target. The start, step and cancel
 * hooks hold no logic.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;


namespace dravolor.src.system.spells.@global.buff
{
    public class EnchantedRiftbloomTea1 : SpellBase
    {
        /// <summary>
        /// Every value comes from DravoLor.configSpell when the instance is built, so that
        /// config must be loaded before construction.
        /// </summary>
        public EnchantedRiftbloomTea1() : base(ESpellNames.enchantedriftbloomtea1.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();

            ManaCost = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA1_BASE_DURATION;
            Damage = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA1_BASE_DAMAGE;
            Stats = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA1_BASE_STATS;
            Range = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA1_BASE_RANGE;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":" + "sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        /// <summary>
        /// Always returns false, so nothing happens on a step.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { return false; }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // If the caster is not a player, no buff is applied and the method simply returns.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Emptied before each apply, so entries left from an earlier use are not handed to
                // this call.
                dic.Clear();

                // Uses the configured Duration on a new cast and, like Stabilize, resumes the
                // leftover time when restored after a logout.
                ApplyChangesTypeBuffSingleTarget(durationleftafterlogoutIn > 0 ? durationleftafterlogoutIn : Duration, StatusEffects, dic, player, isspellscrollIn, false);
            }
        }

        /// <summary>
        /// Returns true no matter what the cancel reason is.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { return true; }
    }
}
