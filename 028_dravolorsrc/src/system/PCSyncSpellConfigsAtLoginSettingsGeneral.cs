/*
 * Defines one flat protobuf-net message holding a settings entry per spell and suffix digit. Each
 * entry has an enabled flag, an integer mana cost and five float values, and some entries add an
 * integer or float limit. The whole object is written in one pass and read back into the same
 * class, so both ends need the same set of public property names and types. There is no logic or
 * shared state beyond the properties, and every value set is carried through as-is, with no
 * clamping or range checks.
 */
using ProtoBuf;
using Vintagestory.API.Common;
using Vintagestory.API.Server;


namespace dravolor.src.system
{
    /// <summary>
    /// ImplicitFields.AllPublic makes every public property part of the contract without
    /// ProtoMember attributes, and protobuf-net numbers them by sorting member names, not by
    /// declaration order. Adding, removing, renaming or un-publishing a property therefore
    /// renumbers every property that sorts after it, and a sender and receiver whose property lists
    /// differ would read values into the wrong slots. Changing a property's type also changes its
    /// wire encoding, for example a MANACOST from int (varint) to float (fixed four bytes), and the
    /// other side cannot read it as the old type.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncSpellConfigsAtLoginSettingsGeneral
    {
        /// <summary>
        /// A new instance starts with every ENABLED flag false and every number zero, because no
        /// property has an initialiser. Anything the sender leaves unset arrives the same way, so
        /// an entry reads as disabled unless its flag was set to true.
        /// </summary>
        public bool BEFRIENDANIMAL1_ENABLED { get; set; }
        public int BEFRIENDANIMAL1_BASE_MANACOST { get; set; }
        public float BEFRIENDANIMAL1_BASE_CASTTIME { get; set; }
        public float BEFRIENDANIMAL1_BASE_DURATION { get; set; }
        public float BEFRIENDANIMAL1_BASE_DAMAGE { get; set; }
        public float BEFRIENDANIMAL1_BASE_STATS { get; set; }
        public float BEFRIENDANIMAL1_BASE_RANGE { get; set; }
        /// <summary>
        /// This is an integer limit that only the BEFRIENDANIMAL entries carry, written as a varint
        /// like MANACOST, so a value such as 3 takes a single value byte and anything up to 127
        /// still fits in one.
        /// </summary>
        public int BEFRIENDANIMAL1_BASE_MAXGENERATION { get; set; }
        /// <summary>
        /// DIG1 has the plain seven-value shape shared by most entries that are not TOUCH,
        /// TELEKINESIS or BEFRIENDANIMAL sets: a flag, an integer mana cost and five floats, with
        /// no extra limit.
        /// </summary>
        public bool DIG1_ENABLED { get; set; }
        /// <summary>
        /// Mana cost is the only integer among the base values, so fractional costs cannot be held
        /// here, and assigning a float to it needs an explicit cast in C#, which truncates toward
        /// zero (12.9 becomes 12).
        /// </summary>
        public int DIG1_BASE_MANACOST { get; set; }
        /// <summary>
        /// Floats are encoded as fixed four-byte fields whatever their size, so 0.5 and 500 cost
        /// the same. A zero is not written at all and reads back as zero from the fresh instance.
        /// </summary>
        public float DIG1_BASE_CASTTIME { get; set; }
        public float DIG1_BASE_DURATION { get; set; }
        public float DIG1_BASE_DAMAGE { get; set; }
        public float DIG1_BASE_STATS { get; set; }
        public float DIG1_BASE_RANGE { get; set; }
        /// <summary>
        /// Declaration order only groups related entries for reading. The wire slot of
        /// FERTILIZE1_BASE_CASTTIME is fixed by where its name sorts among all public properties,
        /// so moving these lines around changes nothing on the wire.
        /// </summary>
        public bool FERTILIZE1_ENABLED { get; set; }
        public int FERTILIZE1_BASE_MANACOST { get; set; }
        public float FERTILIZE1_BASE_CASTTIME { get; set; }
        public float FERTILIZE1_BASE_DURATION { get; set; }
        public float FERTILIZE1_BASE_DAMAGE { get; set; }
        public float FERTILIZE1_BASE_STATS { get; set; }
        public float FERTILIZE1_BASE_RANGE { get; set; }
        /// <summary>
        /// Floats are carried bit for bit, so a NaN, an infinity or a negative duration set on the
        /// sending side arrives unchanged. Nothing in this class rejects such values.
        /// </summary>
        public bool GROWTH1_ENABLED { get; set; }
        public int GROWTH1_BASE_MANACOST { get; set; }
        public float GROWTH1_BASE_CASTTIME { get; set; }
        public float GROWTH1_BASE_DURATION { get; set; }
        public float GROWTH1_BASE_DAMAGE { get; set; }
        public float GROWTH1_BASE_STATS { get; set; }
        public float GROWTH1_BASE_RANGE { get; set; }
        /// <summary>
        /// HYDRATION has only a suffix-1 entry, unlike DIG or GROWTH, which repeat with 2 and 3.
        /// Adding a HYDRATION2 set would sort between HYDRATION1 and IGNITE1 and renumber every tag
        /// after it.
        /// </summary>
        public bool HYDRATION1_ENABLED { get; set; }
        public int HYDRATION1_BASE_MANACOST { get; set; }
        public float HYDRATION1_BASE_CASTTIME { get; set; }
        public float HYDRATION1_BASE_DURATION { get; set; }
        public float HYDRATION1_BASE_DAMAGE { get; set; }
        public float HYDRATION1_BASE_STATS { get; set; }
        public float HYDRATION1_BASE_RANGE { get; set; }
        /// <summary>
        /// A true ENABLED costs a key plus one value byte. With 428 public properties numbered from
        /// 1, only tags 1 to 15 have one-byte keys, so most true flags take three bytes and a false
        /// one takes none.
        /// </summary>
        public bool IGNITE1_ENABLED { get; set; }
        public int IGNITE1_BASE_MANACOST { get; set; }
        public float IGNITE1_BASE_CASTTIME { get; set; }
        public float IGNITE1_BASE_DURATION { get; set; }
        public float IGNITE1_BASE_DAMAGE { get; set; }
        public float IGNITE1_BASE_STATS { get; set; }
        public float IGNITE1_BASE_RANGE { get; set; }
        /// <summary>
        /// ImplicitFields.AllPublic picks up only public members. Making REAP1_BASE_RANGE private
        /// or internal would drop it from the message and shift every later tag down by one.
        /// </summary>
        public bool REAP1_ENABLED { get; set; }
        public int REAP1_BASE_MANACOST { get; set; }
        public float REAP1_BASE_CASTTIME { get; set; }
        public float REAP1_BASE_DURATION { get; set; }
        public float REAP1_BASE_DAMAGE { get; set; }
        public float REAP1_BASE_STATS { get; set; }
        public float REAP1_BASE_RANGE { get; set; }
        /// <summary>
        /// TELEKINESIS entries carry nine properties, two more than the plain shape: an integer
        /// entity cap and a float reach kept separate from BASE_RANGE.
        /// </summary>
        public bool TELEKINESIS1_ENABLED { get; set; }
        public int TELEKINESIS1_BASE_MANACOST { get; set; }
        public float TELEKINESIS1_BASE_CASTTIME { get; set; }
        public float TELEKINESIS1_BASE_DURATION { get; set; }
        public float TELEKINESIS1_BASE_DAMAGE { get; set; }
        public float TELEKINESIS1_BASE_STATS { get; set; }
        public float TELEKINESIS1_BASE_RANGE { get; set; }
        /// <summary>
        /// As with every int here, a negative cap is still accepted and is written as a
        /// sign-extended varint that takes ten bytes.
        /// </summary>
        public int TELEKINESIS1_BASE_MAXENTITIES { get; set; }
        /// <summary>
        /// This float is stored independently of BASE_RANGE, and the class never compares one
        /// against the other, so MAXREACH may be set below or above RANGE.
        /// </summary>
        public float TELEKINESIS1_BASE_MAXREACH { get; set; }
        /// <summary>
        /// TEMPORALTOUCH has the same eight-property shape as the element TOUCH entries below, with
        /// MAXTARGETS as its extra integer. By name it sorts right after TELEKINESIS, because 'L'
        /// comes before 'M' at the third letter.
        /// </summary>
        public bool TEMPORALTOUCH1_ENABLED { get; set; }
        public int TEMPORALTOUCH1_BASE_MANACOST { get; set; }
        public float TEMPORALTOUCH1_BASE_CASTTIME { get; set; }
        public float TEMPORALTOUCH1_BASE_DURATION { get; set; }
        public float TEMPORALTOUCH1_BASE_DAMAGE { get; set; }
        public float TEMPORALTOUCH1_BASE_STATS { get; set; }
        public float TEMPORALTOUCH1_BASE_RANGE { get; set; }
        /// <summary>
        /// Zero is the default and is not written, so a receiver cannot tell a MAXTARGETS
        /// deliberately set to 0 from one that was never set.
        /// </summary>
        public int TEMPORALTOUCH1_BASE_MAXTARGETS { get; set; }
        /// <summary>
        /// Among the TOUCH names, FIRETOUCH1 sorts after EARTHTOUCH1 and before FROSTTOUCH1 ('I'
        /// before 'R'), and that is the order its tags follow, not the order written here.
        /// </summary>
        public bool FIRETOUCH1_ENABLED { get; set; }
        public int FIRETOUCH1_BASE_MANACOST { get; set; }
        public float FIRETOUCH1_BASE_CASTTIME { get; set; }
        public float FIRETOUCH1_BASE_DURATION { get; set; }
        public float FIRETOUCH1_BASE_DAMAGE { get; set; }
        public float FIRETOUCH1_BASE_STATS { get; set; }
        public float FIRETOUCH1_BASE_RANGE { get; set; }
        public int FIRETOUCH1_BASE_MAXTARGETS { get; set; }
        /// <summary>
        /// WATERTOUCH1 and WATERTOUCH2 differ only by suffix and share no sub-object, so moving one
        /// suffix's settings to another means copying each of its eight properties one by one.
        /// </summary>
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
        /// <summary>
        /// LIGHTNINGTOUCH1_BASE_DAMAGE and the other floats hold single precision only, so a value
        /// of 0.1 arrives as the nearest float, about 0.1000000015, not as an exact decimal.
        /// </summary>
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
        /// ARCANETOUCH1 sorts first of all names, so its eight properties take tags 1 to 8.
        /// Together with the first seven of ARCANETOUCH2, they are the only properties with
        /// one-byte keys.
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
        /// TRUENORTH1 has the plain seven-value shape and no higher-suffix entries. By name it
        /// sorts after every TEMPORALTOUCH set and before WATERTOUCH1.
        /// </summary>
        public bool TRUENORTH1_ENABLED { get; set; }
        public int TRUENORTH1_BASE_MANACOST { get; set; }
        public float TRUENORTH1_BASE_CASTTIME { get; set; }
        public float TRUENORTH1_BASE_DURATION { get; set; }
        public float TRUENORTH1_BASE_DAMAGE { get; set; }
        public float TRUENORTH1_BASE_STATS { get; set; }
        public float TRUENORTH1_BASE_RANGE { get; set; }
        /// <summary>
        /// Like suffix 1, this set carries MAXGENERATION. The BEFRIENDANIMAL sets sort right after
        /// the 24 ARCANETOUCH properties, so BEFRIENDANIMAL1_BASE_CASTTIME takes tag 25 and this
        /// set begins at 33.
        /// </summary>
        public bool BEFRIENDANIMAL2_ENABLED { get; set; }
        public int BEFRIENDANIMAL2_BASE_MANACOST { get; set; }
        public float BEFRIENDANIMAL2_BASE_CASTTIME { get; set; }
        public float BEFRIENDANIMAL2_BASE_DURATION { get; set; }
        public float BEFRIENDANIMAL2_BASE_DAMAGE { get; set; }
        public float BEFRIENDANIMAL2_BASE_STATS { get; set; }
        public float BEFRIENDANIMAL2_BASE_RANGE { get; set; }
        public int BEFRIENDANIMAL2_BASE_MAXGENERATION { get; set; }
        /// <summary>
        /// DETECTRIFT1 is declared among the suffix-2 entries, yet it sorts before DIG1 ('E' before
        /// 'I'), so its tags come ahead of every DIG entry.
        /// </summary>
        public bool DETECTRIFT1_ENABLED { get; set; }
        public int DETECTRIFT1_BASE_MANACOST { get; set; }
        public float DETECTRIFT1_BASE_CASTTIME { get; set; }
        public float DETECTRIFT1_BASE_DURATION { get; set; }
        public float DETECTRIFT1_BASE_DAMAGE { get; set; }
        public float DETECTRIFT1_BASE_STATS { get; set; }
        public float DETECTRIFT1_BASE_RANGE { get; set; }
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
        public bool MENDOBJECT1_ENABLED { get; set; }
        public int MENDOBJECT1_BASE_MANACOST { get; set; }
        public float MENDOBJECT1_BASE_CASTTIME { get; set; }
        public float MENDOBJECT1_BASE_DURATION { get; set; }
        public float MENDOBJECT1_BASE_DAMAGE { get; set; }
        public float MENDOBJECT1_BASE_STATS { get; set; }
        public float MENDOBJECT1_BASE_RANGE { get; set; }
        /// <summary>
        /// PRISE1 sorts between PRESERVATION1 and REAP1 ('E' before 'I' at the third letter), so
        /// PRESERVATION1 holds the lower tags even though it is declared later.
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
        /// Within each set the names sort as BASE_CASTTIME, BASE_DAMAGE, BASE_DURATION,
        /// BASE_MANACOST, BASE_MAXENTITIES, BASE_MAXREACH, BASE_RANGE and BASE_STATS, with ENABLED
        /// last, so the flag takes the highest of the set's nine tags.
        /// </summary>
        public bool TELEKINESIS2_ENABLED { get; set; }
        public int TELEKINESIS2_BASE_MANACOST { get; set; }
        public float TELEKINESIS2_BASE_CASTTIME { get; set; }
        public float TELEKINESIS2_BASE_DURATION { get; set; }
        public float TELEKINESIS2_BASE_DAMAGE { get; set; }
        public float TELEKINESIS2_BASE_STATS { get; set; }
        public float TELEKINESIS2_BASE_RANGE { get; set; }
        public int TELEKINESIS2_BASE_MAXENTITIES { get; set; }
        public float TELEKINESIS2_BASE_MAXREACH { get; set; }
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
        /// <summary>
        /// FROSTTOUCH2 keeps its own MAXTARGETS alongside those of suffixes 1 and 3. The class ties
        /// none of them together, so nothing stops suffix 2 from allowing fewer targets than suffix
        /// 1.
        /// </summary>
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
        /// MAXGENERATION is an int in all three BEFRIENDANIMAL sets, so 2.5 cannot be stored here,
        /// and a float source needs an explicit cast that truncates it to 2.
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
        /// BINDAFFINITY1 sorts after the 24 ARCANETOUCH and 24 BEFRIENDANIMAL properties and before
        /// BLINK1 ('I' before 'L'), so its BASE_CASTTIME gets tag 49 despite being declared after
        /// the suffix-2 entries.
        /// </summary>
        public bool BINDAFFINITY1_ENABLED { get; set; }
        public int BINDAFFINITY1_BASE_MANACOST { get; set; }
        public float BINDAFFINITY1_BASE_CASTTIME { get; set; }
        public float BINDAFFINITY1_BASE_DURATION { get; set; }
        public float BINDAFFINITY1_BASE_DAMAGE { get; set; }
        public float BINDAFFINITY1_BASE_STATS { get; set; }
        public float BINDAFFINITY1_BASE_RANGE { get; set; }
        /// <summary>
        /// A new property such as BLINK1_BASE_COOLDOWN would sort between BLINK1_BASE_CASTTIME and
        /// BLINK1_BASE_DAMAGE, because 'O' comes after 'A' and 'C' before 'D'. Every later tag in
        /// the whole message would then move up by one.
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
        public bool TELEKINESIS3_ENABLED { get; set; }
        public int TELEKINESIS3_BASE_MANACOST { get; set; }
        public float TELEKINESIS3_BASE_CASTTIME { get; set; }
        public float TELEKINESIS3_BASE_DURATION { get; set; }
        public float TELEKINESIS3_BASE_DAMAGE { get; set; }
        public float TELEKINESIS3_BASE_STATS { get; set; }
        public float TELEKINESIS3_BASE_RANGE { get; set; }
        public int TELEKINESIS3_BASE_MAXENTITIES { get; set; }
        public float TELEKINESIS3_BASE_MAXREACH { get; set; }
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
        /// <summary>
        /// The WINDTOUCH3 names sort last of all, so WINDTOUCH3_ENABLED holds the highest tag, 428,
        /// which matches one tag per public property starting from 1.
        /// </summary>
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
        /// <summary>
        /// ARCANETOUCH3 is declared near the end but sorts near the start, taking tags 17 to 24
        /// right after ARCANETOUCH1 and ARCANETOUCH2.
        /// </summary>
        public bool ARCANETOUCH3_ENABLED { get; set; }
        public int ARCANETOUCH3_BASE_MANACOST { get; set; }
        public float ARCANETOUCH3_BASE_CASTTIME { get; set; }
        public float ARCANETOUCH3_BASE_DURATION { get; set; }
        public float ARCANETOUCH3_BASE_DAMAGE { get; set; }
        public float ARCANETOUCH3_BASE_STATS { get; set; }
        public float ARCANETOUCH3_BASE_RANGE { get; set; }
        /// <summary>
        /// This is the last declared property, but not the last tag. Whatever order these lines are
        /// kept in, the message stays the same as long as the set of public names and types does.
        /// </summary>
        public int ARCANETOUCH3_BASE_MAXTARGETS { get; set; }
    }
}
