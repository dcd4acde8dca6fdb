/*
 * Defines an empty spell under the nospell name: every cost, timing and damage value is zero, and
 * each handler only returns a fixed result or does nothing.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells
{
    public class DummySpell: SpellBase
    {
        /// <summary>
        /// The id comes from ESpellNames.nospell, so it follows the enum-based naming used by the
        /// transmutation spells rather than a literal string.
        /// </summary>
        public DummySpell() : base(ESpellNames.nospell.ToString())
        {
            Tier = 0;
            // Its acquisition is marked unknown rather than innate.
            Acquired = ESpellAcquired.unknown.ToString();
            School = ESpellSchool.none.ToString();
            ManaCost = 0;
            CastTime = 0f;
            Duration = 0f;
            Damage = 0f;
            // Kept out of spellforge research.
            ResearchableBySpellforge = false;
        }


        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns false on every tick.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for every cancel reason.
            return true;
        }
    }
}
