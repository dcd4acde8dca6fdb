/*
 * Declares protobuf-net message types that carry configuration values, one class per settings
 * group: items and blocks, mage restrictions, rituals, spellforge, oculus, magitrix, gateway, mana
 * infusion and innate spells. The classes hold only auto-properties, with no logic, defaults or
 * validation, so whatever a sender sets is read back unchanged after a round trip. Each class uses
 * ImplicitFields.AllPublic, so protobuf-net derives wire field numbers from the public members
 * rather than from explicit tags, and the writing and reading builds must share identical
 * definitions. Two groups have no members yet and serialize to empty messages.
 */
using ProtoBuf;
using Newtonsoft.Json;

namespace dravolor.src.system
{
    /// <summary>
    /// Mixes item and block settings in one message, and stores each value as given, so drop rates,
    /// ticks, amounts and durations keep whatever scale the reading code expects. Adding, removing
    /// or renaming a property here can shift the implicit field numbers of its neighbours, so
    /// change it on both sides at once.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsItemBlock
    {
        public int ITEM_LEYLINERESONATOR_CONNECTIONRANGE { get; set; }
        public int ITEM_ESSENCELACRIMA_MAXESSENCE { get; set; }
        public int ITEM_MANALACRIMA_TIER1_MAXMANA { get; set; }
        public int ITEM_MANALACRIMA_TIER2_MAXMANA { get; set; }
        public int ITEM_MANALACRIMA_TIER3_MAXMANA { get; set; }
        public int ITEM_RIFTBLOOMSEED_DROPRATE { get; set; }
        public int ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE { get; set; }
        public int ITEM_RIFTBLOOMSEED_DROPRATE_KNIFE { get; set; }
        public int ITEM_RIFTBLOOMSEED_TRANSMUTATION { get; set; }
        public int ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE { get; set; }
        public int ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE { get; set; }
        public int ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE { get; set; }
        public int ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE { get; set; }
        public int ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE { get; set; }
        public int ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE { get; set; }
        /// <summary>
        /// Declared as float, unlike most neighbours, so a fractional health threshold survives
        /// serialization without rounding.
        /// </summary>
        public float BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH { get; set; }
        /// <summary>
        /// protobuf-net writes nothing for a null array, and an empty array also writes no
        /// elements, so on the receiving side this property can come back null even when the sender
        /// set an empty list; readers should treat null as empty.
        /// </summary>
        public string[] BLOCK_DEVOURINGVOID_IGNOREENTITYLIST { get; set; }
        /// <summary>
        /// Five tick values form a ladder by runestone tier, from no runestones up to tier 4; each
        /// is independent, and nothing here keeps them ascending.
        /// </summary>
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_NORUNESTONES { get; set; }
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER1RUNESTONES { get; set; }
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER2RUNESTONES { get; set; }
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER3RUNESTONES { get; set; }
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER4RUNESTONES { get; set; }
        /// <summary>
        /// The two burn-time additions are whole numbers, while the three per-tier maxima below are
        /// floats, so a cap can hold a fractional value that no int addition lands on exactly.
        /// </summary>
        public int BLOCK_UTILITY_BURNTIMEAMOUNT_RUSTYDUST { get; set; }
        public int BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION { get; set; }
        public float BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER1 { get; set; }
        public float BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER2 { get; set; }
        public float BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER3 { get; set; }
        /// <summary>
        /// The enable flag and the MIN/MAX pair travel independently: the pair is still sent when
        /// the flag is false, and nothing in this class checks that MIN is not above MAX.
        /// </summary>
        public bool ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_ENABLED { get; set; }
        public int ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MIN { get; set; }
        public int ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MAX { get; set; }
        public int BLOCK_ANCIENTARTIFACT_SPAWNRATE { get; set; }
        /// <summary>
        /// A single base cast time is followed by one modifier per tier; how a modifier combines
        /// with the base is left to the reader of these values.
        /// </summary>
        public float ITEMSPELLSCROLL_BASE_CASTTIME { get; set; }
        public float ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER { get; set; }
        public float ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER { get; set; }
        public float ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER { get; set; }
        /// <summary>
        /// Durability cost and base max durability each come as a tier 1 to 3 triple, while the
        /// creation cast time between them is a single float shared by all tiers.
        /// </summary>
        public int ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER1 { get; set; }
        public int ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER2 { get; set; }
        public int ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER3 { get; set; }
        public float ITEMSPELLSCROLL_COST_CREATIONCASTTIME { get; set; }
        public int ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER1 { get; set; }
        public int ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER2 { get; set; }
        public int ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER3 { get; set; }
        public float ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN { get; set; }
        public float BLOCK_TALISMANOFWARDING_DURATION { get; set; }
        public float BLOCK_TALISMANOFWARDING_CREATUREMAXHEALTH { get; set; }
        public float BLOCK_TALISMANOFGRACE_DURATION { get; set; }
        public float BLOCK_TALISMANOFRESONANCE_DURATION { get; set; }
        /// <summary>
        /// A bool left unset by the sender arrives as false, the same as an explicit false.
        /// </summary>
        public bool BLOCK_RIFTBLOOM_GROWTHSPELLINTERACTION { get; set; }
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsRustMage
    {
        /// <summary>
        /// Two flags and one int multiplier; a freshly constructed instance holds false and 0 for
        /// all of them until the sender assigns values.
        /// </summary>
        public bool LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY { get; set; }
        public int ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER_RUSTMAGE { get; set; }
        public bool ITEMSPELLSCROLL_RESTRICTEDTOMAGES { get; set; }
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsRitualWorldMagic
    {
        // Block
        public int BLOCK_TEMPORALMAGICRUNE_CONSUMPTIONCHANCE { get; set; }
        public int BLOCK_LIGHTNEUTRALDARK_MANATORCH_INERTCHANCE { get; set; }
        public int BLOCK_LIGHTNEUTRALDARK_MANATORCH_CONSUMPTIONCHANCE { get; set; }
        public int BLOCK_MANALANTERN_CONSUMPTIONCHANCE { get; set; }

        // RitualWorldMagic
        public int WORLDMAGIC_RITUALOFDECAY_REAGENT_AMOUNT { get; set; }
        /// <summary>
        /// Single reagent amounts for rituals that have no tiers, such as decay, world essence,
        /// purification and corruption, sit beside tiered ones whose tier number is the digit in
        /// the name.
        /// </summary>
        public int WORLDMAGIC_RITUALOFWORLDESSENCE_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFRUNICPOWER1_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFRUNICPOWER2_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFRUNICPOWER3_REAGENT_AMOUNT { get; set; }
        /// <summary>
        /// Pyrolysis pairs a reagent amount with a conversion amount for each of tiers 1 to 3: six
        /// values in total, read in pairs by the matching digit.
        /// </summary>
        public int WORLDMAGIC_RITUALOFPYROLYSIS1_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFPYROLYSIS2_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFPYROLYSIS3_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFPYROLYSIS1_CONVERSION_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFPYROLYSIS2_CONVERSION_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFPYROLYSIS3_CONVERSION_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFTHERUST1_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFTHERUST2_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFTHERUST3_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFOREBRINGER1_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFOREBRINGER2_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFOREBRINGER3_REAGENT_AMOUNT { get; set; }
        /// <summary>
        /// Orebringer carries three numbers per tier, reagent amount, area depth and ore amount,
        /// giving nine values for tiers 1 to 3 when counted with the reagent lines above.
        /// </summary>
        public int WORLDMAGIC_RITUALOFOREBRINGER1_AREA_DEPTH { get; set; }
        public int WORLDMAGIC_RITUALOFOREBRINGER2_AREA_DEPTH { get; set; }
        public int WORLDMAGIC_RITUALOFOREBRINGER3_AREA_DEPTH { get; set; }
        public int WORLDMAGIC_RITUALOFOREBRINGER1_ORE_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFOREBRINGER2_ORE_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFOREBRINGER3_ORE_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFPURIFICATION_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFCORRUPTION_REAGENT_AMOUNT { get; set; }
        /// <summary>
        /// Creation rituals repeat a BATCHTIER, REAGENT_AMOUNT and RESULT_AMOUNT triple per
        /// material; five materials (flint, obsidian, rusty gear, temporal gear, flower) make
        /// fifteen properties.
        /// </summary>
        public int WORLDMAGIC_RITUALOFCREATION1_FLINT_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFCREATION1_FLINT_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFCREATION1_FLINT_RESULT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_RESULT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_RESULT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_RESULT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFCREATION1_FLOWER_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFCREATION1_FLOWER_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFCREATION1_FLOWER_RESULT_AMOUNT { get; set; }
        /// <summary>
        /// Destruction uses the same triple layout over six materials (flint, primordial fragment,
        /// rusty gear, resin, rot, lime), eighteen properties in all.
        /// </summary>
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_RESULT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_RESULT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_RESULT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_RESULT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_RESULT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_RESULT_AMOUNT { get; set; }
        /// <summary>
        /// Balance rituals carry only a batch tier per material pair, with no reagent or result
        /// amounts, unlike creation and destruction.
        /// </summary>
        public int WORLDMAGIC_RITUALOFBALANCE1_GRAVELSAND_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFBALANCE1_FLOWERPOT_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFBALANCE1_PLANTER_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFBALANCE1_STORAGEVESSEL_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFBALANCE1_SAPLING_BATCHTIER { get; set; }
        /// <summary>
        /// These three reagent amounts share names with the warding, grace and resonance talisman
        /// values in the item and block class, but each lives in its own message and is set
        /// separately.
        /// </summary>
        public int WORLDMAGIC_RITUALOFWARDING1_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFGRACE1_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFRESONANCE1_REAGENT_AMOUNT { get; set; }
    }

    /// <summary>
    /// No members: an instance serializes to an empty message and comes back as a fresh object.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsThaumicFoundry
    {
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsSpellforge
    {
        /// <summary>
        /// Three int success rates, one per tier; as with the other chance fields, their scale is
        /// set by the code that reads them.
        /// </summary>
        public int SPELLFORGE_CIPHERSUCCESSRATE_TIER1 { get; set; }
        public int SPELLFORGE_CIPHERSUCCESSRATE_TIER2 { get; set; }
        public int SPELLFORGE_CIPHERSUCCESSRATE_TIER3 { get; set; }
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsOculus
    {
        /// <summary>
        /// Essence cost is given per grimoire tier, 1 to 3.
        /// </summary>
        public int OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER1 { get; set; }
        public int OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER2 { get; set; }
        public int OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER3 { get; set; }
        /// <summary>
        /// The flag is sent next to the ranges below whether or not it is set.
        /// </summary>
        public bool OCULUS_GRIMOIRE_CREATION_ENABLERANDOMATTRIBUTESFROMSYNTHESIS { get; set; }
        /// <summary>
        /// Five attributes (mana cost, cast time, duration, damage, stats) each get a LOWRNG and
        /// HIGHRNG int, ten values in all; nothing here checks that low is not above high.
        /// </summary>
        public int OCULUS_GRIMOIRE_CREATION_MANACOST_LOWRNG { get; set; }
        public int OCULUS_GRIMOIRE_CREATION_MANACOST_HIGHRNG { get; set; }
        public int OCULUS_GRIMOIRE_CREATION_CASTTIME_LOWRNG { get; set; }
        public int OCULUS_GRIMOIRE_CREATION_CASTTIME_HIGHRNG { get; set; }
        public int OCULUS_GRIMOIRE_CREATION_DURATION_LOWRNG { get; set; }
        public int OCULUS_GRIMOIRE_CREATION_DURATION_HIGHRNG { get; set; }
        public int OCULUS_GRIMOIRE_CREATION_DAMAGE_LOWRNG { get; set; }
        public int OCULUS_GRIMOIRE_CREATION_DAMAGE_HIGHRNG { get; set; }
        public int OCULUS_GRIMOIRE_CREATION_STATS_LOWRNG { get; set; }
        public int OCULUS_GRIMOIRE_CREATION_STATS_HIGHRNG { get; set; }
    }

    /// <summary>
    /// No members: this group serializes to an empty message, like the thaumic foundry group.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsSanctum
    {
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsMagitrix
    {
        /// <summary>
        /// Six values: for each runestone tier 1 to 3, one for small and one for large elemental
        /// crystals.
        /// </summary>
        public int MAGITRIX_RUNESTONETIER1_SMALLELEMENTALCRYSTAL_DESTRUCTION { get; set; }
        public int MAGITRIX_RUNESTONETIER1_LARGEELEMENTALCRYSTAL_DESTRUCTION { get; set; }
        public int MAGITRIX_RUNESTONETIER2_SMALLELEMENTALCRYSTAL_DESTRUCTION { get; set; }
        public int MAGITRIX_RUNESTONETIER2_LARGEELEMENTALCRYSTAL_DESTRUCTION { get; set; }
        public int MAGITRIX_RUNESTONETIER3_SMALLELEMENTALCRYSTAL_DESTRUCTION { get; set; }
        public int MAGITRIX_RUNESTONETIER3_LARGEELEMENTALCRYSTAL_DESTRUCTION { get; set; }
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsGateway
    {
        /// <summary>
        /// The only member of its group; a new instance holds 0f, because the class supplies no
        /// neutral default, so the sender must set it explicitly.
        /// </summary>
        public float GATEWAY_ESSENCECOST_GLOBALMODIFIER { get; set; }
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsManaInfusion
    {
        /// <summary>
        /// One shared creation time, followed by costs keyed by wand tier and material: three tier
        /// 1 materials, one tier 2 wood variant, one tier 3 metal variant, plus the primordial
        /// fragment.
        /// </summary>
        public int MANAINFUSION_ITEMCREATIONTIME { get; set; }
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK { get; set; }
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO { get; set; }
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE { get; set; }
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT { get; set; }
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT { get; set; }
        public int MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT { get; set; }
    }

    /// <summary>
    /// The class name starts PCSyncSpellConfigs rather than PCSyncConfigs like its siblings, so a
    /// search by the shared prefix will miss it.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncSpellConfigsAtLoginSettingsInnate
    {
        /// <summary>
        /// Six tea durations (plain and enchanted, tiers 1 to 3) plus one debuff duration, all
        /// floats.
        /// </summary>
        public float GLOBALBUFF_RIFTBLOOMTEA1_DURATION { get; set; }
        public float GLOBALBUFF_RIFTBLOOMTEA2_DURATION { get; set; }
        public float GLOBALBUFF_RIFTBLOOMTEA3_DURATION { get; set; }
        public float GLOBALBUFF_ENCHANTEDRIFTBLOOMTEA1_DURATION { get; set; }
        public float GLOBALBUFF_ENCHANTEDRIFTBLOOMTEA2_DURATION { get; set; }
        public float GLOBALBUFF_ENCHANTEDRIFTBLOOMTEA3_DURATION { get; set; }
        public float GLOBALDEBUFF_ESSENCEEXHAUSTION_DURATION { get; set; }
        /// <summary>
        /// Each transmutation tier takes four values: an int mana cost and float cast time, range
        /// and damage, twelve properties over tiers 1 to 3.
        /// </summary>
        public int TRANSMUTATION1_BASE_MANACOST { get; set; }
        public float TRANSMUTATION1_BASE_CASTTIME { get; set; }
        public float TRANSMUTATION1_BASE_RANGE { get; set; }
        public float TRANSMUTATION1_BASE_DAMAGE { get; set; }
        public int TRANSMUTATION2_BASE_MANACOST { get; set; }
        public float TRANSMUTATION2_BASE_CASTTIME { get; set; }
        public float TRANSMUTATION2_BASE_RANGE { get; set; }
        public float TRANSMUTATION2_BASE_DAMAGE { get; set; }
        public int TRANSMUTATION3_BASE_MANACOST { get; set; }
        public float TRANSMUTATION3_BASE_CASTTIME { get; set; }
        public float TRANSMUTATION3_BASE_RANGE { get; set; }
        public float TRANSMUTATION3_BASE_DAMAGE { get; set; }
        /// <summary>
        /// Serenity tiers carry mana cost, cast time and range, with no damage field, for tiers 1
        /// and 2 only.
        /// </summary>
        public int SERENITY1_BASE_MANACOST { get; set; }
        public float SERENITY1_BASE_CASTTIME { get; set; }
        public float SERENITY1_BASE_RANGE { get; set; }
        public int SERENITY2_BASE_MANACOST { get; set; }
        public float SERENITY2_BASE_CASTTIME { get; set; }
        public float SERENITY2_BASE_RANGE { get; set; }
        /// <summary>
        /// The enable flag travels with the brick's base values, which are sent even when it is
        /// false; this is the only spell here with duration and stats values.
        /// </summary>
        public bool MAGICIANSBRICK_ENABLED { get; set; }
        public int MAGICIANSBRICK_BASE_MANACOST { get; set; }
        public float MAGICIANSBRICK_BASE_CASTTIME { get; set; }
        public float MAGICIANSBRICK_BASE_DURATION { get; set; }
        public float MAGICIANSBRICK_BASE_DAMAGE { get; set; }
        public float MAGICIANSBRICK_BASE_STATS { get; set; }
        public float MAGICIANSBRICK_BASE_RANGE { get; set; }
    }
}
