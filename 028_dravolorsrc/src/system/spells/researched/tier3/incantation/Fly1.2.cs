/*
 * Defines a tier-3 light incantation that puts a timed buff, built from the configured Stats, on
 * the casting player. Only OnCastStop does any work. It picks the buff length, clears the shared
 * dic field and hands both to ApplyChangesTypeBuff with a fresh StatusEffects. It then plays the
 * sound, starts two particle runs and charges mana. A positive leftover duration passed in
 * replaces the modified duration and skips the mana charge.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.staticlists;
using dravolor.src.system.utils;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    /// <summary>Valnetix Magic — Spell Class (systemmagictradition/spells/researched/tier3/incantation).</summary>
    public class Fly1 : SpellBase
    {
        /// <summary>
        /// Duration and Stats come from configuration along with cost and cast time.
        /// EffectsOtherClosePlayers is set to true.
        /// </summary>
        public Fly1() : base(ESpellNames.fly1.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.ManaCost = DravoLor.configSpell.FLY1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.FLY1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.FLY1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.FLY1_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Has no per-step effect and always returns false.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer plr = (EntityPlayer)byEntity;
                StatusEffects effects = new StatusEffects();

                // Starts from the caster-modified duration. For example, a leftover of 42 passed
                // in overrides it and the buff lasts 42.
                float FinalDurationFromModifier = GetModifiedDuration(plr, this.Id);

                if (durationleftafterlogoutIn > 0)
                {
                    FinalDurationFromModifier = durationleftafterlogoutIn;
                }

                // dic is a field, not a local, so it is emptied first to keep entries from an
                // earlier cast out of this buff.
                dic.Clear();
                ApplyChangesTypeBuff(FinalDurationFromModifier, effects, dic, plr, isspellscrollIn);              

                // spell sound, for client-side when buff starts
                if (plr.World.Side == EnumAppSide.Server)
                {
                    plr.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, plr.Pos.X, plr.Pos.Y, plr.Pos.Z, null, 1f, 16f, 1f);
                }

                // Starts two particle runs. The first is keyed by the spell id and the second by
                // the generic neutral buff effect, and both are tagged with the spell id.
                RunParticlesForSpellTypeBuff(plr, this.Id, plr.PlayerUID, this.Id);

                RunParticlesForSpellTypeBuff(plr, EParticleSpellEffects.neutralbuffeffect.ToString(), plr.PlayerUID, this.Id.ToString());

                // Only a fresh cast, with no leftover duration, costs mana, so reapplying a
                // carried-over buff is free.
                if (durationleftafterlogoutIn <= 0)
                {
                    ConsumeManaForSpell(plr, this.Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
