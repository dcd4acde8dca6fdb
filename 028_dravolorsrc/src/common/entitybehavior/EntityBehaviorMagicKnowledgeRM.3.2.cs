/*
 * Attaches magic state to an entity: a private EntityStats set whose mana, spell-school,
 * light/neutral/dark and meditation categories are all summed flat, links to the wearable-stats,
 * spellcasting-modifier and temporal-stability systems, mana and meditation state, and a long set
 * of fixed key strings for selected-spell, memorized-slot, mana, modifier, buff and pet data. The
 * constructor builds the stats object and the systems. Initialize then clears the meditation flags
 * and counter and stamps both timers with the world clock, so construction must come before
 * Initialize. Taking damage ends meditation and restarts the sit timer. Death empties mana and,
 * for players, damages the grimoire.
 */
using System.Collections.Generic;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using dravolor.src.system;
using dravolor.src.system.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;
using static dravolor.src.block.ValnetixWayStone;

namespace dravolor.src.common.entitybehavior;

public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
{
    //Player attribute methods
    public SpellcastingModifierSystemRM SpellcastingModifiersRM;
    /// <summary>
    /// Created with new() in the constructor rather than fetched from the mod loader, so each
    /// behavior holds its own instance of this system.
    /// </summary>
    public ModSystemWearableMagicStats? ModSystemWearableMagicStats { get; set; } //my system is kind of lacking, internally, so why not make a hard dependency on the one that already works right instead
    /// <summary>
    /// A separate EntityStats object built in the constructor from this entity, not the entity's
    /// own Stats; modifiers must be set on this instance for the categories registered below to see
    /// them.
    /// </summary>
    public EntityStats? Stats;

    /// <summary>
    /// Looked up once in the constructor through the entity's API mod loader and then kept as is;
    /// it is declared nullable, so uses should allow for no system.
    /// </summary>
    private SystemTemporalStability? tempStabilitySystem;

    /// <summary>
    /// Reset to zero in Initialize along with the meditation message flags; the property is
    /// private, so only this class can change it.
    /// </summary>
    private int MeditationCreationCounter { get; set; }

    /// <summary>
    /// Starts empty on each new behavior; neither the constructor nor Initialize adds to it.
    /// </summary>
    public List<CharacterClass> characterClasses = new List<CharacterClass>();
    /// <summary>
    /// Keyed by trait code string and starting empty; adding a duplicate code with Add throws,
    /// while the indexer replaces the existing entry.
    /// </summary>
    public Dictionary<string, Trait> TraitsByCode = new Dictionary<string, Trait>();

    /// <summary>
    /// World clock reading, in milliseconds, of the last sit-timer reset; set in Initialize and
    /// again on every hit taken.
    /// </summary>
    private long lastSitTimerTotalMs;
    /// <summary>
    /// World clock reading, in milliseconds, stamped in Initialize, so any later difference with
    /// World.ElapsedMilliseconds counts from load time rather than from zero.
    /// </summary>
    private long lastMagicTierUpgradeTotalMs;

    //Location names for reference later!
    /*
        "entitybehavior-player-ismagicunlocked_rm"
    */

    protected string IsMagicUnlockedTextOnly { get; } =
        "entitybehavior-player-ismagicunlocked_rm";

    /*
        "entitybehavior-castingtool-currentlyselectedspell-name_rm"
        "entitybehavior-castingtool-currentlyselectedspell-manacost_rm"
        "entitybehavior-castingtool-currentlyselectedspell-casttime_rm"
        "entitybehavior-castingtool-currentlyselectedspell-duration_rm"
        "entitybehavior-castingtool-currentlyselectedspell-damage_rm"
        "entitybehavior-castingtool-currentlyselectedspell-stats_rm"
        "entitybehavior-castingtool-currentlyselectedspell-effect_rm"
        "entitybehavior-castingtool-currentlyselectedspell-range_rm"
        "entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm"
    */

    protected string CastingToolCurrentlySelectedSpellNameTextOnly { get; } =
        "entitybehavior-castingtool-currentlyselectedspell-name_rm";

    /// <summary>
    /// Keys in this group differ only in the field suffix after currentlyselectedspell-; the texts
    /// must stay exactly as written, since changing a string changes the key it names.
    /// </summary>
    protected string CastingToolCurrentlySelectedSpellManaCostTextOnly { get; } =
        "entitybehavior-castingtool-currentlyselectedspell-manacost_rm";

    protected string CastingToolCurrentlySelectedSpellCastTimeTextOnly { get; } =
        "entitybehavior-castingtool-currentlyselectedspell-casttime_rm";

    protected string CastingToolCurrentlySelectedSpellDurationTextOnly { get; } =
        "entitybehavior-castingtool-currentlyselectedspell-duration_rm";

    protected string CastingToolCurrentlySelectedSpellDamageTextOnly { get; } =
        "entitybehavior-castingtool-currentlyselectedspell-damage_rm";

    protected string CastingToolCurrentlySelectedSpellStatsTextOnly { get; } =
        "entitybehavior-castingtool-currentlyselectedspell-stats_rm";

    protected string CastingToolCurrentlySelectedSpellEffectTextOnly { get; } =
        "entitybehavior-castingtool-currentlyselectedspell-effect_rm";

    protected string CastingToolCurrentlySelectedSpellRangeTextOnly { get; } =
        "entitybehavior-castingtool-currentlyselectedspell-range_rm";

    /// <summary>
    /// Only the selected-spell group has a sanctumslot key; the six memorized-slot groups below
    /// carry the other eight fields and no slot key.
    /// </summary>
    protected string CastingToolCurrentlySelectedSpellSanctumSlotTextOnly { get; } =
        "entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm";

    /*
        "entitybehavior-memorizedspellfromsanctum-slot1-name_rm"
        "entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm"
        "entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm"
        "entitybehavior-memorizedspellfromsanctum-slot1-duration_rm"
        "entitybehavior-memorizedspellfromsanctum-slot1-damage_rm"
        "entitybehavior-memorizedspellfromsanctum-slot1-stats_rm"
        "entitybehavior-memorizedspellfromsanctum-slot1-effect_rm"
        "entitybehavior-memorizedspellfromsanctum-slot1-range_rm"
    */

    protected string MemorizedSpellFromSanctumSlot1NameTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot1-name_rm";

    /// <summary>
    /// Slot groups one through six repeat the same eight fields, and only the slotN number in the
    /// text changes; a seventh slot would need its own set of eight properties.
    /// </summary>
    protected string MemorizedSpellFromSanctumSlot1ManaCostTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm";

    protected string MemorizedSpellFromSanctumSlot1CastTimeTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm";

    protected string MemorizedSpellFromSanctumSlot1DurationTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot1-duration_rm";

    protected string MemorizedSpellFromSanctumSlot1DamageTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot1-damage_rm";

    protected string MemorizedSpellFromSanctumSlot1StatsTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot1-stats_rm";

    protected string MemorizedSpellFromSanctumSlot1EffectTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot1-effect_rm";

    protected string MemorizedSpellFromSanctumSlot1RangeTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot1-range_rm";

    /*
        "entitybehavior-memorizedspellfromsanctum-slot2-name_rm"
        "entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm"
        "entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm"
        "entitybehavior-memorizedspellfromsanctum-slot2-duration_rm"
        "entitybehavior-memorizedspellfromsanctum-slot2-damage_rm"
        "entitybehavior-memorizedspellfromsanctum-slot2-stats_rm"
        "entitybehavior-memorizedspellfromsanctum-slot2-effect_rm"
        "entitybehavior-memorizedspellfromsanctum-slot2-range_rm"
    */

    protected string MemorizedSpellFromSanctumSlot2NameTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot2-name_rm";

    protected string MemorizedSpellFromSanctumSlot2ManaCostTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm";

    protected string MemorizedSpellFromSanctumSlot2CastTimeTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm";

    protected string MemorizedSpellFromSanctumSlot2DurationTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot2-duration_rm";

    protected string MemorizedSpellFromSanctumSlot2DamageTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot2-damage_rm";

    protected string MemorizedSpellFromSanctumSlot2StatsTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot2-stats_rm";

    protected string MemorizedSpellFromSanctumSlot2EffectTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot2-effect_rm";

    protected string MemorizedSpellFromSanctumSlot2RangeTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot2-range_rm";

    /*
        "entitybehavior-memorizedspellfromsanctum-slot3-name_rm"
        "entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm"
        "entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm"
        "entitybehavior-memorizedspellfromsanctum-slot3-duration_rm"
        "entitybehavior-memorizedspellfromsanctum-slot3-damage_rm"
        "entitybehavior-memorizedspellfromsanctum-slot3-stats_rm"
        "entitybehavior-memorizedspellfromsanctum-slot3-effect_rm"
        "entitybehavior-memorizedspellfromsanctum-slot3-range_rm"
    */

    protected string MemorizedSpellFromSanctumSlot3NameTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot3-name_rm";

    protected string MemorizedSpellFromSanctumSlot3ManaCostTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm";

    protected string MemorizedSpellFromSanctumSlot3CastTimeTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm";

    protected string MemorizedSpellFromSanctumSlot3DurationTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot3-duration_rm";

    protected string MemorizedSpellFromSanctumSlot3DamageTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot3-damage_rm";

    protected string MemorizedSpellFromSanctumSlot3StatsTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot3-stats_rm";

    protected string MemorizedSpellFromSanctumSlot3EffectTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot3-effect_rm";

    protected string MemorizedSpellFromSanctumSlot3RangeTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot3-range_rm";

    /*
        "entitybehavior-memorizedspellfromsanctum-slot4-name_rm"
        "entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm"
        "entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm"
        "entitybehavior-memorizedspellfromsanctum-slot4-duration_rm"
        "entitybehavior-memorizedspellfromsanctum-slot4-damage_rm"
        "entitybehavior-memorizedspellfromsanctum-slot4-stats_rm"
        "entitybehavior-memorizedspellfromsanctum-slot4-effect_rm"
        "entitybehavior-memorizedspellfromsanctum-slot4-range_rm"
    */

    protected string MemorizedSpellFromSanctumSlot4NameTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot4-name_rm";

    protected string MemorizedSpellFromSanctumSlot4ManaCostTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm";

    protected string MemorizedSpellFromSanctumSlot4CastTimeTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm";

    protected string MemorizedSpellFromSanctumSlot4DurationTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot4-duration_rm";

    protected string MemorizedSpellFromSanctumSlot4DamageTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot4-damage_rm";

    protected string MemorizedSpellFromSanctumSlot4StatsTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot4-stats_rm";

    protected string MemorizedSpellFromSanctumSlot4EffectTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot4-effect_rm";

    protected string MemorizedSpellFromSanctumSlot4RangeTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot4-range_rm";

    /*
        "entitybehavior-memorizedspellfromsanctum-slot5-name_rm"
        "entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm"
        "entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm"
        "entitybehavior-memorizedspellfromsanctum-slot5-duration_rm"
        "entitybehavior-memorizedspellfromsanctum-slot5-damage_rm"
        "entitybehavior-memorizedspellfromsanctum-slot5-stats_rm"
        "entitybehavior-memorizedspellfromsanctum-slot5-effect_rm"
        "entitybehavior-memorizedspellfromsanctum-slot5-range_rm"
    */

    protected string MemorizedSpellFromSanctumSlot5NameTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot5-name_rm";

    protected string MemorizedSpellFromSanctumSlot5ManaCostTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm";

    protected string MemorizedSpellFromSanctumSlot5CastTimeTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm";

    protected string MemorizedSpellFromSanctumSlot5DurationTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot5-duration_rm";

    protected string MemorizedSpellFromSanctumSlot5DamageTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot5-damage_rm";

    protected string MemorizedSpellFromSanctumSlot5StatsTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot5-stats_rm";

    protected string MemorizedSpellFromSanctumSlot5EffectTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot5-effect_rm";

    protected string MemorizedSpellFromSanctumSlot5RangeTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot5-range_rm";

    /*
        "entitybehavior-memorizedspellfromsanctum-slot6-name_rm"
        "entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm"
        "entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm"
        "entitybehavior-memorizedspellfromsanctum-slot6-duration_rm"
        "entitybehavior-memorizedspellfromsanctum-slot6-damage_rm"
        "entitybehavior-memorizedspellfromsanctum-slot6-stats_rm"
        "entitybehavior-memorizedspellfromsanctum-slot6-effect_rm"
        "entitybehavior-memorizedspellfromsanctum-slot6-range_rm"
    */

    protected string MemorizedSpellFromSanctumSlot6NameTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot6-name_rm";

    /// <summary>
    /// Slot six closes the memorized groups, giving six groups of eight keys, forty-eight in all.
    /// </summary>
    protected string MemorizedSpellFromSanctumSlot6ManaCostTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm";

    protected string MemorizedSpellFromSanctumSlot6CastTimeTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm";

    protected string MemorizedSpellFromSanctumSlot6DurationTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot6-duration_rm";

    protected string MemorizedSpellFromSanctumSlot6DamageTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot6-damage_rm";

    protected string MemorizedSpellFromSanctumSlot6StatsTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot6-stats_rm";

    protected string MemorizedSpellFromSanctumSlot6EffectTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot6-effect_rm";

    protected string MemorizedSpellFromSanctumSlot6RangeTextOnly { get; } =
        "entitybehavior-memorizedspellfromsanctum-slot6-range_rm";

    /*
        "entitybehavior-resource-currentmana_rm"
        "entitybehavior-resource-playermaxmana_rm"
        "entitybehavior-resource-armormaxmana_rm"
        "entitybehavior-resource-researchedmaxmana_rm"
        "entitybehavior-resource-totalmaxmana_rm"
        "entitybehavior-resource-currentexptonextmaxmanalevel_rm"
        "entitybehavior-resource-maxexptonextmaxmanalevel_rm"
    */

    protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";
    /// <summary>
    /// Player, armor and researched maximums each have their own key, kept apart from the total key
    /// below.
    /// </summary>
    protected string PlayerMaxManaTextOnly { get; } = "entitybehavior-resource-playermaxmana_rm";
    protected string ArmorMaxManaTextOnly { get; } = "entitybehavior-resource-armormaxmana_rm";
    protected string ResearchedMaxManaTextOnly { get; } = "entitybehavior-resource-researchedmaxmana_rm";
    protected string TotalMaxManaTextOnly { get; } = "entitybehavior-resource-totalmaxmana_rm";

    /// <summary>
    /// Progress toward the next max-mana level uses two keys, one for the current experience and
    /// one for the amount needed.
    /// </summary>
    protected string CurrentExpToNextMaxManaLevelTextOnly { get; } =
        "entitybehavior-resource-currentexptonextmaxmanalevel_rm";

    protected string MaxExpToNextMaxManaLevelTextOnly { get; } =
        "entitybehavior-resource-maxexptonextmaxmanalevel_rm";

    /*
        "entitybehavior-meditation-active_rm"
        "entitybehavior-meditation-stabilityloss_rm"
    */

    protected string MeditationActiveTextOnly { get; } = "entitybehavior-meditation-active_rm";

    /// <summary>
    /// This text key and the stat code meditationstabilitylossmodifier registered in the
    /// constructor are different strings; neither can be used in place of the other.
    /// </summary>
    protected string MeditationStabilityLossTextOnly { get; } = "entitybehavior-meditation-stabilityloss_rm";

    /*
        "entitybehavior-genericmodifier-duration_rm"
        "entitybehavior-genericmodifier-damage_rm"
        "entitybehavior-light-buffdurationmodifier_rm"
        "entitybehavior-light-attackdamagemodifier_rm"
        "entitybehavior-neutral-buffdurationmodifier_rm"
        "entitybehavior-neutral-attackdamagemodifier_rm"
        "entitybehavior-dark-buffdurationmodifier_rm"
        "entitybehavior-dark-attackdamagemodifier_rm"
    */

    protected string GenericBuffDurationModifierTextOnly { get; } =
        "entitybehavior-genericmodifier-duration_rm";

    /// <summary>
    /// The generic pair uses the short suffixes duration and damage, while the light, neutral and
    /// dark keys below spell out buffdurationmodifier and attackdamagemodifier.
    /// </summary>
    protected string GenericAttackDamageModifierTextOnly { get; } =
        "entitybehavior-genericmodifier-damage_rm";

    protected string LightBuffDurationModifierTextOnly { get; } =
        "entitybehavior-light-buffdurationmodifier_rm";

    protected string LightAttackDamageModifierTextOnly { get; } =
        "entitybehavior-light-attackdamagemodifier_rm";

    protected string NeutralBuffDurationModifierTextOnly { get; } =
        "entitybehavior-neutral-buffdurationmodifier_rm";

    protected string NeutralAttackDamageModifierTextOnly { get; } =
        "entitybehavior-neutral-attackdamagemodifier_rm";

    protected string DarkBuffDurationModifierTextOnly { get; } =
        "entitybehavior-dark-buffdurationmodifier_rm";

    /// <summary>
    /// Light, neutral and dark each have a buff-duration key and an attack-damage key, matching the
    /// six light, neutral and dark stat categories registered in the constructor.
    /// </summary>
    protected string DarkAttackDamageModifierTextOnly { get; } =
        "entitybehavior-dark-attackdamagemodifier_rm";

    /*
        "entitybehavior-spell-healthbarrier_rm"
        "entitybehavior-iscastingspell_rm"
        "entitybehavior-currentspellcasttimer_rm"
    */

    protected string SpellHealthBarrierTextOnly { get; } =
        "entitybehavior-spell-healthbarrier_rm";

    protected string IsCastingSpellTextOnly { get; } =
        "entitybehavior-iscastingspell_rm";

    protected string CurrentSpellCastTimerTextOnly { get; } =
        "entitybehavior-currentspellcasttimer_rm";

    /*
        "player-watchedattributes-bufflistname-fromlastlogout_rm"
        "player-watchedattributes-bufflistduration-fromlastlogout_rm"
    */

    protected string SavedBuffsFromLastLoginNameTextOnly { get; } =
        "player-watchedattributes-bufflistname-fromlastlogout_rm";

    /// <summary>
    /// Both saved-buff keys end in fromlastlogout even though the property names say Login; stored
    /// data must be read and written through these properties, not through retyped strings.
    /// </summary>
    protected string SavedBuffsFromLastLoginDurationTextOnly { get; } =
        "player-watchedattributes-bufflistduration-fromlastlogout_rm";

    /*
        "entitybehavior-player-magicalachievements_rm"
        "extraResearchedMaxManaTraits"
    */

    protected string MagicalAchievementsTextOnly { get; } =
        "entitybehavior-player-magicalachievements_rm";

    /// <summary>
    /// Unlike every other key here, this text has no entitybehavior- or player- prefix and no _rm
    /// suffix, so a lookup that filters by those patterns will not match it.
    /// </summary>
    protected string MeditationInsightResearchTextOnly { get; } =
        "extraResearchedMaxManaTraits";

    /*
        "player-watchedattributes-pet-isactive_rm"
        "player-watchedattributes-pet-entityid_rm"
        "player-watchedattribute-pet-storedname_rm"
        "player-watchedattributes-pet-activetype_rm"
        "player-watchedattributes-pet-unlockedpets_rm"
    */

    protected string PetIsActiveTextOnly { get; } =
        "player-watchedattributes-pet-isactive_rm";

    protected string PetEntityIdTextOnly { get; } =
        "player-watchedattributes-pet-entityid_rm";

    /// <summary>
    /// This text has watchedattribute- without the s that the other four pet keys use; data written
    /// under it can only be read back with this exact spelling.
    /// </summary>
    protected string PetStoredNameTextOnly { get; } =
        "player-watchedattribute-pet-storedname_rm";

    protected string PetActiveTypeTextOnly { get; } =
        "player-watchedattributes-pet-activetype_rm";

    /// <summary>
    /// Last of the five pet keys: active flag, entity id, stored name, active type and unlocked
    /// pets.
    /// </summary>
    protected string PetUnlockedPetsTextOnly { get; } =
        "player-watchedattributes-pet-unlockedpets_rm";

    /// <summary>
    /// Both message flags are reset to false in Initialize; as public fields, they can be set by
    /// any code holding the behavior.
    /// </summary>
    public bool SendMeditateMessage = false;
    public bool SendMeditationCreationMessage = false;

    /// <summary>
    /// A plain auto-property, so the value lives only in this object; death sets it to 0.
    /// </summary>
    public int CurrentMana { get; set; }
    /// <summary>
    /// Cleared by every call to OnEntityReceiveDamage, whatever the amount, including zero damage.
    /// </summary>
    public bool MeditationActive { get; set; }

    /// <summary>
    /// The three first-login flags start true for each new behavior instance and are not changed by
    /// Initialize or by the damage and death handlers.
    /// </summary>
    bool RunOnFirstLogin = true;
    bool RunOnFirstLoginForFamiliar = true;
    bool RunOnFirstLoginForBuffs = true;


    /// <summary>
    /// Trait and class codes are kept as fields so that every comparison uses the same spelling.
    /// </summary>
    string ManaChargedTraitName = "manacharged";
    string EnlightenmentTraitName = "enlightenment";

    string RustMageClassName = "rustmage";

    /// <summary>
    /// Holds the text characterClass in one field so that each read uses the same key.
    /// </summary>
    string WACharacterClassStringName = "characterClass";

    /// <summary>
    /// Builds all per-entity magic state before Initialize runs: the stats object and its
    /// categories, the wearable-stats and modifier systems, and the temporal stability lookup,
    /// which reads entity.Api, so the entity must already have its API set.
    /// </summary>
    public EntityBehaviorMagicKnowledgeRM(Entity entity)
        : base(entity)
    {
        // Must be created before the Register calls below, which add categories to it.
        Stats = new(entity);

        // FlatSum adds up the values set under each modifier code in a category; with values of 2
        // and 3 under two codes, the category reads 5.
        Stats.Register("manaregen", EnumStatBlendType.FlatSum);
        Stats.Register("maxmana", EnumStatBlendType.FlatSum);

        // The generic group registers five fields: mana cost, cast time, duration, damage and
        // stats.
        Stats.Register("genericmodifiermanacost", EnumStatBlendType.FlatSum);
        Stats.Register("genericmodifiercasttime", EnumStatBlendType.FlatSum);
        Stats.Register("genericmodifierduration", EnumStatBlendType.FlatSum);
        Stats.Register("genericmodifierdamage", EnumStatBlendType.FlatSum);
        Stats.Register("genericmodifierstats", EnumStatBlendType.FlatSum);

        // The school groups for evocation, alteration, incantation and conjuration have no
        // cast-time category; only the generic group registers one.
        Stats.Register("evocationmodifiermanacost", EnumStatBlendType.FlatSum);
        Stats.Register("evocationmodifierduration", EnumStatBlendType.FlatSum);
        Stats.Register("evocationmodifierdamage", EnumStatBlendType.FlatSum);
        Stats.Register("evocationmodifierstats", EnumStatBlendType.FlatSum);

        Stats.Register("alterationmodifiermanacost", EnumStatBlendType.FlatSum);
        Stats.Register("alterationmodifierduration", EnumStatBlendType.FlatSum);
        Stats.Register("alterationmodifierdamage", EnumStatBlendType.FlatSum);
        Stats.Register("alterationmodifierstats", EnumStatBlendType.FlatSum);

        Stats.Register("incantationmodifiermanacost", EnumStatBlendType.FlatSum);
        Stats.Register("incantationmodifierduration", EnumStatBlendType.FlatSum);
        Stats.Register("incantationmodifierdamage", EnumStatBlendType.FlatSum);
        Stats.Register("incantationmodifierstats", EnumStatBlendType.FlatSum);

        // Conjuration alone gets a fifth category, conjurationbonustimetolive, on top of the four
        // school modifiers.
        Stats.Register("conjurationbonustimetolive", EnumStatBlendType.FlatSum);
        Stats.Register("conjurationmodifiermanacost", EnumStatBlendType.FlatSum);
        Stats.Register("conjurationmodifierduration", EnumStatBlendType.FlatSum);
        Stats.Register("conjurationmodifierdamage", EnumStatBlendType.FlatSum);
        Stats.Register("conjurationmodifierstats", EnumStatBlendType.FlatSum);
           
        // These four codes belong to no school; like every category here they are FlatSum, so a
        // flag-like stat such as immunitytorustsickness reads as the sum of whatever values are
        // set under it.
        Stats.Register("genericbonusnospellmanacost", EnumStatBlendType.FlatSum);
        Stats.Register("meditationstabilitylossmodifier", EnumStatBlendType.FlatSum);
        Stats.Register("immunitytorustsickness", EnumStatBlendType.FlatSum);
        Stats.Register("grantspassiveskillclairvoyance", EnumStatBlendType.FlatSum);


        // Light, neutral and dark each register a buff-duration category and an attack-damage
        // category, six in all.
        Stats.Register("lightbuffdurationmodifier", EnumStatBlendType.FlatSum);
        Stats.Register("lightattackdamagemodifier", EnumStatBlendType.FlatSum);

        Stats.Register("neutralbuffdurationmodifier", EnumStatBlendType.FlatSum);
        Stats.Register("neutralattackdamagemodifier", EnumStatBlendType.FlatSum);

        Stats.Register("darkbuffdurationmodifier", EnumStatBlendType.FlatSum);
        Stats.Register("darkattackdamagemodifier", EnumStatBlendType.FlatSum);

        ModSystemWearableMagicStats = new();
        // Runs during construction, so it needs this.entity.Api to be available at that point; the
        // result is stored once and is not looked up again in Initialize.
        tempStabilitySystem = this.entity.Api.ModLoader.GetModSystem<SystemTemporalStability>();
        // Created last; nothing else in the constructor reads it, so its position among these
        // steps has no effect here.
        SpellcastingModifiersRM = new();
    }

    /// <summary>
    /// Called by the engine after construction with the entity's properties; it resets per-session
    /// state instead of keeping values from construction time.
    /// </summary>
    public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
    {
        // The base call comes first, then this behavior's own resets.
        base.Initialize(properties, typeAttributes);

        SendMeditateMessage = false;
        SendMeditationCreationMessage = false;
        MeditationCreationCounter = 0;
        // Both timers start at the current world clock: if ElapsedMilliseconds is 500000 at load,
        // a later reading of 530000 gives 30000 ms since load, not 530000.
        lastSitTimerTotalMs = entity.World.ElapsedMilliseconds;
        lastMagicTierUpgradeTotalMs = entity.World.ElapsedMilliseconds;
    }

    /// <summary>
    /// Returns NAME, the code the engine uses to identify this behavior type; it must match the
    /// code under which the behavior is registered and named in entity config.
    /// </summary>
    public override string PropertyName()
    {
        return NAME;
    }

    /// <summary>
    /// Runs on every hit the entity takes, with no check on the damage amount or source; it leaves
    /// damage unchanged after the base call and only ends meditation.
    /// </summary>
    public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage)
    {
        base.OnEntityReceiveDamage(damageSource, ref damage);
        // This check must come before MeditationActive is cleared below; in the reverse order the
        // stop message would never be sent.
        if (MeditationActive)
        {
            // The message code is passed as text and is sent only when meditation was on.
            SendServerToPlayerMessage(this.entity as EntityPlayer, "msg-world-meditationstop");
        }

        // Cleared on every hit, and the sit timer restarts from now, even when the entity was not
        // meditating.
        MeditationActive = false;
        lastSitTimerTotalMs = entity.World.ElapsedMilliseconds;
    }

    /// <summary>
    /// On death mana drops to zero for any entity with this behavior; only players also take
    /// grimoire damage.
    /// </summary>
    public override void OnEntityDeath(DamageSource damageSourceForDeath)
    {
        base.OnEntityDeath(damageSourceForDeath);
        CurrentMana = 0;
        if (this.entity is EntityPlayer)
        {
            // After the is check the as cast cannot yield null, which is why the ! on the next
            // line holds.
            EntityPlayer? entityPlayer = this.entity as EntityPlayer;
            DamageGrimoireFromDeath(entityPlayer!);
        }
    }
}
