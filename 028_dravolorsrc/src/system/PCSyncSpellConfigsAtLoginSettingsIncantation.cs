/*
 * Carries one flat record of spell settings from server to client through protobuf-net, which
 * serializes every public property of the class below without any per-member attributes. Each
 * group repeats one shape: an enabled flag, an integer mana cost, then five float base values for
 * cast time, duration, damage, stats and range. Nothing here computes or checks values, so
 * whatever the sender assigns before serializing is what the receiver reads back. Both ends must
 * compile the same set of property names, because the wire tags come from those names alone.
 */
using ProtoBuf;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.Client.NoObf;
using Vintagestory.GameContent;
namespace dravolor.src.system
{
    /// <summary>
    /// With ImplicitFields.AllPublic, protobuf-net numbers the public members itself, sorting them
    /// alphabetically by name and counting from one, so declaration order in this file has no
    /// effect on the wire. Adding, removing or renaming any property shifts the tag of every
    /// property that sorts after it. For example, a new FEATHERFALL2 group would renumber every
    /// FLY1 and later entry, and a peer built without it would read values into the wrong
    /// properties. Deserialization creates instances through the implicit parameterless constructor
    /// and fills them through the public setters, so both must stay public.
    /// </summary>
    [global::ProtoBuf.ProtoContractAttribute(ImplicitFields = global::ProtoBuf.ImplicitFields.AllPublic)]
    public class PCSyncSpellConfigsAtLoginSettingsIncantation
    {
        /// <summary>
        /// A property left at false or 0 may be skipped on the wire, yet it still arrives as false
        /// or 0, because a freshly created instance starts with those defaults.
        /// </summary>
        public bool DISPEL1_ENABLED { get; set; }

        /// <summary>
        /// Mana cost is the only integer in each group and travels as a varint, while the floats
        /// travel as fixed 32-bit values. Changing this type on one side only would give a peer
        /// still built with int a value it cannot decode as the same number.
        /// </summary>
        public int DISPEL1_BASE_MANACOST { get; set; }

        /// <summary>
        /// No scaling is applied in this class, so a cast time assigned as 2.5 on the sender is
        /// read as 2.5 on the receiver.
        /// </summary>
        public float DISPEL1_BASE_CASTTIME { get; set; }

        public float DISPEL1_BASE_DURATION { get; set; }

        public float DISPEL1_BASE_DAMAGE { get; set; }

        public float DISPEL1_BASE_STATS { get; set; }

        public float DISPEL1_BASE_RANGE { get; set; }

        /// <summary>
        /// Each spell rank is spelled out as its own seven properties rather than as an entry in a
        /// list or dictionary. Supporting another spell or rank therefore means adding all seven
        /// names here, in both the server and the client builds.
        /// </summary>
        public bool ENDLESSBREATH1_ENABLED { get; set; }

        public int ENDLESSBREATH1_BASE_MANACOST { get; set; }

        public float ENDLESSBREATH1_BASE_CASTTIME { get; set; }

        public float ENDLESSBREATH1_BASE_DURATION { get; set; }

        public float ENDLESSBREATH1_BASE_DAMAGE { get; set; }

        public float ENDLESSBREATH1_BASE_STATS { get; set; }

        public float ENDLESSBREATH1_BASE_RANGE { get; set; }

        /// <summary>
        /// On the wire FEATHERFALL1 sorts before FLY1, even though FLY1 is declared much further
        /// down, because tags follow name order and not position in the file.
        /// </summary>
        public bool FEATHERFALL1_ENABLED { get; set; }

        public int FEATHERFALL1_BASE_MANACOST { get; set; }

        public float FEATHERFALL1_BASE_CASTTIME { get; set; }

        public float FEATHERFALL1_BASE_DURATION { get; set; }

        public float FEATHERFALL1_BASE_DAMAGE { get; set; }

        public float FEATHERFALL1_BASE_STATS { get; set; }

        public float FEATHERFALL1_BASE_RANGE { get; set; }

        public bool GIFTOFTHEMAGE1_ENABLED { get; set; }

        public int GIFTOFTHEMAGE1_BASE_MANACOST { get; set; }

        public float GIFTOFTHEMAGE1_BASE_CASTTIME { get; set; }

        public float GIFTOFTHEMAGE1_BASE_DURATION { get; set; }

        public float GIFTOFTHEMAGE1_BASE_DAMAGE { get; set; }

