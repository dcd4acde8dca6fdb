/*
 * Exposes one entity's magic state as typed properties stored in the entity's watched attribute
 * tree, alongside private fields for timers, accumulators and references to related systems. Every
 * property follows one pattern: the getter reads the value under a fixed key with a default, and
 * the setter writes the value and then marks that key's path dirty so the next watched-attribute
 * sync includes it. The properties fall into one group for the spell currently selected on the
 * casting tool and one group per memorized sanctum slot. Each group holds the same fields under
 * separate keys, so writing one group never changes another. Because values live in watched
 * attributes rather than fields, any code holding the entity reads the same state, with no local
 * cache to keep in step.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.common.Item;
using dravolor.src.common.Sanctums;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.network;
using dravolor.src.system.spells;
using static dravolor.src.common.particle.ParticleSystemRM;

namespace dravolor.src.common.entitybehavior
{
    public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
    {
		/// <summary>
		/// Client API handle; it has no initializer, so it stays null until something assigns it,
		/// and any use must come after that assignment.
		/// </summary>
		ICoreClientAPI capi;
		/// <summary>
		/// Public field rather than a watched attribute, so it belongs to this behavior instance
		/// only and is neither synced nor part of the entity's attribute tree.
		/// </summary>
		public ParticleSystemRM ParticlesRM;
		public ModSystemWearableMagicStats ModSystemWearableMagicStats { get; set; }
		public SpellcastingModifierSystemRM SpellcastingModifiersRM;
		/// <summary>
		/// Sound handle with no initializer, so it is null until a sound is loaded into it; code
		/// that plays or stops it must first check for null.
		/// </summary>
		ILoadedSound spellCastingStart;
		/// <summary>
		/// Plain public field, unlike the properties below, so assigning it replaces the reference
		/// without marking anything dirty.
		/// </summary>
		public EntityStats Stats;
		SystemTemporalStability tempStabilitySystem;
		/// <summary>
		/// Auto-property held in this instance, not in WatchedAttributes, so its value is neither
		/// synced nor kept with the entity's attribute tree.
		/// </summary>
		public float TemporalStabilityDrain { get; set; }
		/// <summary>
		/// Starts at 0, so a comparison against a current millisecond total treats the first check
		/// as long past.
		/// </summary>
		long lastSitTimerTotalMs = 0;
		/// <summary>
		/// Private auto-property that starts at 0 and, like the fields around it, lives only in
		/// this behavior instance.
		/// </summary>
		int MeditationCreationCounter { get; set; }
		bool isSelf;
		/// <summary>
		/// The float accumulators here start at 0 through default field initialization.
		/// </summary>
		float oneSecAccum2;
		float oneSecAccum3;
		float oneSecAccumEntityPlayerLogic;
		float oneSecAccumMeditationTicker;
		/// <summary>
		/// Starts at 1, unlike the accumulators above that start at 0, so any check that compares
		/// it with a threshold begins from a different baseline.
		/// </summary>
		float MeditationCreationTicker = 1f;
		/// <summary>
		/// Starts at 0 like the other millisecond total above, so the first comparison against a
		/// real clock value sees a very large gap.
		/// </summary>
		long lastMagicTierUpgradeTotalMs = 0;
		/// <summary>
		/// Float that starts at 0 and is held per instance, not in the synced attribute tree.
		/// </summary>
		float prevMaxExpToNextMaxManaLevel = 0;
        #region WatchedAttribute

        #region PlayerMagicAttribute
        /// <summary>
        /// Reads false when the key is absent, so an entity whose attributes never stored this flag
        /// counts as locked; the setter stores the bool and then marks the path dirty, and without
        /// that mark the change would not be sent.
        /// </summary>
        public bool IsMagicUnlocked //Player
        {
            get => entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false);
            set { entity.WatchedAttributes.SetBool(IsMagicUnlockedTextOnly, value); entity.WatchedAttributes.MarkPathDirty(IsMagicUnlockedTextOnly); }
        }
        /// <summary>
        /// Returns null, not an empty string, when nothing has been stored, so callers must test
        /// for null before comparing or displaying the name; storing null through the setter gives
        /// the same result on read.
        /// </summary>
        public string CastingToolCurrentlySelectedSpellName
        {
            get => entity.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly, null);
            set { entity.WatchedAttributes.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, value); entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellNameTextOnly); }
        }
        /// <summary>
        /// Defaults to 0 when the key is absent, so a read of 0 cannot tell "never set" apart from
        /// a stored 0; code that needs that difference has to check the name as well.
        /// </summary>
        public int CastingToolCurrentlySelectedSpellSanctumSlot
        {
            get => entity.WatchedAttributes.GetInt(CastingToolCurrentlySelectedSpellSanctumSlotTextOnly, 0);
            set { entity.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellSanctumSlotTextOnly, value); entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellSanctumSlotTextOnly); }
        }
        /// <summary>
        /// The only numeric value in this group stored as an int; GetInt returns 0 when unset, so
        /// an unset cost reads as free.
        /// </summary>
        public int CastingToolCurrentlySelectedSpellManaCost
        {
            get => entity.WatchedAttributes.GetInt(CastingToolCurrentlySelectedSpellManaCostTextOnly, 0);
            set { entity.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellManaCostTextOnly, value); entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellManaCostTextOnly); }
        }
        /// <summary>
        /// Float read with a default of 0, so a missing value reads as an instant cast time; the
        /// setter's write-then-mark order means the stored value is already present when the path
        /// is flagged.
        /// </summary>
        public float CastingToolCurrentlySelectedSpellCastTime
        {
            get => entity.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellCastTimeTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellCastTimeTextOnly, value); entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellCastTimeTextOnly); }
        }
        /// <summary>
        /// Same read and write pattern as cast time; an absent key reads as a duration of 0.
        /// </summary>
        public float CastingToolCurrentlySelectedSpellDuration
        {
            get => entity.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellDurationTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDurationTextOnly, value); entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellDurationTextOnly); }
        }
        /// <summary>
        /// An absent key reads as 0 damage, and, as with the other floats, a stored 0 and a missing
        /// value look identical to callers.
        /// </summary>
        public float CastingToolCurrentlySelectedSpellDamage
        {
            get => entity.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellDamageTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDamageTextOnly, value); entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellDamageTextOnly); }
        }
        /// <summary>
        /// Stored as a single float under its own key, so it holds one number, not a collection of
        /// values.
        /// </summary>
        public float CastingToolCurrentlySelectedSpellStats
        {
            get => entity.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, value); entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellStatsTextOnly); }
        }
        /// <summary>
        /// Float with a default of 0, kept under its own key, so updating it marks only this path
        /// dirty and leaves the other values untouched.
        /// </summary>
        public float CastingToolCurrentlySelectedSpellEffect
        {
            get => entity.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellEffectTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellEffectTextOnly, value); entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellEffectTextOnly); }
        }
        /// <summary>
        /// Last value of the casting-tool group; an absent key reads as a range of 0. Setting all
        /// eight values of a spell marks eight separate paths, one per setter call.
        /// </summary>
        public float CastingToolCurrentlySelectedSpellRange
        {
            get => entity.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellRangeTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellRangeTextOnly, value); entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellRangeTextOnly); }
        }

        /// <summary>
        /// First memorized-slot group, with the same layout as the casting-tool group: a nullable
        /// name, an int mana cost and six floats, each under its own key. A null name on read can
        /// mean the slot was never written or was cleared by storing null.
        /// </summary>
        public string MemorizedSpellFromSanctumSlot1Name
        {
            get => entity.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot1NameTextOnly, null);
            set { entity.WatchedAttributes.SetString(MemorizedSpellFromSanctumSlot1NameTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1NameTextOnly); }
        }
        /// <summary>
        /// Int cost with a default of 0, independent of the casting-tool cost; copying a spell into
        /// the tool selection means copying each value across through its setter.
        /// </summary>
        public int MemorizedSpellFromSanctumSlot1ManaCost
        {
            get => entity.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot1ManaCostTextOnly, 0);
            set { entity.WatchedAttributes.SetInt(MemorizedSpellFromSanctumSlot1ManaCostTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1ManaCostTextOnly); }
        }
        /// <summary>
        /// An absent key reads as 0 cast time for this slot, following the same default rule as the
        /// tool selection.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot1CastTime
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1CastTimeTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot1CastTimeTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1CastTimeTextOnly); }
        }
        /// <summary>
        /// Absent reads as 0; each write marks only this slot's duration path dirty.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot1Duration
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1DurationTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot1DurationTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1DurationTextOnly); }
        }
        /// <summary>
        /// Float damage for slot 1, defaulting to 0 when unset.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot1Damage
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1DamageTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot1DamageTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1DamageTextOnly); }
        }
        /// <summary>
        /// Single float for slot 1 under its own key, read with a default of 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot1Stats
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1StatsTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot1StatsTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1StatsTextOnly); }
        }
        /// <summary>
        /// Float for slot 1, read with a default of 0; setting it does not touch the matching
        /// casting-tool value.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot1Effect
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1EffectTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot1EffectTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1EffectTextOnly); }
        }
        /// <summary>
        /// Closes the slot 1 group; as everywhere else, an absent key reads as 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot1Range
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1RangeTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot1RangeTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1RangeTextOnly); }
        }

        /// <summary>
        /// Slot 2 group, laid out like slot 1 but under its own keys, so writes to slot 2 leave
        /// slot 1 as it was; the name reads null when absent.
        /// </summary>
        public string MemorizedSpellFromSanctumSlot2Name
        {
            get => entity.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot2NameTextOnly, null);
            set { entity.WatchedAttributes.SetString(MemorizedSpellFromSanctumSlot2NameTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2NameTextOnly); }
        }
        /// <summary>
        /// Slot 2 mana cost; GetInt's default of 0 applies when unset.
        /// </summary>
        public int MemorizedSpellFromSanctumSlot2ManaCost
        {
            get => entity.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot2ManaCostTextOnly, 0);
            set { entity.WatchedAttributes.SetInt(MemorizedSpellFromSanctumSlot2ManaCostTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2ManaCostTextOnly); }
        }
        /// <summary>
        /// Slot 2 cast time, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot2CastTime
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2CastTimeTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot2CastTimeTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2CastTimeTextOnly); }
        }
        /// <summary>
        /// Slot 2 duration, defaulting to 0; the setter marks only this path dirty.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot2Duration
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2DurationTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot2DurationTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2DurationTextOnly); }
        }
        /// <summary>
        /// Slot 2 damage, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot2Damage
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2DamageTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot2DamageTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2DamageTextOnly); }
        }
        /// <summary>
        /// Slot 2 single float value, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot2Stats
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2StatsTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot2StatsTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2StatsTextOnly); }
        }
        /// <summary>
        /// Slot 2 float, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot2Effect
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2EffectTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot2EffectTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2EffectTextOnly); }
        }
        /// <summary>
        /// Last slot 2 value; an absent key reads as 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot2Range
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2RangeTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot2RangeTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2RangeTextOnly); }
        }

        /// <summary>
        /// Slot 3 group, same layout and defaults as the earlier slots; a null name on read means
        /// nothing is stored under this key.
        /// </summary>
        public string MemorizedSpellFromSanctumSlot3Name
        {
            get => entity.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot3NameTextOnly, null);
            set { entity.WatchedAttributes.SetString(MemorizedSpellFromSanctumSlot3NameTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3NameTextOnly); }
        }
        /// <summary>
        /// Slot 3 mana cost, an int that reads as 0 when unset.
        /// </summary>
        public int MemorizedSpellFromSanctumSlot3ManaCost
        {
            get => entity.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot3ManaCostTextOnly, 0);
            set { entity.WatchedAttributes.SetInt(MemorizedSpellFromSanctumSlot3ManaCostTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3ManaCostTextOnly); }
        }
        /// <summary>
        /// Slot 3 cast time, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot3CastTime
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3CastTimeTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot3CastTimeTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3CastTimeTextOnly); }
        }
        /// <summary>
        /// Slot 3 duration, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot3Duration
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3DurationTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot3DurationTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3DurationTextOnly); }
        }
        /// <summary>
        /// Slot 3 damage, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot3Damage
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3DamageTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot3DamageTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3DamageTextOnly); }
        }
        /// <summary>
        /// Slot 3 single float value, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot3Stats
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3StatsTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot3StatsTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3StatsTextOnly); }
        }
        /// <summary>
        /// Slot 3 float, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot3Effect
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3EffectTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot3EffectTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3EffectTextOnly); }
        }
        /// <summary>
        /// Last slot 3 value; an absent key reads as 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot3Range
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3RangeTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot3RangeTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3RangeTextOnly); }
        }

        /// <summary>
        /// Slot 4 group, again under its own keys; reading the name before any write returns null.
        /// </summary>
        public string MemorizedSpellFromSanctumSlot4Name
        {
            get => entity.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot4NameTextOnly, null);
            set { entity.WatchedAttributes.SetString(MemorizedSpellFromSanctumSlot4NameTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4NameTextOnly); }
        }
        /// <summary>
        /// Slot 4 mana cost, reading 0 when unset.
        /// </summary>
        public int MemorizedSpellFromSanctumSlot4ManaCost
        {
            get => entity.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot4ManaCostTextOnly, 0);
            set { entity.WatchedAttributes.SetInt(MemorizedSpellFromSanctumSlot4ManaCostTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4ManaCostTextOnly); }
        }
        /// <summary>
        /// Slot 4 cast time, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot4CastTime
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4CastTimeTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot4CastTimeTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4CastTimeTextOnly); }
        }
        /// <summary>
        /// Slot 4 duration, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot4Duration
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4DurationTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot4DurationTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4DurationTextOnly); }
        }
        /// <summary>
        /// Slot 4 damage, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot4Damage
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4DamageTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot4DamageTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4DamageTextOnly); }
        }
        /// <summary>
        /// Slot 4 single float value, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot4Stats
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4StatsTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot4StatsTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4StatsTextOnly); }
        }
        /// <summary>
        /// Slot 4 float, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot4Effect
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4EffectTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot4EffectTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4EffectTextOnly); }
        }
        /// <summary>
        /// Last slot 4 value; an absent key reads as 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot4Range
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4RangeTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot4RangeTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4RangeTextOnly); }
        }

        /// <summary>
        /// Slot 5 group with the same layout; the name reads null when absent, so a selector
        /// reading it must handle null.
        /// </summary>
        public string MemorizedSpellFromSanctumSlot5Name
        {
            get => entity.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot5NameTextOnly, null);
            set { entity.WatchedAttributes.SetString(MemorizedSpellFromSanctumSlot5NameTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5NameTextOnly); }
        }
        /// <summary>
        /// Slot 5 mana cost, reading 0 when unset.
        /// </summary>
        public int MemorizedSpellFromSanctumSlot5ManaCost
        {
            get => entity.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot5ManaCostTextOnly, 0);
            set { entity.WatchedAttributes.SetInt(MemorizedSpellFromSanctumSlot5ManaCostTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5ManaCostTextOnly); }
        }
        /// <summary>
        /// Slot 5 cast time, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot5CastTime
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5CastTimeTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot5CastTimeTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5CastTimeTextOnly); }
        }
        /// <summary>
        /// Slot 5 duration, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot5Duration
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5DurationTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot5DurationTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5DurationTextOnly); }
        }
        /// <summary>
        /// Slot 5 damage, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot5Damage
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5DamageTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot5DamageTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5DamageTextOnly); }
        }
        /// <summary>
        /// Slot 5 single float value, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot5Stats
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5StatsTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot5StatsTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5StatsTextOnly); }
        }
        /// <summary>
        /// Slot 5 float, defaulting to 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot5Effect
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5EffectTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot5EffectTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5EffectTextOnly); }
        }
        /// <summary>
        /// Last slot 5 value; an absent key reads as 0.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot5Range
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5RangeTextOnly, 0);
            set { entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot5RangeTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5RangeTextOnly); }
        }

        /// <summary>
        /// Slot 6 name, read and written like the other slot names: null when absent, and each
        /// write marks its path dirty so the next sync carries it.
        /// </summary>
        public string MemorizedSpellFromSanctumSlot6Name
        {
            get => entity.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot6NameTextOnly, null);
            set { entity.WatchedAttributes.SetString(MemorizedSpellFromSanctumSlot6NameTextOnly, value); entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot6NameTextOnly); }
        }
        #endregion
        #endregion
    }
}
