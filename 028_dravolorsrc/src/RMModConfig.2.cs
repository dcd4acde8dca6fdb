/*
 * Holds every tunable setting of the mod as public fields of RMModConfig, and moves them to and
 * from a JSON file through the game API's mod-config storage. Load builds a relative path from
 * RMReferences.DomainCode (when non-empty) and filename, then asks ICoreAPI.LoadModConfig for an
 * instance. It falls back to a fresh default instance, written straight back with Save, when
 * nothing is returned or when the stored fileversion differs from RMReferences.Version. Save
 * repeats the same path building, so the two must agree for a saved file to be found again. Most
 * settings come as a Description_ string followed by the value it explains, with separator and
 * section-title strings between groups, so the stored file reads as a self-describing document.
 * Nothing here range-checks values; the Min and Max quoted in descriptions are text only.
 */
namespace dravolor.src;

using System.Collections.Generic;
using System.IO;
using Vintagestory.API.Common;

/// <summary>
/// Instances are plain data whose field initializers supply every default, which is why a bare new
/// RMModConfig() serves both a first run and a reset. The static members, filename and the three
/// methods, belong to the type and are not part of any instance's settings.
/// </summary>
public class RMModConfig
{
    /// <summary>
    /// Shared by Load and Save as the last path segment, placed under a folder named after
    /// RMReferences.DomainCode when that is non-empty. It is static and writable, so changing it
    /// before Load redirects both reading and writing.
    /// </summary>
    public static string filename = "DravoLorConfig.json";

    /// <summary>
    /// Returns a usable config in every case: the stored one when its fileversion matches
    /// RMReferences.Version, otherwise a new default instance that has just been saved over the
    /// file. A mismatch therefore discards every user edit, not only the settings that changed.
    /// </summary>
    public static RMModConfig Load(ICoreAPI api)
    {
        // Parts are collected in a list so the domain folder can be left out; Path.Combine of a
        // single element returns that element unchanged, giving just the file name.
        List<string> pathList = [];
        // IsNullOrEmpty covers both null and the empty string, so either one places the file
        // directly in the API's mod-config location with no subfolder.
        if(!string.IsNullOrEmpty(RMReferences.DomainCode))
        {
            // Only a non-empty domain code becomes a folder segment ahead of the file name.
            pathList.Add(RMReferences.DomainCode);
        }
        // The file name always goes last so it is the leaf of the path.
        pathList.Add(filename);
        // Example: a domain code of abc yields abc/DravoLorConfig.json on Linux and
        // abc\DravoLorConfig.json on Windows, since Path.Combine uses the platform separator; an
        // empty domain code yields DravoLorConfig.json alone.
        string path = Path.Combine(pathList.ToArray());
        // Typed load of the JSON into RMModConfig; the nullable declaration allows for a null
        // result, which the next branch treats as no stored settings. Fields not present in the
        // file keep the values from their initializers.
        RMModConfig? config = api.LoadModConfig<RMModConfig>(path);

        // First-run path: nothing was loaded, so defaults are built and persisted at once, which
        // also writes out every description so the file is ready for hand editing.
        if (config == null)
        {
            config = new RMModConfig();
            // Saving here creates the file, so the next Load finds it and takes the fileversion
            // comparison instead of this branch.
            RMModConfig.Save(api, config);
            // Three banner lines go to RMReferences.Logger; the created, reset and loaded banners
            // share this three-line shape.
            RMReferences.Logger("<<<================================>>>");
            RMReferences.Logger("         Config created. (RBM)        ");
            RMReferences.Logger("<<<================================>>>");
        }

        else if (!config.fileversion.Equals(RMReferences.Version))
        {
            // Reached when a file exists but its fileversion differs from RMReferences.Version in
            // any way, newer or older, because string Equals is an exact ordinal match. The loaded
            // values are dropped wholesale and replaced with defaults.
            config = new RMModConfig();
            // The new instance takes fileversion from its initializer, equal to
            // RMReferences.Version, so after this save the next Load keeps the file instead of
            // resetting again.
            RMModConfig.Save(api, config);
            RMReferences.Logger("<<<================================>>>");
            RMReferences.Logger("          Reset config. (RBM)         ");
            RMReferences.Logger("<<<================================>>>");
        }

        // No return comes before this banner, so it is logged on every path: a first run logs the
        // created banner and then this one, and a reset logs the reset banner and then this one.
        RMReferences.Logger("<<<================================>>>");
        RMReferences.Logger("         Loaded config. (RBM)         ");
        RMReferences.Logger("<<<================================>>>");

        // Never null: each branch either keeps a non-null loaded instance or assigns a new one.
        return config;
    }

    /// <summary>
    /// Writes the given instance as it stands through ICoreAPI.StoreModConfig. Callers that change
    /// fields at run time must call this themselves for the change to persist.
    /// </summary>
    public static void Save(ICoreAPI api, RMModConfig config)
    {
        // Duplicates the path building in Load; both must produce the same string, or Load would
        // look somewhere other than where Save wrote and keep creating fresh defaults.
        List<string> pathList = [];
        if(!string.IsNullOrEmpty(RMReferences.DomainCode))
        {
            // Same condition as in Load, so a domain code that is null or empty here puts the file
            // at the config root in both methods.
            pathList.Add(RMReferences.DomainCode);
        }
        pathList.Add(filename);
        string path = Path.Combine(pathList.ToArray());
        // Replaces the stored file with the full field set, including descriptions, separators and
        // section titles.
        api.StoreModConfig(config, path);
    }
#pragma warning disable CA1802
    public static void ApplyConfigs(ICoreAPI api, RMModConfig config)
    {

    }
#pragma warning restore CA1802


