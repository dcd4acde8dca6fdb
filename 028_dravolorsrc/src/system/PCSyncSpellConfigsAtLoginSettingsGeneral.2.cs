/*
 * Defines a flat data contract of spell settings that protobuf-net turns into a protobuf message
 * and back. It has no methods. The data is a run of public auto-properties in repeating groups,
 * one group per spell name with a tier digit in it. Each group opens with a bool switch, then an
 * int cost and float tunables. Some groups add count or reach members. Any code that writes or
 * reads these values has to be built against the same set of property names, because the names
 * alone decide the wire field numbers.
 */
using ProtoBuf;

namespace dravolor.src.system
{
    /// <summary>
    /// With ImplicitFields.AllPublic, protobuf-net numbers every public property by sorting the
    /// member names, not by the order they are declared here. So ARCANETOUCH1_BASE_CASTTIME, which
    /// sorts ahead of every other name, takes the first tag. Adding, removing or renaming any
    /// property can shift the tags of every name sorting after it. A payload written by one build
    /// and read by another with a different member list would then land values in the wrong
    /// properties.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncSpellConfigsAtLoginSettingsGeneral
    {
        //SyncedCodeConfigSpells ListGeneral
        public bool BEFRIENDANIMAL1_ENABLED { get; set; }

        /// <summary>
        /// The mana cost is the only base value held as int, while the other base values are float.
        /// Under protobuf's default int encoding, a negative value still takes ten bytes as a
        /// varint, and zero is left out entirely.
        /// </summary>
        public int BEFRIENDANIMAL1_BASE_MANACOST { get; set; }

        /// <summary>
        /// Each float member is written as a fixed four-byte value when it is nonzero. So cast
        /// time, duration, damage, stats and range cost the same space whatever their size.
        /// </summary>
        public float BEFRIENDANIMAL1_BASE_CASTTIME { get; set; }

        public float BEFRIENDANIMAL1_BASE_DURATION { get; set; }

        /// <summary>
        /// Damage and stats appear in every group, including groups whose other members carry no
        /// damage-related extras. Readers get zero for any value the sender never set.
        /// </summary>
        public float BEFRIENDANIMAL1_BASE_DAMAGE { get; set; }

        public float BEFRIENDANIMAL1_BASE_STATS { get; set; }

        public float BEFRIENDANIMAL1_BASE_RANGE { get; set; }

        /// <summary>
        /// MAXGENERATION is an int extra found only in the BEFRIENDANIMAL groups, at tiers 1, 2 and
        /// 3. Code that walks groups generically must handle this member separately.
        /// </summary>
        public int BEFRIENDANIMAL1_BASE_MAXGENERATION { get; set; }

        /// <summary>
        /// DIG1 shows the basic seven-member shape: flag, int cost, then five floats. DIG,
        /// FERTILIZE, GROWTH, HYDRATION, IGNITE, REAP, MENDOBJECT, PRISE, BINDAFFINITY, BLINK and
        /// PRESERVATION all share this shape with nothing extra.
        /// </summary>
        public bool DIG1_ENABLED { get; set; }

        public int DIG1_BASE_MANACOST { get; set; }

        public float DIG1_BASE_CASTTIME { get; set; }

        public float DIG1_BASE_DURATION { get; set; }

        public float DIG1_BASE_DAMAGE { get; set; }

        public float DIG1_BASE_STATS { get; set; }

        public float DIG1_BASE_RANGE { get; set; }

        public bool FERTILIZE1_ENABLED { get; set; }

        public int FERTILIZE1_BASE_MANACOST { get; set; }

        public float FERTILIZE1_BASE_CASTTIME { get; set; }

        public float FERTILIZE1_BASE_DURATION { get; set; }

        public float FERTILIZE1_BASE_DAMAGE { get; set; }

        public float FERTILIZE1_BASE_STATS { get; set; }

        public float FERTILIZE1_BASE_RANGE { get; set; }

        public bool GROWTH1_ENABLED { get; set; }

        public int GROWTH1_BASE_MANACOST { get; set; }

        public float GROWTH1_BASE_CASTTIME { get; set; }

        public float GROWTH1_BASE_DURATION { get; set; }

        public float GROWTH1_BASE_DAMAGE { get; set; }

        public float GROWTH1_BASE_STATS { get; set; }

        public float GROWTH1_BASE_RANGE { get; set; }

        /// <summary>
        /// HYDRATION appears here only at tier 1, with no tier 2 or 3 group in this class. Lookups
        /// built by swapping the digit in the name would find nothing for the higher tiers.
        /// </summary>
        public bool HYDRATION1_ENABLED { get; set; }

        public int HYDRATION1_BASE_MANACOST { get; set; }

        public float HYDRATION1_BASE_CASTTIME { get; set; }

        public float HYDRATION1_BASE_DURATION { get; set; }

        public float HYDRATION1_BASE_DAMAGE { get; set; }

        public float HYDRATION1_BASE_STATS { get; set; }

        public float HYDRATION1_BASE_RANGE { get; set; }

        public bool IGNITE1_ENABLED { get; set; }

        public int IGNITE1_BASE_MANACOST { get; set; }

        public float IGNITE1_BASE_CASTTIME { get; set; }

        public float IGNITE1_BASE_DURATION { get; set; }

        public float IGNITE1_BASE_DAMAGE { get; set; }

        public float IGNITE1_BASE_STATS { get; set; }

        public float IGNITE1_BASE_RANGE { get; set; }

        public bool REAP1_ENABLED { get; set; }

        public int REAP1_BASE_MANACOST { get; set; }

        public float REAP1_BASE_CASTTIME { get; set; }

        public float REAP1_BASE_DURATION { get; set; }

        public float REAP1_BASE_DAMAGE { get; set; }

        public float REAP1_BASE_STATS { get; set; }

        public float REAP1_BASE_RANGE { get; set; }

        /// <summary>
        /// TELEKINESIS groups extend the basic shape with two extras. They are an int entity limit
        /// and a float reach. The same pair is repeated at tiers 2 and 3.
        /// </summary>
        public bool TELEKINESIS1_ENABLED { get; set; }

        public int TELEKINESIS1_BASE_MANACOST { get; set; }

        public float TELEKINESIS1_BASE_CASTTIME { get; set; }

        public float TELEKINESIS1_BASE_DURATION { get; set; }

        public float TELEKINESIS1_BASE_DAMAGE { get; set; }

        public float TELEKINESIS1_BASE_STATS { get; set; }

        public float TELEKINESIS1_BASE_RANGE { get; set; }

        /// <summary>
        /// MAXENTITIES is an int, so it is varint-encoded and omitted when zero, unlike the float
        /// reach beside it.
        /// </summary>
        public int TELEKINESIS1_BASE_MAXENTITIES { get; set; }

        /// <summary>
        /// MAXREACH is a separate float from TELEKINESIS1_BASE_RANGE, and the two are serialized
        /// independently. Setting one never changes the other.
        /// </summary>
        public float TELEKINESIS1_BASE_MAXREACH { get; set; }

        /// <summary>
        /// Every group whose name ends in TOUCH adds a MAXTARGETS int after range. This holds for
        /// TEMPORAL, FIRE, WATER, WIND, EARTH, LIGHTNING, FROST, NATURE and ARCANE at all three
        /// tiers.
        /// </summary>
        public bool TEMPORALTOUCH1_ENABLED { get; set; }

        public int TEMPORALTOUCH1_BASE_MANACOST { get; set; }

        public float TEMPORALTOUCH1_BASE_CASTTIME { get; set; }

        public float TEMPORALTOUCH1_BASE_DURATION { get; set; }

        public float TEMPORALTOUCH1_BASE_DAMAGE { get; set; }

        public float TEMPORALTOUCH1_BASE_STATS { get; set; }

        public float TEMPORALTOUCH1_BASE_RANGE { get; set; }

        /// <summary>
        /// MAXTARGETS is an int, so zero is not written and reads back as zero on a fresh instance.
        /// </summary>
        public int TEMPORALTOUCH1_BASE_MAXTARGETS { get; set; }

        public bool FIRETOUCH1_ENABLED { get; set; }

        public int FIRETOUCH1_BASE_MANACOST { get; set; }

        public float FIRETOUCH1_BASE_CASTTIME { get; set; }

        public float FIRETOUCH1_BASE_DURATION { get; set; }

        public float FIRETOUCH1_BASE_DAMAGE { get; set; }

        public float FIRETOUCH1_BASE_STATS { get; set; }

        public float FIRETOUCH1_BASE_RANGE { get; set; }

        public int FIRETOUCH1_BASE_MAXTARGETS { get; set; }

        public bool WATERTOUCH1_ENABLED { get; set; }

        public int WATERTOUCH1_BASE_MANACOST { get; set; }

        public float WATERTOUCH1_BASE_CASTTIME { get; set; }

        public float WATERTOUCH1_BASE_DURATION { get; set; }

        public float WATERTOUCH1_BASE_DAMAGE { get; set; }

        public float WATERTOUCH1_BASE_STATS { get; set; }

        public float WATERTOUCH1_BASE_RANGE { get; set; }

        public int WATERTOUCH1_BASE_MAXTARGETS { get; set; }

        public bool WINDTOUCH1_ENABLED { get; set; }

        public int WINDTOUCH1_BASE_MANACOST { get; set; }

        public float WINDTOUCH1_BASE_CASTTIME { get; set; }

        public float WINDTOUCH1_BASE_DURATION { get; set; }

        public float WINDTOUCH1_BASE_DAMAGE { get; set; }

        public float WINDTOUCH1_BASE_STATS { get; set; }

        public float WINDTOUCH1_BASE_RANGE { get; set; }

        public int WINDTOUCH1_BASE_MAXTARGETS { get; set; }

        public bool EARTHTOUCH1_ENABLED { get; set; }

        public int EARTHTOUCH1_BASE_MANACOST { get; set; }

        public float EARTHTOUCH1_BASE_CASTTIME { get; set; }

        public float EARTHTOUCH1_BASE_DURATION { get; set; }

        public float EARTHTOUCH1_BASE_DAMAGE { get; set; }

        public float EARTHTOUCH1_BASE_STATS { get; set; }

        public float EARTHTOUCH1_BASE_RANGE { get; set; }

        public int EARTHTOUCH1_BASE_MAXTARGETS { get; set; }

        public bool LIGHTNINGTOUCH1_ENABLED { get; set; }

        public int LIGHTNINGTOUCH1_BASE_MANACOST { get; set; }

        public float LIGHTNINGTOUCH1_BASE_CASTTIME { get; set; }

        public float LIGHTNINGTOUCH1_BASE_DURATION { get; set; }

        public float LIGHTNINGTOUCH1_BASE_DAMAGE { get; set; }

        public float LIGHTNINGTOUCH1_BASE_STATS { get; set; }

        public float LIGHTNINGTOUCH1_BASE_RANGE { get; set; }

        public int LIGHTNINGTOUCH1_BASE_MAXTARGETS { get; set; }

        public bool FROSTTOUCH1_ENABLED { get; set; }

        public int FROSTTOUCH1_BASE_MANACOST { get; set; }

        public float FROSTTOUCH1_BASE_CASTTIME { get; set; }

        public float FROSTTOUCH1_BASE_DURATION { get; set; }

        public float FROSTTOUCH1_BASE_DAMAGE { get; set; }

        public float FROSTTOUCH1_BASE_STATS { get; set; }

        public float FROSTTOUCH1_BASE_RANGE { get; set; }

        public int FROSTTOUCH1_BASE_MAXTARGETS { get; set; }

        public bool NATURETOUCH1_ENABLED { get; set; }

        public int NATURETOUCH1_BASE_MANACOST { get; set; }

        public float NATURETOUCH1_BASE_CASTTIME { get; set; }

        public float NATURETOUCH1_BASE_DURATION { get; set; }

        public float NATURETOUCH1_BASE_DAMAGE { get; set; }

        public float NATURETOUCH1_BASE_STATS { get; set; }

        public float NATURETOUCH1_BASE_RANGE { get; set; }

        public int NATURETOUCH1_BASE_MAXTARGETS { get; set; }

        /// <summary>
        /// Although ARCANETOUCH1 sits near the end of the tier-1 block here, its members sort first
        /// by name. Its cast time therefore takes tag 1 on the wire, which shows that file position
        /// gives no hint of field numbers.
        /// </summary>
        public bool ARCANETOUCH1_ENABLED { get; set; }

        public int ARCANETOUCH1_BASE_MANACOST { get; set; }

        public float ARCANETOUCH1_BASE_CASTTIME { get; set; }

        public float ARCANETOUCH1_BASE_DURATION { get; set; }

        public float ARCANETOUCH1_BASE_DAMAGE { get; set; }

        public float ARCANETOUCH1_BASE_STATS { get; set; }

        public float ARCANETOUCH1_BASE_RANGE { get; set; }

        public int ARCANETOUCH1_BASE_MAXTARGETS { get; set; }

        /// <summary>
        /// TRUENORTH1 is the only group in this class without a _BASE_RANGE member. It stops after
        /// stats. Generic code that expects seven base members per group must not assume a range
        /// exists for it.
        /// </summary>
        public bool TRUENORTH1_ENABLED { get; set; }

        public int TRUENORTH1_BASE_MANACOST { get; set; }

        public float TRUENORTH1_BASE_CASTTIME { get; set; }

        public float TRUENORTH1_BASE_DURATION { get; set; }

        public float TRUENORTH1_BASE_DAMAGE { get; set; }

        public float TRUENORTH1_BASE_STATS { get; set; }

        /// <summary>
        /// Tier 2 begins here, but on the wire BEFRIENDANIMAL2 members follow straight after the
        /// BEFRIENDANIMAL1 ones, because '1' sorts before '2' in the name. The tier-2 members are
        /// not numbered after all tier-1 members.
        /// </summary>
        public bool BEFRIENDANIMAL2_ENABLED { get; set; }

        public int BEFRIENDANIMAL2_BASE_MANACOST { get; set; }

        public float BEFRIENDANIMAL2_BASE_CASTTIME { get; set; }

        public float BEFRIENDANIMAL2_BASE_DURATION { get; set; }

        public float BEFRIENDANIMAL2_BASE_DAMAGE { get; set; }

        public float BEFRIENDANIMAL2_BASE_STATS { get; set; }

        public float BEFRIENDANIMAL2_BASE_RANGE { get; set; }

        /// <summary>
        /// This is the tier-2 copy of the generation limit, stored and serialized apart from the
        /// tier-1 and tier-3 values.
        /// </summary>
        public int BEFRIENDANIMAL2_BASE_MAXGENERATION { get; set; }

        public bool DIG2_ENABLED { get; set; }

        public int DIG2_BASE_MANACOST { get; set; }

        public float DIG2_BASE_CASTTIME { get; set; }

        public float DIG2_BASE_DURATION { get; set; }

        public float DIG2_BASE_DAMAGE { get; set; }

        public float DIG2_BASE_STATS { get; set; }

        public float DIG2_BASE_RANGE { get; set; }

        public bool FERTILIZE2_ENABLED { get; set; }

        public int FERTILIZE2_BASE_MANACOST { get; set; }

        public float FERTILIZE2_BASE_CASTTIME { get; set; }

        public float FERTILIZE2_BASE_DURATION { get; set; }

        public float FERTILIZE2_BASE_DAMAGE { get; set; }

        public float FERTILIZE2_BASE_STATS { get; set; }

        public float FERTILIZE2_BASE_RANGE { get; set; }

        public bool GROWTH2_ENABLED { get; set; }

        public int GROWTH2_BASE_MANACOST { get; set; }

        public float GROWTH2_BASE_CASTTIME { get; set; }

        public float GROWTH2_BASE_DURATION { get; set; }

        public float GROWTH2_BASE_DAMAGE { get; set; }

        public float GROWTH2_BASE_STATS { get; set; }

        public float GROWTH2_BASE_RANGE { get; set; }

        public bool IGNITE2_ENABLED { get; set; }

        public int IGNITE2_BASE_MANACOST { get; set; }

        public float IGNITE2_BASE_CASTTIME { get; set; }

        public float IGNITE2_BASE_DURATION { get; set; }

        public float IGNITE2_BASE_DAMAGE { get; set; }

        public float IGNITE2_BASE_STATS { get; set; }

        public float IGNITE2_BASE_RANGE { get; set; }

        /// <summary>
        /// MENDOBJECT1 is a tier-1 name placed inside the tier-2 block. Since tags come from name
        /// order, its position between IGNITE2 and PRISE1 changes nothing about serialization.
        /// </summary>
        public bool MENDOBJECT1_ENABLED { get; set; }

        public int MENDOBJECT1_BASE_MANACOST { get; set; }

        public float MENDOBJECT1_BASE_CASTTIME { get; set; }

        public float MENDOBJECT1_BASE_DURATION { get; set; }

        public float MENDOBJECT1_BASE_DAMAGE { get; set; }

        public float MENDOBJECT1_BASE_STATS { get; set; }

        public float MENDOBJECT1_BASE_RANGE { get; set; }

        /// <summary>
        /// PRISE1 uses the basic seven-member shape and, like MENDOBJECT1, has no higher-tier
        /// counterpart in this class.
        /// </summary>
        public bool PRISE1_ENABLED { get; set; }

        public int PRISE1_BASE_MANACOST { get; set; }

        public float PRISE1_BASE_CASTTIME { get; set; }

        public float PRISE1_BASE_DURATION { get; set; }

        public float PRISE1_BASE_DAMAGE { get; set; }

        public float PRISE1_BASE_STATS { get; set; }

        public float PRISE1_BASE_RANGE { get; set; }

        public bool REAP2_ENABLED { get; set; }

        public int REAP2_BASE_MANACOST { get; set; }

        public float REAP2_BASE_CASTTIME { get; set; }

        public float REAP2_BASE_DURATION { get; set; }

        public float REAP2_BASE_DAMAGE { get; set; }

        public float REAP2_BASE_STATS { get; set; }

        public float REAP2_BASE_RANGE { get; set; }

        /// <summary>
        /// The tier-2 telekinesis group repeats the entity-limit and reach extras. Each tier's
        /// values are independent properties, not scaled from tier 1.
        /// </summary>
        public bool TELEKINESIS2_ENABLED { get; set; }

        public int TELEKINESIS2_BASE_MANACOST { get; set; }

        public float TELEKINESIS2_BASE_CASTTIME { get; set; }

        public float TELEKINESIS2_BASE_DURATION { get; set; }

        public float TELEKINESIS2_BASE_DAMAGE { get; set; }

        public float TELEKINESIS2_BASE_STATS { get; set; }

        public float TELEKINESIS2_BASE_RANGE { get; set; }

        /// <summary>
        /// An int entity limit for tier 2, with the same encoding and zero handling as the tier-1
        /// member.
        /// </summary>
        public int TELEKINESIS2_BASE_MAXENTITIES { get; set; }

        public float TELEKINESIS2_BASE_MAXREACH { get; set; }

        /// <summary>
        /// Tier-2 TOUCH groups start here and mirror tier 1 member for member, including the
        /// trailing MAXTARGETS int.
        /// </summary>
        public bool TEMPORALTOUCH2_ENABLED { get; set; }

        public int TEMPORALTOUCH2_BASE_MANACOST { get; set; }

        public float TEMPORALTOUCH2_BASE_CASTTIME { get; set; }

        public float TEMPORALTOUCH2_BASE_DURATION { get; set; }

        public float TEMPORALTOUCH2_BASE_DAMAGE { get; set; }

        public float TEMPORALTOUCH2_BASE_STATS { get; set; }

        public float TEMPORALTOUCH2_BASE_RANGE { get; set; }

        public int TEMPORALTOUCH2_BASE_MAXTARGETS { get; set; }

        public bool FIRETOUCH2_ENABLED { get; set; }

        public int FIRETOUCH2_BASE_MANACOST { get; set; }

        public float FIRETOUCH2_BASE_CASTTIME { get; set; }

        public float FIRETOUCH2_BASE_DURATION { get; set; }

        public float FIRETOUCH2_BASE_DAMAGE { get; set; }

        public float FIRETOUCH2_BASE_STATS { get; set; }

        public float FIRETOUCH2_BASE_RANGE { get; set; }

        public int FIRETOUCH2_BASE_MAXTARGETS { get; set; }

        public bool WATERTOUCH2_ENABLED { get; set; }

        public int WATERTOUCH2_BASE_MANACOST { get; set; }

        public float WATERTOUCH2_BASE_CASTTIME { get; set; }

        public float WATERTOUCH2_BASE_DURATION { get; set; }

        public float WATERTOUCH2_BASE_DAMAGE { get; set; }

        public float WATERTOUCH2_BASE_STATS { get; set; }

        public float WATERTOUCH2_BASE_RANGE { get; set; }

        public int WATERTOUCH2_BASE_MAXTARGETS { get; set; }

        public bool WINDTOUCH2_ENABLED { get; set; }

        public int WINDTOUCH2_BASE_MANACOST { get; set; }

        public float WINDTOUCH2_BASE_CASTTIME { get; set; }

        public float WINDTOUCH2_BASE_DURATION { get; set; }

        public float WINDTOUCH2_BASE_DAMAGE { get; set; }

        public float WINDTOUCH2_BASE_STATS { get; set; }

        public float WINDTOUCH2_BASE_RANGE { get; set; }

        public int WINDTOUCH2_BASE_MAXTARGETS { get; set; }

        public bool EARTHTOUCH2_ENABLED { get; set; }

        public int EARTHTOUCH2_BASE_MANACOST { get; set; }

        public float EARTHTOUCH2_BASE_CASTTIME { get; set; }

        public float EARTHTOUCH2_BASE_DURATION { get; set; }

        public float EARTHTOUCH2_BASE_DAMAGE { get; set; }

        public float EARTHTOUCH2_BASE_STATS { get; set; }

        public float EARTHTOUCH2_BASE_RANGE { get; set; }

        public int EARTHTOUCH2_BASE_MAXTARGETS { get; set; }

        public bool LIGHTNINGTOUCH2_ENABLED { get; set; }

        public int LIGHTNINGTOUCH2_BASE_MANACOST { get; set; }

        public float LIGHTNINGTOUCH2_BASE_CASTTIME { get; set; }

        public float LIGHTNINGTOUCH2_BASE_DURATION { get; set; }

        public float LIGHTNINGTOUCH2_BASE_DAMAGE { get; set; }

        public float LIGHTNINGTOUCH2_BASE_STATS { get; set; }

        public float LIGHTNINGTOUCH2_BASE_RANGE { get; set; }

        public int LIGHTNINGTOUCH2_BASE_MAXTARGETS { get; set; }

        public bool FROSTTOUCH2_ENABLED { get; set; }

        public int FROSTTOUCH2_BASE_MANACOST { get; set; }

        public float FROSTTOUCH2_BASE_CASTTIME { get; set; }

        public float FROSTTOUCH2_BASE_DURATION { get; set; }

        public float FROSTTOUCH2_BASE_DAMAGE { get; set; }

        public float FROSTTOUCH2_BASE_STATS { get; set; }

        public float FROSTTOUCH2_BASE_RANGE { get; set; }

        public int FROSTTOUCH2_BASE_MAXTARGETS { get; set; }

        public bool NATURETOUCH2_ENABLED { get; set; }

        public int NATURETOUCH2_BASE_MANACOST { get; set; }

        public float NATURETOUCH2_BASE_CASTTIME { get; set; }

        public float NATURETOUCH2_BASE_DURATION { get; set; }

        public float NATURETOUCH2_BASE_DAMAGE { get; set; }

        public float NATURETOUCH2_BASE_STATS { get; set; }

        public float NATURETOUCH2_BASE_RANGE { get; set; }

        public int NATURETOUCH2_BASE_MAXTARGETS { get; set; }

        public bool ARCANETOUCH2_ENABLED { get; set; }

        public int ARCANETOUCH2_BASE_MANACOST { get; set; }

        public float ARCANETOUCH2_BASE_CASTTIME { get; set; }

        public float ARCANETOUCH2_BASE_DURATION { get; set; }

        public float ARCANETOUCH2_BASE_DAMAGE { get; set; }

        public float ARCANETOUCH2_BASE_STATS { get; set; }

        public float ARCANETOUCH2_BASE_RANGE { get; set; }

        public int ARCANETOUCH2_BASE_MAXTARGETS { get; set; }

        /// <summary>
        /// Tier 3 begins with the third BEFRIENDANIMAL group, which again carries the MAXGENERATION
        /// extra.
        /// </summary>
        public bool BEFRIENDANIMAL3_ENABLED { get; set; }

        public int BEFRIENDANIMAL3_BASE_MANACOST { get; set; }

        public float BEFRIENDANIMAL3_BASE_CASTTIME { get; set; }

        public float BEFRIENDANIMAL3_BASE_DURATION { get; set; }

        public float BEFRIENDANIMAL3_BASE_DAMAGE { get; set; }

        public float BEFRIENDANIMAL3_BASE_STATS { get; set; }

        public float BEFRIENDANIMAL3_BASE_RANGE { get; set; }

        public int BEFRIENDANIMAL3_BASE_MAXGENERATION { get; set; }

        /// <summary>
        /// BINDAFFINITY1 sorts between the BEFRIENDANIMAL and BLINK names, so its tags fall between
        /// theirs, whatever its place in the file.
        /// </summary>
        public bool BINDAFFINITY1_ENABLED { get; set; }

        public int BINDAFFINITY1_BASE_MANACOST { get; set; }

        public float BINDAFFINITY1_BASE_CASTTIME { get; set; }

        public float BINDAFFINITY1_BASE_DURATION { get; set; }

        public float BINDAFFINITY1_BASE_DAMAGE { get; set; }

        public float BINDAFFINITY1_BASE_STATS { get; set; }

        public float BINDAFFINITY1_BASE_RANGE { get; set; }

        /// <summary>
        /// BLINK1 has only a tier-1 group and the basic shape.
        /// </summary>
        public bool BLINK1_ENABLED { get; set; }

        public int BLINK1_BASE_MANACOST { get; set; }

        public float BLINK1_BASE_CASTTIME { get; set; }

        public float BLINK1_BASE_DURATION { get; set; }

        public float BLINK1_BASE_DAMAGE { get; set; }

        public float BLINK1_BASE_STATS { get; set; }

        public float BLINK1_BASE_RANGE { get; set; }

        public bool DIG3_ENABLED { get; set; }

        public int DIG3_BASE_MANACOST { get; set; }

        public float DIG3_BASE_CASTTIME { get; set; }

        public float DIG3_BASE_DURATION { get; set; }

        public float DIG3_BASE_DAMAGE { get; set; }

        public float DIG3_BASE_STATS { get; set; }

        public float DIG3_BASE_RANGE { get; set; }

        public bool FERTILIZE3_ENABLED { get; set; }

        public int FERTILIZE3_BASE_MANACOST { get; set; }

        public float FERTILIZE3_BASE_CASTTIME { get; set; }

        public float FERTILIZE3_BASE_DURATION { get; set; }

        public float FERTILIZE3_BASE_DAMAGE { get; set; }

        public float FERTILIZE3_BASE_STATS { get; set; }

        public float FERTILIZE3_BASE_RANGE { get; set; }

        public bool GROWTH3_ENABLED { get; set; }

        public int GROWTH3_BASE_MANACOST { get; set; }

        public float GROWTH3_BASE_CASTTIME { get; set; }

        public float GROWTH3_BASE_DURATION { get; set; }

        public float GROWTH3_BASE_DAMAGE { get; set; }

        public float GROWTH3_BASE_STATS { get; set; }

        public float GROWTH3_BASE_RANGE { get; set; }

        public bool IGNITE3_ENABLED { get; set; }

        public int IGNITE3_BASE_MANACOST { get; set; }

        public float IGNITE3_BASE_CASTTIME { get; set; }

        public float IGNITE3_BASE_DURATION { get; set; }

        public float IGNITE3_BASE_DAMAGE { get; set; }

        public float IGNITE3_BASE_STATS { get; set; }

        public float IGNITE3_BASE_RANGE { get; set; }

        /// <summary>
        /// PRESERVATION1 is a tier-1 name placed among tier-3 groups. Its wire tags follow name
        /// order, after PRISE1 and before REAP1.
        /// </summary>
        public bool PRESERVATION1_ENABLED { get; set; }

        public int PRESERVATION1_BASE_MANACOST { get; set; }

        public float PRESERVATION1_BASE_CASTTIME { get; set; }

        public float PRESERVATION1_BASE_DURATION { get; set; }

        public float PRESERVATION1_BASE_DAMAGE { get; set; }

        public float PRESERVATION1_BASE_STATS { get; set; }

        public float PRESERVATION1_BASE_RANGE { get; set; }

        public bool REAP3_ENABLED { get; set; }

        public int REAP3_BASE_MANACOST { get; set; }

        public float REAP3_BASE_CASTTIME { get; set; }

        public float REAP3_BASE_DURATION { get; set; }

        public float REAP3_BASE_DAMAGE { get; set; }

        public float REAP3_BASE_STATS { get; set; }

        public float REAP3_BASE_RANGE { get; set; }

        /// <summary>
        /// The tier-3 telekinesis group again carries the entity-limit and reach extras beyond the
        /// basic seven members.
        /// </summary>
        public bool TELEKINESIS3_ENABLED { get; set; }

        public int TELEKINESIS3_BASE_MANACOST { get; set; }

        public float TELEKINESIS3_BASE_CASTTIME { get; set; }

        public float TELEKINESIS3_BASE_DURATION { get; set; }

        public float TELEKINESIS3_BASE_DAMAGE { get; set; }

        public float TELEKINESIS3_BASE_STATS { get; set; }

        public float TELEKINESIS3_BASE_RANGE { get; set; }

        /// <summary>
        /// An int entity limit for tier 3. Zero is not written and reads back as zero.
        /// </summary>
        public int TELEKINESIS3_BASE_MAXENTITIES { get; set; }

        public float TELEKINESIS3_BASE_MAXREACH { get; set; }

        /// <summary>
        /// Tier-3 TOUCH groups begin here, each with the basic members plus MAXTARGETS.
        /// </summary>
        public bool TEMPORALTOUCH3_ENABLED { get; set; }

        public int TEMPORALTOUCH3_BASE_MANACOST { get; set; }

        public float TEMPORALTOUCH3_BASE_CASTTIME { get; set; }

        public float TEMPORALTOUCH3_BASE_DURATION { get; set; }

        public float TEMPORALTOUCH3_BASE_DAMAGE { get; set; }

        public float TEMPORALTOUCH3_BASE_STATS { get; set; }

        public float TEMPORALTOUCH3_BASE_RANGE { get; set; }

        public int TEMPORALTOUCH3_BASE_MAXTARGETS { get; set; }

        public bool FIRETOUCH3_ENABLED { get; set; }

        public int FIRETOUCH3_BASE_MANACOST { get; set; }

        public float FIRETOUCH3_BASE_CASTTIME { get; set; }

        public float FIRETOUCH3_BASE_DURATION { get; set; }

        public float FIRETOUCH3_BASE_DAMAGE { get; set; }

        public float FIRETOUCH3_BASE_STATS { get; set; }

        public float FIRETOUCH3_BASE_RANGE { get; set; }

        public int FIRETOUCH3_BASE_MAXTARGETS { get; set; }

        public bool WATERTOUCH3_ENABLED { get; set; }

        public int WATERTOUCH3_BASE_MANACOST { get; set; }

        public float WATERTOUCH3_BASE_CASTTIME { get; set; }

        public float WATERTOUCH3_BASE_DURATION { get; set; }

        public float WATERTOUCH3_BASE_DAMAGE { get; set; }

        public float WATERTOUCH3_BASE_STATS { get; set; }

        public float WATERTOUCH3_BASE_RANGE { get; set; }

        public int WATERTOUCH3_BASE_MAXTARGETS { get; set; }

        public bool WINDTOUCH3_ENABLED { get; set; }

        public int WINDTOUCH3_BASE_MANACOST { get; set; }

        public float WINDTOUCH3_BASE_CASTTIME { get; set; }

        public float WINDTOUCH3_BASE_DURATION { get; set; }

        public float WINDTOUCH3_BASE_DAMAGE { get; set; }

        public float WINDTOUCH3_BASE_STATS { get; set; }

        public float WINDTOUCH3_BASE_RANGE { get; set; }

        public int WINDTOUCH3_BASE_MAXTARGETS { get; set; }

        public bool EARTHTOUCH3_ENABLED { get; set; }

        public int EARTHTOUCH3_BASE_MANACOST { get; set; }

        public float EARTHTOUCH3_BASE_CASTTIME { get; set; }

        public float EARTHTOUCH3_BASE_DURATION { get; set; }

        public float EARTHTOUCH3_BASE_DAMAGE { get; set; }

        public float EARTHTOUCH3_BASE_STATS { get; set; }

        public float EARTHTOUCH3_BASE_RANGE { get; set; }

        public int EARTHTOUCH3_BASE_MAXTARGETS { get; set; }

        public bool LIGHTNINGTOUCH3_ENABLED { get; set; }

        public int LIGHTNINGTOUCH3_BASE_MANACOST { get; set; }

        public float LIGHTNINGTOUCH3_BASE_CASTTIME { get; set; }

        public float LIGHTNINGTOUCH3_BASE_DURATION { get; set; }

        public float LIGHTNINGTOUCH3_BASE_DAMAGE { get; set; }

        public float LIGHTNINGTOUCH3_BASE_STATS { get; set; }

        public float LIGHTNINGTOUCH3_BASE_RANGE { get; set; }

        public int LIGHTNINGTOUCH3_BASE_MAXTARGETS { get; set; }

        public bool FROSTTOUCH3_ENABLED { get; set; }

        public int FROSTTOUCH3_BASE_MANACOST { get; set; }

        public float FROSTTOUCH3_BASE_CASTTIME { get; set; }

        public float FROSTTOUCH3_BASE_DURATION { get; set; }

        public float FROSTTOUCH3_BASE_DAMAGE { get; set; }

        public float FROSTTOUCH3_BASE_STATS { get; set; }

        public float FROSTTOUCH3_BASE_RANGE { get; set; }

        public int FROSTTOUCH3_BASE_MAXTARGETS { get; set; }

        public bool NATURETOUCH3_ENABLED { get; set; }

        public int NATURETOUCH3_BASE_MANACOST { get; set; }

        public float NATURETOUCH3_BASE_CASTTIME { get; set; }

        public float NATURETOUCH3_BASE_DURATION { get; set; }

        public float NATURETOUCH3_BASE_DAMAGE { get; set; }

        public float NATURETOUCH3_BASE_STATS { get; set; }

        public float NATURETOUCH3_BASE_RANGE { get; set; }

        public int NATURETOUCH3_BASE_MAXTARGETS { get; set; }

        public bool ARCANETOUCH3_ENABLED { get; set; }

        public int ARCANETOUCH3_BASE_MANACOST { get; set; }

        public float ARCANETOUCH3_BASE_CASTTIME { get; set; }

        public float ARCANETOUCH3_BASE_DURATION { get; set; }

        public float ARCANETOUCH3_BASE_DAMAGE { get; set; }

        public float ARCANETOUCH3_BASE_STATS { get; set; }

        public float ARCANETOUCH3_BASE_RANGE { get; set; }

        /// <summary>
        /// Though this member is declared last, it does not take the last tag. By name order,
        /// WINDTOUCH3_ENABLED sorts last and gets the highest number. A property added below this
        /// line only gets a new highest tag if its name sorts after that one; otherwise it pushes
        /// later names up by one.
        /// </summary>
        public int ARCANETOUCH3_BASE_MAXTARGETS { get; set; }
    }
}