        public float GIFTOFTHEMAGE1_BASE_STATS { get; set; }

        public float GIFTOFTHEMAGE1_BASE_RANGE { get; set; }

        /// <summary>
        /// Floats are single precision, so a setting such as 0.1 arrives as the nearest 32-bit
        /// value, about 0.100000001, not as an exact decimal. Comparisons against literal constants
        /// should allow for that.
        /// </summary>
        public bool LAVAWALKING1_ENABLED { get; set; }

        public int LAVAWALKING1_BASE_MANACOST { get; set; }

        public float LAVAWALKING1_BASE_CASTTIME { get; set; }

        public float LAVAWALKING1_BASE_DURATION { get; set; }

        public float LAVAWALKING1_BASE_DAMAGE { get; set; }

        public float LAVAWALKING1_BASE_STATS { get; set; }

        public float LAVAWALKING1_BASE_RANGE { get; set; }

        public bool MARKOFTHEZEPHYR1_ENABLED { get; set; }

        public int MARKOFTHEZEPHYR1_BASE_MANACOST { get; set; }

        public float MARKOFTHEZEPHYR1_BASE_CASTTIME { get; set; }

        public float MARKOFTHEZEPHYR1_BASE_DURATION { get; set; }

        public float MARKOFTHEZEPHYR1_BASE_DAMAGE { get; set; }

        public float MARKOFTHEZEPHYR1_BASE_STATS { get; set; }

        public float MARKOFTHEZEPHYR1_BASE_RANGE { get; set; }

        /// <summary>
        /// RESISTEARTH1 sorts before RESISTELEMENTS1 on the wire, since A comes before L, although
        /// it is declared after it. Moving a group within the file changes nothing, but renaming it
        /// can reorder tags.
        /// </summary>
        public bool RESISTELEMENTS1_ENABLED { get; set; }

        public int RESISTELEMENTS1_BASE_MANACOST { get; set; }

        public float RESISTELEMENTS1_BASE_CASTTIME { get; set; }

        public float RESISTELEMENTS1_BASE_DURATION { get; set; }

        public float RESISTELEMENTS1_BASE_DAMAGE { get; set; }

        public float RESISTELEMENTS1_BASE_STATS { get; set; }

        public float RESISTELEMENTS1_BASE_RANGE { get; set; }

        public bool RESISTFIRE1_ENABLED { get; set; }

        public int RESISTFIRE1_BASE_MANACOST { get; set; }

        public float RESISTFIRE1_BASE_CASTTIME { get; set; }

        public float RESISTFIRE1_BASE_DURATION { get; set; }

        public float RESISTFIRE1_BASE_DAMAGE { get; set; }

        public float RESISTFIRE1_BASE_STATS { get; set; }

        public float RESISTFIRE1_BASE_RANGE { get; set; }

        public bool RESISTWATER1_ENABLED { get; set; }

        public int RESISTWATER1_BASE_MANACOST { get; set; }

        public float RESISTWATER1_BASE_CASTTIME { get; set; }

        public float RESISTWATER1_BASE_DURATION { get; set; }

        public float RESISTWATER1_BASE_DAMAGE { get; set; }

        public float RESISTWATER1_BASE_STATS { get; set; }

        public float RESISTWATER1_BASE_RANGE { get; set; }

        public bool RESISTWIND1_ENABLED { get; set; }

        public int RESISTWIND1_BASE_MANACOST { get; set; }

        public float RESISTWIND1_BASE_CASTTIME { get; set; }

        public float RESISTWIND1_BASE_DURATION { get; set; }

        public float RESISTWIND1_BASE_DAMAGE { get; set; }

        public float RESISTWIND1_BASE_STATS { get; set; }

        public float RESISTWIND1_BASE_RANGE { get; set; }

        public bool RESISTEARTH1_ENABLED { get; set; }

        public int RESISTEARTH1_BASE_MANACOST { get; set; }

        public float RESISTEARTH1_BASE_CASTTIME { get; set; }

        public float RESISTEARTH1_BASE_DURATION { get; set; }

        public float RESISTEARTH1_BASE_DAMAGE { get; set; }

        public float RESISTEARTH1_BASE_STATS { get; set; }

        public float RESISTEARTH1_BASE_RANGE { get; set; }

        public bool RESISTLIGHTNING1_ENABLED { get; set; }

        public int RESISTLIGHTNING1_BASE_MANACOST { get; set; }

