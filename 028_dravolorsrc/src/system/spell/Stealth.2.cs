/*
 * Declares a tier-3 spell with a fixed mana cost of 12, a cast time of 15 and zero Duration and
 * Damage. Its hooks carry no behaviour: OnCastStart and OnCastStop are empty, OnCastStep returns
 * false and OnCastCancel returns true, so finishing a cast changes nothing in the world.
 */
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spell
{
    public class Stealth : SpellBase
    {
        public Stealth() : base("stealth")
        {
            // It is tier 3 yet charges the same mana cost of 12 as the tier-1 spells Breed and
            // Slow.
            Tier = 3;
            School = ESpellSchool.none.ToString();
            ManaCost = 12;
            CastTime = 15f;
            // Duration and Damage are set to 0 here, while Breed assigns neither of them in its
            // constructor.
            Duration = 0f;
            // No success sound location is assigned, unlike in Breed and Slow.
            Damage = 0f;
        }//Stealth

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // Placeholder
        }//OnCastStart

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Placeholder
            return false;
        }//OnCastStep

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0f)
        {
            // Placeholder
        }//OnCastStop

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // Placeholder
            return true;
        }//OnCastCancel


    }//Stealth

}//Namespace
