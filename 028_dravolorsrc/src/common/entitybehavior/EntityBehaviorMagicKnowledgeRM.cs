/*
 * Exposes what a player knows of magic as typed properties that read and write the entity's
 * WatchedAttributes tree, the engine's synced attribute store that is saved with the entity and
 * sent to clients. Each property pairs a key constant with a typed accessor. Getters return the
 * stored value, or the type's default when the key was never written. Setters store the value and
 * then mark only that key's path dirty. The state forms an unlock flag, the spell selected on the
 * casting tool with its slot number and figures, and one group per sanctum slot with the same
 * figures; slot six keeps only a name.
 */
using dravolor.src.system.modsystems;
using dravolor.src.system.spells;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entitybehavior
{
    public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
    {
        #region stored in code temporarily
        /// <summary>
        /// ICoreClientAPI exists only in a client-side context, so this reference has meaning only
        /// when the behavior runs on a client; a dedicated server has no client API to put here.
        /// </summary>
        private ICoreClientAPI capi;

        /// <summary>
        /// Public auto-property with a setter, so the reference can be replaced from outside the
        /// behavior at any time without this class being told.
        /// </summary>
        public ModSystemWearableMagicStatsRM ModSystemWearableMagicStats { get; set; }
        /// <summary>
        /// Public field rather than property: assignment is plain and unobserved, and any code
        /// holding the behavior can overwrite it.
        /// </summary>
        public SpellcastingModifierSystemRM SpellcastingModifiersRM;

        /// <summary>
        /// ILoadedSound is disposable and holds audio resources, so whoever swaps this handle for a
        /// new one should dispose the old one first.
        /// </summary>
        private ILoadedSound spellCastingStart;

        /// <summary>
        /// EntityStats is the engine's named stat container, where each stat can carry several
        /// modifiers keyed by source.
        /// </summary>
        public EntityStats Stats;
        /// <summary>
        /// Holds a reference to the base game's temporal stability system rather than looking it up
        /// on each use.
        /// </summary>
        private SystemTemporalStability tempStabilitySystem;
        /// <summary>
        /// Plain auto-property kept in memory only, unlike the watched-attribute properties below,
        /// so it is neither synced to clients nor saved with the entity.
        /// </summary>
        public float TemporalStabilityDrain { get; set; }
        /// <summary>
        /// Private in-memory counter that starts at 0 whenever the behavior is created, for example
        /// after a reload.
        /// </summary>
        private int MeditationCreationCounter { get; set; }

        /// <summary>
        /// Millisecond totals are kept in a long, because an int overflows after 2^31 ms, roughly
        /// 24.8 days of elapsed time.
        /// </summary>
        private long lastSitTimerTotalMs;
        /// <summary>
        /// Starts false on every new instance; nothing in these declarations sets it.
        /// </summary>
        private bool isSelf;
        /// <summary>
        /// Each of these float accumulators is separate and starts at 0f; they share no state with
        /// one another.
        /// </summary>
        private float oneSecAccum2;
        private float oneSecAccum3;
        private float oneSecAccumEntityPlayerLogic;
        private float oneSecAccumMeditationTicker;

        /// <summary>
        /// In-memory float that starts at 0f and is lost on reload, like the accumulators above.
        /// </summary>
        private float MeditationCreationTicker;
        /// <summary>
        /// Separate accumulator that starts at 0f, independent of the one-second accumulators.
        /// </summary>
        private float elevatorCheckAccum;
        /// <summary>
        /// Defaults to false, so meditation reads as not allowed until some code sets it.
        /// </summary>
        private bool canMeditationStart;
        /// <summary>
        /// Same long millisecond form as lastSitTimerTotalMs, which avoids int overflow on long
        /// sessions.
        /// </summary>
        private long lastMagicTierUpgradeTotalMs;
        /// <summary>
        /// Memory-only float that starts at 0f, so any comparison against a previous value sees 0
        /// on first use after a reload.
        /// </summary>
        private float prevMaxExpToNextMaxManaLevel;
        #endregion

        #region TreeAtribute
        // Knowledge
        public bool IsMagicUnlocked
        {
            // GetBool returns false when the key was never written, so a new player reads as
            // locked until a setter stores true.
            get { return entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly); }
            set {
                // The value is stored first and the path is flagged second, so the flag always
                // refers to the value just written.
                entity.WatchedAttributes.SetBool(IsMagicUnlockedTextOnly, value);
                // MarkPathDirty flags just this key, so clients get a partial update for it
                // instead of a resend of the whole attribute tree.
                entity.WatchedAttributes.MarkPathDirty(IsMagicUnlockedTextOnly);
            }
        }

        #region Tool
        /// <summary>
        /// GetString returns null when nothing has been stored, so a fresh player has no selected
        /// name and callers should check for null before comparing or displaying it.
        /// </summary>
        public string CastingToolCurrentlySelectedSpellName
        {
            get { return entity.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly); }
            set
            {
                // Any string, null included, is stored as given; nothing here checks that it
                // matches the name held in a sanctum slot group below.
                entity.WatchedAttributes.SetString(CastingToolCurrentlySelectedSpellNameTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellNameTextOnly);
            }
        }

        /// <summary>
        /// GetInt returns 0 when unset; the slot groups in this class are numbered 1 to 6, so a
        /// fresh player's 0 matches none of them.
        /// </summary>
        public int CastingToolCurrentlySelectedSpellSanctumSlot
        {
            get { return entity.WatchedAttributes.GetInt(CastingToolCurrentlySelectedSpellSanctumSlotTextOnly); }
            set
            {
                // Any int is stored as given, with no range check against the numbered slot
                // groups.
                entity.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellSanctumSlotTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellSanctumSlotTextOnly);
            }
        }

        /// <summary>
        /// Mana cost uses the int accessors on both sides, so only whole costs can be kept; for
        /// example 12 reads back as 12, and an unset key reads as 0.
        /// </summary>
        public int CastingToolCurrentlySelectedSpellManaCost
        {
            get { return entity.WatchedAttributes.GetInt(CastingToolCurrentlySelectedSpellManaCostTextOnly); }
            set
            {
                // Written as an int under its own key, separate from the cost keys of every slot
                // group.
                entity.WatchedAttributes.SetInt(CastingToolCurrentlySelectedSpellManaCostTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellManaCostTextOnly);
            }
        }

        /// <summary>
        /// Float read with GetFloat, which gives 0f for an unset key, so a fresh selection reports
        /// a cast time of 0.
        /// </summary>
        public float CastingToolCurrentlySelectedSpellCastTime
        {
            get { return entity.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellCastTimeTextOnly); }
            set
            {
                // Stored exactly as passed in, with no clamping, so a negative time would read
                // back unchanged.
                entity.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellCastTimeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellCastTimeTextOnly);
            }
        }

        /// <summary>
        /// Float duration, 0f until written; it has its own key, so changing it leaves cast time
        /// and the other figures untouched.
        /// </summary>
        public float CastingToolCurrentlySelectedSpellDuration
        {
            get { return entity.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellDurationTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDurationTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellDurationTextOnly);
            }
        }

        /// <summary>
        /// Float damage, 0f when unset; it is kept apart from the damage of each slot group.
        /// </summary>
        public float CastingToolCurrentlySelectedSpellDamage
        {
            get { return entity.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellDamageTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellDamageTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellDamageTextOnly);
            }
        }

        /// <summary>
        /// A single float under its own key, despite the plural name; reads 0f until set.
        /// </summary>
        public float CastingToolCurrentlySelectedSpellStats
        {
            get { return entity.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellStatsTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellStatsTextOnly);
            }
        }

        /// <summary>
        /// Float effect value, 0f until written, flagged for client sync on each set like the other
        /// tool figures.
        /// </summary>
        public float CastingToolCurrentlySelectedSpellEffect
        {
            get { return entity.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellEffectTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellEffectTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellEffectTextOnly);
            }
        }

        /// <summary>
        /// Last of the tool figures, a float range that reads 0f when unset.
        /// </summary>
        public float CastingToolCurrentlySelectedSpellRange
        {
            get { return entity.WatchedAttributes.GetFloat(CastingToolCurrentlySelectedSpellRangeTextOnly); }
            set
            {
                // The set-then-mark order matches every other setter, so each write reaches
                // clients as a single-key update.
                entity.WatchedAttributes.SetFloat(CastingToolCurrentlySelectedSpellRangeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(CastingToolCurrentlySelectedSpellRangeTextOnly);
            }
        }
        #endregion

        #region Memorized Spell From Player Sanctum Slot 1
        /// <summary>
        /// Slot 1 holds the same eight figures as the casting tool selection under separate keys,
        /// so writing a slot never changes the tool values or any other slot.
        /// </summary>
        public string MemorizedSpellFromSanctumSlot1Name
        {
            // Returns null until a name is stored for slot 1.
            get { return entity.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot1NameTextOnly); }
            set
            {
                entity.WatchedAttributes.SetString(MemorizedSpellFromSanctumSlot1NameTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1NameTextOnly);
            }
        }

        /// <summary>
        /// Int cost for slot 1, read and written with the int accessors, 0 when unset.
        /// </summary>
        public int MemorizedSpellFromSanctumSlot1ManaCost
        {
            get { return entity.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot1ManaCostTextOnly); }
            set
            {
                entity.WatchedAttributes.SetInt(MemorizedSpellFromSanctumSlot1ManaCostTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1ManaCostTextOnly);
            }
        }

        /// <summary>
        /// Float cast time for slot 1, 0f when unset, stored without clamping.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot1CastTime
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1CastTimeTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot1CastTimeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1CastTimeTextOnly);
            }
        }

        /// <summary>
        /// Float duration for slot 1, 0f until written.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot1Duration
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1DurationTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot1DurationTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1DurationTextOnly);
            }
        }

        /// <summary>
        /// Float damage for slot 1, kept apart from the tool's damage key.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot1Damage
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1DamageTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot1DamageTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1DamageTextOnly);
            }
        }

        /// <summary>
        /// Single float under the slot 1 stats key, 0f by default.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot1Stats
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1StatsTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot1StatsTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1StatsTextOnly);
            }
        }

        /// <summary>
        /// Float effect for slot 1, 0f until written.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot1Effect
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1EffectTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot1EffectTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1EffectTextOnly);
            }
        }

        /// <summary>
        /// Float range for slot 1; like every setter here it stores, then flags the path.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot1Range
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot1RangeTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot1RangeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot1RangeTextOnly);
            }
        }
        #endregion

        #region Memorized Spell From Player Sanctum Slot 2
        /// <summary>
        /// Slot 2 repeats slot 1's layout under its own keys; a null name means nothing has been
        /// stored for this slot.
        /// </summary>
        public string MemorizedSpellFromSanctumSlot2Name
        {
            get { return entity.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot2NameTextOnly); }
            set
            {
                entity.WatchedAttributes.SetString(MemorizedSpellFromSanctumSlot2NameTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2NameTextOnly);
            }
        }

        /// <summary>
        /// Whole-number cost for slot 2, 0 by default.
        /// </summary>
        public int MemorizedSpellFromSanctumSlot2ManaCost
        {
            get { return entity.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot2ManaCostTextOnly); }
            set
            {
                entity.WatchedAttributes.SetInt(MemorizedSpellFromSanctumSlot2ManaCostTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2ManaCostTextOnly);
            }
        }

        /// <summary>
        /// Cast time for slot 2, 0f until written.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot2CastTime
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2CastTimeTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot2CastTimeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2CastTimeTextOnly);
            }
        }

        /// <summary>
        /// Duration for slot 2, 0f when unset.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot2Duration
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2DurationTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot2DurationTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2DurationTextOnly);
            }
        }

        /// <summary>
        /// Damage for slot 2, its own key and dirty flag.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot2Damage
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2DamageTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot2DamageTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2DamageTextOnly);
            }
        }

        /// <summary>
        /// Stats float for slot 2, 0f by default.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot2Stats
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2StatsTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot2StatsTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2StatsTextOnly);
            }
        }

        /// <summary>
        /// Effect float for slot 2, 0f until written.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot2Effect
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2EffectTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot2EffectTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2EffectTextOnly);
            }
        }

        /// <summary>
        /// Range float for slot 2, stored as given.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot2Range
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot2RangeTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot2RangeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot2RangeTextOnly);
            }
        }
        #endregion

        #region Memorized Spell From Player Sanctum Slot 3
        /// <summary>
        /// Slot 3 follows the same eight-figure layout; its name reads null until written.
        /// </summary>
        public string MemorizedSpellFromSanctumSlot3Name
        {
            get { return entity.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot3NameTextOnly); }
            set
            {
                entity.WatchedAttributes.SetString(MemorizedSpellFromSanctumSlot3NameTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3NameTextOnly);
            }
        }

        /// <summary>
        /// Int cost for slot 3, so fractional costs cannot be stored here.
        /// </summary>
        public int MemorizedSpellFromSanctumSlot3ManaCost
        {
            get { return entity.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot3ManaCostTextOnly); }
            set
            {
                entity.WatchedAttributes.SetInt(MemorizedSpellFromSanctumSlot3ManaCostTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3ManaCostTextOnly);
            }
        }

        /// <summary>
        /// Cast time float for slot 3, 0f when unset.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot3CastTime
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3CastTimeTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot3CastTimeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3CastTimeTextOnly);
            }
        }

        /// <summary>
        /// Duration float for slot 3, 0f until written.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot3Duration
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3DurationTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot3DurationTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3DurationTextOnly);
            }
        }

        /// <summary>
        /// Damage float for slot 3, separate from every other slot's damage.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot3Damage
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3DamageTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot3DamageTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3DamageTextOnly);
            }
        }

        /// <summary>
        /// Stats float for slot 3, 0f by default.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot3Stats
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3StatsTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot3StatsTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3StatsTextOnly);
            }
        }

        /// <summary>
        /// Effect float for slot 3, 0f until written.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot3Effect
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3EffectTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot3EffectTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3EffectTextOnly);
            }
        }

        /// <summary>
        /// Range float for slot 3, flagged for client sync on each set.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot3Range
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot3RangeTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot3RangeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot3RangeTextOnly);
            }
        }
        #endregion

        #region Memorized Spell From Player Sanctum Slot 4
        /// <summary>
        /// Slot 4 uses the same layout and keys of its own; its name is null for a player who has
        /// nothing stored there.
        /// </summary>
        public string MemorizedSpellFromSanctumSlot4Name
        {
            get { return entity.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot4NameTextOnly); }
            set
            {
                entity.WatchedAttributes.SetString(MemorizedSpellFromSanctumSlot4NameTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4NameTextOnly);
            }
        }

        /// <summary>
        /// Whole-number cost for slot 4, 0 when unset.
        /// </summary>
        public int MemorizedSpellFromSanctumSlot4ManaCost
        {
            get { return entity.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot4ManaCostTextOnly); }
            set
            {
                entity.WatchedAttributes.SetInt(MemorizedSpellFromSanctumSlot4ManaCostTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4ManaCostTextOnly);
            }
        }

        /// <summary>
        /// Cast time float for slot 4, 0f by default.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot4CastTime
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4CastTimeTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot4CastTimeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4CastTimeTextOnly);
            }
        }

        /// <summary>
        /// Duration float for slot 4, 0f until written.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot4Duration
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4DurationTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot4DurationTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4DurationTextOnly);
            }
        }

        /// <summary>
        /// Damage float for slot 4, stored without clamping.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot4Damage
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4DamageTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot4DamageTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4DamageTextOnly);
            }
        }

        /// <summary>
        /// Stats float for slot 4, 0f when unset.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot4Stats
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4StatsTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot4StatsTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4StatsTextOnly);
            }
        }

        /// <summary>
        /// Effect float for slot 4, 0f until written.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot4Effect
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4EffectTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot4EffectTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4EffectTextOnly);
            }
        }

        /// <summary>
        /// Range float for slot 4, with its own key and dirty flag.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot4Range
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot4RangeTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot4RangeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot4RangeTextOnly);
            }
        }
        #endregion

        #region Memorized Spell From Player Sanctum Slot 5
        /// <summary>
        /// Slot 5 is the last slot with the full eight figures; its name reads null until stored.
        /// </summary>
        public string MemorizedSpellFromSanctumSlot5Name
        {
            get { return entity.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot5NameTextOnly); }
            set
            {
                entity.WatchedAttributes.SetString(MemorizedSpellFromSanctumSlot5NameTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5NameTextOnly);
            }
        }

        /// <summary>
        /// Int cost for slot 5, 0 by default.
        /// </summary>
        public int MemorizedSpellFromSanctumSlot5ManaCost
        {
            get { return entity.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot5ManaCostTextOnly); }
            set
            {
                entity.WatchedAttributes.SetInt(MemorizedSpellFromSanctumSlot5ManaCostTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5ManaCostTextOnly);
            }
        }

        /// <summary>
        /// Cast time float for slot 5, 0f when unset.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot5CastTime
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5CastTimeTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot5CastTimeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5CastTimeTextOnly);
            }
        }

        /// <summary>
        /// Duration float for slot 5, 0f until written.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot5Duration
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5DurationTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot5DurationTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5DurationTextOnly);
            }
        }

        /// <summary>
        /// Damage float for slot 5, its own key.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot5Damage
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5DamageTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot5DamageTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5DamageTextOnly);
            }
        }

        /// <summary>
        /// Stats float for slot 5, 0f by default.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot5Stats
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5StatsTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot5StatsTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5StatsTextOnly);
            }
        }

        /// <summary>
        /// Effect float for slot 5, 0f until written.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot5Effect
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5EffectTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot5EffectTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5EffectTextOnly);
            }
        }

        /// <summary>
        /// Range float for slot 5, stored as given and then flagged.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot5Range
        {
            get { return entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot5RangeTextOnly); }
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot5RangeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot5RangeTextOnly);
            }
        }
        #endregion

        #region Memorized Spell From Player Sanctum Slot 6
        /// <summary>
        /// Slot 6 keeps only a name here; reading it gives null until a value is stored, and
        /// setting it flags just this key for clients.
        /// </summary>
        public string MemorizedSpellFromSanctumSlot6Name
        {
            get { return entity.WatchedAttributes.GetString(MemorizedSpellFromSanctumSlot6NameTextOnly); }
            set
            {
                entity.WatchedAttributes.SetString(MemorizedSpellFromSanctumSlot6NameTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot6NameTextOnly);
            }
        }
        #endregion
        #endregion
    }
}
