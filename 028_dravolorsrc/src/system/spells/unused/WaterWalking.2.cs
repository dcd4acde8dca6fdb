/*
 * Declares a tier-3 spell with the id "waterwalking" and no school, costing 150 mana with a cast
 * time of 15. Every handler has no effect: OnCastStart and OnCastStop are empty, OnCastStep
 * returns false and OnCastCancel returns true. Finishing a cast changes nothing and charges no
 * mana. Unlike the other spells, the constructor sets no casting particles and no completion
 * sound.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.helpers;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace dravolor.src.system.spells.unused
{
    public class WaterWalking : SpellBase
    {
        public WaterWalking() : base("waterwalking")
        {
            Tier = 3;
            School = ESpellSchool.none.ToString();
            ManaCost = 150;
            CastTime = 15;
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        /// <summary>
        /// An empty body: finishing the cast applies nothing, plays nothing and consumes no mana.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {

        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
