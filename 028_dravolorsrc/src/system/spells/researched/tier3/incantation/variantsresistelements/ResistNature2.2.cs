/*
 * Defines the tier-3 nature-resistance buff, a light incantation not researchable by the
 * spellforge, whose four numbers are read from DravoLor.configSpell when the object is built.
 * Starting a cast and each step do nothing. OnCastStop, for player casters, works out the
 * duration, passes a cleared dic and a new StatusEffects to ApplyChangesTypeBuff, then plays the
 * completion sound on the server, runs the particle effect and finally charges mana. A positive
 * durationleftafterlogoutIn takes the place of the duration and skips the charge.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using static dravolor.src.system.config.ConfigSettings;

namespace dravolor.src.system.spells.researched.tier3.incantation.variantsresistelements
{
    public class ResistNature2 : SpellBase
    {
        //=========================================================== INFO ==========================================================
        // Variants tiered spells should share all similarities with the spells they tier from
        public ResistNature2() : base(ESpellNames.resistnature2.ToString())
        {
            this.Tier = 3;
            // Light essence paired with the nature element, matching the castinglightbuffnature
            // particle name set below.
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.Element = EnumMagicElement.nature.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTNATURE2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTNATURE2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTNATURE2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RESISTNATURE2_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuffnature.ToString();
            // Must follow the School assignment, because the path is built from School:
            // castcomplete-incantation.ogg, played server-side at the player with 16f as the
            // range.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        //====================================================================================================================
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

        }
        //====================================================================================================================
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // Returns false for every step, independent of elapsed time.
            return false;
        }
        //====================================================================================================================
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0)
        {
            // Non-player entities exit with nothing applied and no mana taken.
            if (byEntity is EntityPlayer)
            {
                // DEFINITIONS
                EntityPlayer player = (EntityPlayer)byEntity;
                StatusEffects statusEffects = new StatusEffects();
                float spellduration = GetModifiedDuration(player, this.Id);
                // Example: 15 passed in gives spellduration 15, and the later mana check (zero or
                // less) skips the charge. With the default 0, GetModifiedDuration sets the length
                // and mana is consumed.
                if (durationleftafterlogoutIn > 0) { spellduration = durationleftafterlogoutIn; }
                // dic is a field of this spell object reused by every cast, so it is emptied first
                // to keep earlier entries out of ApplyChangesTypeBuff.
                this.dic.Clear();

                // APPLY
                this.ApplyChangesTypeBuff(spellduration, statusEffects, this.dic, player, isspellscrollIn);

                // SOUND
                if (player.World.Side == EnumAppSide.Server) { player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f); }

                // PARTICLES
                this.RunParticlesForSpellTypeBuff(player, this.Id, player.PlayerUID, this.Id);

                // CONSUME MANA
                if (durationleftafterlogoutIn <= 0) { this.ConsumeManaForSpell(player, this.Id, isspellscrollIn); }
            }
        }
        //====================================================================================================================
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // Returns true for any cancel reason without changing state.
            return true;
        }
    }
}