        public float RESISTLIGHTNING1_BASE_CASTTIME { get; set; }

        public float RESISTLIGHTNING1_BASE_DURATION { get; set; }

        public float RESISTLIGHTNING1_BASE_DAMAGE { get; set; }

        public float RESISTLIGHTNING1_BASE_STATS { get; set; }

        public float RESISTLIGHTNING1_BASE_RANGE { get; set; }

        public bool RESISTFROST1_ENABLED { get; set; }

        public int RESISTFROST1_BASE_MANACOST { get; set; }

        public float RESISTFROST1_BASE_CASTTIME { get; set; }

        public float RESISTFROST1_BASE_DURATION { get; set; }

        public float RESISTFROST1_BASE_DAMAGE { get; set; }

        public float RESISTFROST1_BASE_STATS { get; set; }

        public float RESISTFROST1_BASE_RANGE { get; set; }

        public bool RESISTNATURE1_ENABLED { get; set; }

        public int RESISTNATURE1_BASE_MANACOST { get; set; }

        public float RESISTNATURE1_BASE_CASTTIME { get; set; }

        public float RESISTNATURE1_BASE_DURATION { get; set; }

        public float RESISTNATURE1_BASE_DAMAGE { get; set; }

        public float RESISTNATURE1_BASE_STATS { get; set; }

        public float RESISTNATURE1_BASE_RANGE { get; set; }

        public bool RESISTARCANE1_ENABLED { get; set; }

        public int RESISTARCANE1_BASE_MANACOST { get; set; }

        public float RESISTARCANE1_BASE_CASTTIME { get; set; }

        public float RESISTARCANE1_BASE_DURATION { get; set; }

        public float RESISTARCANE1_BASE_DAMAGE { get; set; }

        public float RESISTARCANE1_BASE_STATS { get; set; }

        public float RESISTARCANE1_BASE_RANGE { get; set; }

        /// <summary>
        /// SIPHON2, declared far below, sorts directly after this group on the wire. Tag order
        /// ignores the split between the rank-one and rank-two sections of this file.
        /// </summary>
        public bool SIPHON1_ENABLED { get; set; }

        public int SIPHON1_BASE_MANACOST { get; set; }

        public float SIPHON1_BASE_CASTTIME { get; set; }

        public float SIPHON1_BASE_DURATION { get; set; }

        public float SIPHON1_BASE_DAMAGE { get; set; }

        public float SIPHON1_BASE_STATS { get; set; }

        public float SIPHON1_BASE_RANGE { get; set; }

        public bool SHADOWSTEP1_ENABLED { get; set; }

        public int SHADOWSTEP1_BASE_MANACOST { get; set; }

        public float SHADOWSTEP1_BASE_CASTTIME { get; set; }

        public float SHADOWSTEP1_BASE_DURATION { get; set; }

        public float SHADOWSTEP1_BASE_DAMAGE { get; set; }

        public float SHADOWSTEP1_BASE_STATS { get; set; }

        public float SHADOWSTEP1_BASE_RANGE { get; set; }

        public bool SURFACEASCENT1_ENABLED { get; set; }

        public int SURFACEASCENT1_BASE_MANACOST { get; set; }

        public float SURFACEASCENT1_BASE_CASTTIME { get; set; }

        public float SURFACEASCENT1_BASE_DURATION { get; set; }

        public float SURFACEASCENT1_BASE_DAMAGE { get; set; }

        public float SURFACEASCENT1_BASE_STATS { get; set; }

        public float SURFACEASCENT1_BASE_RANGE { get; set; }

        public bool TEMPORALFUNNEL1_ENABLED { get; set; }

        public int TEMPORALFUNNEL1_BASE_MANACOST { get; set; }

        public float TEMPORALFUNNEL1_BASE_CASTTIME { get; set; }

        public float TEMPORALFUNNEL1_BASE_DURATION { get; set; }

        public float TEMPORALFUNNEL1_BASE_DAMAGE { get; set; }

        public float TEMPORALFUNNEL1_BASE_STATS { get; set; }

        public float TEMPORALFUNNEL1_BASE_RANGE { get; set; }

        public bool WATERWALKING1_ENABLED { get; set; }

        public int WATERWALKING1_BASE_MANACOST { get; set; }

        public float WATERWALKING1_BASE_CASTTIME { get; set; }

        public float WATERWALKING1_BASE_DURATION { get; set; }

