/*
 * Defines a tier-2 neutral alteration buff that, once a player finishes casting, passes a duration
 * and a stat map with no entries to ApplyChangesTypeBuff. It then plays the completion sound,
 * shows particles and charges mana. Start, step and cancel hooks hold no logic. A positive
 * leftover duration from a logout replaces the computed duration and skips the mana charge.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    /// <summary>
    /// Equilibrium1 spell implementation.
    /// Type: Buff | Tier: 2 | School: alteration | Essence: neutral
    /// </summary>
    public class Equilibrium1 : SpellBase
    {
        /// <summary>
        /// Cost, cast time, duration and Stats are copied from DravoLor.configSpell at
        /// construction; Stats is stored but not read in OnCastStop.
        /// </summary>
        public Equilibrium1() : base(ESpellNames.equilibrium1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.EQUILIBRIUM1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.EQUILIBRIUM1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.EQUILIBRIUM1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.EQUILIBRIUM1_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// OnCastStart hook - no additional behavior for this spell.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
        }

        /// <summary>
        /// OnCastStep hook - no additional behavior for this spell.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return false;
        }

        /// <summary>
        /// Buff-specific cast behavior: applies status effect to caster
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0)
        {
            // Non-player casters fall through with no effect and no mana spent.
            if (byEntity is EntityPlayer playerCaster)
            {
                StatusEffects statEffects = new StatusEffects();
                // 1) Get effect durations    
                float lastingdurationeffect = GetModifiedDuration(playerCaster, Id);
                // When restoring after logout, the remaining time (say 30) replaces the
                // GetModifiedDuration result; zero or less keeps the computed value.
                if (durationleftafterlogoutIn > 0)
                {
                    lastingdurationeffect = durationleftafterlogoutIn;
                }
                // dic is shared field state; clearing it and adding nothing means the buff is
                // applied with an empty map, so no stat entries from an earlier cast carry over.
                dic.Clear();
                // The buff is applied first; sound, particles and mana follow only after this call
                // returns.
                ApplyChangesTypeBuff(lastingdurationeffect, statEffects, dic, playerCaster, isspellscrollIn);
                // The completion sound is played only on the server side, at the caster, with a
                // range of 16.
                if (byEntity.World.Side == EnumAppSide.Server)
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, pitch: 1f, range: 16, 1f);
                }
                //run particles
                RunParticlesForSpellTypeBuff(playerCaster, EParticleSpellEffects.darkbuffeffect.ToString(), playerCaster.PlayerUID, Id.ToString());
                //consume mana after first cast
                if (durationleftafterlogoutIn <= 0)
                {
                    // Mana is charged only for a fresh cast, never when a leftover duration is
                    // being restored.
                    ConsumeManaForSpell(playerCaster, Id, isspellscrollIn);
                }
            }
        }

        /// <summary>
        /// OnCastCancel hook - always allows cancelling.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return true;
        }
    }
}
