/*
 * Defines the tier-3 arcane-resistance buff, a dark incantation flagged as not researchable by the
 * spellforge, with its numbers taken from DravoLor.configSpell at construction. Casting does
 * nothing at start or per step. OnCastStop acts for a player caster only: it computes the
 * duration, applies the buff via ApplyChangesTypeBuff, plays the school's completion sound on the
 * server, runs the spell's particle effect and then charges mana. The charge is skipped when a
 * positive leftover duration is passed in.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using static dravolor.src.system.config.ConfigSettings;

namespace dravolor.src.system.spells.researched.tier3.incantation.variantsresistelements
{
    public class ResistArcane2 : SpellBase
    {
        //=========================================================== INFO ==========================================================
        // Variants tiered spells should share all similarities with the spells they tier from
        public ResistArcane2() : base(ESpellNames.resistarcane2.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.incantation.ToString();
            // Enum values are stored by name, so this holds "arcane". The casting particle name
            // set below pairs the dark essence with this element.
            this.Element = EnumMagicElement.arcane.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTARCANE2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTARCANE2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTARCANE2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RESISTARCANE2_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbuffarcane.ToString();
            // Reads School, so it has to follow the School assignment. Here
            // "incantation".ToLower() gives castcomplete-incantation.ogg, later played server-side
            // at the caster with range 16f.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        //====================================================================================================================
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

        }
        //====================================================================================================================
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // Always false, independent of secondsUsed and of the scroll or prism flags.
            return false;
        }
        //====================================================================================================================
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0)
        {
            // This type test is the only guard. A non-player caster leaves the method with no
            // effect and no mana spent.
            if (byEntity is EntityPlayer)
            {
                // DEFINITIONS
                EntityPlayer player = (EntityPlayer)byEntity;
                StatusEffects statusEffects = new StatusEffects();
                float spellduration = GetModifiedDuration(player, this.Id);
                // A positive leftover overrides the modified duration, and the later check on the
                // same value then skips ConsumeManaForSpell. Example: the default 0 uses
                // GetModifiedDuration and charges mana; 30 uses 30 as given and charges nothing.
                if (durationleftafterlogoutIn > 0) { spellduration = durationleftafterlogoutIn; }
                // Cleared because dic lives on the spell object rather than in this call, so
                // earlier casts would otherwise leave entries in it.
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
            // Returns true for every cancelReason and changes nothing, since neither the start
            // hook nor the step hook set anything up.
            return true;
        }
    }
}
