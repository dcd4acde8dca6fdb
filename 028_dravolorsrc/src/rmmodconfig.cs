/*
 * Holds every tunable value of the magic add-on as public fields on one object, and reads that
 * object from, or writes it to, a JSON file in the game's mod config folder. Each setting is a
 * value field paired with a Description_ string placed above it, and the sections are marked by
 * divider and heading strings. All of these are instance fields, so all of them are saved and
 * loaded with the values, and the file documents itself. Load builds the relative path and
 * deserializes a new instance from it. If nothing is read, or the stored fileversion differs from
 * "4.0.0", Load swaps in a default instance and writes it through Save. It returns the instance;
 * Save writes whatever instance it is handed to the same path.
 */
using Vintagestory.API.Common;
using System.Collections.Generic;
using System.IO;

namespace dravolor.src
{
    /// <summary>
    /// A plain data holder with no logic on its fields. The Min and Max figures inside the
    /// descriptions are text only: nothing in this class clamps or checks a value, so any number
    /// found in the file reaches callers unchanged. Static members such as filename are not part of
    /// an instance, so they are never written to the file.
    /// </summary>
    public class RMModConfig
    {
        /// <summary>
        /// Version stamp compared by Load against the literal "4.0.0". A file whose stamp differs
        /// is thrown away whole and rewritten with defaults, so every edit in it is lost. This
        /// initializer and the literal in Load have to change together: if only this one changed,
        /// each fresh file would carry a stamp Load rejects, and the file would be reset on every
        /// load. A file that lacks the key keeps this initializer value and passes the check.
        /// </summary>
        public string fileversion = "4.0.0";

        //Main Settings
        public string S01 = "================================";
        //General Settings
        public string GeneralSettings = "General settings.";
        /// <summary>
        /// Each Description_ string is an ordinary serialized field. It is written beside its value
        /// and read back like any other field, so a text edit in the file replaces it in memory.
        /// The next reset overwrites that edit.
        /// </summary>
        public string Description_MAGICSYSTEM_PVP_ENABLED = "Should damage spells effect players? [Default: false]";
        /// <summary>
        /// A plain toggle. Fresh files get false, which per its description keeps damage spells off
        /// players.
        /// </summary>
        public bool MAGICSYSTEM_PVP_ENABLED = false;
        /// <summary>
        /// The description gives the growth formula as Math.Pow(m, k - m * 0.0005), where m is the
        /// max exp mana and k is this setting. Example with k = 1.35 and m = 100: the exponent is
        /// 1.35 - 0.05 = 1.30, and 100^1.30 is about 398. A larger m lowers the exponent, which
        /// slows the growth of the curve.
        /// </summary>
        public string Description_ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER = "The magic experience multiplier. This is calculated as Math.Pow(<max exp mana>, <config option> - (<max exp mana> * 0.0005)). [Default: 1.35d, Min: 0.01d, Max: 10d (Why would you do this???)]";
        /// <summary>
        /// A double, unlike most settings here, because the description feeds it into Math.Pow as
        /// an exponent term. Its stated range runs from 0.01 to 10.
        /// </summary>
        public double ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER = 1.35d;
        public string Description_ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA = "The staring base player max mana. This is calculated by this variable + 1 player mana by default for the true starting mana. [Default: 9, Min: 1, Max: ???]";
        /// <summary>
        /// Per its description, the real starting mana is this value plus one. With the default of
        /// 9, a new player begins at 10, which matches the stated minimum of 10 for the achievable
        /// cap below.
        /// </summary>
        public int ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA = 9;
        public string Description_ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA = "The maximum achievable player max mana. [Default: 9999, Min: 10, Max: ???]";
        /// <summary>
        /// Upper bound on max mana. The description gives no upper limit, but the field is an int,
        /// so values beyond int range cannot be stored.
        /// </summary>
        public int ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA = 9999;
        public string Description_CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS = "Can spell failure explosions affect blocks? [Default: true] (True = Blocks can be placed/destroyed on non-claimed land.) | (False = No blocks can be placed/destroyed.)";
        /// <summary>
        /// When true, the description limits block changes from failure explosions to unclaimed
        /// land. When false, no blocks change at all.
        /// </summary>
        public bool CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS = true;
        public string Description_CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES = "Can spell failure explosions affect entities? [Default: true] (True = Entities can be damaged on non-claimed land.) | (False = No entity damage.)";
        /// <summary>
        /// Works like the block toggle above, but for damage to entities. The two flags are
        /// separate fields, so blocks and entities can be allowed or blocked independently.
        /// </summary>
        public bool CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES = true;
        public string Description_ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE = "Amount of time needed to activate 'Meditation' after sitting, in seconds. [Default: 7, Min: 1, Max: 60]";
        /// <summary>
        /// Whole seconds of sitting before meditation starts. The stated range is 1 to 60, so the
        /// default of 7 means a seven-second wait.
        /// </summary>
        public int ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE = 7;
        public string Description_MEDITATIONINSIGHT_RESEARCHTIME = "Amount of time needed to research a block with 'Mediation Insight', in seconds. [Default: 5, Min: 1, Max: 60]";
        /// <summary>
        /// Whole seconds to research one block. It is an int, so fractional times cannot be
        /// expressed.
        /// </summary>
        public int MEDITATIONINSIGHT_RESEARCHTIME = 5;
        public string Description_UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE = "Minimum amount of 'temporal stability' required to use a 'rusty dust' to unlock magic. [Default: 0.10f, Min: 0.01f, Max: 0.99f]";
        /// <summary>
        /// A float fraction, not a percentage. 0.10 stands for 10 percent stability, and the stated
        /// range 0.01 to 0.99 covers 1 to 99 percent.
        /// </summary>
        public float UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE = 0.10f;
        public string Description_RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT = "Should the rift activity change when trying to create a rift using magic? [Default: true]";
        /// <summary>
        /// Master switch for the forced pattern below. Per its description, the pattern number is
        /// only used while this is true.
        /// </summary>
        public bool RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT = true;
        public string Description_RIFTACTIVITY_FORCESPECIFICPATTERN = "Sets the rift activity pattern. Only used if rift activity changes when trying to create a rift using magic is 'true'. [Default: 1, (0 = calm) | (1 = low) | (2 = medium) | (3 = high) | (4 = apocalyptic)]";
        /// <summary>
        /// The pattern is chosen by index: 0 calm, 1 low, 2 medium, 3 high, 4 apocalyptic. The
        /// default of 1 selects low. The description names no meaning for numbers outside 0 to 4.
        /// </summary>
        public int RIFTACTIVITY_FORCESPECIFICPATTERN = 1;



        //Client Settings
        public string S02 = "================================";
        //HUD/GUI Settings
        public string HUDGUISettings = "Client/HUD/GUI settings.";
        /// <summary>
        /// Listed in the client section. Per its description, it affects only parts of the mod.
        /// </summary>
        public string Description_COLORBLIND_MODE = "Enables colorblind mode for some parts of the mod. [Default: false]";
        /// <summary>
        /// Off by default, so fresh files start with colorblind mode disabled.
        /// </summary>
        public bool COLORBLIND_MODE = false;
        public string Description_REDUCEDPARTICLES_MODE = "Enables the reduced particles mode which restricts particle spawn rates for this mod only. [Default: false]";
        /// <summary>
        /// Per its description, this restricts only this mod's particle spawn rates, not the game's
        /// own.
        /// </summary>
        public bool REDUCEDPARTICLES_MODE = false;
        /// <summary>
        /// The position is chosen by index, and index 3 is reserved for compatibility with another
        /// HUD mod. The description gives no meaning for other numbers.
        /// </summary>
        public string Description_HUD_MANABAR_POSITION = "Sets the position of the mana/magic exp bars in the HUD. [Default: 0 = On top of health bar, 1 = On top of satiety bar, 2 = On top of satiety bar higher up, 3 = Compatibility with 'HudUI' mod.]";
        /// <summary>
        /// The default of 0 places the bars on top of the health bar.
        /// </summary>
        public int HUD_MANABAR_POSITION = 0;
        public string Description_HUD_EFFECTSLIST_POSITION = "Sets the default position of the 'effects list' in the HUD. [Default: 0 = Middle left of the game window, 1 = Top left of the game window, 2 = Top center of the game window]";
        /// <summary>
        /// The index runs from 0 to 2. The default of 0 places the list at the middle left of the
        /// window.
        /// </summary>
        public int HUD_EFFECTSLIST_POSITION = 0;