        public float WATERWALKING1_BASE_DAMAGE { get; set; }

        public float WATERWALKING1_BASE_STATS { get; set; }

        public float WATERWALKING1_BASE_RANGE { get; set; }

        /// <summary>
        /// The second-rank groups start here. Rank is encoded only in the property name, so the
        /// receiver tells ranks apart by which property it reads, not by any value inside the
        /// message.
        /// </summary>
        public bool DISPEL2_ENABLED { get; set; }

        public int DISPEL2_BASE_MANACOST { get; set; }

        public float DISPEL2_BASE_CASTTIME { get; set; }

        public float DISPEL2_BASE_DURATION { get; set; }

        public float DISPEL2_BASE_DAMAGE { get; set; }

        public float DISPEL2_BASE_STATS { get; set; }

        public float DISPEL2_BASE_RANGE { get; set; }

        /// <summary>
        /// This class holds no FLY2 properties, so a second rank of this spell would have nothing
        /// here to carry its settings. A rank-one spell is declared among the rank-two groups,
        /// which is harmless because position has no effect on the wire.
        /// </summary>
        public bool FLY1_ENABLED { get; set; }

        public int FLY1_BASE_MANACOST { get; set; }

        public float FLY1_BASE_CASTTIME { get; set; }

        public float FLY1_BASE_DURATION { get; set; }

        public float FLY1_BASE_DAMAGE { get; set; }

        public float FLY1_BASE_STATS { get; set; }

        public float FLY1_BASE_RANGE { get; set; }

        public bool GIFTOFTHEMAGE2_ENABLED { get; set; }

        public int GIFTOFTHEMAGE2_BASE_MANACOST { get; set; }

        public float GIFTOFTHEMAGE2_BASE_CASTTIME { get; set; }

        public float GIFTOFTHEMAGE2_BASE_DURATION { get; set; }

        public float GIFTOFTHEMAGE2_BASE_DAMAGE { get; set; }

        public float GIFTOFTHEMAGE2_BASE_STATS { get; set; }

        public float GIFTOFTHEMAGE2_BASE_RANGE { get; set; }

        /// <summary>
        /// Only some resist spells get a second-rank group: elements, fire, water, wind, earth,
        /// lightning, frost, nature and arcane each appear twice, and every added pair must keep
        /// identical suffixes so both ranks follow the same seven-field shape.
        /// </summary>
        public bool RESISTELEMENTS2_ENABLED { get; set; }

        public int RESISTELEMENTS2_BASE_MANACOST { get; set; }

        public float RESISTELEMENTS2_BASE_CASTTIME { get; set; }

        public float RESISTELEMENTS2_BASE_DURATION { get; set; }

        public float RESISTELEMENTS2_BASE_DAMAGE { get; set; }

        public float RESISTELEMENTS2_BASE_STATS { get; set; }

        public float RESISTELEMENTS2_BASE_RANGE { get; set; }

        public bool RESISTFIRE2_ENABLED { get; set; }

        public int RESISTFIRE2_BASE_MANACOST { get; set; }

        public float RESISTFIRE2_BASE_CASTTIME { get; set; }

        public float RESISTFIRE2_BASE_DURATION { get; set; }

        public float RESISTFIRE2_BASE_DAMAGE { get; set; }

        public float RESISTFIRE2_BASE_STATS { get; set; }

        public float RESISTFIRE2_BASE_RANGE { get; set; }

        public bool RESISTWATER2_ENABLED { get; set; }

        public int RESISTWATER2_BASE_MANACOST { get; set; }

        public float RESISTWATER2_BASE_CASTTIME { get; set; }

        public float RESISTWATER2_BASE_DURATION { get; set; }

        public float RESISTWATER2_BASE_DAMAGE { get; set; }

        public float RESISTWATER2_BASE_STATS { get; set; }

        public float RESISTWATER2_BASE_RANGE { get; set; }

        public bool RESISTWIND2_ENABLED { get; set; }

        public int RESISTWIND2_BASE_MANACOST { get; set; }

        public float RESISTWIND2_BASE_CASTTIME { get; set; }

        public float RESISTWIND2_BASE_DURATION { get; set; }

        public float RESISTWIND2_BASE_DAMAGE { get; set; }

        public float RESISTWIND2_BASE_STATS { get; set; }

        public float RESISTWIND2_BASE_RANGE { get; set; }

        public bool RESISTEARTH2_ENABLED { get; set; }

