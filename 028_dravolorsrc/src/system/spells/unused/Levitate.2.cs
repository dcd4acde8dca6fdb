/*
 * Defines a tier 3 spell that carries only base values: no school, 96 mana, a 15 second cast, a
 * 120 second duration and no damage. Its cast handlers change nothing and return fixed results.
 */
namespace dravolor.src.system.spells.unused
{
    using dravolor.src.system.enums.spells;
    using dravolor.src.system.interfaces;
    using Vintagestory.API.Common;

    public class Levitate : SpellBase
    {
        public Levitate() : base("levitate")
        {
            // Damage 0 makes the damage calculation return 0 without reading modifiers, and school
            // none matches none of the four school modifiers.
            Tier = 3;
            School = ESpellSchool.none.ToString();
            ManaCost = 96;
            CastTime = 15.0f;
            Duration = 120.0f;
            Damage = 0;
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {


        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            // Every cast step returns false, and no state is changed.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {

        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancellation is always accepted.
            return true;
        }
    }

}