        //Items Settings
        public string S03 = "================================";
        //Item/Block Settings
        public string ItemBlockSettings = "Item/Block settings.";
        /// <summary>
        /// A distance in blocks. At the default of 30, two stations 31 blocks apart fall outside
        /// the stated connection range.
        /// </summary>
        public string Description_ITEM_LEYLINERESONATOR_CONNECTIONRANGE = "Maximum connection distance between magic stations, in blocks. [Default: 30, Min: 1, Max: 100]";
        public int ITEM_LEYLINERESONATOR_CONNECTIONRANGE = 30;
        public string Description_ITEM_ESSENCELACRIMA_MAXESSENCE = "Maximum amount of essence an 'essence lacrima' can hold? [Default: 50000, Min: 100, Max: 9999999?]";
        /// <summary>
        /// An int capacity. The stated maximum of 9999999 fits well within int range.
        /// </summary>
        public int ITEM_ESSENCELACRIMA_MAXESSENCE = 50000;
        /// <summary>
        /// The three lacrima tiers are separate fields, so their capacities need not rise with
        /// tier. The defaults do rise: 200, then 1000, then 5000, each tier holding five times the
        /// one before.
        /// </summary>
        public string Description_ITEM_MANALACRIMA_TIER1_MAXMANA = "Maximum amount of mana a tier 1 'mana lacrima' can hold? [Default: 200, Min: 1, Max: 9999999?]";
        public int ITEM_MANALACRIMA_TIER1_MAXMANA = 200;
        public string Description_ITEM_MANALACRIMA_TIER2_MAXMANA = "Maximum amount of mana a tier 2 'mana lacrima' can hold? [Default: 1000, Min: 1, Max: 9999999?]";
        public int ITEM_MANALACRIMA_TIER2_MAXMANA = 1000;
        public string Description_ITEM_MANALACRIMA_TIER3_MAXMANA = "Maximum amount of mana a tier 3 'mana lacrima' can hold? [Default: 5000, Min: 1, Max: 9999999?]";
        public int ITEM_MANALACRIMA_TIER3_MAXMANA = 5000;
        public string Description_ITEM_RIFTBLOOMSEED_DROPRATE = "The percent chance a riftbloom seed will drop when breaking unstable riftblooms. [Default: 20, Min: 1, Max: 100]";
        /// <summary>
        /// Every drop rate in this block is an integer percent out of 100. The default of 20 means
        /// one seed in five breaks on average.
        /// </summary>
        public int ITEM_RIFTBLOOMSEED_DROPRATE = 20;
        public string Description_ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE = "The percent chance a riftbloom seed will drop when breaking unstable riftblooms created from a rift anchor. [Default: 50, Min: 1, Max: 100]";
        /// <summary>
        /// Uses the same percent scale as the base rate, but only for blooms made from a rift
        /// anchor. The default of 50 is two and a half times the base rate of 20.
        /// </summary>
        public int ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE = 50;
        public string Description_ITEM_RIFTBLOOMSEED_DROPRATE_KNIFE = "The percent chance a riftbloom seed will drop when harvesting a riftbloom with a knife. [Default: 75, Min: 1, Max: 100]";
        /// <summary>
        /// Harvesting with a knife has its own rate. The default of 75 means three seeds in four
        /// harvests on average.
        /// </summary>
        public int ITEM_RIFTBLOOMSEED_DROPRATE_KNIFE = 75;
        public string Description_ITEM_RIFTBLOOMSEED_TRANSMUTATION = "The percent chance a riftbloom seed will drop when harvesting a riftbloom with the spell 'Transmutation'. [Default: 95, Min: 1, Max: 100]";
        /// <summary>
        /// The rate for harvesting with the Transmutation spell. At the default of 95, about one
        /// harvest in twenty gives no seed.
        /// </summary>
        public int ITEM_RIFTBLOOMSEED_TRANSMUTATION = 95;
        public string Description_ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE = "The percent chance a small rust crystal will drop when casting 'Transmutation I' on unstable small rust crystals. [Default: 33, Min: 1, Max: 100]";
        /// <summary>
        /// The six crystal rates that follow form a grid of small or large crystal against spell
        /// tier I, II or III. The small-crystal defaults climb 33, 66, 100 across the tiers.
        /// </summary>
        public int ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE = 33;
        public string Description_ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE = "The percent chance a large rust crystal will drop when casting 'Transmutation I' on unstable large rust crystals. [Default: 0, Min: 1, Max: 100]";
        public int ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE = 0;
        public string Description_ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE = "The percent chance a small rust crystal will drop when casting 'Transmutation II' on unstable small rust crystals. [Default: 66, Min: 1, Max: 100]";
        public int ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE = 66;
        public string Description_ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE = "The percent chance a large rust crystal will drop when casting 'Transmutation II' on unstable large rust crystals. [Default: 33, Min: 1, Max: 100]";
        public int ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE = 33;
        public string Description_ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE = "The percent chance a small rust crystal will drop when casting 'Transmutation III' on unstable small rust crystals. [Default: 100, Min: 1, Max: 100]";
        /// <summary>
        /// At 100, tier III always yields the small crystal, since the chance is the whole 0 to 100
        /// scale.
        /// </summary>
        public int ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE = 100;
        public string Description_ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE = "The percent chance a large rust crystal will drop when casting 'Transmutation III' on unstable large rust crystals. [Default: 66, Min: 1, Max: 100]";
        public int ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE = 66;
        public string Description_BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH = "Any entities with health above this value are ignored by the 'devouring void' block. [Default: 50f, Min: 1f, Max: 9999f]";
        /// <summary>
        /// A health threshold compared against an entity's health. At the default of 50, an entity
        /// whose health is above 50 is ignored by the devouring void.
        /// </summary>
        public float BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH = 50f;
        /// <summary>
        /// The entries below use registry-name patterns that end in a trailing asterisk to cover
        /// every variant of a base name.
        /// </summary>
        public string Description_BLOCK_DEVOURINGVOID_IGNOREENTITYLIST = "Any 'entity registery names' in this list are ignored by the 'devouring void' block.";
        /// <summary>
        /// Built with a collection expression, so each new instance gets its own array. When the
        /// file is read, the array stored in the file replaces this default list rather than adding
        /// to it, so an empty list in the file means no entities are excluded.
        /// </summary>
        public string[] BLOCK_DEVOURINGVOID_IGNOREENTITYLIST = ["horse-*", "foal-*", "tamefox-*", "dog-wolf-*", "dog-hunting-*", "dog-shepherd-*", "dog-corgi-*", "entityfamiliar-*", "cat-female-*", "cat-male-*", "cat-kitten-*"];
        public string Description_BLOCK_DEVOURINGVOID_HPTOESSENCETICK_NORUNESTONES = "The amount of essence gained from 1 HP lost by an entity in the 'Devouring Void' with no runestones. [Default: 1, Min: 1, Max: 9999+]";
        /// <summary>
        /// This field and the four that follow give essence per HP lost, one field for each
        /// runestone tier from none to 4. The defaults run 1, 1, 1, 2, 3, so a 10 HP loss gives 10
        /// essence without runestones and 30 essence with tier 4 runestones.
        /// </summary>
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_NORUNESTONES = 1;
        public string Description_BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER1RUNESTONES = "The amount of essence gained from 1 HP lost by an entity in the 'Devouring Void' with tier 1 runestones. [Default: 1, Min: 1, Max: 9999+]";
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER1RUNESTONES = 1;
        public string Description_BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER2RUNESTONES = "The amount of essence gained from 1 HP lost by an entity in the 'Devouring Void' with tier 2 runestones. [Default: 1, Min: 1, Max: 9999+]";
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER2RUNESTONES = 1;
        public string Description_BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER3RUNESTONES = "The amount of essence gained from 1 HP lost by an entity in the 'Devouring Void' with tier 3 runestones. [Default: 2, Min: 1, Max: 9999+]";
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER3RUNESTONES = 2;
        public string Description_BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER4RUNESTONES = "The amount of essence gained from 1 HP lost by an entity in the 'Devouring Void' with tier 4 runestones. [Default: 3, Min: 1, Max: 9999+]";
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER4RUNESTONES = 3;
        public string Description_BLOCK_UTILITY_BURNTIMEAMOUNT_RUSTYDUST = "Amount of burn time gained from using rusty dust on any utility block, in minutes. [Default: 5, Min: 1, Max: 60]";
        /// <summary>
        /// Burn time added per use, in whole minutes. At the default of 5, twelve uses of rusty
        /// dust add one hour.
        /// </summary>
        public int BLOCK_UTILITY_BURNTIMEAMOUNT_RUSTYDUST = 5;
        public string Description_BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION = "Amount of burn time gained from using the spell 'Transmutation' on any utility block, in minutes. [Default: 20, Min: 1, Max: 60]";
        /// <summary>
        /// The spell adds four times as much burn time as rusty dust by default, 20 minutes against
        /// 5.
        /// </summary>
        public int BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION = 20;
        public string Description_BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER1 = "Amount of max burn time for any utility block when 'arcanus runestone' is used, in minutes. [Default: 120, Min: 1, Max: 9999+]";
        /// <summary>
        /// A float in minutes that caps total burn time for the first runestone tier. At the
        /// default of 120, about 24 rusty dust uses at 5 minutes each fill it from empty.
        /// </summary>
        public float BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER1 = 120f;
        public string Description_BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER2 = "Amount of max burn time for any utility block when 'etherium runestone' is used, in minutes. [Default: 240, Min: 1, Max: 9999+]";
        /// <summary>
        /// The tier caps rise by 120 minutes each: 120, 240, 360. Each tier adds two more hours.
        /// </summary>
        public float BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER2 = 240f;
        public string Description_BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER3 = "Amount of max burn time for any utility block when 'chimerite runestone' is used, in minutes. [Default: 360, Min: 1, Max: 9999+]";
        /// <summary>
        /// The highest runestone tier. At 360 minutes, about 18 Transmutation casts at 20 minutes
        /// each fill it from empty.
        /// </summary>
        public float BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER3 = 360f;
        public string Description_ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_ENABLED = "Should 'sanctum' socketed grimoires lose durability on player death? [Default: true]";
        /// <summary>
        /// Gates the min and max durability-loss pair below. Per its description, the pair applies
        /// only while this is true.
        /// </summary>
        public bool ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_ENABLED = true;
        public string Description_ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MIN = "Minimum amount of durability 'sanctum' socketed grimoires lose on player death? [Default: 5, Min: 0, Max: 100]";
        /// <summary>
        /// The lower bound of the durability loss range on death. Both bounds share a 0 to 100
        /// scale.
        /// </summary>
        public int ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MIN = 5;
        public string Description_ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MAX = "Maximum amount of durability 'sanctum' socketed grimoires lose on player death? [Default: 20, Min: 0, Max: 100]";
        /// <summary>
        /// The upper bound. With the defaults, a loss falls somewhere between 5 and 20 on that
        /// scale.
        /// </summary>
        public int ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MAX = 20;
        public string Description_BLOCK_ANCIENTARTIFACT_SPAWNRATE = "How frequent 'unstable ancient artifacts' will spawn in rifts? This rng gets triggered once every 30s. A larger number makes spawns more rare.  [Default: 150, Min: 2, Max: 9999+]";
        /// <summary>
        /// Per its description, a roll happens every 30 seconds, and a larger number makes spawns
        /// rarer. The stated minimum is 2.
        /// </summary>
        public int BLOCK_ANCIENTARTIFACT_SPAWNRATE = 150;
        public string Description_ITEMSPELLSCROLL_BASE_CASTTIME = "Base 'cast time' for using a spell scroll? [Default: 0f, Min: 0f, Max: 60f (0f = original spell cast time | 1f+ = static cast time in seconds.)]";
        /// <summary>
        /// Per its description, 0 keeps each spell's own cast time, and 1 or more sets a fixed cast
        /// time in seconds. The description assigns no meaning to values between 0 and 1.
        /// </summary>
        public float ITEMSPELLSCROLL_BASE_CASTTIME = 0f;
        public string Description_ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER = "Base modifier applied to the 'cast time' of a tier 1 spell scroll? [Default: 1.0f, Min: 0.01f, Max: 10f (0.5f = 50% cast time | 1.0f = original cast time | 2.0f = 200% cast time)]";
        /// <summary>
        /// A multiplier on cast time. With 0.5, a spell that takes 4 seconds would take 2 seconds.
        /// The default of 1 leaves cast time unchanged.
        /// </summary>
        public float ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER = 1f;
        public string Description_ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER = "Base modifier applied to the 'cast time' of a tier 2 spell scroll? [Default: 1.0f, Min: 0.01f, Max: 10f (0.5f = 50% cast time | 1.0f = original cast time | 2.0f = 200% cast time)]";
        /// <summary>
        /// Works the same way for tier 2 scrolls. Each tier has its own field, so each can be tuned
        /// alone.
        /// </summary>
        public float ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER = 1f;
        public string Description_ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER = "Base modifier applied to the 'cast time' of a tier 3 spell scroll? [Default: 1.0f, Min: 0.01f, Max: 10f (0.5f = 50% cast time | 1.0f = original cast time | 2.0f = 200% cast time)]";
        /// <summary>
        /// Tier 3 multiplier, with the same 0.01 to 10 range as the other tiers.
        /// </summary>
        public float ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER = 1f;
        public string Description_ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER1 = "The amount of grimoire durability that is consumed when duplicating a tier 1 spell? [Default: 15, Min: 0, Max: 100]";
        /// <summary>
        /// The durability charged when duplicating a spell. The defaults grow by 15 per tier: 15,
        /// 30, 45.
        /// </summary>
        public int ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER1 = 15;
        public string Description_ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER2 = "The amount of grimoire durability that is consumed when duplicating a tier 2 spell? [Default: 30, Min: 0, Max: 100]";
        public int ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER2 = 30;
        public string Description_ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER3 = "The amount of grimoire durability that is consumed when duplicating a tier 3 spell? [Default: 45, Min: 0, Max: 100]";
        /// <summary>
        /// At 45 on a 0 to 100 scale, about two tier-3 duplications use 90 points of durability.
        /// </summary>
        public int ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER3 = 45;
        public string Description_ITEMSPELLSCROLL_COST_CREATIONCASTTIME = "Base 'cast time' needed when creating a spell scroll? [Default: 15f, Min: 1f, Max: 60f]";
        /// <summary>
        /// A float in seconds for making a scroll. Its stated minimum of 1 differs from the
        /// cast-time base above, where 0 is allowed.
        /// </summary>
        public float ITEMSPELLSCROLL_COST_CREATIONCASTTIME = 15f;
        public string Description_ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER1 = "Base 'max durability' a tier 1 spell scroll has? [Default: 8, Min: 1, Max: 9999+]";
        /// <summary>
        /// Scroll durability falls by half per tier: 8, 4, 2 uses by default.
        /// </summary>
        public int ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER1 = 8;
        public string Description_ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER2 = "Base 'max durability' a tier 2 spell scroll has? [Default: 4, Min: 1, Max: 9999+]";
        public int ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER2 = 4;
        public string Description_ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER3 = "Base 'max durability' a tier 3 spell scroll has? [Default: 2, Min: 1, Max: 9999+]";
        /// <summary>
        /// The lowest default durability of any scroll. At 2, a tier 3 scroll gives two uses.
        /// </summary>
        public int ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER3 = 2;
        public string Description_ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN = "Base 'magic experiance' gain for using a crystallized memory, in percent? [Default: 0.10f, Min: 0.01f, Max: 1.0f]";
        /// <summary>
        /// A fraction, even though the description calls it a percent. 0.10 stands for 10 percent,
        /// and the range 0.01 to 1.0 covers 1 to 100 percent.
        /// </summary>
        public float ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN = 0.10f;
        public string Description_BLOCK_TALISMANOFWARDING_DURATION = "Duration a 'talisman of warding' lasts, in seconds? [Default: 3600, Min: 1, Max: 9999+]";
        /// <summary>
        /// A float in seconds. The default of 3600 lasts one hour.
        /// </summary>
        public float BLOCK_TALISMANOFWARDING_DURATION = 3600f;
        public string Description_BLOCK_TALISMANOFWARDING_CREATUREMAXHEALTH = "Max amount to health a creature can have for the 'talisman of warding' effect to be applied? [Default: 50, Min: 1, Max: 9999+]";
        /// <summary>
        /// A creature whose health is above the default of 50 is not affected by the warding
        /// effect.
        /// </summary>
        public float BLOCK_TALISMANOFWARDING_CREATUREMAXHEALTH = 50f;
        public string Description_BLOCK_TALISMANOFGRACE_DURATION = "Duration a 'talisman of grace' lasts, in seconds? [Default: 3600, Min: 1, Max: 9999+]";
        /// <summary>
        /// Uses the same one-hour default as the other talismans, stored as a separate field.
        /// </summary>
        public float BLOCK_TALISMANOFGRACE_DURATION = 3600f;
        public string Description_BLOCK_TALISMANOFRESONANCE_DURATION = "Duration a 'talisman of resonance' lasts, in seconds? [Default: 3600, Min: 1, Max: 9999+]";
        /// <summary>
        /// The third talisman duration, also 3600 seconds, or one hour, by default.
        /// </summary>
        public float BLOCK_TALISMANOFRESONANCE_DURATION = 3600f;
        public string Description_BLOCK_RIFTBLOOM_GROWTHSPELLINTERACTION = "Does the 'Growth' spells effect riftblooms? [Default: false]";
        /// <summary>
        /// Off by default, so fresh files start with Growth spells having no effect on riftblooms.
        /// </summary>
        public bool BLOCK_RIFTBLOOM_GROWTHSPELLINTERACTION = false;
        // Read by the spellforge's max-energy upgrade slot; off unless the file turns it on.
        public bool BLOCK_STATIONSPELLFORGE_ENABLEUPGRADEFRAGMENTS = false;
        public string Description_ITEM_MAGICALREPAIRKIT_TOOLFOCUS_DURABILITYAMOUNT = "The amount of durability added when using a 'magical repair kit' on tier 1 grimoires. This is a percent based off of the item's max durability. [Default: 16, Min: 1, Max: 9999+]";
        /// <summary>
        /// A percent of the item's max durability. At 10, an item with 500 max durability regains
        /// 50 points per kit.
        /// </summary>
        public int ITEM_MAGICALREPAIRKIT_TOOLFOCUS_DURABILITYAMOUNT = 10;
        public string Description_ITEM_MAGICALREPAIRKIT_APPRENTICEARMOR_DURABILITYAMOUNT = "The amount of durability added when using a 'magical repair kit' on 'apprentice armor'. This is a percent based off of the item's max durability. This is a percent based off of the item's max durability. [Default: 10, Min: 1, Max: 100]";
        /// <summary>
        /// The armor repair amounts that follow are all percents of the item's own max durability,
        /// each with its own field. All default to 10, which is one tenth of max durability per
        /// use.
        /// </summary>
        public int ITEM_MAGICALREPAIRKIT_APPRENTICEARMOR_DURABILITYAMOUNT = 10;
        public string Description_ITEM_MAGICALREPAIRKIT_MAGICIANSARMOR_DURABILITYAMOUNT = "The amount of durability added when using a 'magical repair kit' on 'magician's armor'. This is a percent based off of the item's max durability. This is a percent based off of the item's max durability. [Default: 10, Min: 1, Max: 100]";
        public int ITEM_MAGICALREPAIRKIT_MAGICIANSARMOR_DURABILITYAMOUNT = 10;
        public string Description_ITEM_MAGICALREPAIRKIT_ARCHMAGEARMOR_DURABILITYAMOUNT = "The amount of durability added when using a 'magical repair kit' on 'arhcmage armor'. This is a percent based off of the item's max durability. This is a percent based off of the item's max durability. [Default: 10, Min: 1, Max: 100]";
        public int ITEM_MAGICALREPAIRKIT_ARCHMAGEARMOR_DURABILITYAMOUNT = 10;
        public string Description_ITEM_MAGICALREPAIRKIT_ARMORARMTIER1_DURABILITYAMOUNT = "The amount of durability added when using a 'magical repair kit' on tier 1 arm armor. This is a percent based off of the item's max durability. This is a percent based off of the item's max durability. [Default: 10, Min: 1, Max: 100]";
        /// <summary>
        /// Arm, neck and waist armor each get three tier fields, nine in total, all defaulting to
        /// 10.
        /// </summary>
        public int ITEM_MAGICALREPAIRKIT_ARMORARMTIER1_DURABILITYAMOUNT = 10;
        public string Description_ITEM_MAGICALREPAIRKIT_ARMORARMTIER2_DURABILITYAMOUNT = "The amount of durability added when using a 'magical repair kit' on tier 2 arm armor. This is a percent based off of the item's max durability. This is a percent based off of the item's max durability. [Default: 10, Min: 1, Max: 100]";
        public int ITEM_MAGICALREPAIRKIT_ARMORARMTIER2_DURABILITYAMOUNT = 10;
        public string Description_ITEM_MAGICALREPAIRKIT_ARMORARMTIER3_DURABILITYAMOUNT = "The amount of durability added when using a 'magical repair kit' on tier 3 arm armor. This is a percent based off of the item's max durability. This is a percent based off of the item's max durability. [Default: 10, Min: 1, Max: 100]";
        public int ITEM_MAGICALREPAIRKIT_ARMORARMTIER3_DURABILITYAMOUNT = 10;
        public string Description_ITEM_MAGICALREPAIRKIT_ARMORNECKTIER1_DURABILITYAMOUNT = "The amount of durability added when using a 'magical repair kit' on tier 1 neck armor. This is a percent based off of the item's max durability. This is a percent based off of the item's max durability. [Default: 10, Min: 1, Max: 100]";
        public int ITEM_MAGICALREPAIRKIT_ARMORNECKTIER1_DURABILITYAMOUNT = 10;
        public string Description_ITEM_MAGICALREPAIRKIT_ARMORNECKTIER2_DURABILITYAMOUNT = "The amount of durability added when using a 'magical repair kit' on tier 2 neck armor. This is a percent based off of the item's max durability. This is a percent based off of the item's max durability. [Default: 10, Min: 1, Max: 100]";
        public int ITEM_MAGICALREPAIRKIT_ARMORNECKTIER2_DURABILITYAMOUNT = 10;
        public string Description_ITEM_MAGICALREPAIRKIT_ARMORNECKTIER3_DURABILITYAMOUNT = "The amount of durability added when using a 'magical repair kit' on tier 3 neck armor. This is a percent based off of the item's max durability. This is a percent based off of the item's max durability. [Default: 10, Min: 1, Max: 100]";
        public int ITEM_MAGICALREPAIRKIT_ARMORNECKTIER3_DURABILITYAMOUNT = 10;
        public string Description_ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER1_DURABILITYAMOUNT = "The amount of durability added when using a 'magical repair kit' on tier 1 waist armor. This is a percent based off of the item's max durability. [Default: 10, Min: 1, Max: 100]";
        public int ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER1_DURABILITYAMOUNT = 10;
        public string Description_ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER2_DURABILITYAMOUNT = "The amount of durability added when using a 'magical repair kit' on tier 2 waist armor. This is a percent based off of the item's max durability. [Default: 10, Min: 1, Max: 100]";
        public int ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER2_DURABILITYAMOUNT = 10;
        public string Description_ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER3_DURABILITYAMOUNT = "The amount of durability added when using a 'magical repair kit' on tier 3 waist armor. This is a percent based off of the item's max durability. [Default: 10, Min: 1, Max: 100]";
        public int ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER3_DURABILITYAMOUNT = 10;
        public string Description_ITEM_MAGICALREPAIRKIT_UNDEFINED_DURABILITYAMOUNT = "The amount of durability added when using a 'magical repair kit' on undefined items. This is a percent based off of the item's max durability. [Default: 10, Min: 1, Max: 100]";
        /// <summary>
        /// Applies to items that have no kit amount of their own. It uses the same 10 percent
        /// default.
        /// </summary>
        public int ITEM_MAGICALREPAIRKIT_UNDEFINED_DURABILITYAMOUNT = 10;



