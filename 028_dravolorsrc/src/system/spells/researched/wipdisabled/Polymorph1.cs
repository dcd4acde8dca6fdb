/*
 * Declares a tier-3 dark incantation spell whose handlers have no effect. OnCastStart and
 * OnCastStop have empty bodies, OnCastStep returns false and OnCastCancel returns true. A finished
 * cast therefore produces no effect, sound, particles or mana charge, even though the constructor
 * sets up casting particles and a completion sound.
 */
using dravolor.src.common.entity;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.wipdisabled
{
    public class Polymorph1 : SpellBase
    {
        /// <summary>
        /// The id passed here is the name of the enum value.
        /// </summary>
        public Polymorph1() : base(ESpellNames.polymorph1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.incantation.ToString();
            // The casting particle name is the dark buff variant, taken from the enum value's
            // name.
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // The completion path becomes "dravolor:sounds/effects/castcomplete-incantation.ogg",
            // though no handler here plays it.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        /// <summary>
        /// An empty body: finishing the cast changes nothing and consumes no mana.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
