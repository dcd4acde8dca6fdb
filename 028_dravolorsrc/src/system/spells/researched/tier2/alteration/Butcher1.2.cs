/*
 * Defines a tier-2 dark alteration buff that, when a player finishes casting, writes two
 * animal-related stat changes of equal size and opposite sign into the shared dic map. It then
 * hands that map and a duration to ApplyChangesTypeBuff. OnCastStop is the only hook with logic;
 * start, step and cancel just return fixed values. The same stop path also restores the buff after
 * a logout: a positive leftover duration replaces the computed one and no mana is charged.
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
    /// Butcher1 spell implementation.
    /// Type: Buff | Tier: 2 | School: alteration | Essence: dark
    /// </summary>
    public class Butcher1 : SpellBase
    {
        /// <summary>
        /// Mana cost, cast time, duration and stat strength are copied from DravoLor.configSpell
        /// when the instance is built; EffectsOtherClosePlayers is set so the buff is flagged to
        /// reach nearby players too.
        /// </summary>
        public Butcher1() : base(ESpellNames.butcher1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.BUTCHER1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.BUTCHER1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.BUTCHER1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.BUTCHER1_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // The sound path is built from the school name, so alteration gives
            // dravolor:sounds/effects/castcomplete-alteration.ogg.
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
            // Only player casters get any effect; for any other EntityAgent the method does
            // nothing and no mana is spent.
            if (byEntity is EntityPlayer playerCaster)
            {
                StatusEffects statEffects = new StatusEffects();
                // 1) Get effect durations    
                float lastingdurationeffect = GetModifiedDuration(playerCaster, Id);
                // Stat strength comes from GetModifiedStats for this caster and spell Id, not from
                // the raw Stats field.
                var stats = GetModifiedStats(playerCaster, Id);
                // A positive durationleftafterlogoutIn means the buff is being restored with its
                // remaining time, so a value of 45 overrides whatever GetModifiedDuration
                // returned; zero or less keeps the computed duration.
                if (durationleftafterlogoutIn > 0)
                {
                    lastingdurationeffect = durationleftafterlogoutIn;
                }
                // dic is a field reused by every cast, so it is cleared first to drop entries from
                // a previous call; after the clear both keys below are always added.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.animalLootDropRate.ToString()))
                {
                    dic.Add(EPlayerStats.animalLootDropRate.ToString(), stats);
                }
                if (!dic.ContainsKey(EPlayerStats.animalHarvestingTime.ToString()))
                {
                    // Harvesting time gets the negated value: with stats 0.2, animalLootDropRate
                    // is set to 0.2 and animalHarvestingTime to -0.2.
                    dic.Add(EPlayerStats.animalHarvestingTime.ToString(), -stats);
                }
                // The effect is applied before sound, particles and mana, using the duration and
                // map built above.
                ApplyChangesTypeBuff(lastingdurationeffect, statEffects, dic, playerCaster, isspellscrollIn);
                // The sound plays only on the server, at the caster's position with a range of 16.
                if (byEntity.World.Side == EnumAppSide.Server)
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, pitch: 1f, range: 16, 1f);
                }
                //run particles
                RunParticlesForSpellTypeBuff(playerCaster, EParticleSpellEffects.darkbuffeffect.ToString(), playerCaster.PlayerUID, Id.ToString());
                //consume mana after first cast
                if (durationleftafterlogoutIn <= 0)
                {
                    // Mana is charged only on a fresh cast; a restored buff with a positive
                    // leftover duration costs nothing.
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
