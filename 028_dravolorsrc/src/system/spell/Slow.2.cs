/*
 * Defines a tier-1 spell with a fixed mana cost of 12, a cast time of 3 and a Duration of 2. None
 * of its hooks changes game state: OnCastStart is empty, OnCastStep returns false and OnCastCancel
 * returns true. OnCastStop reads Duration into a local when a selection is present and otherwise
 * does nothing.
 */
using dravolor.src.config.profile.language;
using dravolor.src.system.configuration;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.system.spell
{
    public class Slow : SpellBase
    {
        public Slow() : base("slow")
        {
            Tier = 1;
            School = ESpellSchool.none.ToString();
            ManaCost = 12;
            CastTime = 3f;
            Duration = 2f;
            // With School set to "none", the success sound path becomes
            // dravolor:sounds/effects/castcompletenone.ogg, the same file Breed builds.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete" + School.ToLower() + ".ogg");
        }//Slow

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            //Placeholder
        }//OnCastStart

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }//OnCastStep

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0f)
        {

            // entitySel comes from the caller. When it is null the method returns at once without
            // reading Duration.
            if (entitySel != null)
            {
                float durationLeft = Duration;

            }

        }//OnCastStop

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return true;
        }//OnCastCancel

    }//Slow

}//namespace
