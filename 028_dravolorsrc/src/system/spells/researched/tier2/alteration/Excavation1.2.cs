/*
 * Defines a tier-2 dark alteration buff that raises one stat, miningSpeedMul, by the caster's
 * modified stat value for a modified duration. The OnCastStop path builds the shared dic map with
 * that single entry and passes it to ApplyChangesTypeBuff. It then plays the server-side sound,
 * runs buff particles and charges mana. A positive leftover duration from a logout replaces the
 * computed duration and skips mana, so one method serves both fresh casts and restores. The other
 * hooks carry no logic.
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
    /// Excavation1 spell implementation.
    /// Type: Buff | Tier: 2 | School: alteration | Essence: dark
    /// </summary>
    public class Excavation1 : SpellBase
    {
        /// <summary>
        /// Cost, cast time, duration and base stats are read from DravoLor.configSpell when the
        /// spell object is constructed.
        /// </summary>
        public Excavation1() : base(ESpellNames.excavation1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.EXCAVATION1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.EXCAVATION1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.EXCAVATION1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.EXCAVATION1_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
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
            // Only an EntityPlayer caster leads to any effect; other agents get nothing and spend
            // no mana.
            if (byEntity is EntityPlayer playerCaster)
            {
                StatusEffects statEffects = new StatusEffects();
                // 1) Get effect durations    
                float lastingdurationeffect = GetModifiedDuration(playerCaster, Id);
                // The strength used is the GetModifiedStats result for this caster and spell Id
                // rather than the base Stats field.
                var stats = GetModifiedStats(playerCaster, Id);
                // A restored buff keeps only its leftover time: 60 left means 60 is used no matter
                // what GetModifiedDuration returned.
                if (durationleftafterlogoutIn > 0)
                {
                    lastingdurationeffect = durationleftafterlogoutIn;
                }
                // dic is reused between casts, so it is emptied first; after that the key check
                // always passes and the entry is added.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.miningSpeedMul.ToString()))
                {
                    // The modified value goes in unchanged, so a stats value of 0.3 becomes
                    // miningSpeedMul 0.3 in the map.
                    dic.Add(EPlayerStats.miningSpeedMul.ToString(), stats);
                }
                // The map and duration are handed over before any sound, particles or mana use.
                ApplyChangesTypeBuff(lastingdurationeffect, statEffects, dic, playerCaster, isspellscrollIn);
                // The sound is limited to the server side and plays at the caster with a range of
                // 16.
                if (byEntity.World.Side == EnumAppSide.Server)
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, pitch: 1f, range: 16, 1f);
                }
                //run particles
                RunParticlesForSpellTypeBuff(playerCaster, EParticleSpellEffects.neutralbuffeffect.ToString(), playerCaster.PlayerUID, Id.ToString());
                //consume mana after first cast
                if (durationleftafterlogoutIn <= 0)
                {
                    // Fresh casts pay mana here; restores with a positive leftover duration skip
                    // it.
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
