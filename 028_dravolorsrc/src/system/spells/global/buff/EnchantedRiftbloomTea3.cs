/*
 * Makes a schoolless tier-0 spell that buffs only the player who cast it, for a set time. Its
 * numbers come from the config when the spell is constructed. When casting stops, it empties the
 * inherited dic and asks ApplyChangesTypeBuffSingleTarget to apply StatusEffects to the caster for
 * the configured Duration. Casting start and each step do nothing, and cancelling always returns
 * true.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;


namespace dravolor.src.system.spells.@global.buff
{
    public class EnchantedRiftbloomTea3 : SpellBase
    {
        /// <summary>
        /// Copies six values from DravoLor.configSpell at construction, so that config must
        /// exist before the spell object is created.
        /// </summary>
        public EnchantedRiftbloomTea3() : base(ESpellNames.enchantedriftbloomtea3.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();

            ManaCost = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA3_BASE_CASTTIME;
            Duration = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA3_BASE_DURATION;
            Damage = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA3_BASE_DAMAGE;
            Stats = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA3_BASE_STATS;
            Range = DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA3_BASE_RANGE;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":" + "sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        /// <summary>
        /// Constant false: there is no work or check to do per step.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { return false; }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Non-player agents are skipped, so only a player can receive this buff.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Reset first, so the dictionary passed below holds nothing from an earlier cast.
                dic.Clear();

                // The configured Duration, or the leftover time when restored after a logout.
                ApplyChangesTypeBuffSingleTarget(durationleftafterlogoutIn > 0 ? durationleftafterlogoutIn : Duration, StatusEffects, dic, player, isspellscrollIn, false);
            }
        }

        /// <summary>
        /// Cancelling is never refused: this returns true whatever the reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { return true; }
    }
}
