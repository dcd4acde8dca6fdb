/*
 * Makes a tier-0, schoolless buff spell that puts a timed status buff on the player who cast it.
 * Mana cost, cast time, duration, damage, stats and range are all copied from the config in the
 * constructor. Only OnCastStop acts. It resets the inherited dic and then calls
 * ApplyChangesTypeBuffSingleTarget with the configured Duration (the time left when restored
 * after a logout), StatusEffects and the caster. Start, step and cancel are empty stubs that return fixed values.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;


namespace dravolor.src.system.spells.@global.buff
{
    public class EnchantedRiftbloomTea2 : SpellBase
    {
        /// <summary>
        /// The config fields are read once, at construction, so DravoLor.configSpell has to
        /// be populated before this runs.
        /// </summary>
        public EnchantedRiftbloomTea2() : base(ESpellNames.enchantedriftbloomtea2.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();

            ManaCost = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA2_BASE_DURATION;
            Damage = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA2_BASE_DAMAGE;
            Stats = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA2_BASE_STATS;
            Range = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA2_BASE_RANGE;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":" + "sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        /// <summary>
        /// Returns false on every call; there is no per-step effect.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { return false; }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // A caster that is an EntityAgent but not a player gets nothing.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Cleared each time so the buff call starts from an empty dictionary, not from
                // whatever a previous cast left behind.
                dic.Clear();

                // A new cast applies the buff at its full configured length; a restore after a
                // logout applies the time left.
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
