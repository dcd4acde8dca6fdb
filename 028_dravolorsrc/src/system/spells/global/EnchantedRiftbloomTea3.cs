/*
 * Third variant of the enchanted tea buff. It does nothing on start, finishes on the first step,
 * and on stop applies a single-target buff to a player caster. It uses the configured duration, a
 * new StatusEffects and the inherited dic after clearing it.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using dravolor.src.system.entities;
using dravolor.src.system.interfaces;
using dravolor.src.system.enums.spells;
using dravolor.src.system.effects;

namespace dravolor.src.system.spells.@global
{
    public class EnchantedRiftbloomTea3 : SpellBase
    {
        public EnchantedRiftbloomTea3() : base(ESpellNames.enchantedriftbloomtea3.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();
            // Copied once at construction, so this instance keeps whatever value the config held
            // at that moment.
            Duration = DravoLor.configSpell.GLOBALBUFF_ENCHANTEDRIFTBLOOMTEA3_DURATION;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            // No charge-up is needed, so the cast ends on its first step.
            return false; //done
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Non-player agents skip the buff entirely.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = byEntity as EntityPlayer;
                StatusEffects statuseffects = new StatusEffects();
                // dic is reused across casts, so clearing it here stops stale entries from an
                // earlier cast carrying into this buff.
                dic.Clear();
                ApplyChangesTypeBuffSingleTarget(Duration, statuseffects, dic, player, isspellscrollIn);
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            // The unconditional true lets any cancel go through.
            return true;
        }
    }
}
