/*
 * Defines a tier-1 spell named slow, with a 3-second cast time and a 2-second Duration, costing 12
 * mana. The start and step handlers do no work. The stop handler only reads Duration when an
 * entity is selected, and cancelling always returns true.
 */
using System;
using System.Formats.Tar;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using System.Reflection.Emit;
using dravolor.src.system.spells;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using dravolor.src.common.entity;
using System;
using System.Formats.Tar;
using System.Security.AccessControl;
using System.Text.Json;
using System.Text.Json.Serialization;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using static System.Random;

namespace dravolor.src.system.spell
{
    public class Slow : SpellBase
    {
        /// <summary>
        /// Passes the literal id "slow" to the base constructor, while the transmutation spells
        /// take their id from the ESpellNames enum.
        /// </summary>
        public Slow() : base("slow")
        {
            // Tier, mana cost and sound setup match Breed; only the cast time and the added
            // Duration differ.
            Tier = 1;
            School = ESpellSchool.none.ToString();
            ManaCost = 12;
            CastTime = 3f;
            Duration = 2f;
            // With School set to "none", this path ends in castcompletenone.ogg, because the
            // school name is appended with no separator.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":" + "sounds/effects/castcomplete" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Returns false on every tick, independent of secondsUsed and of any selection.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;

        }

        /// <summary>
        /// Runs only when an entity selection exists. Unlike Breed, it does not check which kind of
        /// entity cast the spell or whether the selection actually holds an entity.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (entitySel != null)
            {
                float speedDurationEffect = Duration;
            }
        }

        /// <summary>
        /// Returns true for any cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