        public int RESISTEARTH2_BASE_MANACOST { get; set; }

        public float RESISTEARTH2_BASE_CASTTIME { get; set; }

        public float RESISTEARTH2_BASE_DURATION { get; set; }

        public float RESISTEARTH2_BASE_DAMAGE { get; set; }

        public float RESISTEARTH2_BASE_STATS { get; set; }

        public float RESISTEARTH2_BASE_RANGE { get; set; }

        public bool RESISTLIGHTNING2_ENABLED { get; set; }

        public int RESISTLIGHTNING2_BASE_MANACOST { get; set; }

        public float RESISTLIGHTNING2_BASE_CASTTIME { get; set; }

        public float RESISTLIGHTNING2_BASE_DURATION { get; set; }

        public float RESISTLIGHTNING2_BASE_DAMAGE { get; set; }

        public float RESISTLIGHTNING2_BASE_STATS { get; set; }

        public float RESISTLIGHTNING2_BASE_RANGE { get; set; }

        public bool RESISTFROST2_ENABLED { get; set; }

        public int RESISTFROST2_BASE_MANACOST { get; set; }

        public float RESISTFROST2_BASE_CASTTIME { get; set; }

        public float RESISTFROST2_BASE_DURATION { get; set; }

        public float RESISTFROST2_BASE_DAMAGE { get; set; }

        public float RESISTFROST2_BASE_STATS { get; set; }

        public float RESISTFROST2_BASE_RANGE { get; set; }

        public bool RESISTNATURE2_ENABLED { get; set; }

        public int RESISTNATURE2_BASE_MANACOST { get; set; }

        public float RESISTNATURE2_BASE_CASTTIME { get; set; }

        public float RESISTNATURE2_BASE_DURATION { get; set; }

        public float RESISTNATURE2_BASE_DAMAGE { get; set; }

        public float RESISTNATURE2_BASE_STATS { get; set; }

        public float RESISTNATURE2_BASE_RANGE { get; set; }

        public bool RESISTARCANE2_ENABLED { get; set; }

        public int RESISTARCANE2_BASE_MANACOST { get; set; }

        public float RESISTARCANE2_BASE_CASTTIME { get; set; }

        public float RESISTARCANE2_BASE_DURATION { get; set; }

        public float RESISTARCANE2_BASE_DAMAGE { get; set; }

        public float RESISTARCANE2_BASE_STATS { get; set; }

        public float RESISTARCANE2_BASE_RANGE { get; set; }

        /// <summary>
        /// RIFTWALKER1 sorts between RESISTWIND and SACRIFICE on the wire. Any new name sorting
        /// into that range would shift the tags of every group from RIFTWALKER1 onward.
        /// </summary>
        public bool RIFTWALKER1_ENABLED { get; set; }

        public int RIFTWALKER1_BASE_MANACOST { get; set; }

        public float RIFTWALKER1_BASE_CASTTIME { get; set; }

        public float RIFTWALKER1_BASE_DURATION { get; set; }

        public float RIFTWALKER1_BASE_DAMAGE { get; set; }

        public float RIFTWALKER1_BASE_STATS { get; set; }

        public float RIFTWALKER1_BASE_RANGE { get; set; }

        /// <summary>
        /// The damage, stats and range floats here have the same types as in every other group,
        /// whether or not a spell uses them. Unused values still occupy a tag and travel when they
        /// are non-zero.
        /// </summary>
        public bool SACRIFICE1_ENABLED { get; set; }

        public int SACRIFICE1_BASE_MANACOST { get; set; }

        public float SACRIFICE1_BASE_CASTTIME { get; set; }

        public float SACRIFICE1_BASE_DURATION { get; set; }

        public float SACRIFICE1_BASE_DAMAGE { get; set; }

        public float SACRIFICE1_BASE_STATS { get; set; }

        public float SACRIFICE1_BASE_RANGE { get; set; }

        public bool SIPHON2_ENABLED { get; set; }

        public int SIPHON2_BASE_MANACOST { get; set; }

        public float SIPHON2_BASE_CASTTIME { get; set; }

        public float SIPHON2_BASE_DURATION { get; set; }

        public float SIPHON2_BASE_DAMAGE { get; set; }

        public float SIPHON2_BASE_STATS { get; set; }

        public float SIPHON2_BASE_RANGE { get; set; }

