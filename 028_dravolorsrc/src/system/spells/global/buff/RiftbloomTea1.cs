/*
 * Makes a tier-0 timed self-buff spell with no school, configured entirely from the spell config
 * in its constructor. Only OnCastStop has logic. For a player caster, it clears the inherited dic
 * and calls ApplyChangesTypeBuffSingleTarget with Duration and StatusEffects. Start does nothing,
 * each step returns false, and cancel returns true.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;


namespace dravolor.src.system.spells.@global.buff
{
    public class RiftbloomTea1 : SpellBase
    {
        /// <summary>
        /// Reads its base values from DravoLor.configSpell during construction, so that
        /// config must already be loaded.
        /// </summary>
        public RiftbloomTea1() : base(ESpellNames.riftbloomtea1.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();

            ManaCost = DravoLor.configSpell.RIFTBLOOMTEA1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RIFTBLOOMTEA1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RIFTBLOOMTEA1_BASE_DURATION;
            Damage = DravoLor.configSpell.RIFTBLOOMTEA1_BASE_DAMAGE;
            Stats = DravoLor.configSpell.RIFTBLOOMTEA1_BASE_STATS;
            Range = DravoLor.configSpell.RIFTBLOOMTEA1_BASE_RANGE;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":" + "sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        /// <summary>
        /// Returns false on every step.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { return false; }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // The buff is applied only when the caster is a player; for any other agent the method
            // does nothing.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Emptied first so nothing from a prior use carries into this call.
                dic.Clear();

                // The configured Duration on a new cast, the time left when restored after a logout.
                ApplyChangesTypeBuffSingleTarget(durationleftafterlogoutIn > 0 ? durationleftafterlogoutIn : Duration, StatusEffects, dic, player, isspellscrollIn, false);
            }
        }

        /// <summary>
        /// Unconditionally returns true.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { return true; }
    }
}
