/*
 * Defines the tier-3 frost-resistance buff, a dark incantation excluded from spellforge research,
 * whose cost, cast time, duration and stats come from DravoLor.configSpell at construction.
 * Nothing happens when casting starts or on each step. OnCastStop, for a player caster, resolves
 * the duration, resets dic and applies the buff through ApplyChangesTypeBuff, then plays the sound
 * on the server, runs particles and takes mana last. A positive durationleftafterlogoutIn
 * overrides the duration and skips the mana charge.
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
    public class ResistFrost2 : SpellBase
    {
        //=========================================================== INFO ==========================================================
        // Variants tiered spells should share all similarities with the spells they tier from
        public ResistFrost2() : base(ESpellNames.resistfrost2.ToString())
        {
            this.Tier = 3;
            // Dark essence with the frost element; the casting particle name set below,
            // castingdarkbufffrost, combines the two.
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.Element = EnumMagicElement.frost.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTFROST2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTFROST2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTFROST2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RESISTFROST2_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbufffrost.ToString();
            // Built from School, so it must come after that assignment. It resolves to
            // castcomplete-incantation.ogg and is played only on the server at the player, with
            // 16f as the range.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        //====================================================================================================================
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

        }
        //====================================================================================================================
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // Always false, whatever time has passed or flags are set.
            return false;
        }
        //====================================================================================================================
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0)
        {
            // The only gate: an entity that is not an EntityPlayer gets no buff, sound, particles
            // or charge.
            if (byEntity is EntityPlayer)
            {
                // DEFINITIONS
                EntityPlayer player = (EntityPlayer)byEntity;
                StatusEffects statusEffects = new StatusEffects();
                float spellduration = GetModifiedDuration(player, this.Id);
                // Example: passing 55 sets spellduration to 55, and since the mana step requires
                // zero or less, nothing is charged. Passing nothing (0) uses GetModifiedDuration
                // and charges normally.
                if (durationleftafterlogoutIn > 0) { spellduration = durationleftafterlogoutIn; }
                // Emptied because dic is shared by every cast of this object; leftover entries
                // would otherwise reach ApplyChangesTypeBuff.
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
            // Returns true for any cancelReason and leaves all state as it was.
            return true;
        }
    }
}
