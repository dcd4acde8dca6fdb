/*
 * Makes a tier-0 buff spell with no school that gives the player who cast it a timed effect. Cost,
 * cast time, duration, damage, stats and range are copied from the config when it is constructed.
 * OnCastStop is the only active hook. It clears the inherited dic, then applies StatusEffects to
 * the caster through ApplyChangesTypeBuffSingleTarget for the configured Duration, or for the time
 * left when the buff is restored after a logout.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;


namespace dravolor.src.system.spells.@global.buff
{
    public class RiftbloomTea3 : SpellBase
    {
        /// <summary>
        /// Takes its values from DravoLor.configSpell at construction, so that config must be
        /// ready before any instance is made.
        /// </summary>
        public RiftbloomTea3() : base(ESpellNames.riftbloomtea3.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();

            ManaCost = DravoLor.configSpell.RIFTBLOOMTEA3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RIFTBLOOMTEA3_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RIFTBLOOMTEA3_BASE_DURATION;
            Damage = DravoLor.configSpell.RIFTBLOOMTEA3_BASE_DAMAGE;
            Stats = DravoLor.configSpell.RIFTBLOOMTEA3_BASE_STATS;
            Range = DravoLor.configSpell.RIFTBLOOMTEA3_BASE_RANGE;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":" + "sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        /// <summary>
        /// Returns false every time; no work is done per step.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { return false; }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // If the caster is not a player, no buff is applied.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Starts the apply from an empty dictionary rather than one carrying data from a
                // previous cast.
                dic.Clear();

                // Uses the configured Duration on a new cast, and the remaining time when the buff
                // is restored after a logout.
                ApplyChangesTypeBuffSingleTarget(durationleftafterlogoutIn > 0 ? durationleftafterlogoutIn : Duration, StatusEffects, dic, player, isspellscrollIn, false);
            }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { return true; }
    }
}
