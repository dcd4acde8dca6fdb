/*
 * Exposes the magic state of the entity this behavior is attached to as typed properties that read
 * and write its WatchedAttributes tree, so the values are saved with the entity and synced to
 * clients. Each property ties one key, taken from the matching TextOnly member of the class, to a
 * getter that returns a fixed default when the key is absent and a setter that stores the value
 * and then marks that path dirty. The behavior holds no copy of these values, so every read goes
 * back to the tree and all users of the class see the same value. The groups cover the spell
 * memorized in sanctum slot 6, mana and its growth, meditation, casting, progression lists, the
 * pet, light, neutral and dark modifiers, and a health barrier.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.entitybehavior
{
    public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
    {
        // ===========================
        // installed spell variables
        // ===========================
        public int MemorizedSpellFromSanctumSlot6ManaCost
        {
            // A slot with nothing stored reads as a cost of 0, the same as a free spell, so this
            // getter cannot tell an empty slot from a zero-cost one.
            get => entity.WatchedAttributes.GetInt(MemorizedSpellFromSanctumSlot6ManaCostTextOnly, 0);
            // Every setter in this file follows the same two steps: write the value, then mark its
            // path dirty. The write alone changes the server copy, but only a dirty path is queued
            // for sending to clients, so dropping the second line would leave client displays
            // stale.
            set
            {
                entity.WatchedAttributes.SetInt(MemorizedSpellFromSanctumSlot6ManaCostTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot6ManaCostTextOnly);
            }
        }

        public float MemorizedSpellFromSanctumSlot6CastTime
        {
            // Cast time is a float, unlike the integer mana cost, and falls back to 0.0 when
            // unset, so an empty slot reads as an instant cast.
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot6CastTimeTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot6CastTimeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot6CastTimeTextOnly);
            }
        }

        public float MemorizedSpellFromSanctumSlot6Duration
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot6DurationTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot6DurationTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot6DurationTextOnly);
            }
        }

        public float MemorizedSpellFromSanctumSlot6Damage
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot6DamageTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot6DamageTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot6DamageTextOnly);
            }
        }

        /// <summary>
        /// Stats, Effect and Range below share the same float pattern and all default to 0.0; what
        /// each number means is decided by the code that reads them, not here.
        /// </summary>
        public float MemorizedSpellFromSanctumSlot6Stats
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot6StatsTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot6StatsTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot6StatsTextOnly);
            }
        }

        public float MemorizedSpellFromSanctumSlot6Effect
        {
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot6EffectTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot6EffectTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot6EffectTextOnly);
            }
        }

        public float MemorizedSpellFromSanctumSlot6Range
        {
            // Range is stored as given; nothing here rejects a negative or zero range.
            get => entity.WatchedAttributes.GetFloat(MemorizedSpellFromSanctumSlot6RangeTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(MemorizedSpellFromSanctumSlot6RangeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MemorizedSpellFromSanctumSlot6RangeTextOnly);
            }
        }

        // =====================
        // mana data variables
        // =====================
        public int CurrentMana
        {
            // CurrentMana is stored as is, with no clamping against TotalMaxMana or at zero. For
            // example, with TotalMaxMana at 100, setting 150 stores 150, and subtracting a cost of
            // 30 from 20 stores -10, so any limits must be applied by the caller before assigning.
            get => entity.WatchedAttributes.GetInt(CurrentManaTextOnly, 0);
            // A read-modify-write such as CurrentMana -= cost runs the getter and then this
            // setter, so it does one lookup and one dirty mark per change.
            set
            {
                entity.WatchedAttributes.SetInt(CurrentManaTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(CurrentManaTextOnly);
            }
        }

        /// <summary>
        /// PlayerMaxMana, ArmorMaxMana and ResearchedMaxMana are three separately stored parts,
        /// each defaulting to 0 when unset.
        /// </summary>
        public int PlayerMaxMana
        {
            get => entity.WatchedAttributes.GetInt(PlayerMaxManaTextOnly, 0);
            set
            {
                entity.WatchedAttributes.SetInt(PlayerMaxManaTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PlayerMaxManaTextOnly);
            }
        }
        
        public int ArmorMaxMana
        {
            get => entity.WatchedAttributes.GetInt(ArmorMaxManaTextOnly, 0);
            set
            {
                entity.WatchedAttributes.SetInt(ArmorMaxManaTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(ArmorMaxManaTextOnly);
            }
        }
        
        public int ResearchedMaxMana
        {
            get => entity.WatchedAttributes.GetInt(ResearchedMaxManaTextOnly, 0);
            set
            {
                entity.WatchedAttributes.SetInt(ResearchedMaxManaTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(ResearchedMaxManaTextOnly);
            }
        }
        
        /// <summary>
        /// TotalMaxMana has its own key and is not worked out from the three parts here. Setting
        /// ArmorMaxMana from 10 to 20 leaves this value unchanged until a caller assigns the new
        /// total, so code that changes a part must also update the total.
        /// </summary>
        public int TotalMaxMana
        {
            get => entity.WatchedAttributes.GetInt(TotalMaxManaTextOnly, 0);
            set
            {
                entity.WatchedAttributes.SetInt(TotalMaxManaTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(TotalMaxManaTextOnly);
            }
        }
        
        /// <summary>
        /// The current and needed experience for the next max-mana level are kept as two floats.
        /// Both read 0.0 when unset, so a ratio of the two would divide zero by zero for an entity
        /// with no stored progress.
        /// </summary>
        public float CurrentExpToNextMaxManaLevel
        {
            get => entity.WatchedAttributes.GetFloat(CurrentExpToNextMaxManaLevelTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(CurrentExpToNextMaxManaLevelTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(CurrentExpToNextMaxManaLevelTextOnly);
            }
        }
        
        public float MaxExpToNextMaxManaLevel
        {
            get => entity.WatchedAttributes.GetFloat(MaxExpToNextMaxManaLevelTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(MaxExpToNextMaxManaLevelTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MaxExpToNextMaxManaLevelTextOnly);
            }
        }

        // ====================
        // meditation data variables
        // ====================
        public bool MeditationActive
        {
            // Unset reads as false, so an entity that never started meditating counts as not
            // meditating without any setup.
            get => entity.WatchedAttributes.GetBool(MeditationActiveTextOnly, false);
            set
            {
                entity.WatchedAttributes.SetBool(MeditationActiveTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MeditationActiveTextOnly);
            }
        }
        /// <summary>
        /// Stability loss is a plain stored float with no range check in this property.
        /// </summary>
        public float MeditationStabilityLoss
        {
            get => entity.WatchedAttributes.GetFloat(MeditationStabilityLossTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(MeditationStabilityLossTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MeditationStabilityLossTextOnly);
            }
        }

        // ====================
        // spell casting data variables
        // ====================
        public bool IsCastingSpell
        {
            // The casting flag and the cast timer below are separate keys. Setting one does not
            // reset the other, so a caller that ends a cast must clear both.
            get => entity.WatchedAttributes.GetBool(IsCastingSpellTextOnly, false);
            set
            {
                entity.WatchedAttributes.SetBool(IsCastingSpellTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(IsCastingSpellTextOnly);
            }
        }
        public float CurrentSpellCastTimer
        {
            // The timer is only stored here; nothing in this property advances it per tick or
            // compares it to MemorizedSpellFromSanctumSlot6CastTime.
            get => entity.WatchedAttributes.GetFloat(CurrentSpellCastTimerTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(CurrentSpellCastTimerTextOnly);
            }
        }

        // ====================
        // magic progression data variables
        // ====================
        public string[] MagicalAchievements
        {
            // Returns null rather than an empty array when no achievements are stored, so callers
            // must check for null before iterating or calling Contains.
            get => entity.WatchedAttributes.GetStringArray(MagicalAchievementsTextOnly, null);
            // Adding an entry means building a new array and assigning it here. Changing an
            // element of the array the getter returned is not guaranteed to mark the path dirty,
            // so clients may not see the change.
            set
            {
                entity.WatchedAttributes.SetStringArray(MagicalAchievementsTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MagicalAchievementsTextOnly);
            }
        }
        public string[] MeditationInsightResearch
        {
            // Same null default as MagicalAchievements; an entity with no research reads as null,
            // not as an empty list.
            get => entity.WatchedAttributes.GetStringArray(MeditationInsightResearchTextOnly, null);
            set
            {
                entity.WatchedAttributes.SetStringArray(MeditationInsightResearchTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(MeditationInsightResearchTextOnly);
            }
        }

        // ============================
        // pet data variables
        // ============================
        public bool PetIsActive
        {
            // PetIsActive and PetEntityId are kept apart, so a true flag does not by itself mean
            // the id points to a loaded entity.
            get => entity.WatchedAttributes.GetBool(PetIsActiveTextOnly, false);
            set
            {
                entity.WatchedAttributes.SetBool(PetIsActiveTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetIsActiveTextOnly);
            }
        }
        public long PetEntityId
        {
            // Unset reads as 0, so callers treat 0 as no stored pet id.
            get => entity.WatchedAttributes.GetLong(PetEntityIdTextOnly, 0);
            set
            {
                entity.WatchedAttributes.SetLong(PetEntityIdTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetEntityIdTextOnly);
            }
        }
        public string PetStoredName
        {
            // Both pet strings default to null when unset, so callers must handle null before
            // comparing or displaying them.
            get => entity.WatchedAttributes.GetString(PetStoredNameTextOnly, null);
            set
            {
                entity.WatchedAttributes.SetString(PetStoredNameTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetStoredNameTextOnly);
            }
        }
        public string PetActiveType
        {
            get => entity.WatchedAttributes.GetString(PetActiveTypeTextOnly, null);
            set
            {
                entity.WatchedAttributes.SetString(PetActiveTypeTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetActiveTypeTextOnly);
            }
        }
        public string[] PetUnlockedPets
        {
            // Unlocked pets follow the same array rule as the progression lists: null when unset,
            // and replaced as a whole array on change.
            get => entity.WatchedAttributes.GetStringArray(PetUnlockedPetsTextOnly, null);
            set
            {
                entity.WatchedAttributes.SetStringArray(PetUnlockedPetsTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(PetUnlockedPetsTextOnly);
            }
        }

        // ==========================
        // buff modifier variables
        // ==========================
        public float GenericBuffDurationModifier
        {
            // The generic modifiers default to 0.0 when never set. Whether a modifier adds to or
            // scales a value is decided by the code that applies it.
            get => entity.WatchedAttributes.GetFloat(GenericBuffDurationModifierTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(GenericBuffDurationModifierTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(GenericBuffDurationModifierTextOnly);
            }
        }
        public float GenericAttackDamageModifier
        {
            get => entity.WatchedAttributes.GetFloat(GenericAttackDamageModifierTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(GenericAttackDamageModifierTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(GenericAttackDamageModifierTextOnly);
            }
        }

        // ==========================
        // light corrupt modifier variables
        // ==========================
        public float LightBuffDurationModifier
        {
            // Light, neutral and dark modifiers each have their own keys, so changing one
            // alignment leaves the other two and the generic pair untouched.
            get => entity.WatchedAttributes.GetFloat(LightBuffDurationModifierTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(LightBuffDurationModifierTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(LightBuffDurationModifierTextOnly);
            }
        }
        public float LightAttackDamageModifier
        {
            get => entity.WatchedAttributes.GetFloat(LightAttackDamageModifierTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(LightAttackDamageModifierTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(LightAttackDamageModifierTextOnly);
            }
        }

        // ==========================
        // neutral corrupt modifier variables
        // ==========================
        public float NeutralBuffDurationModifier
        {
            get => entity.WatchedAttributes.GetFloat(NeutralBuffDurationModifierTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(NeutralBuffDurationModifierTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(NeutralBuffDurationModifierTextOnly);
            }
        }
        public float NeutralAttackDamageModifier
        {
            get => entity.WatchedAttributes.GetFloat(NeutralAttackDamageModifierTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(NeutralAttackDamageModifierTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(NeutralAttackDamageModifierTextOnly);
            }
        }

        // ==========================
        // dark corrupt modifier variables
        // ==========================
        public float DarkBuffDurationModifier
        {
            get => entity.WatchedAttributes.GetFloat(DarkBuffDurationModifierTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(DarkBuffDurationModifierTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(DarkBuffDurationModifierTextOnly);
            }
        }
        public float DarkAttackDamageModifier
        {
            get => entity.WatchedAttributes.GetFloat(DarkAttackDamageModifierTextOnly, 0.0f);
            set
            {
                entity.WatchedAttributes.SetFloat(DarkAttackDamageModifierTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(DarkAttackDamageModifierTextOnly);
            }
        }

        // ==========================
        // spell health barrier variables
        // ==========================
        public float SpellHealthBarrier
        {
            // The barrier is a stored float that defaults to 0.0, meaning no barrier when unset.
            get => entity.WatchedAttributes.GetFloat(SpellHealthBarrierTextOnly, 0.0f);
            set
            {
                // The setter takes any float, including a negative one; nothing here stops the
                // barrier from being set below zero.
                entity.WatchedAttributes.SetFloat(SpellHealthBarrierTextOnly, value);
                entity.WatchedAttributes.MarkPathDirty(SpellHealthBarrierTextOnly);
            }
        }
    }
}
