/*
 * Defines a placeholder spell under the nospell name. Its tier, mana cost, cast time, duration and
 * damage are all zero, it has no school, its acquisition source is unknown and the spellforge
 * cannot research it. None of its cast hooks do anything: start and stop are empty, the step hook
 * always returns false and the cancel hook always returns true, so casting it changes nothing in
 * the world.
 */
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;

using Vintagestory.API.Common;

namespace dravolor.src.system.spells.innate
{
    public class DummySpell : SpellBase
    {
        public DummySpell() : base(ESpellNames.nospell.ToString())
        {
            // The base constructor runs before these assignments, so these zero and none values
            // replace whatever defaults it set.
            Tier = 0;
            Acquired = ESpellAcquired.unknown.ToString();
            School = ESpellSchool.none.ToString();
            ManaCost = 0;
            CastTime = 0;
            Duration = 0;
            Damage = 0;
            ResearchableBySpellforge = false;
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
