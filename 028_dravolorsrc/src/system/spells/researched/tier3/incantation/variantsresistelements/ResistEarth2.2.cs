/*
 * Defines the tier-3 earth-resistance buff, a neutral incantation left out of spellforge research,
 * configured from DravoLor.configSpell in its constructor. Only the stop hook acts. When the
 * caster is a player, it picks a duration, clears the shared dic and passes it with a fresh
 * StatusEffects to ApplyChangesTypeBuff. It then plays the completion sound on the server, runs
 * the spell's particles and charges mana last. A positive durationleftafterlogoutIn both fixes the
 * duration and waives the mana cost.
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
    public class ResistEarth2 : SpellBase
    {
        //=========================================================== INFO ==========================================================
        // Variants tiered spells should share all similarities with the spells they tier from
        public ResistEarth2() : base(ESpellNames.resistearth2.ToString())
        {
            this.Tier = 3;
            // The essence here is neutral, and the casting particle name set below uses the
            // matching castingneutralbuffearth.
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.Element = EnumMagicElement.earth.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTEARTH2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTEARTH2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTEARTH2_BASE_DURATION;
            // Stats comes from config like the three values above. The cast methods in this class
            // read none of the four directly; the duration comes from GetModifiedDuration instead.
            this.Stats = DravoLor.configSpell.RESISTEARTH2_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuffearth.ToString();
            // Depends on School already being set. With "incantation" it resolves to
            // castcomplete-incantation.ogg, which OnCastStop plays only on the server, passing 16f
            // as the range.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        //====================================================================================================================
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

        }
        //====================================================================================================================
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // False for every call; no per-tick effect or charge happens during the cast.
            return false;
        }
        //====================================================================================================================
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0)
        {
            // Only players are handled; any other EntityAgent returns without buff, sound or mana
            // cost.
            if (byEntity is EntityPlayer)
            {
                // DEFINITIONS
                EntityPlayer player = (EntityPlayer)byEntity;
                // Made fresh for each stop call and handed only to ApplyChangesTypeBuff, never
                // kept on the spell.
                StatusEffects statusEffects = new StatusEffects();
                float spellduration = GetModifiedDuration(player, this.Id);
                // Example: a leftover of 12 gives spellduration 12, and the final mana check (zero
                // or below) then fails, so no mana is taken. With 0, the modified duration is used
                // and mana is consumed.
                if (durationleftafterlogoutIn > 0) { spellduration = durationleftafterlogoutIn; }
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
            // Always true for any cancelReason; there is nothing to roll back.
            return true;
        }
    }
}
