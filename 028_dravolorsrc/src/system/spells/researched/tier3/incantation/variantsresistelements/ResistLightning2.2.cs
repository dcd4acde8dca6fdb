/*
 * Defines the tier-3 lightning-resistance buff, a light incantation that cannot be researched in
 * the spellforge, configured from DravoLor.configSpell in its constructor. The start hook is empty
 * and the step hook always returns false. The buff lands in OnCastStop, which runs only for a
 * player: it picks the duration, clears dic, applies the buff via ApplyChangesTypeBuff, plays the
 * sound server-side, runs particles and charges mana. A positive durationleftafterlogoutIn
 * replaces the duration and skips the charge.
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
    public class ResistLightning2 : SpellBase
    {
        //=========================================================== INFO ==========================================================
        // Variants tiered spells should share all similarities with the spells they tier from
        public ResistLightning2() : base(ESpellNames.resistlightning2.ToString())
        {
            this.Tier = 3;
            // Light essence, which the castinglightbufflightning particle name set below mirrors;
            // the element is stored as "lightning".
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.Element = EnumMagicElement.lightning.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTLIGHTNING2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTLIGHTNING2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTLIGHTNING2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RESISTLIGHTNING2_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbufflightning.ToString();
            // Needs School set first, since School is lowercased into the path
            // castcomplete-incantation.ogg. OnCastStop plays it only on the server, at the
            // caster's position, with range 16f.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        //====================================================================================================================
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

        }
        //====================================================================================================================
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // False on every step, regardless of secondsUsed or the prism and scroll flags.
            return false;
        }
        //====================================================================================================================
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0)
        {
            // Anything other than a player leaves the method untouched: no effect, no sound, no
            // mana spent.
            if (byEntity is EntityPlayer)
            {
                // DEFINITIONS
                EntityPlayer player = (EntityPlayer)byEntity;
                StatusEffects statusEffects = new StatusEffects();
                float spellduration = GetModifiedDuration(player, this.Id);
                // Example: a leftover of 8 becomes spellduration 8 and, because the final check
                // needs zero or less, no mana is consumed. The default 0 keeps GetModifiedDuration
                // and charges mana.
                if (durationleftafterlogoutIn > 0) { spellduration = durationleftafterlogoutIn; }
                // dic persists on the spell object between casts, so it is cleared before
                // ApplyChangesTypeBuff fills or reads it.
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
            // Always true for every cancelReason; neither the start hook nor the step hook left
            // anything to clean up.
            return true;
        }
    }
}