        /// <summary>
        /// SURFACEASCENT2 sorts right after SURFACEASCENT1. Renaming either group would move both
        /// relative to the tags of SIPHON, SHADOWSTEP and TEMPORALFUNNEL.
        /// </summary>
        public bool SURFACEASCENT2_ENABLED { get; set; }

        public int SURFACEASCENT2_BASE_MANACOST { get; set; }

        public float SURFACEASCENT2_BASE_CASTTIME { get; set; }

        public float SURFACEASCENT2_BASE_DURATION { get; set; }

        public float SURFACEASCENT2_BASE_DAMAGE { get; set; }

        public float SURFACEASCENT2_BASE_STATS { get; set; }

        public float SURFACEASCENT2_BASE_RANGE { get; set; }

        /// <summary>
        /// TEMPORALFUNNEL2 follows TEMPORALFUNNEL1 on the wire and precedes TIDERUNNER1, because
        /// digits sort before letters, so 2 comes before R.
        /// </summary>
        public bool TEMPORALFUNNEL2_ENABLED { get; set; }

        public int TEMPORALFUNNEL2_BASE_MANACOST { get; set; }

        public float TEMPORALFUNNEL2_BASE_CASTTIME { get; set; }

        public float TEMPORALFUNNEL2_BASE_DURATION { get; set; }

        public float TEMPORALFUNNEL2_BASE_DAMAGE { get; set; }

        public float TEMPORALFUNNEL2_BASE_STATS { get; set; }

        public float TEMPORALFUNNEL2_BASE_RANGE { get; set; }

        /// <summary>
        /// TIDERUNNER1 has a single rank here, like the other spells that first appear in this
        /// section.
        /// </summary>
        public bool TIDERUNNER1_ENABLED { get; set; }

        public int TIDERUNNER1_BASE_MANACOST { get; set; }

        public float TIDERUNNER1_BASE_CASTTIME { get; set; }

        public float TIDERUNNER1_BASE_DURATION { get; set; }

        public float TIDERUNNER1_BASE_DAMAGE { get; set; }

        public float TIDERUNNER1_BASE_STATS { get; set; }

        public float TIDERUNNER1_BASE_RANGE { get; set; }

        /// <summary>
        /// The four groups beginning with W close the alphabetical order: WALLSTRIDER,
        /// WATERWALKING, WHISPERINGVOID, then WRAITHWALK.
        /// </summary>
        public bool WALLSTRIDER1_ENABLED { get; set; }

        public int WALLSTRIDER1_BASE_MANACOST { get; set; }

        public float WALLSTRIDER1_BASE_CASTTIME { get; set; }

        public float WALLSTRIDER1_BASE_DURATION { get; set; }

        public float WALLSTRIDER1_BASE_DAMAGE { get; set; }

        public float WALLSTRIDER1_BASE_STATS { get; set; }

        public float WALLSTRIDER1_BASE_RANGE { get; set; }

        public bool WHISPERINGVOID1_ENABLED { get; set; }

        public int WHISPERINGVOID1_BASE_MANACOST { get; set; }

        public float WHISPERINGVOID1_BASE_CASTTIME { get; set; }

        public float WHISPERINGVOID1_BASE_DURATION { get; set; }

        public float WHISPERINGVOID1_BASE_DAMAGE { get; set; }

        public float WHISPERINGVOID1_BASE_STATS { get; set; }

        public float WHISPERINGVOID1_BASE_RANGE { get; set; }

        /// <summary>
        /// The class has 41 groups of seven, 287 public properties in total, and
        /// WRAITHWALK1_ENABLED sorts last of them, since E follows B and WR follows WH. Under
        /// implicit numbering from one it therefore takes tag 287. Only an addition whose name
        /// sorts after it, such as a group beginning with X, leaves every existing tag unchanged.
        /// </summary>
        public bool WRAITHWALK1_ENABLED { get; set; }

        public int WRAITHWALK1_BASE_MANACOST { get; set; }

        public float WRAITHWALK1_BASE_CASTTIME { get; set; }

        public float WRAITHWALK1_BASE_DURATION { get; set; }

        public float WRAITHWALK1_BASE_DAMAGE { get; set; }

        public float WRAITHWALK1_BASE_STATS { get; set; }

        /// <summary>
        /// Range is the last member declared, but like every other property its tag comes from its
        /// name, placing it just before WRAITHWALK1_ENABLED in wire order.
        /// </summary>
        public float WRAITHWALK1_BASE_RANGE { get; set; }
    }
}