    //============================//
    public string fileversion = RMReferences.Version;
    /// <summary>
    /// S01 through S12 all hold the same run of equals signs; with the section-title strings after
    /// them they show as dividers in the stored JSON, and their values are read back on load
    /// without any check.
    /// </summary>
    public string S01 = "================================";
    //============================//
    public string GeneralSettings =
        "General settings.";
    /// <summary>
    /// Description strings are loaded back from the file like any other field, so an edit to one in
    /// the JSON lasts until a reset rewrites it.
    /// </summary>
    public string Description_ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER =
        "The magic experience multiplier. This is calculated as Math.Pow(<max exp mana>, <config option> - (<max exp mana> * 0.0005)). [Default: 1.35d, Min: 0.01d, Max: 10d (Why would you do this???)]";
    /// <summary>
    /// A double, unlike most settings here. Tracing the formula quoted in its description with 100
    /// max exp mana: exponent 1.35 - 100 × 0.0005 = 1.30, and 100^1.30 is about 398; at 1000 the
    /// exponent drops to 0.85, giving about 355, so the subtraction flattens growth at high values.
    /// </summary>
    public double ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER = 1.35d;
    public string Description_ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA =
        "The staring base player max mana. This is calculated by this variable + 1 player mana by default for the true starting mana. [Default: 9, Min: 1, Max: ???]";
    /// <summary>
    /// Per its description the true starting mana is this value plus 1, so the default 9 gives 10
    /// and the minimum 1 gives 2.
    /// </summary>
    public int ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA = 9;
    public string Description_ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA =
        "The maximum achievable player max mana. [Default: 9999, Min: 10, Max: ???]";
    /// <summary>
    /// An int cap on max mana; the description's minimum of 10 equals the effective starting mana
    /// from the default above, 9 plus 1.
    /// </summary>
    public int ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA = 9999;
    public string Description_CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS =
        "Can spell failure explosions affect blocks? [Default: true] (True = Blocks can be placed/destroyed on non-claimed land.) | (False = No blocks can be placed/destroyed.)";
    /// <summary>
    /// Independent of the entity switch below, so block effects and entity damage from failure
    /// explosions can be toggled separately; per the description, true still limits effects to
    /// unclaimed land.
    /// </summary>
    public bool CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS = true;
    public string Description_CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES =
        "Can spell failure explosions affect entities? [Default: true] (True = Entities can be damaged on non-claimed land.) | (False = No entity damage.)";
    public bool CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES = true;
    public string Description_ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE =
        "Amount of time needed to activate 'Meditation' after sitting, in seconds. [Default: 7, Min: 1, Max: 60]";
    /// <summary>
    /// Whole seconds as an int; a fractional value such as 2.5 cannot be held here.
    /// </summary>
    public int ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE = 7;
    public string Description_MEDITATIONINSIGHT_RESEARCHTIME =
        "Amount of time needed to research a block with 'Mediation Insight', in seconds. [Default: 5, Min: 1, Max: 60]";
    /// <summary>
    /// Also whole seconds, kept apart from the meditation activation time above so activating and
    /// researching are timed independently.
    /// </summary>
    public int MEDITATIONINSIGHT_RESEARCHTIME = 5;
    public string Description_UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE =
        "Minimum amount of 'temporal stability' required to use a 'rusty dust' to unlock magic. [Default: 0.10f, Min: 0.01f, Max: 0.99f]";
    /// <summary>
    /// A fraction, not a percent: 0.10f reads as 10 percent temporal stability and the stated
    /// maximum 0.99f as 99 percent.
    /// </summary>
    public float UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE = 0.10f;
    public string Description_RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT =
        "Should the rift activity change when trying to create a rift using magic? [Default: true]";
    /// <summary>
    /// Gates the pattern below: per its description, RIFTACTIVITY_FORCESPECIFICPATTERN only matters
    /// while this is true.
    /// </summary>
    public bool RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT = true;
    public string Description_RIFTACTIVITY_FORCESPECIFICPATTERN =
        "Sets the rift activity pattern. Only used if rift activity changes when trying to create a rift using magic is 'true'. [Default: 1, (0 = calm) | (1 = low) | (2 = medium) | (3 = high) | (4 = apocalyptic)]";
    /// <summary>
    /// An index from 0 to 4 into the five activity levels listed in its description; the default 1
    /// selects the level named low there.
    /// </summary>
    public int RIFTACTIVITY_FORCESPECIFICPATTERN= 1;
    //============================//
    public string S02 = "================================";
    //============================//
    public string HUDGUISettings =
        "Client/HUD/GUI settings.";
    public string Description_COLORBLIND_MODE =
        "Enables colorblind mode for some parts of the mod. [Default: false]";
    /// <summary>
    /// Listed under the client settings but stored in the same file as the gameplay values above
    /// it.
    /// </summary>
    public bool COLORBLIND_MODE = false;
    public string Description_REDUCEDPARTICLES_MODE =
        "Enables the reduced particles mode which restricts particle spawn rates for this mod only. [Default: false]";
    public bool REDUCEDPARTICLES_MODE = false;
    public string Description_HUD_MANABAR_POSITION =
        "Sets the position of the mana/magic exp bars in the HUD. [Default: 0 = On top of health bar, 1 = On top of satiety bar, 2 = On top of satiety bar higher up, 3 = Compatibility with 'HudUI' mod.]";
    /// <summary>
    /// An index from 0 to 3 per its description, with 3 meant for use alongside another HUD mod;
    /// the default 0 places the bars above the health bar.
    /// </summary>
    public int HUD_MANABAR_POSITION = 0;
    public string Description_HUD_EFFECTSLIST_POSITION =
        "Sets the default position of the 'effects list' in the HUD. [Default: 0 = Middle left of the game window, 1 = Top left of the game window, 2 = Top center of the game window]";
    /// <summary>
    /// Index from 0 to 2 over the three screen anchors named in its description; 0 is the middle
    /// left.
    /// </summary>
    public int HUD_EFFECTSLIST_POSITION = 0;
    //============================//
    public string S03 = "================================";
    //============================//
    public string ItemBlockSettings =
        "Item/Block settings.";
    public string Description_ITEM_LEYLINERESONATOR_CONNECTIONRANGE =
        "Maximum connection distance between magic stations, in blocks. [Default: 30, Min: 1, Max: 100]";
    /// <summary>
    /// Measured in blocks; at the default 30, stations up to 30 blocks apart can connect, per its
    /// description.
    /// </summary>
    public int ITEM_LEYLINERESONATOR_CONNECTIONRANGE = 30;
    public string Description_ITEM_ESSENCELACRIMA_MAXESSENCE =
        "Maximum amount of essence an 'essence lacrima' can hold? [Default: 50000, Min: 100, Max: 9999999?]";
    /// <summary>
    /// 50_000 uses a C# digit separator and equals 50000.
    /// </summary>
    public int ITEM_ESSENCELACRIMA_MAXESSENCE = 50_000;
    public string Description_ITEM_MANALACRIMA_TIER1_MAXMANA =
        "Maximum amount of mana a tier 1 'mana lacrima' can hold? [Default: 200, Min: 1, Max: 9999999?]";
    /// <summary>
    /// The three lacrima tiers scale 200, 1000 and 5000, each five times the one before; keeping
    /// that ratio when tuning preserves the spacing between tiers.
    /// </summary>
    public int ITEM_MANALACRIMA_TIER1_MAXMANA = 200;
    public string Description_ITEM_MANALACRIMA_TIER2_MAXMANA =
        "Maximum amount of mana a tier 2 'mana lacrima' can hold? [Default: 1000, Min: 1, Max: 9999999?]";
    public int ITEM_MANALACRIMA_TIER2_MAXMANA = 1000;
    public string Description_ITEM_MANALACRIMA_TIER3_MAXMANA =
        "Maximum amount of mana a tier 3 'mana lacrima' can hold? [Default: 5000, Min: 1, Max: 9999999?]";
    public int ITEM_MANALACRIMA_TIER3_MAXMANA = 5000;
    public string Description_ITEM_RIFTBLOOMSEED_DROPRATE =
        "The percent chance a riftbloom seed will drop when breaking unstable riftblooms. [Default: 20, Min: 1, Max: 100]";
    /// <summary>
    /// Percent chances in this block are ints out of 100: 20 means 20 in 100 breaks, or one in
    /// five.
    /// </summary>
    public int ITEM_RIFTBLOOMSEED_DROPRATE = 20; // default: 20
    public string Description_ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE =
        "The percent chance a riftbloom seed will drop when breaking unstable riftblooms created from a rift anchor. [Default: 50, Min: 1, Max: 100]";
    /// <summary>
    /// Higher than the plain 20 so blooms from a rift anchor give seeds more often: 50 is one in
    /// two.
    /// </summary>
    public int ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE = 50; // default: 50
    public string Description_ITEM_RIFTBLOOMSEED_DROPRATE_KNIFE =
        "The percent chance a riftbloom seed will drop when harvesting a riftbloom with a knife. [Default: 75, Min: 1, Max: 100]";
    /// <summary>
    /// Knife harvesting at 75 and the Transmutation spell at 95 continue the rising scale after the
    /// 20 and 50 break chances.
    /// </summary>
    public int ITEM_RIFTBLOOMSEED_DROPRATE_KNIFE = 75; // default: 75
    public string Description_ITEM_RIFTBLOOMSEED_TRANSMUTATION =
        "The percent chance a riftbloom seed will drop when harvesting a riftbloom with the spell 'Transmutation'. [Default: 95, Min: 1, Max: 100]";
     /// <summary>
     /// At 95 there is still a one-in-twenty chance of no seed.
     /// </summary>
     public int ITEM_RIFTBLOOMSEED_TRANSMUTATION = 95; // default: 95
    public string Description_ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE =
        "The percent chance a small rust crystal will drop when casting 'Transmutation I' on unstable small rust crystals. [Default: 33, Min: 1, Max: 100]";
    /// <summary>
    /// Transmutation tiers I, II and III step the small-crystal chances 33, 66, 100 and the
    /// large-crystal chances 0, 33, 66, so each tier adds 33 and large crystals trail small ones by
    /// one step.
    /// </summary>
    public int ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE = 33; // default: 33
    public string Description_ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE =
        "The percent chance a large rust crystal will drop when casting 'Transmutation I' on unstable large rust crystals. [Default: 0, Min: 1, Max: 100]";
    public int ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE = 0;
    public string Description_ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE =
        "The percent chance a small rust crystal will drop when casting 'Transmutation II' on unstable small rust crystals. [Default: 66, Min: 1, Max: 100]";
    public int ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE = 66;
    public string Description_ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE =
        "The percent chance a large rust crystal will drop when casting 'Transmutation II' on unstable large rust crystals. [Default: 33, Min: 1, Max: 100]";
    public int ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE = 33;
    public string Description_ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE =
        "The percent chance a small rust crystal will drop when casting 'Transmutation III' on unstable small rust crystals. [Default: 100, Min: 1, Max: 100]";
    /// <summary>
    /// At 100 the small-crystal drop under Transmutation III happens every time.
    /// </summary>
    public int ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE = 100;
    public string Description_ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE =
        "The percent chance a large rust crystal will drop when casting 'Transmutation III' on unstable large rust crystals. [Default: 66, Min: 1, Max: 100]";
    public int ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE = 66;
    public string Description_BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH =
        "Any entities with health above this value are ignored by the 'devouring void' block. [Default: 50f, Min: 1f, Max: 9999f]";
    /// <summary>
    /// A float health threshold: per its description only entities above this value are skipped, so
    /// a creature at exactly 50 is not above it.
    /// </summary>
    public float BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH = 50f;
    public string Description_BLOCK_DEVOURINGVOID_IGNOREENTITYLIST =
        "Any 'entity registery names' in this list are ignored by the 'devouring void' block.";
    /// <summary>
    /// Nullable array of entity code patterns, each ending in -*, the form of a trailing wildcard.
    /// A JSON null here leaves the field null, so readers must allow for it; because it is an
    /// array, a list stored in the file replaces these defaults rather than adding to them.
    /// </summary>
    public string[]? BLOCK_DEVOURINGVOID_IGNOREENTITYLIST =
    [
        "horse-*",
        "foal-*",
        "tamefox-*",
        "dog-wolf-*",
        "dog-hunting-*",
        "dog-shepherd-*",
        "dog-corgi-*",
        "entityfamiliar-*",
        "cat-female-*",
        "cat-male-*",
        "cat-kitten-*"
    ];
    public string Description_BLOCK_DEVOURINGVOID_HPTOESSENCETICK_NORUNESTONES =
        "The amount of essence gained from 1 HP lost by an entity in the 'Devouring Void' with no runestones. [Default: 1, Min: 1, Max: 9999+]";
    /// <summary>
    /// Essence per HP lost, by runestone tier: none 1, tier 1 1, tier 2 1, tier 3 2, tier 4 3. Per
    /// the descriptions, an entity losing 10 HP in a tier 4 void yields 30 essence, against 10 with
    /// no runestones.
    /// </summary>
    public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_NORUNESTONES = 1;
    public string Description_BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER1RUNESTONES =
        "The amount of essence gained from 1 HP lost by an entity in the 'Devouring Void' with tier 1 runestones. [Default: 1, Min: 1, Max: 9999+]";
    public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER1RUNESTONES = 1;
    public string Description_BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER2RUNESTONES =
        "The amount of essence gained from 1 HP lost by an entity in the 'Devouring Void' with tier 2 runestones. [Default: 1, Min: 1, Max: 9999+]";
    public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER2RUNESTONES = 1;
    public string Description_BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER3RUNESTONES =
        "The amount of essence gained from 1 HP lost by an entity in the 'Devouring Void' with tier 3 runestones. [Default: 2, Min: 1, Max: 9999+]";
    public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER3RUNESTONES = 2;
    public string Description_BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER4RUNESTONES =
        "The amount of essence gained from 1 HP lost by an entity in the 'Devouring Void' with tier 4 runestones. [Default: 3, Min: 1, Max: 9999+]";
    public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER4RUNESTONES = 3;
    public string Description_BLOCK_UTILITY_BURNTIMEAMOUNT_RUSTYDUST =
        "Amount of burn time gained from using rusty dust on any utility block, in minutes. [Default: 5, Min: 1, Max: 60]";
    /// <summary>
    /// Minutes added per rusty dust; against the tier 1 cap of 120 minutes, 24 uses of the default
    /// 5 fill an empty block.
    /// </summary>
    public int BLOCK_UTILITY_BURNTIMEAMOUNT_RUSTYDUST = 5;
    public string Description_BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION =
        "Amount of burn time gained from using the spell 'Transmutation' on any utility block, in minutes. [Default: 20, Min: 1, Max: 60]";
    /// <summary>
    /// Transmutation adds 20 minutes, four times a rusty dust, so 6 casts reach the 120-minute tier
    /// 1 cap.
    /// </summary>
    public int BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION = 20;
    public string Description_BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER1 =
        "Amount of max burn time for any utility block when 'arcanus runestone' is used, in minutes. [Default: 120, Min: 1, Max: 9999+]";
    /// <summary>
    /// Declared float but written as the int literal 120, which converts implicitly; the three caps
    /// 120, 240 and 360 add two hours per runestone tier.
    /// </summary>
    public float BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER1 = 120;
    public string Description_BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER2 =
        "Amount of max burn time for any utility block when 'etherium runestone' is used, in minutes. [Default: 240, Min: 1, Max: 9999+]";
    public float BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER2 = 240;
    public string Description_BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER3 =
        "Amount of max burn time for any utility block when 'chimerite runestone' is used, in minutes. [Default: 360, Min: 1, Max: 9999+]";
    public float BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER3 = 360;
    public string Description_ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_ENABLED =
        "Should 'sanctum' socketed grimoires lose durability on player death? [Default: true]";
    /// <summary>
    /// Master switch for durability loss on death; per the description, the min and max below only
    /// come into play while it is true.
    /// </summary>
    public bool ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_ENABLED = true;
    public string Description_ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MIN =
        "Minimum amount of durability 'sanctum' socketed grimoires lose on player death? [Default: 5, Min: 0, Max: 100]";
    /// <summary>
    /// Min and max give a loss range of 5 to 20 by default; keep MIN no greater than MAX when
    /// editing, since Load accepts the pair as stored.
    /// </summary>
    public int ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MIN = 5;
    public string Description_ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MAX =
        "Maximum amount of durability 'sanctum' socketed grimoires lose on player death? [Default: 20, Min: 0, Max: 100]";
    public int ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MAX = 20;
    public string Description_BLOCK_ANCIENTARTIFACT_SPAWNRATE =
        "How frequent 'unstable ancient artifacts' will spawn in rifts? This rng gets triggered once every 30s. A larger number makes spawns more rare.  [Default: 150, Min: 2, Max: 9999+]";
    /// <summary>
    /// Per its description the roll happens once every 30 seconds, so this value sets the odds of
    /// each roll, not a time, and a larger number means rarer spawns.
    /// </summary>
    public int BLOCK_ANCIENTARTIFACT_SPAWNRATE = 150; // default: spawn chance: 150
    public string Description_ITEMSPELLSCROLL_BASE_CASTTIME =
        "Base 'cast time' for using a spell scroll? [Default: 0f, Min: 0f, Max: 60f (0f = original spell cast time | 1f+ = static cast time in seconds.)]";
    /// <summary>
    /// Zero is a special value meaning each spell keeps its own cast time; per its description, any
    /// value from 1 upward replaces it with a fixed number of seconds.
    /// </summary>
    public float ITEMSPELLSCROLL_BASE_CASTTIME = 0f; // default: 0 cast time
    public string Description_ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER =
        "Base modifier applied to the 'cast time' of a tier 1 spell scroll? [Default: 1.0f, Min: 0.01f, Max: 10f (0.5f = 50% cast time | 1.0f = original cast time | 2.0f = 200% cast time)]";
    /// <summary>
    /// Multiplier per tier: per the description's own scale, a spell with a 4 second cast takes 2
    /// seconds at 0.5f and 8 seconds at 2.0f.
    /// </summary>
    public float ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER = 1.0f; // default: Mult by 1x cast time
    public string Description_ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER =
        "Base modifier applied to the 'cast time' of a tier 2 spell scroll? [Default: 1.0f, Min: 0.01f, Max: 10f (0.5f = 50% cast time | 1.0f = original cast time | 2.0f = 200% cast time)]";
    public float ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER = 1.0f; // default: Mult by 1x cast time
    public string Description_ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER =
        "Base modifier applied to the 'cast time' of a tier 3 spell scroll? [Default: 1.0f, Min: 0.01f, Max: 10f (0.5f = 50% cast time | 1.0f = original cast time | 2.0f = 200% cast time)]";
    public float ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER = 1.0f; // default: Mult by 1x cast time
    public string Description_ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER1 =
        "The amount of grimoire durability that is consumed when duplicating a tier 1 spell? [Default: 15, Min: 0, Max: 100]";
    /// <summary>
    /// Durability costs rise 15, 30, 45 by tier, so three tier 1 duplications cost the same 45 as
    /// one tier 3 duplication.
    /// </summary>
    public int ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER1 = 15; // default: tier 1 costs 15 durability
    public string Description_ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER2 =
        "The amount of grimoire durability that is consumed when duplicating a tier 2 spell? [Default: 30, Min: 0, Max: 100]";
    public int ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER2 = 30; // default: tier 2 costs 30 durability
    public string Description_ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER3 =
        "The amount of grimoire durability that is consumed when duplicating a tier 3 spell? [Default: 45, Min: 0, Max: 100]";
    public int ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER3 = 45; // default: tier 3  costs 45 durability
    public string Description_ITEMSPELLSCROLL_COST_CREATIONCASTTIME =
        "Base 'cast time' needed when creating a spell scroll? [Default: 15f, Min: 1f, Max: 60f]";
    /// <summary>
    /// Seconds, as a float, to create a scroll, separate from the per-use cast time settings above.
    /// </summary>
    public float ITEMSPELLSCROLL_COST_CREATIONCASTTIME = 15f; // default: times 15s
    public string Description_ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER1 =
        "Base 'max durability' a tier 1 spell scroll has? [Default: 8, Min: 1, Max: 9999+]";
    /// <summary>
    /// Max durability halves with each tier, 8, 4, 2, so higher-tier scrolls allow fewer uses.
    /// </summary>
    public int ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER1 = 8; // default: 8 dura
    public string Description_ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER2 =
        "Base 'max durability' a tier 2 spell scroll has? [Default: 4, Min: 1, Max: 9999+]";
    public int ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER2 = 4; // default: 4 dura
    public string Description_ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER3 =
        "Base 'max durability' a tier 3 spell scroll has? [Default: 2, Min: 1, Max: 9999+]";
    public int ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER3 = 2; // default: 2 dura
    public string Description_ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN =
        "Base 'magic experiance' gain for using a crystallized memory, in percent? [Default: 0.10f, Min: 0.01f, Max: 1.0f]";
    /// <summary>
    /// A fraction despite the percent wording: 0.10f means 10 percent and the maximum 1.0f means
    /// 100 percent.
    /// </summary>
    public float ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN = 0.10f;
    public string Description_BLOCK_TALISMANOFWARDING_DURATION =
        "Duration a 'talisman of warding' lasts, in seconds? [Default: 3600, Min: 1, Max: 9999+]";
    /// <summary>
    /// Seconds as a float; 3600 is one hour. The three talismans share that default but are set
    /// separately.
    /// </summary>
    public float BLOCK_TALISMANOFWARDING_DURATION = 3600f;
    public string Description_BLOCK_TALISMANOFWARDING_CREATUREMAXHEALTH =
        "Max amount to health a creature can have for the 'talisman of warding' effect to be applied? [Default: 50, Min: 1, Max: 9999+]";
    /// <summary>
    /// Same style of health threshold as the devouring void value and also 50 by default, but a
    /// separate field so the two can differ.
    /// </summary>
    public float BLOCK_TALISMANOFWARDING_CREATUREMAXHEALTH = 50f;
    public string Description_BLOCK_TALISMANOFGRACE_DURATION =
        "Duration a 'talisman of grace' lasts, in seconds? [Default: 3600, Min: 1, Max: 9999+]";
    public float BLOCK_TALISMANOFGRACE_DURATION = 3600f;
    public string Description_BLOCK_TALISMANOFRESONANCE_DURATION =
        "Duration a 'talisman of resonance' lasts, in seconds? [Default: 3600, Min: 1, Max: 9999+]";
    public float BLOCK_TALISMANOFRESONANCE_DURATION = 3600f;
    public string Description_BLOCK_RIFTBLOOM_GROWTHSPELLINTERACTION =
        "Does the 'Growth' spells effect riftblooms? [Default: false]";
    /// <summary>
    /// Off by default, so per its description Growth spells leave riftblooms alone unless this is
    /// enabled.
    /// </summary>
    public bool BLOCK_RIFTBLOOM_GROWTHSPELLINTERACTION = false;
    //============================//
    public string S04 = "================================";
    //============================//
    public string RustMageSettings =
        "'Rust Mage' settings.";
    public string Description_LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY =
        "Should all magic be lock to the 'Rust Mage' class only? [Default: false]";
    /// <summary>
    /// Per its description this limits magic to one class; the spell scroll restriction below is a
    /// separate switch.
    /// </summary>
    public bool LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY = false;
    public string Description_ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER_RUSTMAGE =
        "The amount of bonus magic experience the 'Rust Mage' class has, based on the experience multiplier in percent? [Default: 5, Min: 1, Max: 100]";
    /// <summary>
    /// An int percent bonus: following its description, 5 adds 5 percent, so 400 experience would
    /// become 420.
    /// </summary>
    public int ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER_RUSTMAGE = 5;
    public string Description_ITEMSPELLSCROLL_RESTRICTEDTOMAGES =
        "Should 'spell scrolls' only be used by players who unlock magic? [Default: false]";
    public bool ITEMSPELLSCROLL_RESTRICTEDTOMAGES = false;
    //============================//
    public string S05 = "================================";
    //============================//
    public string WorldMagicSettings =
        "Ritual World Magic settings.";
    public string Description_BLOCK_TEMPORALMAGICRUNE_CONSUMPTIONCHANCE =
        "The percent chance an temporal magic rune will be consumed in magic arrays. [Default: 10, Min: 1, Max: 100]";
    /// <summary>
    /// Percent chance out of 100 that a rune is used up; at 10, a rune lasts ten activations on
    /// average.
    /// </summary>
    public int BLOCK_TEMPORALMAGICRUNE_CONSUMPTIONCHANCE = 10;
    public string Description_BLOCK_LIGHTNEUTRALDARK_MANATORCH_INERTCHANCE =
        "The percent chance a light, neutral, or dark manatorch will become an inert version in magic arrays. [Default: 100, Min: 1, Max: 100]";
    public int BLOCK_LIGHTNEUTRALDARK_MANATORCH_INERTCHANCE = 100;
    public string Description_BLOCK_LIGHTNEUTRALDARK_MANATORCH_CONSUMPTIONCHANCE =
        "The percent chance a light, neutral, or dark manatorch will convert back into an inert version in magic arrays. [Default: 50, Min: 1, Max: 100]";
    public int BLOCK_LIGHTNEUTRALDARK_MANATORCH_CONSUMPTIONCHANCE = 50;
    public string Description_BLOCK_MANALANTERN_CONSUMPTIONCHANCE =
        "The percent chance a mana lantern will convert back into an inert mana lantern in magic arrays. [Default: 5, Min: 1, Max: 100]";
    /// <summary>
    /// Mana lanterns revert far less often, 5 in 100, than the manatorches' 50 just above.
    /// </summary>
    public int BLOCK_MANALANTERN_CONSUMPTIONCHANCE = 5;
    public string Description_WORLDMAGIC_RITUALOFWORLDESSENCE_REAGENT_AMOUNT =
        "Amount of reagents needed to complete the 'Ritual of World Essence'. [Default: 4, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFWORLDESSENCE_REAGENT_AMOUNT = 4;
    public string Description_WORLDMAGIC_RITUALOFPURIFICATION_REAGENT_AMOUNT =
        "Amount of reagents needed to complete the 'Ritual of Purification'. [Default: 12, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFPURIFICATION_REAGENT_AMOUNT = 12;
    public string Description_WORLDMAGIC_RITUALOFCORRUPTION_REAGENT_AMOUNT =
        "Amount of reagents needed to complete the 'Ritual of Corruption'. [Default: 12, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFCORRUPTION_REAGENT_AMOUNT = 12;
    public string Description_WORLDMAGIC_RITUALOFDECAY_REAGENT_AMOUNT =
        "Amount of reagents needed to complete the 'Ritual of Decay'. [Default: 1, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFDECAY_REAGENT_AMOUNT = 1;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_FLINT_BATCHTIER =
        "Number of batches of 'loose stone' that can be exchanged in a single 'Ritual of Creation: Flint'. [Default: 16, Min: 1, Max: 32]";
    /// <summary>
    /// Creation and destruction rituals each take three numbers: BATCHTIER, REAGENT_AMOUNT and
    /// RESULT_AMOUNT. For flint, 4 loose stone give 1 flint per batch, so 16 batches in one ritual
    /// trade 64 stone for 16 flint.
    /// </summary>
    public int WORLDMAGIC_RITUALOFCREATION1_FLINT_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_FLINT_REAGENT_AMOUNT =
        "Amount of 'loose stone' reagents needed to complete the 'Ritual of Creation: Flint'. [Default: 4, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFCREATION1_FLINT_REAGENT_AMOUNT = 4;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_FLINT_RESULT_AMOUNT =
        "Amount of 'flint' produced when completing the 'Ritual of Creation: Flint'. [Default: 1, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFCREATION1_FLINT_RESULT_AMOUNT = 1;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_BATCHTIER =
        "Number of batches of 'flint' that can be exchanged in a single 'Ritual of Creation: Obsidian'. [Default: 16, Min: 1, Max: 32]";
    /// <summary>
    /// Obsidian at defaults: 2 flint per obsidian, so 16 batches turn 32 flint into 16 obsidian.
    /// </summary>
    public int WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_REAGENT_AMOUNT =
        "Amount of 'flint' reagents needed to complete the 'Ritual of Creation: Obsidian'. [Default: 2, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_REAGENT_AMOUNT = 2;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_RESULT_AMOUNT =
        "Amount of 'obsidian' produced when completing the 'Ritual of Creation: Obsidian'. [Default: 1, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_RESULT_AMOUNT = 1;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_BATCHTIER =
        "Number of batches of 'primordial fragments' that can be exchanged in a single 'Ritual of Creation: Rusty gear'. [Default: 16, Min: 1, Max: 32]";
    public int WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_REAGENT_AMOUNT =
        "Amount of 'primordial fragments' reagents needed to complete the 'Ritual of Creation: Rusty gear'. [Default: 4, Min: 1, Max: 64]";
     public int WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_REAGENT_AMOUNT = 4;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_RESULT_AMOUNT =
        "Amount of 'rusty gears' produced when completing the 'Ritual of Creation: Rusty gear'. [Default: 1, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_RESULT_AMOUNT = 1;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_BATCHTIER =
        "Number of batches of 'rusty gears' that can be exchanged in a single 'Ritual of Creation: Temporal gear'. [Default: 16, Min: 1, Max: 32]";
    public int WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_REAGENT_AMOUNT =
        "Amount of 'rusty gears' reagents needed to complete the 'Ritual of Creation: Temporal gear'. [Default: 8, Min: 1, Max: 64]";
    /// <summary>
    /// Temporal gear at defaults: 8 rusty gears each, so a full 16-batch ritual uses 128 rusty
    /// gears for 16 temporal gears.
    /// </summary>
    public int WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_REAGENT_AMOUNT = 8;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_RESULT_AMOUNT =
        "Amount of 'temporal gears' produced when completing the 'Ritual of Creation: Temporal gear'. [Default: 1, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_RESULT_AMOUNT = 1;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_FLOWER_BATCHTIER =
        "Number of batches of 'cattails/papyrus' that can be exchanged in a single 'Ritual of Creation: Flower'. [Default: 16, Min: 1, Max: 32]";
    public int WORLDMAGIC_RITUALOFCREATION1_FLOWER_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_FLOWER_REAGENT_AMOUNT =
        "Amount of 'cattails/papyrus' reagents needed to complete the 'Ritual of Creation: Flower'. [Default: 3, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFCREATION1_FLOWER_REAGENT_AMOUNT = 3;
    public string Description_WORLDMAGIC_RITUALOFCREATION1_FLOWER_RESULT_AMOUNT =
        "Amount of 'flowers' produced when completing the 'Ritual of Creation: Flower'. [Default: 1, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFCREATION1_FLOWER_RESULT_AMOUNT = 1;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_BATCHTIER =
        "Number of batches of 'obsidian' that can be exchanged in a single 'Ritual of Destruction: Flint'. [Default: 16, Min: 1, Max: 32]";
    /// <summary>
    /// Destruction reverses some creation trades: 1 obsidian gives 2 flint here, while creation
    /// takes 2 flint for 1 obsidian, so the pair round-trips without loss at the defaults.
    /// </summary>
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_REAGENT_AMOUNT =
        "Amount of 'obsidian' reagents needed to complete the 'Ritual of Destruction: Flint'. [Default: 1, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_REAGENT_AMOUNT = 1;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_RESULT_AMOUNT =
        "Amount of 'flint' produced when completing the 'Ritual of Destruction: Flint'. [Default: 2, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_RESULT_AMOUNT = 2;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_BATCHTIER =
        "Number of batches of 'rusty gears' that can be exchanged in a single 'Ritual of Destruction: Primordial fragment'. [Default: 16, Min: 1, Max: 32]";
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_REAGENT_AMOUNT =
        "Amount of 'rusty gears' reagents needed to complete the 'Ritual of Destruction: Primordial fragment'. [Default: 1, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_REAGENT_AMOUNT = 1;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_RESULT_AMOUNT =
        "Amount of 'primordial fragments' produced when completing the 'Ritual of Destruction: Primordial fragment'. [Default: 4, Min: 1, Max: 64]";
    /// <summary>
    /// 1 rusty gear gives 4 primordial fragments, and creation takes 4 fragments for 1 rusty gear,
    /// another lossless pair at the defaults.
    /// </summary>
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_RESULT_AMOUNT = 4;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_BATCHTIER =
        "Number of batches of 'temporal gears' that can be exchanged in a single 'Ritual of Destruction: Rusty gear'. [Default: 16, Min: 1, Max: 32]";
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_REAGENT_AMOUNT =
        "Amount of 'temporal gears' reagents needed to complete the 'Ritual of Destruction: Rusty gear'. [Default: 1, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_REAGENT_AMOUNT = 1;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_RESULT_AMOUNT =
        "Amount of 'rusty gears' produced when completing the 'Ritual of Destruction: Rusty gear'. [Default: 8, Min: 1, Max: 64]";
    /// <summary>
    /// 1 temporal gear gives 8 rusty gears, matching the 8 needed to create one.
    /// </summary>
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_RESULT_AMOUNT = 8;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_BATCHTIER =
        "Number of batches of 'logs' that can be exchanged in a single 'Ritual of Destruction: Resin'. [Default: 16, Min: 1, Max: 32]";
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_REAGENT_AMOUNT =
        "Amount of 'logs' reagents needed to complete the 'Ritual of Destruction: Resin'. [Default: 1, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_REAGENT_AMOUNT = 1;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_RESULT_AMOUNT =
        "Amount of 'resin' produced when completing the 'Ritual of Destruction: Resin'. [Default: 2, Min: 1, Max: 64]";
    /// <summary>
    /// Resin, rot and lime have no creation counterpart among these fields; at the defaults they
    /// turn 1 reagent into 2, 3 and 2 results respectively.
    /// </summary>
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_RESULT_AMOUNT = 2;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_BATCHTIER =
        "Number of batches of 'cattails/papyrus' that can be exchanged in a single 'Ritual of Destruction: Rot'. [Default: 16, Min: 1, Max: 32]";
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_REAGENT_AMOUNT =
        "Amount of 'cattails/papyrus' reagents needed to complete the 'Ritual of Destruction: Rot'. [Default: 1, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_REAGENT_AMOUNT = 1;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_RESULT_AMOUNT =
        "Amount of 'rot' produced when completing the 'Ritual of Destruction: Rot'. [Default: 3, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_RESULT_AMOUNT = 3;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_BATCHTIER =
        "Number of batches of 'calcined flint' that can be exchanged in a single 'Ritual of Destruction: Lime'. [Default: 16, Min: 1, Max: 32]";
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_REAGENT_AMOUNT =
        "Amount of 'calcined flint' reagents needed to complete the 'Ritual of Destruction: Lime'. [Default: 1, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_REAGENT_AMOUNT = 1;
    public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_RESULT_AMOUNT =
        "Amount of 'lime' produced when completing the 'Ritual of Destruction: Lime'. [Default: 2, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_RESULT_AMOUNT = 2;
    public string Description_WORLDMAGIC_RITUALOFBALANCE1_GRAVELSAND_BATCHTIER =
        "Number of batches of 'gravel or sand' that can be exchanged in a single 'Ritual of Balance: Rocky Grit'. [Default: 16, Min: 1, Max: 32]";
    /// <summary>
    /// Balance rituals have only a batch count each, with no reagent or result amount among these
    /// fields.
    /// </summary>
    public int WORLDMAGIC_RITUALOFBALANCE1_GRAVELSAND_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER =
        "Number of batches of 'fire clay or blue clay' that can be exchanged in a single 'Ritual of Balance: Clay'. [Default: 16, Min: 1, Max: 32]";
    public int WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFBALANCE1_FLOWERPOT_BATCHTIER =
        "Number of batches of 'flowerpots' that can be exchanged in a single 'Ritual of Balance: Flowerpot'. [Default: 16, Min: 1, Max: 32]";
    public int WORLDMAGIC_RITUALOFBALANCE1_FLOWERPOT_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFBALANCE1_PLANTER_BATCHTIER =
        "Number of batches of 'planters' that can be exchanged in a single 'Ritual of Balance: Planter'. [Default: 16, Min: 1, Max: 32]";
    public int WORLDMAGIC_RITUALOFBALANCE1_PLANTER_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFBALANCE1_STORAGEVESSEL_BATCHTIER =
        "Number of batches of 'storage vessels' that can be exchanged in a single 'Ritual of Balance: Storage vessel'. [Default: 16, Min: 1, Max: 32]";
    public int WORLDMAGIC_RITUALOFBALANCE1_STORAGEVESSEL_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFBALANCE1_SAPLING_BATCHTIER =
        "Number of batches of 'tree seeds' that can be exchanged in a single 'Ritual of Balance: Sapling'. [Default: 16, Min: 1, Max: 32]";
    public int WORLDMAGIC_RITUALOFBALANCE1_SAPLING_BATCHTIER = 16;
    public string Description_WORLDMAGIC_RITUALOFRUNICPOWER1_REAGENT_AMOUNT =
        "Amount of reagents needed to complete the 'Ritual of Runic Power I'. [Default: 6, Min: 1, Max: 64]";
    /// <summary>
    /// The three runic power tiers share a default of 6 but are stored separately, so they can be
    /// tuned apart.
    /// </summary>
    public int WORLDMAGIC_RITUALOFRUNICPOWER1_REAGENT_AMOUNT = 6;
    public string Description_WORLDMAGIC_RITUALOFRUNICPOWER2_REAGENT_AMOUNT =
        "Amount of reagents needed to complete the 'Ritual of Runic Power II'. [Default: 6, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFRUNICPOWER2_REAGENT_AMOUNT = 6;
    public string Description_WORLDMAGIC_RITUALOFRUNICPOWER3_REAGENT_AMOUNT =
        "Amount of reagents needed to complete the 'Ritual of Runic Power III'. [Default: 6, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFRUNICPOWER3_REAGENT_AMOUNT = 6;
    public string Description_WORLDMAGIC_RITUALOFTHERUST1_REAGENT_AMOUNT =
        "Amount of reagents needed to complete the 'Ritual of the Rust'. [Default: 4, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFTHERUST1_REAGENT_AMOUNT = 4;
    public string Description_WORLDMAGIC_RITUALOFPYROLYSIS1_REAGENT_AMOUNT =
        "Amount of reagents needed to complete the 'Ritual of Pyrolysis'. [Default: 2, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFPYROLYSIS1_REAGENT_AMOUNT = 2;
    public string Description_WORLDMAGIC_RITUALOFPYROLYSIS1_CONVERSION_AMOUNT =
        "Amount of 'charcoal' produced from the 'Ritual of Pyrolysis'. [Default: 8, Min: 1, Max: 64]";
    /// <summary>
    /// An output count, not an input: 2 reagents, per the amount above, yield 8 charcoal.
    /// </summary>
    public int WORLDMAGIC_RITUALOFPYROLYSIS1_CONVERSION_AMOUNT = 8;
    public string Description_WORLDMAGIC_RITUALOFOREBRINGER1_REAGENT_AMOUNT =
        "Amount of reagents needed to complete the 'Ritual of Orebringer'. [Default: 6, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFOREBRINGER1_REAGENT_AMOUNT = 6;
    public string Description_WORLDMAGIC_RITUALOFOREBRINGER1_AREA_DEPTH =
        "Depth range for the 'Ritual of Orebringer'. [Default: 100, Min: 1, Max: 200]";
    public int WORLDMAGIC_RITUALOFOREBRINGER1_AREA_DEPTH = 100;
    public string Description_WORLDMAGIC_RITUALOFOREBRINGER1_ORE_AMOUNT =
        "Amount of ore brought up from the 'Ritual of Orebringer'. [Default: 4, Min: 1, Max: 200]";
    public int WORLDMAGIC_RITUALOFOREBRINGER1_ORE_AMOUNT = 4;
    public string Description_WORLDMAGIC_RITUALOFWARDING1_REAGENT_AMOUNT =
        "Amount of reagents needed to complete the 'Ritual of Warding'. [Default: 8, Min: 1, Max: 64]";
    /// <summary>
    /// Warding, grace and resonance each need 8 reagents by default, each in its own field.
    /// </summary>
    public int WORLDMAGIC_RITUALOFWARDING1_REAGENT_AMOUNT = 8;
    public string Description_WORLDMAGIC_RITUALOFGRACE1_REAGENT_AMOUNT =
        "Amount of reagents needed to complete the 'Ritual of Grace'. [Default: 8, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFGRACE1_REAGENT_AMOUNT = 8;
    public string Description_WORLDMAGIC_RITUALOFRESONANCE1_REAGENT_AMOUNT =
        "Amount of reagents needed to complete the 'Ritual of Resonance'. [Default: 8, Min: 1, Max: 64]";
    public int WORLDMAGIC_RITUALOFRESONANCE1_REAGENT_AMOUNT = 8;
    //============================//
    public string S06 = "================================";
    //============================//
    public string ThaumicFoundrySettings =
        "Thaumic Foundry settings.";
    //============================//
    public string S07 = "================================";
    //============================//
    public string SpellforgeSettings =
        "Spellforge settings.";
    public string Description_SPELLFORGE_CIPHERSUCCESSRATE_TIER1 =
        "The success rate of the spellforge discovering a tier 1 spell cipher, in percent? [Default: 90, Min: 1, Max: 100]";
    /// <summary>
    /// Success rates fall by tier, 90, 75, 50; at tier 3 an attempt succeeds half the time, so a
    /// cipher takes two attempts on average.
    /// </summary>
    public int SPELLFORGE_CIPHERSUCCESSRATE_TIER1 = 90; // default: 90%
    public string Description_SPELLFORGE_CIPHERSUCCESSRATE_TIER2 =
        "The success rate of the spellforge discovering a tier 2 spell cipher, in percent? [Default: 75, Min: 1, Max: 100]";
    public int SPELLFORGE_CIPHERSUCCESSRATE_TIER2 = 75; // default: 75%
    public string Description_SPELLFORGE_CIPHERSUCCESSRATE_TIER3 =
        "The success rate of the spellforge discovering a tier 3 spell cipher, in percent? [Default: 50, Min: 1, Max: 100]";
    public int SPELLFORGE_CIPHERSUCCESSRATE_TIER3 = 50; // default: 50%
    //============================//
    public string S08 = "================================";
    //============================//
    public string OculusSettings =
        "Oculus settings.";
    public string Description_OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER1 =
        "Amount of neutral essence it takes for the oculus to create a tier 1 grimoire? [Default: 250, Min: 1, Max: 50000]";
    /// <summary>
    /// Essence costs 250, 750 and 1250 rise by 500 per tier, so tier 3 costs five times tier 1.
    /// </summary>
    public int OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER1 = 250;
    public string Description_OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER2 =
        "Amount of neutral essence it takes for the oculus to create a tier 2 grimoire? [Default: 750, Min: 1, Max: 50000]";
    public int OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER2 = 750;
    public string Description_OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER3 =
        "Amount of neutral essence it takes for the oculus to create a tier 3 grimoire? [Default: 1250, Min: 1, Max: 50000]";
    public int OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER3 = 1250;
    public string Description_OCULUS_GRIMOIRE_CREATION_ENABLERANDOMATTRIBUTESFROMSYNTHESIS =
        "Should random modifiers be used for grimoire attributes when made from an oculus? [Default: False]";
    /// <summary>
    /// Off by default per its description, so oculus grimoires do not take random attribute
    /// modifiers unless this is enabled.
    /// </summary>
    public bool OCULUS_GRIMOIRE_CREATION_ENABLERANDOMATTRIBUTESFROMSYNTHESIS = false;
    public string Description_OCULUS_GRIMOIRE_CREATION_MANACOST_LOWRNG =
        "Minimum 'mana cost' rng modifier used when creating a grimoire, in percent? [Default: 75, Min: 1, Max: 500]";
    /// <summary>
    /// Each LOWRNG and HIGHRNG pair is a percent range around 100: 75 and 125 mean factors 0.75 and
    /// 1.25, so a base value of 40 spans 30 to 50. Keep LOW at or below HIGH when editing.
    /// </summary>
    public int OCULUS_GRIMOIRE_CREATION_MANACOST_LOWRNG = 75;
    public string Description_OCULUS_GRIMOIRE_CREATION_MANACOST_HIGHRNG =
        "Maximum 'mana cost' rng modifier used when creating a grimoire, in percent? [Default: 125, Min: 1, Max: 500]";
    public int OCULUS_GRIMOIRE_CREATION_MANACOST_HIGHRNG = 125;
    public string Description_OCULUS_GRIMOIRE_CREATION_CASTTIME_LOWRNG =
        "Minimum 'cast time' rng modifier used when creating a grimoire, in percent? [Default: 75, Min: 1, Max: 500]";
    public int OCULUS_GRIMOIRE_CREATION_CASTTIME_LOWRNG = 75;
    public string Description_OCULUS_GRIMOIRE_CREATION_CASTTIME_HIGHRNG =
        "Maximum 'cast time' rng modifier used when creating a grimoire, in percent? [Default: 125, Min: 1, Max: 500]";
    public int OCULUS_GRIMOIRE_CREATION_CASTTIME_HIGHRNG = 125;
    public string Description_OCULUS_GRIMOIRE_CREATION_DURATION_LOWRNG =
        "Minimum 'duration' rng modifier used when creating a grimoire, in percent? [Default: 75, Min: 1, Max: 500]";
    public int OCULUS_GRIMOIRE_CREATION_DURATION_LOWRNG = 75;
    public string Description_OCULUS_GRIMOIRE_CREATION_DURATION_HIGHRNG =
        "Maximum 'duration' rng modifier used when creating a grimoire, in percent? [Default: 125, Min: 1, Max: 500]";
    public int OCULUS_GRIMOIRE_CREATION_DURATION_HIGHRNG = 125;
    public string Description_OCULUS_GRIMOIRE_CREATION_DAMAGE_LOWRNG =
        "Minimum 'damage' rng modifier used when creating a grimoire, in percent? [Default: 75, Min: 1, Max: 500]";
    public int OCULUS_GRIMOIRE_CREATION_DAMAGE_LOWRNG = 75;
    public string Description_OCULUS_GRIMOIRE_CREATION_DAMAGE_HIGHRNG =
        "Maximum 'damage' rng modifier used when creating a grimoire, in percent? [Default: 125, Min: 1, Max: 500]";
    public int OCULUS_GRIMOIRE_CREATION_DAMAGE_HIGHRNG = 125;
    public string Description_OCULUS_GRIMOIRE_CREATION_STATS_LOWRNG =
        "Minimum 'stats' rng modifier used when creating a grimoire, in percent? [Default: 75, Min: 1, Max: 500]";
    public int OCULUS_GRIMOIRE_CREATION_STATS_LOWRNG = 75;
    public string Description_OCULUS_GRIMOIRE_CREATION_STATS_HIGHRNG =
        "Maximum 'stats' rng modifier used when creating a grimoire, in percent? [Default: 125, Min: 1, Max: 500]";
    public int OCULUS_GRIMOIRE_CREATION_STATS_HIGHRNG = 125;
    //============================//
    public string S09 = "================================";
    //============================//
    public string SanctumSettings =
        "Sanctum settings.";
    //============================//
    public string S10 = "================================";
    //============================//
    public string MagitrixSettings =
        "Magitrix settings.";
    public string Description_MAGITRIX_RUNESTONETIER1_SMALLELEMENTALCRYSTAL_DESTRUCTION =
        "The percent chance a small elemental crystal will be consumed when using a 'basic runestone' in a magitrix multiblock structure. [Default: 10, Min: 0, Max: 100]";
    /// <summary>
    /// Consumption chances per runestone tier, small then large: 10 and 0, 50 and 10, 100 and 25.
    /// Unlike most chances here, 0 is an allowed minimum, so at 0 large crystals are never consumed
    /// with a basic runestone, per the description.
    /// </summary>
    public int MAGITRIX_RUNESTONETIER1_SMALLELEMENTALCRYSTAL_DESTRUCTION = 10;
    public string Description_MAGITRIX_RUNESTONETIER1_LARGEELEMENTALCRYSTAL_DESTRUCTION =
        "The percent chance a large elemental crystal will be consumed when using a 'basic runestone' in a magitrix multiblock structure. [Default: 0, Min: 0, Max: 100]";
    public int MAGITRIX_RUNESTONETIER1_LARGEELEMENTALCRYSTAL_DESTRUCTION = 0;
    public string Description_MAGITRIX_RUNESTONETIER2_SMALLELEMENTALCRYSTAL_DESTRUCTION =
        "The percent chance a small elemental crystal will be consumed when using a 'advanced runestone' in a magitrix multiblock structure. [Default: 50, Min: 0, Max: 100]";
    public int MAGITRIX_RUNESTONETIER2_SMALLELEMENTALCRYSTAL_DESTRUCTION = 50;
    public string Description_MAGITRIX_RUNESTONETIER2_LARGEELEMENTALCRYSTAL_DESTRUCTION =
        "The percent chance a large elemental crystal will be consumed when using a 'advanced runestone' in a magitrix multiblock structure. [Default: 10, Min: 0, Max: 100]";
    public int MAGITRIX_RUNESTONETIER2_LARGEELEMENTALCRYSTAL_DESTRUCTION = 10;
    public string Description_MAGITRIX_RUNESTONETIER3_SMALLELEMENTALCRYSTAL_DESTRUCTION =
        "The percent chance a small elemental crystal will be consumed when using a 'mastercraft runestone' in a magitrix multiblock structure. [Default: 100, Min: 0, Max: 100]";
    /// <summary>
    /// At 100, each use of a mastercraft runestone consumes a small crystal, per the description.
    /// </summary>
    public int MAGITRIX_RUNESTONETIER3_SMALLELEMENTALCRYSTAL_DESTRUCTION = 100;
    public string Description_MAGITRIX_RUNESTONETIER3_LARGEELEMENTALCRYSTAL_DESTRUCTION =
        "The percent chance a large elemental crystal will be consumed when using a 'mastercraft runestone' in a magitrix multiblock structure. [Default: 25, Min: 0, Max: 100]";
    public int MAGITRIX_RUNESTONETIER3_LARGEELEMENTALCRYSTAL_DESTRUCTION = 25;
    //============================//
    public string S11 = "================================";
    //============================//
    public string GatewaySettings =
        "Gateway settings.";
    public string Description_GATEWAY_ESSENCECOST_GLOBALMODIFIER =
        "The percent modifier that is multiplied against the essence cost multiblock structure. [Default: 1.0f, Min: 0f, Max: 10.0f]";
    /// <summary>
    /// A float factor where 1.0f leaves the cost unchanged: a cost of 200 becomes 100 at 0.5f and 0
    /// at the allowed minimum 0f.
    /// </summary>
    public float GATEWAY_ESSENCECOST_GLOBALMODIFIER = 1.0f;
    //============================//
    public string S12 = "================================";
    //============================//
    public string ManaInfusionSettings =
        "Mana Infusion settings.";
    public string Description_MANAINFUSION_ITEMCREATIONTIME =
        "The time it takes to complete mana infusion, in seconds. [Default: 5, Min: 1, Max: 60]";
    /// <summary>
    /// Whole seconds per infusion, applying to every item whose cost follows.
    /// </summary>
    public int MANAINFUSION_ITEMCREATIONTIME = 5;
    public string Description_MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK =
        "The amount of mana that mana infusion will use to create a 'basic wand'. [Default: 10, Min: 1, Max: 9999]";
    /// <summary>
    /// Wand costs climb 10, 20, 30 for the tier 1 variants, then 75 and 300 for tiers 2 and 3.
    /// </summary>
    public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK = 10;
    public string Description_MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO =
        "The amount of mana that mana infusion will use to create a 'bamboo wand'. [Default: 20, Min: 1, Max: 9999]";
    public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO = 20;
    public string Description_MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE =
        "The amount of mana that mana infusion will use to create a 'bone wand'. [Default: 30, Min: 1, Max: 9999]";
    public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE = 30;
    public string Description_MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT =
        "The amount of mana that mana infusion will use to create a 'runed wand'. [Default: 75, Min: 1, Max: 9999]";
    public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT = 75;
    public string Description_MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT =
        "The amount of mana that mana infusion will use to create a 'resonant wand'. [Default: 300, Min: 1, Max: 9999]";
    public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT = 300;
    public string Description_MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT =
        "The amount of mana that mana infusion will use to create a 'primordial fragment'. [Default: 15, Min: 1, Max: 9999]";
    /// <summary>
    /// The last setting; a new one added after it should come with its own Description_ field so
    /// the stored file keeps describing itself.
    /// </summary>
    public int MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT = 15;
}