        //Rust Mage Settings
        public string S04 = "================================";
        //Rust Mage Settings
        public string RustMageSettings = "'Rust Mage' settings.";
        /// <summary>
        /// When true, per its description, all magic is limited to the Rust Mage class.
        /// </summary>
        public string Description_LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY = "Should all magic be lock to the 'Rust Mage' class only? [Default: false]";
        public bool LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY = false;
        public string Description_ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER_RUSTMAGE = "The amount of bonus magic experience the 'Rust Mage' class has, based on the experience multiplier in percent? [Default: 5, Min: 1, Max: 100]";
        /// <summary>
        /// A percent bonus on top of the experience multiplier. With the default of 5, the
        /// description's exponent setting of 1.35 would become about 1.4175, since 1.35 × 1.05 =
        /// 1.4175, if the bonus is applied that way.
        /// </summary>
        public int ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER_RUSTMAGE = 5;
        public string Description_ITEMSPELLSCROLL_RESTRICTEDTOMAGES = "Should 'spell scrolls' only be used by players who unlock magic? [Default: false]";
        /// <summary>
        /// Off by default. The description ties the restriction to whether a player has unlocked
        /// magic.
        /// </summary>
        public bool ITEMSPELLSCROLL_RESTRICTEDTOMAGES = false;



