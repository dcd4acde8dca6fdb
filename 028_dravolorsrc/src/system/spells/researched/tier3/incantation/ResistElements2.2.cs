/*
 * Defines a tier-3 neutral incantation that puts a timed buff, built from the configured Stats, on
 * the casting player. OnCastStop picks the duration, clears the shared dic, applies the buff
 * through ApplyChangesTypeBuff, plays the server-side sound and runs one particle effect keyed by
 * the spell id. Mana is charged only for a fresh cast. The start and step hooks do nothing.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.staticlists;
using System;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    /// <summary>Valnetix Magic — Spell Class (systemmagictradition/spells/researched/tier3/incantation).</summary>
    public class ResistElements2 : SpellBase
    {
        /// <summary>
        /// Values are read from configuration once at construction. Element is set to none,
        /// HasElementalVariants to true and EffectsOtherClosePlayers to true.
        /// </summary>
        public ResistElements2() : base(ESpellNames.resistelements2.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.Element = EnumMagicElement.none.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTELEMENTS2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTELEMENTS2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTELEMENTS2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RESISTELEMENTS2_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.HasElementalVariants = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuffrust.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Has no per-step effect and always returns false.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer plr = (EntityPlayer)byEntity;
                StatusEffects effects = new StatusEffects();
                
                // A positive leftover duration replaces the modified one. For example, 30 passed
                // in gives a buff of 30, whatever the modifiers would give.
                float FinalDurationFromModifier = GetModifiedDuration(plr, this.Id);

                if (durationleftafterlogoutIn > 0)
                {
                    FinalDurationFromModifier = durationleftafterlogoutIn;
                }

                // dic is a shared field reused across casts, so it is cleared first to keep
                // entries from an earlier cast out of this buff.
                dic.Clear();
                ApplyChangesTypeBuff(FinalDurationFromModifier, effects, dic, plr, isspellscrollIn);

                // spell sound, for client-side when buff starts
                if (plr.World.Side == EnumAppSide.Server)
                {
                    plr.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, plr.Pos.X, plr.Pos.Y, plr.Pos.Z, null, 1f, 16f, 1f);
                }

                // Only the particle run keyed by the spell id is started here, with no generic
                // neutral buff effect.
                RunParticlesForSpellTypeBuff(plr, this.Id, plr.PlayerUID, this.Id);

                // Mana is charged only when no leftover duration was passed, so reapplying a
                // carried-over buff is free.
                if (durationleftafterlogoutIn <= 0)
                {
                    ConsumeManaForSpell(plr, this.Id, isspellscrollIn);
                }
            }
        }

        /// <summary>
        /// Returns true for every cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
