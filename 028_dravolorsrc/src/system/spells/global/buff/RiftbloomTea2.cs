/*
 * Makes a tier-0, schoolless spell that applies a timed buff to the player casting it. Its
 * constructor copies costs and effect values from the config. When the cast stops, it clears the
 * inherited dic and passes Duration, StatusEffects and the caster to
 * ApplyChangesTypeBuffSingleTarget. The other cast hooks only return fixed results.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;


namespace dravolor.src.system.spells.@global.buff
{
    public class RiftbloomTea2 : SpellBase
    {
        /// <summary>
        /// All numbers are taken from DravoLor.configSpell at construction, which requires
        /// that config to be loaded first.
        /// </summary>
        public RiftbloomTea2() : base(ESpellNames.riftbloomtea2.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();

            ManaCost = DravoLor.configSpell.RIFTBLOOMTEA2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RIFTBLOOMTEA2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RIFTBLOOMTEA2_BASE_DURATION;
            Damage = DravoLor.configSpell.RIFTBLOOMTEA2_BASE_DAMAGE;
            Stats = DravoLor.configSpell.RIFTBLOOMTEA2_BASE_STATS;
            Range = DravoLor.configSpell.RIFTBLOOMTEA2_BASE_RANGE;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":" + "sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        /// <summary>
        /// Always false; casting has no step behaviour.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { return false; }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only a player caster receives the buff; other agents fall through with no effect.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Cleared before each apply, so stale entries never reach the buff call.
                dic.Clear();

                // A new cast uses the configured Duration at full length; a restore after a logout
                // uses the time left.
                ApplyChangesTypeBuffSingleTarget(durationleftafterlogoutIn > 0 ? durationleftafterlogoutIn : Duration, StatusEffects, dic, player, isspellscrollIn, false);
            }
        }

        /// <summary>
        /// Returns true for every cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { return true; }
    }
}