        //Ritual World Magic Settings
        public string S05 = "================================";
        //Ritual World Magic Settings
        public string WorldMagicSettings = "Ritual World Magic settings.";
        public string Description_BLOCK_TEMPORALMAGICRUNE_CONSUMPTIONCHANCE = "The percent chance an temporal magic rune will be consumed in magic arrays. [Default: 0, Min: 0, Max: 100]";
        /// <summary>
        /// An integer percent. At the default of 0, a temporal rune in a magic array is never
        /// consumed.
        /// </summary>
        public int BLOCK_TEMPORALMAGICRUNE_CONSUMPTIONCHANCE = 0;
        public string Description_BLOCK_LIGHTNEUTRALDARK_MANATORCH_INERTCHANCE = "The percent chance a light, neutral, or dark manatorch will become an inert version in magic arrays. [Default: 100, Min: 1, Max: 100]";
        /// <summary>
        /// At the default of 100, every light, neutral or dark mana torch in an array becomes
        /// inert, since the chance covers the whole scale.
        /// </summary>
        public int BLOCK_LIGHTNEUTRALDARK_MANATORCH_INERTCHANCE = 100;
        public string Description_BLOCK_LIGHTNEUTRALDARK_MANATORCH_CONSUMPTIONCHANCE = "The percent chance a light, neutral, or dark manatorch will convert back into an inert version in magic arrays. [Default: 50, Min: 1, Max: 100]";
        /// <summary>
        /// A separate percent from the inert chance above. At 50, half of such torches convert back
        /// on average.
        /// </summary>
        public int BLOCK_LIGHTNEUTRALDARK_MANATORCH_CONSUMPTIONCHANCE = 50;
        public string Description_BLOCK_MANALANTERN_CONSUMPTIONCHANCE = "The percent chance a mana lantern will convert back into an inert mana lantern in magic arrays. [Default: 0, Min: 0, Max: 100]";
        /// <summary>
        /// At the default of 0, mana lanterns never convert back to the inert form.
        /// </summary>
        public int BLOCK_MANALANTERN_CONSUMPTIONCHANCE = 0;
        public string Description_WORLDMAGIC_RITUALOFWORLDESSENCE_REAGENT_AMOUNT = "Amount of reagents needed to complete the 'Ritual of World Essence'. [Default: 4, Min: 1, Max: 64]";
        /// <summary>
        /// The reagent counts for the rituals that follow share a stated range of 1 to 64.
        /// </summary>
        public int WORLDMAGIC_RITUALOFWORLDESSENCE_REAGENT_AMOUNT = 4;
        public string Description_WORLDMAGIC_RITUALOFPURIFICATION_REAGENT_AMOUNT = "Amount of reagents needed to complete the 'Ritual of Purification'. [Default: 12, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFPURIFICATION_REAGENT_AMOUNT = 12;
        public string Description_WORLDMAGIC_RITUALOFCORRUPTION_REAGENT_AMOUNT = "Amount of reagents needed to complete the 'Ritual of Corruption'. [Default: 12, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFCORRUPTION_REAGENT_AMOUNT = 12;
        public string Description_WORLDMAGIC_RITUALOFDECAY_REAGENT_AMOUNT = "Amount of reagents needed to complete the 'Ritual of Decay'. [Default: 1, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFDECAY_REAGENT_AMOUNT = 1;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_FLINT_BATCHTIER = "Number of batches of 'loose stone' that can be exchanged in a single 'Ritual of Creation: Flint'. [Default: 16, Min: 1, Max: 32]";
        /// <summary>
        /// Read together, the three flint-creation descriptions give this sum: one batch trades 4
        /// loose stones for 1 flint. With 16 batches, a single ritual can take 64 stones and give
        /// 16 flint.
        /// </summary>
        public int WORLDMAGIC_RITUALOFCREATION1_FLINT_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_FLINT_REAGENT_AMOUNT = "Amount of 'loose stone' reagents needed to complete the 'Ritual of Creation: Flint'. [Default: 4, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFCREATION1_FLINT_REAGENT_AMOUNT = 4;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_FLINT_RESULT_AMOUNT = "Amount of 'flint' produced when completing the 'Ritual of Creation: Flint'. [Default: 1, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFCREATION1_FLINT_RESULT_AMOUNT = 1;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_BATCHTIER = "Number of batches of 'flint' that can be exchanged in a single 'Ritual of Creation: Obsidian'. [Default: 16, Min: 1, Max: 32]";
        /// <summary>
        /// For obsidian, one batch trades 2 flint for 1 obsidian. The destruction ritual for flint
        /// below reverses this, giving 2 flint for 1 obsidian, so a round trip keeps the same
        /// amount of flint.
        /// </summary>
        public int WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_REAGENT_AMOUNT = "Amount of 'flint' reagents needed to complete the 'Ritual of Creation: Obsidian'. [Default: 2, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_REAGENT_AMOUNT = 2;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_RESULT_AMOUNT = "Amount of 'obsidian' produced when completing the 'Ritual of Creation: Obsidian'. [Default: 1, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_RESULT_AMOUNT = 1;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_BATCHTIER = "Number of batches of 'primordial fragments' that can be exchanged in a single 'Ritual of Creation: Rusty gear'. [Default: 16, Min: 1, Max: 32]";
        /// <summary>
        /// Here one batch trades 4 primordial fragments for 1 rusty gear. The destruction ritual
        /// for fragments below gives back 4 fragments per gear, so the two rituals cancel each
        /// other out.
        /// </summary>
        public int WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_REAGENT_AMOUNT = "Amount of 'primordial fragments' reagents needed to complete the 'Ritual of Creation: Rusty gear'. [Default: 4, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_REAGENT_AMOUNT = 4;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_RESULT_AMOUNT = "Amount of 'rusty gears' produced when completing the 'Ritual of Creation: Rusty gear'. [Default: 1, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_RESULT_AMOUNT = 1;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_BATCHTIER = "Number of batches of 'rusty gears' that can be exchanged in a single 'Ritual of Creation: Temporal gear'. [Default: 16, Min: 1, Max: 32]";
        /// <summary>
        /// For temporal gears, one batch trades 8 rusty gears for 1 temporal gear. The destruction
        /// ritual for rusty gears gives back 8 per temporal gear. At 16 batches, one ritual can
        /// turn 128 rusty gears into 16 temporal gears.
        /// </summary>
        public int WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_REAGENT_AMOUNT = "Amount of 'rusty gears' reagents needed to complete the 'Ritual of Creation: Temporal gear'. [Default: 8, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_REAGENT_AMOUNT = 8;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_RESULT_AMOUNT = "Amount of 'temporal gears' produced when completing the 'Ritual of Creation: Temporal gear'. [Default: 1, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_RESULT_AMOUNT = 1;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_FLOWER_BATCHTIER = "Number of batches of 'cattails/papyrus' that can be exchanged in a single 'Ritual of Creation: Flower'. [Default: 16, Min: 1, Max: 32]";
        /// <summary>
        /// For flowers, one batch trades 3 cattails or papyrus for 1 flower. The same reagent used
        /// in the Rot destruction ritual gives 3 rot per plant.
        /// </summary>
        public int WORLDMAGIC_RITUALOFCREATION1_FLOWER_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_FLOWER_REAGENT_AMOUNT = "Amount of 'cattails/papyrus' reagents needed to complete the 'Ritual of Creation: Flower'. [Default: 3, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFCREATION1_FLOWER_REAGENT_AMOUNT = 3;
        public string Description_WORLDMAGIC_RITUALOFCREATION1_FLOWER_RESULT_AMOUNT = "Amount of 'flowers' produced when completing the 'Ritual of Creation: Flower'. [Default: 1, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFCREATION1_FLOWER_RESULT_AMOUNT = 1;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_BATCHTIER = "Number of batches of 'obsidian' that can be exchanged in a single 'Ritual of Destruction: Flint'. [Default: 16, Min: 1, Max: 32]";
        /// <summary>
        /// The batch limits for destruction rituals share the 1 to 32 range used for creation
        /// rituals, and all default to 16.
        /// </summary>
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_REAGENT_AMOUNT = "Amount of 'obsidian' reagents needed to complete the 'Ritual of Destruction: Flint'. [Default: 1, Min: 1, Max: 64]";
        /// <summary>
        /// One obsidian per batch by default. With the result of 2 below, 16 batches turn 16
        /// obsidian into 32 flint.
        /// </summary>
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_REAGENT_AMOUNT = 1;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_RESULT_AMOUNT = "Amount of 'flint' produced when completing the 'Ritual of Destruction: Flint'. [Default: 2, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_RESULT_AMOUNT = 2;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_BATCHTIER = "Number of batches of 'rusty gears' that can be exchanged in a single 'Ritual of Destruction: Primordial fragment'. [Default: 16, Min: 1, Max: 32]";
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_REAGENT_AMOUNT = "Amount of 'rusty gears' reagents needed to complete the 'Ritual of Destruction: Primordial fragment'. [Default: 1, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_REAGENT_AMOUNT = 1;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_RESULT_AMOUNT = "Amount of 'primordial fragments' produced when completing the 'Ritual of Destruction: Primordial fragment'. [Default: 4, Min: 1, Max: 64]";
        /// <summary>
        /// Four fragments per rusty gear. At 16 batches, a ritual can give up to 64 fragments.
        /// </summary>
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_RESULT_AMOUNT = 4;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_BATCHTIER = "Number of batches of 'temporal gears' that can be exchanged in a single 'Ritual of Destruction: Rusty gear'. [Default: 16, Min: 1, Max: 32]";
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_REAGENT_AMOUNT = "Amount of 'temporal gears' reagents needed to complete the 'Ritual of Destruction: Rusty gear'. [Default: 1, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_REAGENT_AMOUNT = 1;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_RESULT_AMOUNT = "Amount of 'rusty gears' produced when completing the 'Ritual of Destruction: Rusty gear'. [Default: 8, Min: 1, Max: 64]";
        /// <summary>
        /// Eight rusty gears per temporal gear. At 16 batches, a ritual gives up to 128 rusty
        /// gears.
        /// </summary>
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_RESULT_AMOUNT = 8;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_BATCHTIER = "Number of batches of 'logs' that can be exchanged in a single 'Ritual of Destruction: Resin'. [Default: 16, Min: 1, Max: 32]";
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_REAGENT_AMOUNT = "Amount of 'logs' reagents needed to complete the 'Ritual of Destruction: Resin'. [Default: 1, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_REAGENT_AMOUNT = 1;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_RESULT_AMOUNT = "Amount of 'resin' produced when completing the 'Ritual of Destruction: Resin'. [Default: 2, Min: 1, Max: 64]";
        /// <summary>
        /// One log per batch gives 2 resin. At 16 batches, a ritual turns 16 logs into 32 resin.
        /// </summary>
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_RESULT_AMOUNT = 2;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_BATCHTIER = "Number of batches of 'cattails/papyrus' that can be exchanged in a single 'Ritual of Destruction: Rot'. [Default: 16, Min: 1, Max: 32]";
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_REAGENT_AMOUNT = "Amount of 'cattails/papyrus' reagents needed to complete the 'Ritual of Destruction: Rot'. [Default: 1, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_REAGENT_AMOUNT = 1;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_RESULT_AMOUNT = "Amount of 'rot' produced when completing the 'Ritual of Destruction: Rot'. [Default: 3, Min: 1, Max: 64]";
        /// <summary>
        /// One plant per batch gives 3 rot. At 16 batches, a ritual makes up to 48 rot.
        /// </summary>
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_RESULT_AMOUNT = 3;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_BATCHTIER = "Number of batches of 'calcined flint' that can be exchanged in a single 'Ritual of Destruction: Lime'. [Default: 16, Min: 1, Max: 32]";
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_REAGENT_AMOUNT = "Amount of 'calcined flint' reagents needed to complete the 'Ritual of Destruction: Lime'. [Default: 1, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_REAGENT_AMOUNT = 1;
        public string Description_WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_RESULT_AMOUNT = "Amount of 'lime' produced when completing the 'Ritual of Destruction: Lime'. [Default: 2, Min: 1, Max: 64]";
        /// <summary>
        /// One calcined flint per batch gives 2 lime. At 16 batches, a ritual makes up to 32 lime.
        /// </summary>
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_RESULT_AMOUNT = 2;
        public string Description_WORLDMAGIC_RITUALOFBALANCE1_GRAVELSAND_BATCHTIER = "Number of batches of 'gravel or sand' that can be exchanged in a single 'Ritual of Balance: Rocky Grit'. [Default: 16, Min: 1, Max: 32]";
        /// <summary>
        /// The balance rituals below have only batch limits in this class. No reagent or result
        /// counts appear for them.
        /// </summary>
        public int WORLDMAGIC_RITUALOFBALANCE1_GRAVELSAND_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER = "Number of batches of 'fire clay or blue clay' that can be exchanged in a single 'Ritual of Balance: Clay'. [Default: 16, Min: 1, Max: 32]";
        public int WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFBALANCE1_FLOWERPOT_BATCHTIER = "Number of batches of 'flowerpots' that can be exchanged in a single 'Ritual of Balance: Flowerpot'. [Default: 16, Min: 1, Max: 32]";
        public int WORLDMAGIC_RITUALOFBALANCE1_FLOWERPOT_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFBALANCE1_PLANTER_BATCHTIER = "Number of batches of 'planters' that can be exchanged in a single 'Ritual of Balance: Planter'. [Default: 16, Min: 1, Max: 32]";
        public int WORLDMAGIC_RITUALOFBALANCE1_PLANTER_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFBALANCE1_STORAGEVESSEL_BATCHTIER = "Number of batches of 'storage vessels' that can be exchanged in a single 'Ritual of Balance: Storage vessel'. [Default: 16, Min: 1, Max: 32]";
        public int WORLDMAGIC_RITUALOFBALANCE1_STORAGEVESSEL_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFBALANCE1_SAPLING_BATCHTIER = "Number of batches of 'tree seeds' that can be exchanged in a single 'Ritual of Balance: Sapling'. [Default: 16, Min: 1, Max: 32]";
        /// <summary>
        /// The last balance batch limit, with the same default of 16 as the others.
        /// </summary>
        public int WORLDMAGIC_RITUALOFBALANCE1_SAPLING_BATCHTIER = 16;
        public string Description_WORLDMAGIC_RITUALOFRUNICPOWER1_REAGENT_AMOUNT = "Amount of reagents needed to complete the 'Ritual of Runic Power I'. [Default: 4, Min: 1, Max: 64]";
        /// <summary>
        /// The three Runic Power tiers each have their own reagent count, and all default to 4.
        /// </summary>
        public int WORLDMAGIC_RITUALOFRUNICPOWER1_REAGENT_AMOUNT = 4;
        public string Description_WORLDMAGIC_RITUALOFRUNICPOWER2_REAGENT_AMOUNT = "Amount of reagents needed to complete the 'Ritual of Runic Power II'. [Default: 4, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFRUNICPOWER2_REAGENT_AMOUNT = 4;
        public string Description_WORLDMAGIC_RITUALOFRUNICPOWER3_REAGENT_AMOUNT = "Amount of reagents needed to complete the 'Ritual of Runic Power III'. [Default: 4, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFRUNICPOWER3_REAGENT_AMOUNT = 4;
        public string Description_WORLDMAGIC_RITUALOFTHERUST1_REAGENT_AMOUNT = "Amount of reagents needed to complete the 'Ritual of the Rust'. [Default: 4, Min: 1, Max: 64]";
        /// <summary>
        /// Defaults to 4 reagents, like Runic Power.
        /// </summary>
        public int WORLDMAGIC_RITUALOFTHERUST1_REAGENT_AMOUNT = 4;
        public string Description_WORLDMAGIC_RITUALOFPYROLYSIS1_REAGENT_AMOUNT = "Amount of reagents needed to complete the 'Ritual of Pyrolysis'. [Default: 2, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFPYROLYSIS1_REAGENT_AMOUNT = 2;
        public string Description_WORLDMAGIC_RITUALOFPYROLYSIS1_CONVERSION_AMOUNT = "Amount of 'charcoal' produced from the 'Ritual of Pyrolysis'. [Default: 8, Min: 1, Max: 64]";
        /// <summary>
        /// Together with the reagent count above, the default trade is 2 reagents for 8 charcoal
        /// per ritual.
        /// </summary>
        public int WORLDMAGIC_RITUALOFPYROLYSIS1_CONVERSION_AMOUNT = 8;
        public string Description_WORLDMAGIC_RITUALOFOREBRINGER1_REAGENT_AMOUNT = "Amount of reagents needed to complete the 'Ritual of Orebringer'. [Default: 6, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFOREBRINGER1_REAGENT_AMOUNT = 6;
        public string Description_WORLDMAGIC_RITUALOFOREBRINGER1_AREA_DEPTH = "Depth range for the 'Ritual of Orebringer'. [Default: 100, Min: 1, Max: 200]";
        /// <summary>
        /// A depth range whose stated maximum is 200. The default of 100 is half of that limit.
        /// </summary>
        public int WORLDMAGIC_RITUALOFOREBRINGER1_AREA_DEPTH = 100;
        public string Description_WORLDMAGIC_RITUALOFOREBRINGER1_AREA_SIZE = "Half width of the ore pyramid the 'Ritual of Orebringer' counts. [Default: 4, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFOREBRINGER1_AREA_SIZE = 4;
        public string Description_WORLDMAGIC_RITUALOFOREBRINGER1_ORE_AMOUNT = "Amount of ore brought up from the 'Ritual of Orebringer'. [Default: 4, Min: 1, Max: 200]";
        /// <summary>
        /// The ore count brought up, with a range of 1 to 200, wider than the 1 to 64 used by most
        /// counts here.
        /// </summary>
        public int WORLDMAGIC_RITUALOFOREBRINGER1_ORE_AMOUNT = 4;
        public string Description_WORLDMAGIC_RITUALOFWARDING1_REAGENT_AMOUNT = "Amount of reagents needed to complete the 'Ritual of Warding'. [Default: 8, Min: 1, Max: 64]";
        /// <summary>
        /// The three talisman rituals for warding, grace and resonance all default to 8 reagents.
        /// </summary>
        public int WORLDMAGIC_RITUALOFWARDING1_REAGENT_AMOUNT = 8;
        public string Description_WORLDMAGIC_RITUALOFGRACE1_REAGENT_AMOUNT = "Amount of reagents needed to complete the 'Ritual of Grace'. [Default: 8, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFGRACE1_REAGENT_AMOUNT = 8;
        public string Description_WORLDMAGIC_RITUALOFRESONANCE1_REAGENT_AMOUNT = "Amount of reagents needed to complete the 'Ritual of Resonance'. [Default: 8, Min: 1, Max: 64]";
        public int WORLDMAGIC_RITUALOFRESONANCE1_REAGENT_AMOUNT = 8;



        //Thaumic Foundry Settings
        public string S06 = "================================";
        //Thaumic Foundry Settings
        public string ThaumicFoundrySettings = "Thaumic Foundry settings.";



        //Spellforge Settings
        public string S07 = "================================";
        //Spellforge Settings
        public string SpellforgeSettings = "Spellforge settings.";
        public string Description_SPELLFORGE_CIPHERSUCCESSRATE_TIER1 = "The success rate of the spellforge discovering a tier 1 spell cipher, in percent? [Default: 90, Min: 1, Max: 100]";
        /// <summary>
        /// Success rates are integer percents that fall with tier: 90, 75, 50. At tier 3, half of
        /// all attempts succeed on average.
        /// </summary>
        public int SPELLFORGE_CIPHERSUCCESSRATE_TIER1 = 90;
        public string Description_SPELLFORGE_CIPHERSUCCESSRATE_TIER2 = "The success rate of the spellforge discovering a tier 2 spell cipher, in percent? [Default: 75, Min: 1, Max: 100]";
        public int SPELLFORGE_CIPHERSUCCESSRATE_TIER2 = 75;
        public string Description_SPELLFORGE_CIPHERSUCCESSRATE_TIER3 = "The success rate of the spellforge discovering a tier 3 spell cipher, in percent? [Default: 50, Min: 1, Max: 100]";
        /// <summary>
        /// Its stated minimum is 1, so this rate can be lowered but not set to 0 within the
        /// described range.
        /// </summary>
        public int SPELLFORGE_CIPHERSUCCESSRATE_TIER3 = 50;



        //Oculus Settings
        public string S08 = "================================";
        //Oculus Settings
        public string OculusSettings = "Oculus settings.";
        public string Description_OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER1 = "Amount of neutral essence it takes for the oculus to create a tier 1 grimoire? [Default: 250, Min: 1, Max: 50000]";
        /// <summary>
        /// Essence costs rise by 500 per tier: 250, 750, 1250. Each has a stated maximum of 50000.
        /// </summary>
        public int OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER1 = 250;
        public string Description_OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER2 = "Amount of neutral essence it takes for the oculus to create a tier 2 grimoire? [Default: 750, Min: 1, Max: 50000]";
        public int OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER2 = 750;
        public string Description_OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER3 = "Amount of neutral essence it takes for the oculus to create a tier 3 grimoire? [Default: 1250, Min: 1, Max: 50000]";
        public int OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER3 = 1250;
        public string Description_OCULUS_GRIMOIRE_CREATION_ENABLERANDOMATTRIBUTESFROMSYNTHESIS = "Should random modifiers be used for grimoire attributes when made from an oculus? [Default: False]";
        /// <summary>
        /// Off by default. Per its description, it turns on the random modifiers controlled by the
        /// low and high pairs below.
        /// </summary>
        public bool OCULUS_GRIMOIRE_CREATION_ENABLERANDOMATTRIBUTESFROMSYNTHESIS = false;
        public string Description_OCULUS_GRIMOIRE_CREATION_MANACOST_LOWRNG = "Minimum 'mana cost' rng modifier used when creating a grimoire, in percent? [Default: 75, Min: 1, Max: 500]";
        /// <summary>
        /// Each low and high pair below gives a percent range around a base value. With 75 and 125,
        /// a base mana cost of 40 could come out anywhere from 30 to 50.
        /// </summary>
        public int OCULUS_GRIMOIRE_CREATION_MANACOST_LOWRNG = 75;
        public string Description_OCULUS_GRIMOIRE_CREATION_MANACOST_HIGHRNG = "Maximum 'mana cost' rng modifier used when creating a grimoire, in percent? [Default: 125, Min: 1, Max: 500]";
        /// <summary>
        /// The upper bound of the mana cost range. Both bounds share a range of 1 to 500, so a pair
        /// could even allow up to five times the base.
        /// </summary>
        public int OCULUS_GRIMOIRE_CREATION_MANACOST_HIGHRNG = 125;
        public string Description_OCULUS_GRIMOIRE_CREATION_CASTTIME_LOWRNG = "Minimum 'cast time' rng modifier used when creating a grimoire, in percent? [Default: 75, Min: 1, Max: 500]";
        /// <summary>
        /// The same 75 to 125 spread as mana cost, applied here to cast time.
        /// </summary>
        public int OCULUS_GRIMOIRE_CREATION_CASTTIME_LOWRNG = 75;
        public string Description_OCULUS_GRIMOIRE_CREATION_CASTTIME_HIGHRNG = "Maximum 'cast time' rng modifier used when creating a grimoire, in percent? [Default: 125, Min: 1, Max: 500]";
        public int OCULUS_GRIMOIRE_CREATION_CASTTIME_HIGHRNG = 125;
        public string Description_OCULUS_GRIMOIRE_CREATION_DURATION_LOWRNG = "Minimum 'duration' rng modifier used when creating a grimoire, in percent? [Default: 75, Min: 1, Max: 500]";
        /// <summary>
        /// The same 75 to 125 default pair, applied to duration.
        /// </summary>
        public int OCULUS_GRIMOIRE_CREATION_DURATION_LOWRNG = 75;
        public string Description_OCULUS_GRIMOIRE_CREATION_DURATION_HIGHRNG = "Maximum 'duration' rng modifier used when creating a grimoire, in percent? [Default: 125, Min: 1, Max: 500]";
        public int OCULUS_GRIMOIRE_CREATION_DURATION_HIGHRNG = 125;
        public string Description_OCULUS_GRIMOIRE_CREATION_DAMAGE_LOWRNG = "Minimum 'damage' rng modifier used when creating a grimoire, in percent? [Default: 75, Min: 1, Max: 500]";
        /// <summary>
        /// The same default pair, applied to damage. A base of 8 damage could come out between 6
        /// and 10.
        /// </summary>
        public int OCULUS_GRIMOIRE_CREATION_DAMAGE_LOWRNG = 75;
        public string Description_OCULUS_GRIMOIRE_CREATION_DAMAGE_HIGHRNG = "Maximum 'damage' rng modifier used when creating a grimoire, in percent? [Default: 125, Min: 1, Max: 500]";
        public int OCULUS_GRIMOIRE_CREATION_DAMAGE_HIGHRNG = 125;
        public string Description_OCULUS_GRIMOIRE_CREATION_STATS_LOWRNG = "Minimum 'stats' rng modifier used when creating a grimoire, in percent? [Default: 75, Min: 1, Max: 500]";
        /// <summary>
        /// The last pair, for stats, with the same 75 to 125 defaults.
        /// </summary>
        public int OCULUS_GRIMOIRE_CREATION_STATS_LOWRNG = 75;
        public string Description_OCULUS_GRIMOIRE_CREATION_STATS_HIGHRNG = "Maximum 'stats' rng modifier used when creating a grimoire, in percent? [Default: 125, Min: 1, Max: 500]";
        public int OCULUS_GRIMOIRE_CREATION_STATS_HIGHRNG = 125;



        //Sanctum Settings
        public string S09 = "================================";
        //Sanctum Settings
        public string SanctumSettings = "Sanctum settings.";



        //Magitrix Settings
        public string S10 = "================================";
        //Magitrix Settings
        public string MagitrixSettings = "Magitrix settings.";
        public string Description_MAGITRIX_RUNESTONETIER1_SMALLELEMENTALCRYSTAL_DESTRUCTION = "The percent chance a small elemental crystal will be consumed when using a 'basic runestone' in a magitrix multiblock structure. [Default: 10, Min: 0, Max: 100]";
        /// <summary>
        /// An integer percent chance of consuming a crystal, one per runestone tier and crystal
        /// size. At the default of 10, a small crystal is used up about once in ten uses of a basic
        /// runestone.
        /// </summary>
        public int MAGITRIX_RUNESTONETIER1_SMALLELEMENTALCRYSTAL_DESTRUCTION = 10;
        public string Description_MAGITRIX_RUNESTONETIER1_LARGEELEMENTALCRYSTAL_DESTRUCTION = "The percent chance a large elemental crystal will be consumed when using a 'basic runestone' in a magitrix multiblock structure. [Default: 0, Min: 0, Max: 100]";
        /// <summary>
        /// At 0, a basic runestone never consumes a large crystal.
        /// </summary>
        public int MAGITRIX_RUNESTONETIER1_LARGEELEMENTALCRYSTAL_DESTRUCTION = 0;
        public string Description_MAGITRIX_RUNESTONETIER2_SMALLELEMENTALCRYSTAL_DESTRUCTION = "The percent chance a small elemental crystal will be consumed when using a 'advanced runestone' in a magitrix multiblock structure. [Default: 50, Min: 0, Max: 100]";
        /// <summary>
        /// The advanced tier raises the small-crystal chance to 50, so about one use in two
        /// consumes one.
        /// </summary>
        public int MAGITRIX_RUNESTONETIER2_SMALLELEMENTALCRYSTAL_DESTRUCTION = 50;
        public string Description_MAGITRIX_RUNESTONETIER2_LARGEELEMENTALCRYSTAL_DESTRUCTION = "The percent chance a large elemental crystal will be consumed when using a 'advanced runestone' in a magitrix multiblock structure. [Default: 10, Min: 0, Max: 100]";
        public int MAGITRIX_RUNESTONETIER2_LARGEELEMENTALCRYSTAL_DESTRUCTION = 10;
        public string Description_MAGITRIX_RUNESTONETIER3_SMALLELEMENTALCRYSTAL_DESTRUCTION = "The percent chance a small elemental crystal will be consumed when using a 'mastercraft runestone' in a magitrix multiblock structure. [Default: 100, Min: 0, Max: 100]";
        /// <summary>
        /// At 100, a mastercraft runestone always consumes a small crystal.
        /// </summary>
        public int MAGITRIX_RUNESTONETIER3_SMALLELEMENTALCRYSTAL_DESTRUCTION = 100;
        public string Description_MAGITRIX_RUNESTONETIER3_LARGEELEMENTALCRYSTAL_DESTRUCTION = "The percent chance a large elemental crystal will be consumed when using a 'mastercraft runestone' in a magitrix multiblock structure. [Default: 25, Min: 0, Max: 100]";
        /// <summary>
        /// The highest large-crystal chance, 25, or one use in four.
        /// </summary>
        public int MAGITRIX_RUNESTONETIER3_LARGEELEMENTALCRYSTAL_DESTRUCTION = 25;



        //Gateway Settings
        public string S11 = "================================";
        //Gateway Settings
        public string GatewaySettings = "Gateway settings.";
        public string Description_GATEWAY_ESSENCECOST_GLOBALMODIFIER = "The percent modifier that is multiplied against the essence cost multiblock structure. [Default: 1.0f, Min: 0f, Max: 10.0f]";
        /// <summary>
        /// A float multiplier on the essence cost, even though the description calls it a percent.
        /// 2.0 doubles a cost of 300 to 600, and the stated minimum of 0 brings the cost to
        /// nothing.
        /// </summary>
        public float GATEWAY_ESSENCECOST_GLOBALMODIFIER = 1.0f;



        //Mana Infusion Settings
        public string S12 = "================================";
        //Mana Infusion Settings
        public string ManaInfusionSettings = "Mana Infusion settings.";
        public string Description_MANAINFUSION_ITEMCREATIONTIME = "The time it takes to complete mana infusion, in seconds. [Default: 5, Min: 1, Max: 60]";
        /// <summary>
        /// Whole seconds per infusion, with a range of 1 to 60.
        /// </summary>
        public int MANAINFUSION_ITEMCREATIONTIME = 5;
        public string Description_MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK = "The amount of mana that mana infusion will use to create a 'basic wand'. [Default: 10, Min: 1, Max: 9999]";
        /// <summary>
        /// The first-tier wand costs rise by 10: stick 10, bamboo 20, bone 30.
        /// </summary>
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK = 10;
        public string Description_MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO = "The amount of mana that mana infusion will use to create a 'bamboo wand'. [Default: 20, Min: 1, Max: 9999]";
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO = 20;
        public string Description_MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE = "The amount of mana that mana infusion will use to create a 'bone wand'. [Default: 30, Min: 1, Max: 9999]";
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE = 30;
        public string Description_MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT = "The amount of mana that mana infusion will use to create a 'runed wand'. [Default: 75, Min: 1, Max: 9999]";
        /// <summary>
        /// The second-tier wand costs 75 mana, more than double the highest first-tier cost.
        /// </summary>
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT = 75;
        public string Description_MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT = "The amount of mana that mana infusion will use to create a 'resonant wand'. [Default: 300, Min: 1, Max: 9999]";
        /// <summary>
        /// The third-tier wand costs 300 mana, four times the second tier.
        /// </summary>
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT = 300;
        public string Description_MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT = "The amount of mana that mana infusion will use to create a 'primordial fragment'. [Default: 15, Min: 1, Max: 9999]";
        /// <summary>
        /// A primordial fragment costs 15 mana by default. All costs share a stated range of 1 to
        /// 9999.
        /// </summary>
        public int MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT = 15;



        //Save File Name
        public static string filename = "DravoLorConfig.json";

        /// <summary>
        /// Reads the config through the game API under the relative path "dravolor" joined
        /// with filename. If nothing comes back, or the stored version is not "4.0.0", it swaps in
        /// a default instance and writes it to disk. The returned object is never null, and it is a
        /// new instance on every call, so callers that keep an older reference will not see later
        /// reloads. Creating or resetting the file logs a banner, and then the loaded banner is
        /// logged on every path, so a fresh install logs two banners in a row.
        /// </summary>
        public static RMModConfig Load(ICoreAPI api)
        {
            // The parts list is joined by Path.Combine, so the folder and file name are split with
            // the platform's separator.
            List<string> pathList = new();

            // The tested value is a non-empty literal, so the condition always holds and the
            // folder name is always added.
            if (!string.IsNullOrEmpty("dravolor"))
            {
                pathList.Add("dravolor");
            }
            // filename is a mutable static. Changing it moves the file for both Load and Save,
            // because both read it the same way.
            pathList.Add(filename);

            // With the defaults, this gives dravolor joined to DravoLorConfig.json, a
            // path relative to the game's mod config folder.
            string filepath = Path.Combine(pathList.ToArray());

            // Deserializes into a new instance, so any key missing from the file keeps its field
            // initializer. Because Load does not save when the version matches, such defaults live
            // only in memory and are not written back to the file.
            RMModConfig config = api.LoadModConfig<RMModConfig>(filepath);

            if (config == null)
            {
                // No file was read. The initializer defaults become the live values and are
                // written out at once, so the next load finds a file.
                config = new RMModConfig();
                // Saving right after creation gives players a complete file, with every
                // description included, to edit.
                Save(api, config);

                RMReferences.Logger("<<<================================>>>");
                RMReferences.Logger("         Config created. (RBM)        ");
                RMReferences.Logger("<<<================================>>>");
            }
            else if (!config.fileversion.Equals("4.0.0"))
            {
                // Drops every value read from the file, not only the changed ones, and replaces
                // them all with defaults.
                config = new RMModConfig();
                // Overwrites the old file, which stamps it with the current version, so the next
                // load passes the version check.
                Save(api, config);

                RMReferences.Logger("<<<================================>>>");
                RMReferences.Logger("          Reset config. (RBM)         ");
                RMReferences.Logger("<<<================================>>>");
            }

            // Reached on all three paths, so this banner appears even after a create or a reset.
            RMReferences.Logger("<<<================================>>>");
            RMReferences.Logger("         Loaded config. (RBM)         ");
            RMReferences.Logger("<<<================================>>>");

            // Returns either the deserialized object or the default instance built above.
            return config;
        }

        /// <summary>
        /// Writes the given instance to the same relative path that Load reads. All public instance
        /// fields are written, description strings included, so the file keeps its explanations
        /// after every save. The instance is not checked here; a null config is handed to the API
        /// unchanged.
        /// </summary>
        public static void Save(ICoreAPI api, RMModConfig config)
        {
            // Builds the path the same way Load does. A change to one of the two builders has to
            // be made in the other as well, or saves and loads would use different files.
            List<string> pathList = new();

            if (!string.IsNullOrEmpty("dravolor"))
            {
                pathList.Add("dravolor");
            }
            pathList.Add(filename);

            string filepath = Path.Combine(pathList.ToArray());

            // The whole object is stored at once, so any value changed in memory since loading
            // goes to disk along with the rest.
            api.StoreModConfig(config, filepath);
        }

        public static void ApplyConfigs(ICoreAPI api, RMModConfig config)
        {

        }
    }
}
