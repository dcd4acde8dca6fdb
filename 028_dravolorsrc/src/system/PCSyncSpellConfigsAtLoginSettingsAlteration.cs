/*
 * Carries one flat set of server spell settings in a single protobuf message, so the receiving
 * side holds exactly the values the sender put in. Each spell and tier gets its own run of public
 * properties sharing a name prefix. protobuf-net finds every one of them through the
 * implicit-field contract rather than through per-member attributes. Because wire tags come from
 * the sorted property names, the sender and the receiver must both be built from this identical
 * class. Nothing here checks or clamps values, and unset members arrive as false, zero or null.
 */
using ProtoBuf;

namespace dravolor.src.system
{
    /// <summary>
    /// ImplicitFields.AllPublic makes protobuf-net serialize every public field and property. It
    /// numbers them from tag 1 in alphabetical order of member name, not in declaration order.
    /// Adding, removing or renaming any property can therefore move the tag of every property that
    /// sorts after it, and a build with the old layout would then read values into the wrong
    /// members. Private members are never sent. The implicit public parameterless constructor is
    /// what lets the receiver create an instance before filling it.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncSpellConfigsAtLoginSettingsAlteration
    {
        /// <summary>
        /// Although declared first, this flag does not get tag 1. AGILITY1_BASE_CASTTIME sorts
        /// ahead of every other name here, because BASE sorts before ENABLED and AGILITY before
        /// ARCANESIGHT, so it takes tag 1 and this flag follows the six BASE values. A flag that is
        /// false, or that the sender never set, reads back as false.
        /// </summary>
        public bool AGILITY1_ENABLED { get; set; }
        /// <summary>
        /// Cost is an int sent as a protobuf varint, so 25 takes one byte and 300 takes two. A
        /// negative value is written as a ten-byte varint but still reads back unchanged.
        /// </summary>
        public int AGILITY1_BASE_MANACOST { get; set; }
        /// <summary>
        /// The float members travel as fixed 32-bit values, so a value such as 1.5 reads back
        /// bit-for-bit as 1.5 with no rounding in transit. They are not range-checked, so zero or
        /// negative values pass through as sent.
        /// </summary>
        public float AGILITY1_BASE_CASTTIME { get; set; }
        public float AGILITY1_BASE_DURATION { get; set; }
        public float AGILITY1_BASE_DAMAGE { get; set; }
        public float AGILITY1_BASE_STATS { get; set; }
        public float AGILITY1_BASE_RANGE { get; set; }

        /// <summary>
        /// Only a tier-1 block exists here for BREED1. By name its members fall between the
        /// ARCANESIGHT1 and BUTCHER1 blocks on the wire.
        /// </summary>
        public bool BREED1_ENABLED { get; set; }
        public int BREED1_BASE_MANACOST { get; set; }
        public float BREED1_BASE_CASTTIME { get; set; }
        public float BREED1_BASE_DURATION { get; set; }
        public float BREED1_BASE_DAMAGE { get; set; }
        public float BREED1_BASE_STATS { get; set; }
        public float BREED1_BASE_RANGE { get; set; }

        /// <summary>
        /// BUTCHER1 and BUTCHER2 are declared far apart, yet their tags sit next to each other. The
        /// digit after the spell name is compared before the rest of the name, so every BUTCHER1
        /// member sorts just ahead of every BUTCHER2 member.
        /// </summary>
        public bool BUTCHER1_ENABLED { get; set; }
        public int BUTCHER1_BASE_MANACOST { get; set; }
        public float BUTCHER1_BASE_CASTTIME { get; set; }
        public float BUTCHER1_BASE_DURATION { get; set; }
        public float BUTCHER1_BASE_DAMAGE { get; set; }
        public float BUTCHER1_BASE_STATS { get; set; }
        public float BUTCHER1_BASE_RANGE { get; set; }

        /// <summary>
        /// Every block repeats the same seven members. A member the sender leaves unset arrives as
        /// 0 or false, and this class holds no per-spell fallback value.
        /// </summary>
        public bool EQUILIBRIUM1_ENABLED { get; set; }
        public int EQUILIBRIUM1_BASE_MANACOST { get; set; }
        public float EQUILIBRIUM1_BASE_CASTTIME { get; set; }
        public float EQUILIBRIUM1_BASE_DURATION { get; set; }
        public float EQUILIBRIUM1_BASE_DAMAGE { get; set; }
        public float EQUILIBRIUM1_BASE_STATS { get; set; }
        public float EQUILIBRIUM1_BASE_RANGE { get; set; }

        public bool EXCAVATION1_ENABLED { get; set; }
        public int EXCAVATION1_BASE_MANACOST { get; set; }
        public float EXCAVATION1_BASE_CASTTIME { get; set; }
        public float EXCAVATION1_BASE_DURATION { get; set; }
        public float EXCAVATION1_BASE_DAMAGE { get; set; }
        public float EXCAVATION1_BASE_STATS { get; set; }
        public float EXCAVATION1_BASE_RANGE { get; set; }

        public bool FLASHHEAL1_ENABLED { get; set; }
        public int FLASHHEAL1_BASE_MANACOST { get; set; }
        public float FLASHHEAL1_BASE_CASTTIME { get; set; }
        public float FLASHHEAL1_BASE_DURATION { get; set; }
        public float FLASHHEAL1_BASE_DAMAGE { get; set; }
        public float FLASHHEAL1_BASE_STATS { get; set; }
        public float FLASHHEAL1_BASE_RANGE { get; set; }

        public bool INTELLECT1_ENABLED { get; set; }
        public int INTELLECT1_BASE_MANACOST { get; set; }
        public float INTELLECT1_BASE_CASTTIME { get; set; }
        public float INTELLECT1_BASE_DURATION { get; set; }
        public float INTELLECT1_BASE_DAMAGE { get; set; }
        public float INTELLECT1_BASE_STATS { get; set; }
        public float INTELLECT1_BASE_RANGE { get; set; }

        public bool JUDGEMENT1_ENABLED { get; set; }
        public int JUDGEMENT1_BASE_MANACOST { get; set; }
        public float JUDGEMENT1_BASE_CASTTIME { get; set; }
        public float JUDGEMENT1_BASE_DURATION { get; set; }
        public float JUDGEMENT1_BASE_DAMAGE { get; set; }
        public float JUDGEMENT1_BASE_STATS { get; set; }
        public float JUDGEMENT1_BASE_RANGE { get; set; }

        public bool NIGHTVISION1_ENABLED { get; set; }
        public int NIGHTVISION1_BASE_MANACOST { get; set; }
        public float NIGHTVISION1_BASE_CASTTIME { get; set; }
        public float NIGHTVISION1_BASE_DURATION { get; set; }
        public float NIGHTVISION1_BASE_DAMAGE { get; set; }
        public float NIGHTVISION1_BASE_STATS { get; set; }
        public float NIGHTVISION1_BASE_RANGE { get; set; }

        public bool NOURISHINGAURA1_ENABLED { get; set; }
        public int NOURISHINGAURA1_BASE_MANACOST { get; set; }
        public float NOURISHINGAURA1_BASE_CASTTIME { get; set; }
        public float NOURISHINGAURA1_BASE_DURATION { get; set; }
        public float NOURISHINGAURA1_BASE_DAMAGE { get; set; }
        public float NOURISHINGAURA1_BASE_STATS { get; set; }
        public float NOURISHINGAURA1_BASE_RANGE { get; set; }

        public bool PLUNDER1_ENABLED { get; set; }
        public int PLUNDER1_BASE_MANACOST { get; set; }
        public float PLUNDER1_BASE_CASTTIME { get; set; }
        public float PLUNDER1_BASE_DURATION { get; set; }
        public float PLUNDER1_BASE_DAMAGE { get; set; }
        public float PLUNDER1_BASE_STATS { get; set; }
        public float PLUNDER1_BASE_RANGE { get; set; }

        public bool RAPIDSHOT1_ENABLED { get; set; }
        public int RAPIDSHOT1_BASE_MANACOST { get; set; }
        public float RAPIDSHOT1_BASE_CASTTIME { get; set; }
        public float RAPIDSHOT1_BASE_DURATION { get; set; }
        public float RAPIDSHOT1_BASE_DAMAGE { get; set; }
        public float RAPIDSHOT1_BASE_STATS { get; set; }
        public float RAPIDSHOT1_BASE_RANGE { get; set; }

        public bool REGENERATION1_ENABLED { get; set; }
        public int REGENERATION1_BASE_MANACOST { get; set; }
        public float REGENERATION1_BASE_CASTTIME { get; set; }
        public float REGENERATION1_BASE_DURATION { get; set; }
        public float REGENERATION1_BASE_DAMAGE { get; set; }
        public float REGENERATION1_BASE_STATS { get; set; }
        public float REGENERATION1_BASE_RANGE { get; set; }
        /// <summary>
        /// Only the REGENERATION blocks carry these four extra members. BASE_BRIGHTNESS sorts
        /// before BASE_CASTTIME, so on the wire the extras are interleaved with the common seven
        /// rather than appended after them.
        /// </summary>
        public int REGENERATION1_BASE_BRIGHTNESS { get; set; }
        /// <summary>
        /// The three time-to-live values are longs, sent as varints like the int members. They sort
        /// after BASE_STATS, in the order BUBBLE, COLLIDED, UNCOLLIDED, which differs from their
        /// declaration order.
        /// </summary>
        public long REGENERATION1_BASE_TIMETOLIVECOLLIDED { get; set; }
        public long REGENERATION1_BASE_TIMETOLIVEUNCOLLIDED { get; set; }
        public long REGENERATION1_BASE_TIMETOLIVEBUBBLE { get; set; }

        public bool SILENTSTEPS1_ENABLED { get; set; }
        public int SILENTSTEPS1_BASE_MANACOST { get; set; }
        public float SILENTSTEPS1_BASE_CASTTIME { get; set; }
        public float SILENTSTEPS1_BASE_DURATION { get; set; }
        public float SILENTSTEPS1_BASE_DAMAGE { get; set; }
        public float SILENTSTEPS1_BASE_STATS { get; set; }
        public float SILENTSTEPS1_BASE_RANGE { get; set; }

        public bool STONESKIN1_ENABLED { get; set; }
        public int STONESKIN1_BASE_MANACOST { get; set; }
        public float STONESKIN1_BASE_CASTTIME { get; set; }
        public float STONESKIN1_BASE_DURATION { get; set; }
        public float STONESKIN1_BASE_DAMAGE { get; set; }
        public float STONESKIN1_BASE_STATS { get; set; }
        public float STONESKIN1_BASE_RANGE { get; set; }

        public bool STRENGTHEN1_ENABLED { get; set; }
        public int STRENGTHEN1_BASE_MANACOST { get; set; }
        public float STRENGTHEN1_BASE_CASTTIME { get; set; }
        public float STRENGTHEN1_BASE_DURATION { get; set; }
        public float STRENGTHEN1_BASE_DAMAGE { get; set; }
        public float STRENGTHEN1_BASE_STATS { get; set; }
        public float STRENGTHEN1_BASE_RANGE { get; set; }

        public bool SWIFTNESS1_ENABLED { get; set; }
        public int SWIFTNESS1_BASE_MANACOST { get; set; }
        public float SWIFTNESS1_BASE_CASTTIME { get; set; }
        public float SWIFTNESS1_BASE_DURATION { get; set; }
        public float SWIFTNESS1_BASE_DAMAGE { get; set; }
        public float SWIFTNESS1_BASE_STATS { get; set; }
        public float SWIFTNESS1_BASE_RANGE { get; set; }

        public bool TINKERER1_ENABLED { get; set; }
        public int TINKERER1_BASE_MANACOST { get; set; }
        public float TINKERER1_BASE_CASTTIME { get; set; }
        public float TINKERER1_BASE_DURATION { get; set; }
        public float TINKERER1_BASE_DAMAGE { get; set; }
        public float TINKERER1_BASE_STATS { get; set; }
        public float TINKERER1_BASE_RANGE { get; set; }

        /// <summary>
        /// Tier-2 blocks begin here in declaration order, but only the names decide wire order.
        /// AGILITY2 therefore sits directly after AGILITY1 and before ARCANESIGHT1.
        /// </summary>
        public bool AGILITY2_ENABLED { get; set; }
        public int AGILITY2_BASE_MANACOST { get; set; }
        public float AGILITY2_BASE_CASTTIME { get; set; }
        public float AGILITY2_BASE_DURATION { get; set; }
        public float AGILITY2_BASE_DAMAGE { get; set; }
        public float AGILITY2_BASE_STATS { get; set; }
        public float AGILITY2_BASE_RANGE { get; set; }

        /// <summary>
        /// This group also declares tier-1 blocks such as ARCANESIGHT1, HEALINGSURGE1 and
        /// POLYMORPH1. A block's place in the file says nothing about its tier or its tags.
        /// </summary>
        public bool ARCANESIGHT1_ENABLED { get; set; }
        public int ARCANESIGHT1_BASE_MANACOST { get; set; }
        public float ARCANESIGHT1_BASE_CASTTIME { get; set; }
        public float ARCANESIGHT1_BASE_DURATION { get; set; }
        public float ARCANESIGHT1_BASE_DAMAGE { get; set; }
        public float ARCANESIGHT1_BASE_STATS { get; set; }
        public float ARCANESIGHT1_BASE_RANGE { get; set; }
        /// <summary>
        /// The block list is sent as a repeated string field, and element order and duplicates are
        /// kept. protobuf-net writes nothing for a null or empty array, and the receiver then
        /// leaves the property null. An empty list on the sender therefore arrives as null, and
        /// readers must handle null.
        /// </summary>
        public string[] ARCANESIGHT1_BASE_BLOCKS { get; set; }

        public bool BUTCHER2_ENABLED { get; set; }
        public int BUTCHER2_BASE_MANACOST { get; set; }
        public float BUTCHER2_BASE_CASTTIME { get; set; }
        public float BUTCHER2_BASE_DURATION { get; set; }
        public float BUTCHER2_BASE_DAMAGE { get; set; }
        public float BUTCHER2_BASE_STATS { get; set; }
        public float BUTCHER2_BASE_RANGE { get; set; }

        public bool EQUILIBRIUM2_ENABLED { get; set; }
        public int EQUILIBRIUM2_BASE_MANACOST { get; set; }
        public float EQUILIBRIUM2_BASE_CASTTIME { get; set; }
        public float EQUILIBRIUM2_BASE_DURATION { get; set; }
        public float EQUILIBRIUM2_BASE_DAMAGE { get; set; }
        public float EQUILIBRIUM2_BASE_STATS { get; set; }
        public float EQUILIBRIUM2_BASE_RANGE { get; set; }

        public bool EXCAVATION2_ENABLED { get; set; }
        public int EXCAVATION2_BASE_MANACOST { get; set; }
        public float EXCAVATION2_BASE_CASTTIME { get; set; }
        public float EXCAVATION2_BASE_DURATION { get; set; }
        public float EXCAVATION2_BASE_DAMAGE { get; set; }
        public float EXCAVATION2_BASE_STATS { get; set; }
        public float EXCAVATION2_BASE_RANGE { get; set; }

        public bool FLASHHEAL2_ENABLED { get; set; }
        public int FLASHHEAL2_BASE_MANACOST { get; set; }
        public float FLASHHEAL2_BASE_CASTTIME { get; set; }
        public float FLASHHEAL2_BASE_DURATION { get; set; }
        public float FLASHHEAL2_BASE_DAMAGE { get; set; }
        public float FLASHHEAL2_BASE_STATS { get; set; }
        public float FLASHHEAL2_BASE_RANGE { get; set; }

        /// <summary>
        /// HEALINGSURGE1 carries a tier-1 digit but is declared among the tier-2 blocks. On the
        /// wire it falls between FLASHHEAL2 and INTELLECT1.
        /// </summary>
        public bool HEALINGSURGE1_ENABLED { get; set; }
        public int HEALINGSURGE1_BASE_MANACOST { get; set; }
        public float HEALINGSURGE1_BASE_CASTTIME { get; set; }
        public float HEALINGSURGE1_BASE_DURATION { get; set; }
        public float HEALINGSURGE1_BASE_DAMAGE { get; set; }
        public float HEALINGSURGE1_BASE_STATS { get; set; }
        public float HEALINGSURGE1_BASE_RANGE { get; set; }

        public bool INTELLECT2_ENABLED { get; set; }
        public int INTELLECT2_BASE_MANACOST { get; set; }
        public float INTELLECT2_BASE_CASTTIME { get; set; }
        public float INTELLECT2_BASE_DURATION { get; set; }
        public float INTELLECT2_BASE_DAMAGE { get; set; }
        public float INTELLECT2_BASE_STATS { get; set; }
        public float INTELLECT2_BASE_RANGE { get; set; }

        public bool JUDGEMENT2_ENABLED { get; set; }
        public int JUDGEMENT2_BASE_MANACOST { get; set; }
        public float JUDGEMENT2_BASE_CASTTIME { get; set; }
        public float JUDGEMENT2_BASE_DURATION { get; set; }
        public float JUDGEMENT2_BASE_DAMAGE { get; set; }
        public float JUDGEMENT2_BASE_STATS { get; set; }
        public float JUDGEMENT2_BASE_RANGE { get; set; }

        public bool NOURISHINGAURA2_ENABLED { get; set; }
        public int NOURISHINGAURA2_BASE_MANACOST { get; set; }
        public float NOURISHINGAURA2_BASE_CASTTIME { get; set; }
        public float NOURISHINGAURA2_BASE_DURATION { get; set; }
        public float NOURISHINGAURA2_BASE_DAMAGE { get; set; }
        public float NOURISHINGAURA2_BASE_STATS { get; set; }
        public float NOURISHINGAURA2_BASE_RANGE { get; set; }

        public bool PLUNDER2_ENABLED { get; set; }
        public int PLUNDER2_BASE_MANACOST { get; set; }
        public float PLUNDER2_BASE_CASTTIME { get; set; }
        public float PLUNDER2_BASE_DURATION { get; set; }
        public float PLUNDER2_BASE_DAMAGE { get; set; }
        public float PLUNDER2_BASE_STATS { get; set; }
        public float PLUNDER2_BASE_RANGE { get; set; }

        public bool POLYMORPH1_ENABLED { get; set; }
        public int POLYMORPH1_BASE_MANACOST { get; set; }
        public float POLYMORPH1_BASE_CASTTIME { get; set; }
        public float POLYMORPH1_BASE_DURATION { get; set; }
        public float POLYMORPH1_BASE_DAMAGE { get; set; }
        public float POLYMORPH1_BASE_STATS { get; set; }
        public float POLYMORPH1_BASE_RANGE { get; set; }

        public bool PROSPERITY1_ENABLED { get; set; }
        public int PROSPERITY1_BASE_MANACOST { get; set; }
        public float PROSPERITY1_BASE_CASTTIME { get; set; }
        public float PROSPERITY1_BASE_DURATION { get; set; }
        public float PROSPERITY1_BASE_DAMAGE { get; set; }
        public float PROSPERITY1_BASE_STATS { get; set; }
        public float PROSPERITY1_BASE_RANGE { get; set; }

        public bool RAPIDSHOT2_ENABLED { get; set; }
        public int RAPIDSHOT2_BASE_MANACOST { get; set; }
        public float RAPIDSHOT2_BASE_CASTTIME { get; set; }
        public float RAPIDSHOT2_BASE_DURATION { get; set; }
        public float RAPIDSHOT2_BASE_DAMAGE { get; set; }
        public float RAPIDSHOT2_BASE_STATS { get; set; }
        public float RAPIDSHOT2_BASE_RANGE { get; set; }

        /// <summary>
        /// REGENERATION2 has its own copies of the common seven members and the four extras.
        /// Nothing in this class derives them from REGENERATION1, so the sender has to fill each
        /// one or it arrives as zero.
        /// </summary>
        public bool REGENERATION2_ENABLED { get; set; }
        public int REGENERATION2_BASE_MANACOST { get; set; }
        public float REGENERATION2_BASE_CASTTIME { get; set; }
        public float REGENERATION2_BASE_DURATION { get; set; }
        public float REGENERATION2_BASE_DAMAGE { get; set; }
        public float REGENERATION2_BASE_STATS { get; set; }
        public float REGENERATION2_BASE_RANGE { get; set; }
        public int REGENERATION2_BASE_BRIGHTNESS { get; set; }
        public long REGENERATION2_BASE_TIMETOLIVECOLLIDED { get; set; }
        public long REGENERATION2_BASE_TIMETOLIVEUNCOLLIDED { get; set; }
        public long REGENERATION2_BASE_TIMETOLIVEBUBBLE { get; set; }

        public bool REVIVE1_ENABLED { get; set; }
        public int REVIVE1_BASE_MANACOST { get; set; }
        public float REVIVE1_BASE_CASTTIME { get; set; }
        public float REVIVE1_BASE_DURATION { get; set; }
        public float REVIVE1_BASE_DAMAGE { get; set; }
        public float REVIVE1_BASE_STATS { get; set; }
        public float REVIVE1_BASE_RANGE { get; set; }

        public bool SILENTSTEPS2_ENABLED { get; set; }
        public int SILENTSTEPS2_BASE_MANACOST { get; set; }
        public float SILENTSTEPS2_BASE_CASTTIME { get; set; }
        public float SILENTSTEPS2_BASE_DURATION { get; set; }
        public float SILENTSTEPS2_BASE_DAMAGE { get; set; }
        public float SILENTSTEPS2_BASE_STATS { get; set; }
        public float SILENTSTEPS2_BASE_RANGE { get; set; }

        public bool SOARINGLEAP1_ENABLED { get; set; }
        public int SOARINGLEAP1_BASE_MANACOST { get; set; }
        public float SOARINGLEAP1_BASE_CASTTIME { get; set; }
        public float SOARINGLEAP1_BASE_DURATION { get; set; }
        public float SOARINGLEAP1_BASE_DAMAGE { get; set; }
        public float SOARINGLEAP1_BASE_STATS { get; set; }
        public float SOARINGLEAP1_BASE_RANGE { get; set; }

        public bool STONESKIN2_ENABLED { get; set; }
        public int STONESKIN2_BASE_MANACOST { get; set; }
        public float STONESKIN2_BASE_CASTTIME { get; set; }
        public float STONESKIN2_BASE_DURATION { get; set; }
        public float STONESKIN2_BASE_DAMAGE { get; set; }
        public float STONESKIN2_BASE_STATS { get; set; }
        public float STONESKIN2_BASE_RANGE { get; set; }

        public bool STRENGTHEN2_ENABLED { get; set; }
        public int STRENGTHEN2_BASE_MANACOST { get; set; }
        public float STRENGTHEN2_BASE_CASTTIME { get; set; }
        public float STRENGTHEN2_BASE_DURATION { get; set; }
        public float STRENGTHEN2_BASE_DAMAGE { get; set; }
        public float STRENGTHEN2_BASE_STATS { get; set; }
        public float STRENGTHEN2_BASE_RANGE { get; set; }

        public bool SWIFTNESS2_ENABLED { get; set; }
        public int SWIFTNESS2_BASE_MANACOST { get; set; }
        public float SWIFTNESS2_BASE_CASTTIME { get; set; }
        public float SWIFTNESS2_BASE_DURATION { get; set; }
        public float SWIFTNESS2_BASE_DAMAGE { get; set; }
        public float SWIFTNESS2_BASE_STATS { get; set; }
        public float SWIFTNESS2_BASE_RANGE { get; set; }

        /// <summary>
        /// TEMPERANCE1 sorts after SWIFTNESS2 and before TINKERER1. Its tags sit there even though
        /// it is declared after the TINKERER1 block.
        /// </summary>
        public bool TEMPERANCE1_ENABLED { get; set; }
        public int TEMPERANCE1_BASE_MANACOST { get; set; }
        public float TEMPERANCE1_BASE_CASTTIME { get; set; }
        public float TEMPERANCE1_BASE_DURATION { get; set; }
        public float TEMPERANCE1_BASE_DAMAGE { get; set; }
        public float TEMPERANCE1_BASE_STATS { get; set; }
        public float TEMPERANCE1_BASE_RANGE { get; set; }

        /// <summary>
        /// TINKERER2_ENABLED has the name that sorts last of all here, so it takes the highest tag.
        /// A new property whose name sorts after it would get a fresh tag at the end without
        /// shifting any existing one.
        /// </summary>
        public bool TINKERER2_ENABLED { get; set; }
        public int TINKERER2_BASE_MANACOST { get; set; }
        public float TINKERER2_BASE_CASTTIME { get; set; }
        public float TINKERER2_BASE_DURATION { get; set; }
        public float TINKERER2_BASE_DAMAGE { get; set; }
        public float TINKERER2_BASE_STATS { get; set; }
        public float TINKERER2_BASE_RANGE { get; set; }
    }
}
