/*
 * Defines a tier-3 spell named stealth with a 15-second cast time and a cost of 12 mana. Its start
 * and stop handlers change no game state. The step handler returns false and the cancel handler
 * returns true on every call.
 */
using System.Formats.Tar;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using System.Reflection.Emit;
using dravolor.src.system.spells;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using dravolor.src.common.entity;
using System.Formats.Tar;
using System.Text.Json;
using System.Text.Json.Serialization;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spell
{
    public class Stealth : SpellBase
    {
        /// <summary>
        /// Unlike Breed and Slow, this constructor sets no success sound location, so
        /// SoundAssetLocationSpellCastingSuccessful keeps whatever value SpellBase gives it.
        /// </summary>
        public Stealth() : base("stealth")
        {
            // It costs the same 12 mana as the tier-1 spells in this document; it differs from
            // them in its much longer cast time.
            Tier = 3;
            School = ESpellSchool.none.ToString();
            ManaCost = 12;
            CastTime = 15f;
            // Duration and Damage are set to zero explicitly here instead of being left to the
            // base class.
            Duration = 0f;
            Damage = 0f;
        }

        /// <summary>
        /// Does no setup when casting begins and leaves handling unchanged, so the caller's value
        /// stands.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Returns false on each tick, whatever the input.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;

        }

        /// <summary>
        /// Finishing the cast changes nothing here.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
        }

        /// <summary>
        /// Accepts every cancel reason by returning true.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
