/*
 * Makes a tier-0 timed self-buff with no school that can carry on after a logout instead of always
 * restarting. The constructor copies its values from the config. When casting stops for a player
 * caster, it clears the inherited dic and chooses the length. A positive leftover-after-logout
 * value wins; otherwise the configured Duration is used. It then applies StatusEffects to the
 * caster through ApplyChangesTypeBuffSingleTarget. The other hooks are stubs.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;


namespace dravolor.src.system.spells.@global.buff
{
    public class Stabilize : SpellBase
    {
        /// <summary>
        /// Base values are read from DravoLor.configSpell at construction, so the config must
        /// already be loaded.
        /// </summary>
        public Stabilize() : base(ESpellNames.stabilize.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();

            ManaCost = DravoLor.configSpell.STABILIZE_BASE_MANACOST;
            CastTime = DravoLor.configSpell.STABILIZE_BASE_CASTTIME;
            Duration = DravoLor.configSpell.STABILIZE_BASE_DURATION;
            Damage = DravoLor.configSpell.STABILIZE_BASE_DAMAGE;
            Stats = DravoLor.configSpell.STABILIZE_BASE_STATS;
            Range = DravoLor.configSpell.STABILIZE_BASE_RANGE;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":" + "sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { return false; }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Casters that are not players get no buff.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Cleared so the buff call starts with an empty dictionary.
                dic.Clear();

                // Any positive leftover wins. With 42.5 remaining, the buff comes back for 42.5;
                // with 0 or less, it falls back to the full configured Duration.
                float durationToUse = (durationleftafterlogoutIn > 0f) ? (float)durationleftafterlogoutIn : Duration;

                ApplyChangesTypeBuffSingleTarget(durationToUse, StatusEffects, dic, player, isspellscrollIn, false);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { return true; }
    }
}
