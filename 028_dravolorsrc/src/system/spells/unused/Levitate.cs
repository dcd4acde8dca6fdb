/*
 * Declares a third-tier levitation spell with fixed base values and no school, whose cast hooks
 * are empty or return a constant.
 */
using System.Numerics;
using dravolor.src.common.entity.companion;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.spells;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.unused
{
    public class Levitate : SpellBase
    {
        public Levitate() : base("levitate")
        {
            Tier = (int)ESpellTier.thirdTier;
            // Because of the none school, no school modifier in SpellcastingModifierSystemRM
            // matches, so when attribute modifiers are allowed only the generic one scales mana
            // cost and cast time.
            School = ESpellSchool.none.ToString();
            ManaCost = 96;
            // A 15-second cast differs from the 1-second value the cast-time calculation leaves
            // alone, so modifiers can shorten or lengthen it.
            CastTime = 15f;
            Duration = 120f;
            // Zero damage makes the damage calculation return 0 before it reads any stat.
            Damage = 0f;
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        /// <summary>
        /// Every step returns false, whatever the inputs.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
        }
        /// <summary>
        /// Every cancel is accepted, whatever its reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
