/*
 * Defines the tier-3 fire-resistance buff, a light incantation that the spellforge cannot
 * research, with its numbers read from DravoLor.configSpell when constructed. The start and step
 * hooks do no work. OnCastStop, for a player, derives the duration, applies the buff through
 * ApplyChangesTypeBuff with a cleared dic, plays the completion sound server-side, runs its
 * particle effect and charges mana. A positive durationleftafterlogoutIn replaces the duration and
 * skips the mana charge.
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
    public class ResistFire2 : SpellBase
    {
        //=========================================================== INFO ==========================================================
        // Variants tiered spells should share all similarities with the spells they tier from
        public ResistFire2() : base(ESpellNames.resistfire2.ToString())
        {
            this.Tier = 3;
            // Light essence, matching the castinglightbufffire particle name set below.
            // EnumMagicElement.fire.ToString() stores "fire" as the element.
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.Element = EnumMagicElement.fire.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTFIRE2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTFIRE2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTFIRE2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RESISTFIRE2_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbufffire.ToString();
            // Placed after School is set because the path is built from it, giving
            // dravolor:sounds/effects/castcomplete-incantation.ogg. OnCastStop plays it on the
            // server only, at the caster, with range 16f.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        //====================================================================================================================
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

        }
        //====================================================================================================================
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // Returns false regardless of secondsUsed; the cast has no per-step effect.
            return false;
        }
        //====================================================================================================================
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0)
        {
            // Non-player casters fall through with nothing applied and no mana consumed.
            if (byEntity is EntityPlayer)
            {
                // DEFINITIONS
                EntityPlayer player = (EntityPlayer)byEntity;
                StatusEffects statusEffects = new StatusEffects();
                float spellduration = GetModifiedDuration(player, this.Id);
                // The same leftover value drives both branches: positive replaces the duration and
                // blocks the mana step, while zero or negative keeps GetModifiedDuration and
                // charges. Example: 20 gives spellduration 20 and no cost.
                if (durationleftafterlogoutIn > 0) { spellduration = durationleftafterlogoutIn; }
                // dic belongs to the spell instance and survives between casts, so it is emptied
                // before being handed to ApplyChangesTypeBuff.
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
            // True for every cancel reason; no state exists to undo.
            return true;
        }
    }
}
