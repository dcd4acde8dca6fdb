/*
 * Message classes that protobuf-net turns into bytes and back, each a plain data holder with no
 * logic of its own. Every class is marked ImplicitFields.AllPublic, so protobuf-net numbers each
 * public field or property from 1 in alphabetical order of its name. Sender and receiver agree on
 * those numbers only because both build the same class definitions. Members left at their default
 * (false, zero, null) are not written, and the receiver rebuilds them as that same default.
 * Several classes have no members, so only the arrival of their type reaches the other side.
 */
using ProtoBuf;


namespace dravolor.src.system
{
    /// <summary>
    /// Wire numbers come from name order: inputBoolInLacrimaStorageMode is 1 and inputIntPosX, Y
    /// and Z are 2, 3 and 4. Renaming or inserting a member reassigns the numbers of every name
    /// that sorts after it, so any peer built from different class definitions misreads the
    /// payload.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCBlockEntityNexusIsInLacrimaStorageMode
    {
        /// <summary>
        /// A false value is left out of the payload and rebuilt as false, so on receipt false and
        /// never-set look the same.
        /// </summary>
        public bool inputBoolInLacrimaStorageMode;
        /// <summary>
        /// Block coordinates are whole numbers; a negative value still round-trips, but it takes a
        /// ten-byte varint on the wire.
        /// </summary>
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }
    /// <summary>
    /// The type prefix decides the order here, so inputDoubleTime is 1, inputIntPosX to Z are 2 to
    /// 4, inputStringBlockItem is 5 and inputStringModID is 6.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCRefreshblockTransientState
    {
        /// <summary>
        /// A null string is skipped when writing and arrives as null, so a reader that joins the
        /// mod id and block item strings has to handle that case itself.
        /// </summary>
        public string inputStringModID;
        public string inputStringBlockItem;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
        /// <summary>
        /// The time is written as a 64-bit double, so it keeps full double precision across the
        /// wire.
        /// </summary>
        public double inputDoubleTime;
    }
    /// <summary>
    /// Numbering by name gives inputDoublePosX, Y and Z as 1 to 3, inputFloatSize as 4 and
    /// inputIntRiftID as 5.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCRiftClose
    {
        public int inputIntRiftID;
        /// <summary>
        /// The float is always written as a fixed four-byte value and the positions below as
        /// eight-byte doubles, whatever their size, while the id is a varint whose length grows
        /// with its value.
        /// </summary>
        public float inputFloatSize;
        public double inputDoublePosX;
        public double inputDoublePosY;
        public double inputDoublePosZ;
    }
    /// <summary>
    /// inputBoolSoundAndParticles sorts first and is field 1; inputStringAchievement is field 2.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlayerMagicalAchievementUnlock
    {
        public string inputStringAchievement;
        /// <summary>
        /// When this flag is false it is not sent, and the receiver gets false.
        /// </summary>
        public bool inputBoolSoundAndParticles;
    }
    /// <summary>
    /// The members have the same names as in PCRefreshblockTransientState, minus the time. Without
    /// inputDoubleTime the numbers shift: the positions are 1 to 3, inputStringBlockItem is 4 and
    /// inputStringModID is 5. The two classes therefore cannot read each other's bytes.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSpellSummonPortalBlockChange
    {
        public string inputStringModID;
        public string inputStringBlockItem;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }
    /// <summary>
    /// The only member is field 1; a null name is not written and arrives as null.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlayerRenameFamiliar
    {
        public string inputStringName;
    }
    /// <summary>
    /// inputStringFamiliarType is field 1 and inputStringPlayerID is field 2.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlayerSummonFamiliar
    {
        public string inputStringFamiliarType;
        public string inputStringPlayerID;
    }
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlayerDismissFamiliar
    {
        /// <summary>
        /// The id is a 64-bit varint, so the full long range round-trips; an id of zero is not
        /// written and arrives as zero.
        /// </summary>
        public long inputLongPetID;
        public string inputStringFamiliarType;
    }
    /// <summary>
    /// Ordering by full name gives inputBoolIsLockedToPlayerUID 1 and inputBoolIsPasswordLocked 2.
    /// The four digits are 3 to 6, inputStringCreatorsPlayerName is 7, inputStringCreatorsPlayerUID
    /// is 8, inputStringName is 9 and inputStringPlayerUID is 10.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCItemToolKeystoneSync
    {
        public string inputStringName;
        public bool inputBoolIsPasswordLocked;
        /// <summary>
        /// Each digit is a separate int varint, and the type does not limit its range. A digit of 0
        /// is omitted and rebuilt as 0.
        /// </summary>
        public int inputIntPasswordDigit1;
        public int inputIntPasswordDigit2;
        public int inputIntPasswordDigit3;
        public int inputIntPasswordDigit4;
        public bool inputBoolIsLockedToPlayerUID;
        public string inputStringPlayerUID;
        public string inputStringCreatorsPlayerUID;
        public string inputStringCreatorsPlayerName;
    }
    /// <summary>
    /// Destination members sort before gateway core members. The order runs
    /// inputIntDestinationDimension 1, destination PosX to Z 2 to 4, inputIntGatewayCoreDimension
    /// 5, core PosX to Z 6 to 8, and inputStringDestinationName 9.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCBlockGatewaySetDestination
    {
        public int inputIntGatewayCorePosX;
        public int inputIntGatewayCorePosY;
        public int inputIntGatewayCorePosZ;
        public int inputIntGatewayCoreDimension;
        public int inputIntDestinationPosX;
        public int inputIntDestinationPosY;
        public int inputIntDestinationPosZ;
        public int inputIntDestinationDimension;
        public string inputStringDestinationName;
    }
    /// <summary>
    /// Here the connected core members sort first, so inputIntDestinationDimension is field 5
    /// rather than the 1 it has in PCBlockGatewaySetDestination. inputStringDestinationName is 9
    /// and inputStringOrientation is 10, even though several member names match the other class.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCItemToolKeystoneSyncForDestinationPosOnly
    {
        public int inputIntConnectedCorePosX;
        public int inputIntConnectedCorePosY;
        public int inputIntConnectedCorePosZ;
        public int inputIntConnectedCoreDimension;
        public int inputIntDestinationPosX;
        public int inputIntDestinationPosY;
        public int inputIntDestinationPosZ;
        public int inputIntDestinationDimension;
        public string inputStringDestinationName;
        public string inputStringOrientation;
    }
    /// <summary>
    /// Members without a prefix give Dimension 1, Id 2, Locked 3, Name 4, NeedsRunePosition 5, PosX
    /// to Z 6 to 8, and RunePosition1 to 4 as 9 to 12.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCRegisteredGatewayInfo
    {
        public string Id;
        public string Name;
        public int PosX;
        public int PosY;
        public int PosZ;
        public int Dimension;
        /// <summary>
        /// The flag and the four rune positions are written independently; a false flag or a zero
        /// position is omitted, and each arrives as its default.
        /// </summary>
        public bool NeedsRunePosition;
        public int RunePosition1;
        public int RunePosition2;
        public int RunePosition3;
        public int RunePosition4;
        public bool Locked;
    }
    /// <summary>
    /// The three buff-list classes that follow differ only in which members they carry. This one
    /// has EffectId and PlayerUID, the next adds Duration, and the third has EffectId alone.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSendMessageToPlayerBuffListRemoveOnly
    {
        public string EffectId;
        public string PlayerUID;
    }
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSendMessageToPlayerBuffListRemoveAndAdd
    {
        public string EffectId;
        public string PlayerUID;
        /// <summary>
        /// Duration is a fixed four-byte float; a duration of zero is not written and comes back as
        /// zero.
        /// </summary>
        public float Duration;
    }
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSendMessageToPlayerBuffListClearWholeList
    {
        public string EffectId;
    }
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSendMessageToPlayerBuffListRemoveFromEffectList
    {
        /// <summary>
        /// The single string is field 1 and arrives as null if it was null when sent.
        /// </summary>
        public string inputStringSpellNameID;
    }
    /// <summary>
    /// With no members it writes a zero-length payload, so receiving the type is the whole message.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlayerApplyDebuffFromManaVault
    {
    }
    /// <summary>
    /// Name order gives inputBoolIsABlock 1, inputDoublePosX to Z 2 to 4, inputIntStackSize 5 and
    /// inputStringObjectName 6. A stack size of zero is omitted and read back as zero.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSpawnNewItemStack
    {
        public bool inputBoolIsABlock;
        public string inputStringObjectName;
        public int inputIntStackSize;
        public double inputDoublePosX;
        public double inputDoublePosY;
        public double inputDoublePosZ;
    }
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSpellSummonLightChangeColor
    {
        /// <summary>
        /// The colour travels as free text as field 4 after the three positions; nothing here
        /// restricts which strings are allowed.
        /// </summary>
        public string inputStringColor;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }
    /// <summary>
    /// Names and durations travel as two plain strings, so any pairing between their entries is
    /// held only by the code that packs and unpacks them. In name order the duration string is
    /// field 1, the name string is 2 and inputStringPlayerUID is 3.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncBuffListOnFirstLogin
    {
        public string inputStringConvertedBuffListName;
        public string inputStringConvertedBuffListDuration;
        public string inputStringPlayerUID;
    }
    /// <summary>
    /// The two buff-list strings have the same field numbers, 1 for duration and 2 for name, as in
    /// the first-login message, but no player id travels with them.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncBuffListOnLogout
    {
        public string inputStringConvertedBuffListName;
        public string inputStringConvertedBuffListDuration;
    }
    /// <summary>
    /// The members match the logout message exactly, so both produce identical bytes for identical
    /// values; only the message type differs.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncBuffListOnStasis
    {
        public string inputStringConvertedBuffListName;
        public string inputStringConvertedBuffListDuration;

    }
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncGatewayListMessageAtLogin
    {
        /// <summary>
        /// A byte array is written as a single length-delimited field 1 and is not interpreted
        /// here. Its contents mean something only to code that encodes and decodes them the same
        /// way, and a null array arrives as null.
        /// </summary>
        public byte[] inventorycontents { get; set; }
    }
    /// <summary>
    /// It carries no members and writes nothing, so the message is only a signal.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncGatewayListMessageToPlayers
    {
        
    }
    /// <summary>
    /// Auto-properties are numbered the same way as fields.
    /// CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS is 1, the ENTITIES variant is 2, and
    /// UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE is the eleventh and last.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsGeneral
    {
        public bool MAGICSYSTEM_PVP_ENABLED { get; set; }
        /// <summary>
        /// This multiplier is a double and can carry a fraction. Its RustMage counterpart is an
        /// int, so only a whole number reaches players for that one.
        /// </summary>
        public double ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER { get; set; }
        public int ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA { get; set; }
        public int ENTITYBEHAVIOR_MAXMANA_TOTALACHIEVABLEPLAYERMANA { get; set; }
        public bool CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS { get; set; }
        public bool CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES { get; set; }
        public int ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE { get; set; }
        public int MEDITATIONINSIGHT_RESEARCHTIME { get; set; }
        public float UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE { get; set; }
        public bool RIFTACTIVITY_FORCENEWPATTERNONMAGICEVENT { get; set; }
        /// <summary>
        /// An int setting equal to zero is not written and arrives as zero, the same as an unset
        /// value.
        /// </summary>
        public int RIFTACTIVITY_FORCESPECIFICPATTERN { get; set; }
    }
    /// <summary>
    /// The largest settings group, mixing ints, floats, bools and one string array. Adding a
    /// property here renumbers every name that sorts after it, so all peers need the same
    /// definition.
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
        public float BLOCK_DEVOURINGVOID_IGNOREENTITYMAXHEALTH { get; set; }
        /// <summary>
        /// The array is written as a repeated field with one element per entry, in the same order;
        /// a null array is omitted and arrives as null.
        /// </summary>
        public string[] BLOCK_DEVOURINGVOID_IGNOREENTITYLIST { get; set; }
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_NORUNESTONES { get; set; }
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER1RUNESTONES { get; set; }
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER2RUNESTONES { get; set; }
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER3RUNESTONES { get; set; }
        public int BLOCK_DEVOURINGVOID_HPTOESSENCETICK_TIER4RUNESTONES { get; set; }
        /// <summary>
        /// These per-item burn amounts are ints, while the tier maxima below are floats.
        /// </summary>
        public int BLOCK_UTILITY_BURNTIMEAMOUNT_RUSTYDUST { get; set; }
        public int BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION { get; set; }
        public float BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER1 { get; set; }
        public float BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER2 { get; set; }
        public float BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER3 { get; set; }
        public bool ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_ENABLED { get; set; }
        /// <summary>
        /// The minimum and maximum travel as two separate ints exactly as set; the message itself
        /// never checks that one is lower than the other.
        /// </summary>
        public int ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MIN { get; set; }
        public int ITEM_GRIMOIRE_DURABILITYLOSSONDEATH_MAX { get; set; }
        public int BLOCK_ANCIENTARTIFACT_SPAWNRATE { get; set; }
        /// <summary>
        /// The base cast time and the three tier modifiers are separate floats; any combining of
        /// them happens only where they are read.
        /// </summary>
        public float ITEMSPELLSCROLL_BASE_CASTTIME { get; set; }
        public float ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER { get; set; }
        public float ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER { get; set; }
        public float ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER { get; set; }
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
        public bool BLOCK_RIFTBLOOM_GROWTHSPELLINTERACTION { get; set; }
        public int ITEM_MAGICALREPAIRKIT_TOOLFOCUS_DURABILITYAMOUNT { get; set; }
        public int ITEM_MAGICALREPAIRKIT_APPRENTICEARMOR_DURABILITYAMOUNT { get; set; }
        public int ITEM_MAGICALREPAIRKIT_MAGICIANSARMOR_DURABILITYAMOUNT { get; set; }
        public int ITEM_MAGICALREPAIRKIT_ARCHMAGEARMOR_DURABILITYAMOUNT { get; set; }
        public int ITEM_MAGICALREPAIRKIT_ARMORARMTIER1_DURABILITYAMOUNT { get; set; }
        public int ITEM_MAGICALREPAIRKIT_ARMORARMTIER2_DURABILITYAMOUNT { get; set; }
        public int ITEM_MAGICALREPAIRKIT_ARMORARMTIER3_DURABILITYAMOUNT { get; set; }
        public int ITEM_MAGICALREPAIRKIT_ARMORNECKTIER1_DURABILITYAMOUNT { get; set; }
        public int ITEM_MAGICALREPAIRKIT_ARMORNECKTIER2_DURABILITYAMOUNT { get; set; }
        public int ITEM_MAGICALREPAIRKIT_ARMORNECKTIER3_DURABILITYAMOUNT { get; set; }
        public int ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER1_DURABILITYAMOUNT { get; set; }
        public int ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER2_DURABILITYAMOUNT { get; set; }
        public int ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER3_DURABILITYAMOUNT { get; set; }
        public int ITEM_MAGICALREPAIRKIT_UNDEFINED_DURABILITYAMOUNT { get; set; }
    }
    /// <summary>
    /// ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER_RUSTMAGE is 1,
    /// ITEMSPELLSCROLL_RESTRICTEDTOMAGES is 2 and LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY is 3.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsRustMage
    {
        public bool LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY { get; set; }
        public int ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER_RUSTMAGE { get; set; }
        public bool ITEMSPELLSCROLL_RESTRICTEDTOMAGES { get; set; }
    }
    /// <summary>
    /// The ritual settings are one flat list of ints, so their field numbers depend on how all
    /// these names sort together. A new ritual name moves every later field, even in unrelated
    /// rituals.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsRitualWorldMagic
    {
        public int BLOCK_TEMPORALMAGICRUNE_CONSUMPTIONCHANCE { get; set; }
        public int BLOCK_LIGHTNEUTRALDARK_MANATORCH_INERTCHANCE { get; set; }
        public int BLOCK_LIGHTNEUTRALDARK_MANATORCH_CONSUMPTIONCHANCE { get; set; }
        public int BLOCK_MANALANTERN_CONSUMPTIONCHANCE { get; set; }
        public int WORLDMAGIC_RITUALOFDECAY_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFWORLDESSENCE_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFRUNICPOWER1_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFRUNICPOWER2_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFRUNICPOWER3_REAGENT_AMOUNT { get; set; }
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
        public int WORLDMAGIC_RITUALOFOREBRINGER1_AREA_DEPTH { get; set; }
        public int WORLDMAGIC_RITUALOFOREBRINGER2_AREA_DEPTH { get; set; }
        public int WORLDMAGIC_RITUALOFOREBRINGER3_AREA_DEPTH { get; set; }
        public int WORLDMAGIC_RITUALOFOREBRINGER1_ORE_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFOREBRINGER2_ORE_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFOREBRINGER3_ORE_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFPURIFICATION_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFCORRUPTION_REAGENT_AMOUNT { get; set; }
        /// <summary>
        /// Each creation and destruction recipe sends a batch tier, a reagent amount and a result
        /// amount as three independent ints; zeros are omitted and rebuilt as zero.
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
        /// The balance entries carry only a batch tier each, with no reagent or result amount
        /// alongside.
        /// </summary>
        public int WORLDMAGIC_RITUALOFBALANCE1_GRAVELSAND_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFBALANCE1_FLOWERPOT_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFBALANCE1_PLANTER_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFBALANCE1_STORAGEVESSEL_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFBALANCE1_SAPLING_BATCHTIER { get; set; }
        public int WORLDMAGIC_RITUALOFWARDING1_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFGRACE1_REAGENT_AMOUNT { get; set; }
        public int WORLDMAGIC_RITUALOFRESONANCE1_REAGENT_AMOUNT { get; set; }
    }
    /// <summary>
    /// This group has no members and writes an empty payload.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsThaumicFoundry
    {
    }
    /// <summary>
    /// The three tier rates sort to fields 1, 2 and 3 in tier order.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsSpellforge
    {
        public int SPELLFORGE_CIPHERSUCCESSRATE_TIER1 { get; set; }
        public int SPELLFORGE_CIPHERSUCCESSRATE_TIER2 { get; set; }
        public int SPELLFORGE_CIPHERSUCCESSRATE_TIER3 { get; set; }
    }
    /// <summary>
    /// The tier essence amounts come first as fields 1 to 3 because CREATION sorts before GRIMOIRE.
    /// The boolean and the low and high pairs follow.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsOculus
    {
        public int OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER1 { get; set; }
        public int OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER2 { get; set; }
        public int OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER3 { get; set; }
        public bool OCULUS_GRIMOIRE_CREATION_ENABLERANDOMATTRIBUTESFROMSYNTHESIS { get; set; }
        /// <summary>
        /// Each LOWRNG and HIGHRNG pair travels as two separate ints, and nothing in the message
        /// keeps low below high.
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
    /// Like the Thaumic Foundry group, this class is empty and only its type reaches the other
    /// side.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsSanctum
    {
    }
}
