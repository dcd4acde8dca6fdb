/*
 * Defines a tier-3 dark incantation buff whose mana cost, cast time, duration and stats are read
 * from DravoLor.configSpell when the object is built. The start hook is empty and the step hook
 * always returns false, so OnCastStop does all the work for a player caster. It settles a
 * duration, applies the buff through ApplyChangesTypeBuff, plays the completion sound on the
 * server, runs two particle effects, and charges mana last. A positive durationleftafterlogoutIn
 * replaces the duration and skips the mana charge.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using static dravolor.src.system.config.ConfigSettings;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    public class WraithWalk1 : SpellBase
    {
        //=========================================================== INFO ==========================================================
        // Wraithwalk tiered spells should share all similarities with the spells they tier from
        public WraithWalk1() : base(ESpellNames.wraithwalk1.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.ManaCost = DravoLor.configSpell.WRAITHWALK1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.WRAITHWALK1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.WRAITHWALK1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.WRAITHWALK1_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // Must stay after the School assignment because it reads School. For this spell the
            // path is dravolor:sounds/effects/castcomplete-incantation.ogg. OnCastStop plays it
            // only on the server, at the player's position, with 16f passed as the range.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        //====================================================================================================================
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

        }
        //====================================================================================================================
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // Returns false on every tick whatever secondsUsed is, so nothing builds up while the
            // cast is held.
            return false;
        }
        //====================================================================================================================
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0)
        {
            // Any other entity gets nothing at all: no buff, no sound, no particles and no mana
            // charge.
            if (byEntity is EntityPlayer)
            {
                // DEFINITIONS
                EntityPlayer player = (EntityPlayer)byEntity;
                StatusEffects statusEffects = new StatusEffects();
                float spellduration = GetModifiedDuration(player, this.Id);
                // Example: durationleftafterlogoutIn = 42.5 sets spellduration to 42.5. The mana
                // step at the end needs a value of zero or less, so nothing is charged. The
                // default 0 keeps the GetModifiedDuration result and charges mana.
                if (durationleftafterlogoutIn > 0) { spellduration = durationleftafterlogoutIn; }
                // dic is an instance field reused by every cast of this object, so it is emptied
                // before ApplyChangesTypeBuff receives it. This drops any entries left by an
                // earlier cast.
                this.dic.Clear();

                // APPLY
                this.ApplyChangesTypeBuff(spellduration, statusEffects, this.dic, player, isspellscrollIn);

                // SOUND
                if (player.World.Side == EnumAppSide.Server) { player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f); }

                // PARTICLES
                this.RunParticlesForSpellTypeBuff(player, this.Id, player.PlayerUID, this.Id);
                // A second, neutral buff effect runs next to the spell's own effect, under the
                // same player UID and spell id.
                this.RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.neutralbuffeffect.ToString(), player.PlayerUID, this.Id.ToString());

                // CONSUME MANA
                if (durationleftafterlogoutIn <= 0) { this.ConsumeManaForSpell(player, this.Id, isspellscrollIn); }
            }
        }
        //====================================================================================================================
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return true;
        }
    }
}
