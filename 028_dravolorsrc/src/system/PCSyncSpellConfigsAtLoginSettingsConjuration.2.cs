/*
 * Carries one flat set of spell tuning values, grouped by a shared name prefix such as BARRIER1 or
 * SUMMONOBJECTAXE2. Each group holds an on/off flag, an integer mana cost, and float cast time,
 * duration, damage and stats values, and some groups add range, brightness or time-to-live values.
 * The class has no methods: callers fill it through the public setters and protobuf-net writes it
 * out. The reading side builds a fresh instance and fills it from the stream. Wire tags come from
 * member names, not declaration order, so the comment headers and block order do not affect the
 * encoded form, but a rename, insert or removal can.
 */
namespace dravolor.src.system;

using System.ComponentModel;
using ProtoBuf;


/// <summary>
/// ImplicitFields.AllPublic makes protobuf-net number every public property and public field by
/// itself, in alphabetical order of name, starting at tag 1. A member's place in that order is
/// therefore its tag. For example, adding BARRIER1_BASE_COOLDOWN would sort it between
/// BARRIER1_BASE_CASTTIME and BARRIER1_BASE_DAMAGE. That would raise the tag of every member
/// sorting after it by one, so both ends must use the same member list. The reader builds instances
/// through the implicit parameterless constructor, which adding a constructor with parameters would
/// take away.
/// </summary>
[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
public class PCSyncSpellConfigsAtLoginSettingsConjuration
{

    // BARRIER1
    public bool BARRIER1_ENABLED { get; set; }
    
    /// <summary>
    /// In every group the _ENABLED flag sorts after all the _BASE_ names, since E follows B, so it
    /// takes the highest tag of its group. Like every int here, this cost is written as a varint. A
    /// cost of 0 is left out, and the reader keeps the 0 its new instance already holds. A negative
    /// cost still round-trips but takes ten bytes on the wire.
    /// </summary>
    public int BARRIER1_BASE_MANACOST { get; set; }
    
    /// <summary>
    /// Floats go on the wire as fixed four-byte values, a different wire type from the int varints.
    /// Turning this member into an int, or an int member into a float, means a peer using the other
    /// definition meets a field whose wire type does not match its member. A cast time of 0 is
    /// skipped like any other zero.
    /// </summary>
    public float BARRIER1_BASE_CASTTIME { get; set; }
    
    public float BARRIER1_BASE_DURATION { get; set; }
    
    public float BARRIER1_BASE_DAMAGE { get; set; }
    
    /// <summary>
    /// BARRIER1 stops at its stats value and has no range or time-to-live member, the same shape
    /// BARRIER2 has further down.
    /// </summary>
    public float BARRIER1_BASE_STATS { get; set; }
    
    
    // CORPSESWAP1
    public bool CORPSESWAP1_ENABLED { get; set; }
    
    /// <summary>
    /// CORPSESWAP1 adds a range but, unlike the SUMMONOBJECT groups, carries no time-to-live value.
    /// Its name sorts right after both BARRIER groups, so its tags follow BARRIER2's.
    /// </summary>
    public int CORPSESWAP1_BASE_MANACOST { get; set; } 
    
    public float CORPSESWAP1_BASE_CASTTIME { get; set; } 
    
    public float CORPSESWAP1_BASE_DURATION { get; set; } 
    
    public float CORPSESWAP1_BASE_DAMAGE { get; set; } 
    
    public float CORPSESWAP1_BASE_STATS { get; set; } 
    
    /// <summary>
    /// A range of 0, like every zero here, is not written, so the reader cannot tell a sent 0 from
    /// a missing value; both leave 0.
    /// </summary>
    public float CORPSESWAP1_BASE_RANGE { get; set; }
    
    // RUNEOFEXPLOSION1
    public bool RUNEOFEXPLOSION1_ENABLED { get; set; }
    
    public int RUNEOFEXPLOSION1_BASE_MANACOST { get; set; } 
    
    public float RUNEOFEXPLOSION1_BASE_CASTTIME { get; set; } 
    
    public float RUNEOFEXPLOSION1_BASE_DURATION { get; set; } 
    
    public float RUNEOFEXPLOSION1_BASE_DAMAGE { get; set; } 
    
    public float RUNEOFEXPLOSION1_BASE_STATS { get; set; } 
    
    public float RUNEOFEXPLOSION1_BASE_RANGE { get; set; }
    
    /// <summary>
    /// The time-to-live members are int, not float, so they travel as varints like the mana cost.
    /// RUNEOFEXPLOSION2 below repeats this group's shape member for member, and its tags sit right
    /// after these.
    /// </summary>
    public int RUNEOFEXPLOSION1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    // SUMMONCORPSE1
    public bool SUMMONCORPSE1_ENABLED { get; set; }
    
    /// <summary>
    /// SUMMONCORPSE1 has a range but no time-to-live. Its name sorts first among the SUMMON groups,
    /// so its tags follow RUNEOFEXPLOSION2's and come before SUMMONERSSOUL1's, wherever the blocks
    /// are declared.
    /// </summary>
    public int SUMMONCORPSE1_BASE_MANACOST { get; set; }
    
    public float SUMMONCORPSE1_BASE_CASTTIME { get; set; } 
    
    public float SUMMONCORPSE1_BASE_DURATION { get; set; }

    public float SUMMONCORPSE1_BASE_DAMAGE { get; set; }
    
    public float SUMMONCORPSE1_BASE_STATS { get; set; }
    
    public float SUMMONCORPSE1_BASE_RANGE { get; set; }
    
    
    // SUMMONLIGHT1
    public bool SUMMONLIGHT1_ENABLED { get; set; }
    
    /// <summary>
    /// SUMMONLIGHT1 has no range. In its place it carries a brightness value and two time-to-live
    /// values.
    /// </summary>
    public int SUMMONLIGHT1_BASE_MANACOST { get; set; }
    
    public float SUMMONLIGHT1_BASE_CASTTIME { get; set; }
    
    public float SUMMONLIGHT1_BASE_DURATION { get; set; }
    
    public float SUMMONLIGHT1_BASE_DAMAGE { get; set; }
    
    public float SUMMONLIGHT1_BASE_STATS { get; set; }
    
    /// <summary>
    /// Brightness is an int, so it is sent as a varint. A brightness of 0 is left out and read back
    /// as 0.
    /// </summary>
    public int SUMMONLIGHT1_BASE_BRIGHTNESS { get; set; }
    
    public int SUMMONLIGHT1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    /// <summary>
    /// The uncollided time-to-live is a long, while the collided one is an int. Both are varints on
    /// the wire, so widening the int member to long keeps its wire type, whereas switching either
    /// one to float does not.
    /// </summary>
    public long SUMMONLIGHT1_BASE_TIMETOLIVEUNCOLLIDED { get; set; }
    
    
    // SUMMONOBJECTAXE1
    public bool SUMMONOBJECTAXE1_ENABLED { get; set; }
    
    /// <summary>
    /// SUMMONOBJECTAXE1 has the shape most SUMMONOBJECT groups share: the common five values plus a
    /// range and a collided time-to-live, with no brightness.
    /// </summary>
    public int SUMMONOBJECTAXE1_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTAXE1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTAXE1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTAXE1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTAXE1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTAXE1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTAXE1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTBAG1
    public bool SUMMONOBJECTBAG1_ENABLED { get; set; }
    
    public int SUMMONOBJECTBAG1_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTBAG1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTBAG1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTBAG1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTBAG1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTBAG1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTBAG1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTFOOD1
    public bool SUMMONOBJECTFOOD1_ENABLED { get; set; }
    
    /// <summary>
    /// This is a public field, not a property, but AllPublic still puts it in the contract and
    /// sorts it by name like the rest. protobuf-net leaves out values equal to the declared default
    /// when it writes, and the receiver builds a new instance, so this initializer runs first. The
    /// declared default matches the initializer, so a server value of 0 is sent and the client takes it.
    /// </summary>
    [DefaultValue(14)]
    public int SUMMONOBJECTFOOD1_BASE_MANACOST = 14;
    
    /// <summary>
    /// The initializer and the DefaultValue above must change together. For example, with
    /// DefaultValue(14) and an initializer of 20, a server value of 14 is left out and the client
    /// keeps 20. The food cast time and the rest of this group have no initializer and keep the
    /// plain zero default.
    /// </summary>
    public float SUMMONOBJECTFOOD1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTFOOD1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTFOOD1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTFOOD1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTFOOD1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTFOOD1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTHOE1
    public bool SUMMONOBJECTHOE1_ENABLED { get; set; }
    
    /// <summary>
    /// Same rule as the food cost above: only a server value equal to this initializer, 10, is not
    /// written, so a server value of 0 still reaches the client.
    /// </summary>
    [DefaultValue(10)]
    public int SUMMONOBJECTHOE1_BASE_MANACOST = 10;
    
    /// <summary>
    /// Only the hoe cost has a DefaultValue. Its cast time and the other members of this group are
    /// left out when they are 0, and the reader's new instance supplies that same 0.
    /// </summary>
    public float SUMMONOBJECTHOE1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTHOE1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTHOE1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTHOE1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTHOE1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTHOE1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTKNIFE1
    public bool SUMMONOBJECTKNIFE1_ENABLED { get; set; }
    
    public int SUMMONOBJECTKNIFE1_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTKNIFE1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTKNIFE1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTKNIFE1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTKNIFE1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTKNIFE1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTKNIFE1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTPICKAXE1
    public bool SUMMONOBJECTPICKAXE1_ENABLED { get; set; }
    
    /// <summary>
    /// SUMMONOBJECTPICKAXE1 has no brightness member, unlike SUMMONOBJECTPICKAXE2 further down. The
    /// groups are separate names with separate tags, so adding brightness here would shift the tag
    /// of everything sorting after it, PICKAXE2's members included.
    /// </summary>
    public int SUMMONOBJECTPICKAXE1_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTPICKAXE1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTPICKAXE1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTPICKAXE1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTPICKAXE1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTPICKAXE1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTPICKAXE1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTSAW1
    public bool SUMMONOBJECTSAW1_ENABLED { get; set; }
    
    /// <summary>
    /// SUMMONOBJECTSAW1 likewise has no brightness, while SUMMONOBJECTSAW2 does. Both sort before
    /// the shovel groups because SA comes before SH.
    /// </summary>
    public int SUMMONOBJECTSAW1_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTSAW1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTSAW1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTSAW1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTSAW1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTSAW1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTSAW1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTSHOVEL1
    public bool SUMMONOBJECTSHOVEL1_ENABLED { get; set; }
    
    /// <summary>
    /// Same rule as the food cost: when the server holds 0, the client ends up with 0 rather than
    /// 14.
    /// </summary>
    [DefaultValue(14)]
    public int SUMMONOBJECTSHOVEL1_BASE_MANACOST = 14;
    
    /// <summary>
    /// The food and shovel costs both default to 14, but they are separate members with separate
    /// DefaultValue attributes, so changing one pair leaves the other as it is.
    /// </summary>
    public float SUMMONOBJECTSHOVEL1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTSHOVEL1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTSHOVEL1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTSHOVEL1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTSHOVEL1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTSHOVEL1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTWEAPON1
    public bool SUMMONOBJECTWEAPON1_ENABLED { get; set; }
    
    /// <summary>
    /// SUMMONOBJECTWEAPON1 sorts between SUMMONOBJECTWATERWEAPON1 and SUMMONOBJECTWINDWEAPON1,
    /// because WA comes before WE and WE before WI. Its tags therefore sit between theirs.
    /// </summary>
    public int SUMMONOBJECTWEAPON1_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTWEAPON1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTWEAPON1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTWEAPON1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTWEAPON1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTWEAPON1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTFIREWEAPON1
    public bool SUMMONOBJECTFIREWEAPON1_ENABLED { get; set; }
    
    /// <summary>
    /// Each elemental SUMMONOBJECT weapon group has the standard SUMMONOBJECT shape of range plus
    /// collided time-to-live. Each gets its own tags, placed by its full prefix.
    /// </summary>
    public int SUMMONOBJECTFIREWEAPON1_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTFIREWEAPON1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTFIREWEAPON1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTFIREWEAPON1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTFIREWEAPON1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTFIREWEAPON1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTFIREWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTWATERWEAPON1
    public bool SUMMONOBJECTWATERWEAPON1_ENABLED { get; set; }
    
    public int SUMMONOBJECTWATERWEAPON1_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTWATERWEAPON1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTWATERWEAPON1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTWATERWEAPON1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTWATERWEAPON1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTWATERWEAPON1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTWATERWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTWINDWEAPON1
    public bool SUMMONOBJECTWINDWEAPON1_ENABLED { get; set; }
    
    public int SUMMONOBJECTWINDWEAPON1_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTWINDWEAPON1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTWINDWEAPON1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTWINDWEAPON1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTWINDWEAPON1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTWINDWEAPON1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTWINDWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTEARTHWEAPON1
    public bool SUMMONOBJECTEARTHWEAPON1_ENABLED { get; set; }
    
    /// <summary>
    /// SUMMONOBJECTEARTHWEAPON1 sorts before SUMMONOBJECTFIREWEAPON1 and SUMMONOBJECTFOOD1. Its
    /// tags come earlier than theirs even though it is declared later.
    /// </summary>
    public int SUMMONOBJECTEARTHWEAPON1_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTEARTHWEAPON1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTEARTHWEAPON1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTEARTHWEAPON1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTEARTHWEAPON1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTEARTHWEAPON1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTEARTHWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTLIGHTNINGWEAPON1
    public bool SUMMONOBJECTLIGHTNINGWEAPON1_ENABLED { get; set; }
    
    public int SUMMONOBJECTLIGHTNINGWEAPON1_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTLIGHTNINGWEAPON1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTLIGHTNINGWEAPON1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTLIGHTNINGWEAPON1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTLIGHTNINGWEAPON1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTLIGHTNINGWEAPON1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTLIGHTNINGWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTFROSTWEAPON1
    public bool SUMMONOBJECTFROSTWEAPON1_ENABLED { get; set; }
    
    public int SUMMONOBJECTFROSTWEAPON1_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTFROSTWEAPON1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTFROSTWEAPON1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTFROSTWEAPON1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTFROSTWEAPON1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTFROSTWEAPON1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTFROSTWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTNATUREWEAPON1
    public bool SUMMONOBJECTNATUREWEAPON1_ENABLED { get; set; }
    
    public int SUMMONOBJECTNATUREWEAPON1_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTNATUREWEAPON1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTNATUREWEAPON1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTNATUREWEAPON1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTNATUREWEAPON1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTNATUREWEAPON1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTNATUREWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTARCANEWEAPON1
    public bool SUMMONOBJECTARCANEWEAPON1_ENABLED { get; set; }
    
    /// <summary>
    /// SUMMONOBJECTARCANEWEAPON1 takes lower tags than SUMMONOBJECTAXE1, because AR sorts before
    /// AX, even though it is declared long after it.
    /// </summary>
    public int SUMMONOBJECTARCANEWEAPON1_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTARCANEWEAPON1_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTARCANEWEAPON1_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTARCANEWEAPON1_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTARCANEWEAPON1_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTARCANEWEAPON1_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTARCANEWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONERSSOUL1
    public bool SUMMONERSSOUL1_ENABLED { get; set; }
    
    /// <summary>
    /// SUMMONERSSOUL1 and SUMMONERSSOUL2 sort next to each other, after SUMMONCORPSE1 and before
    /// SUMMONLIGHT1. A member added to either group shifts the tags of every SUMMONLIGHT and
    /// SUMMONOBJECT member.
    /// </summary>
    public int SUMMONERSSOUL1_BASE_MANACOST { get; set; }
    
    public float SUMMONERSSOUL1_BASE_CASTTIME { get; set; }
    
    public float SUMMONERSSOUL1_BASE_DURATION { get; set; }
    
    public float SUMMONERSSOUL1_BASE_DAMAGE { get; set; }
    
    public float SUMMONERSSOUL1_BASE_STATS { get; set; }
    
    public float SUMMONERSSOUL1_BASE_RANGE { get; set; }
    
    public int SUMMONERSSOUL1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // ANIMATEOBJECT1
    public bool ANIMATEOBJECT1_ENABLED { get; set; }
    
    public int ANIMATEOBJECT1_BASE_MANACOST { get; set; }
    
    /// <summary>
    /// ANIMATEOBJECT1_BASE_CASTTIME sorts before every other name here, so it takes tag 1. Any new
    /// member whose name sorts ahead of it moves every tag in the contract.
    /// </summary>
    public float ANIMATEOBJECT1_BASE_CASTTIME { get; set; }
    
    public float ANIMATEOBJECT1_BASE_DURATION { get; set; }
    
    public float ANIMATEOBJECT1_BASE_DAMAGE { get; set; }
    
    public float ANIMATEOBJECT1_BASE_STATS { get; set; }
    
    public float ANIMATEOBJECT1_BASE_RANGE { get; set; }
    
    public int ANIMATEOBJECT1_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // BARRIER2
    public bool BARRIER2_ENABLED { get; set; }
    
    /// <summary>
    /// BARRIER2 is declared far below BARRIER1, but its members sort directly after
    /// BARRIER1_ENABLED, so its tags fall between BARRIER1's and CORPSESWAP1's.
    /// </summary>
    public int BARRIER2_BASE_MANACOST { get; set; }
    
    public float BARRIER2_BASE_CASTTIME { get; set; }
    
    public float BARRIER2_BASE_DURATION { get; set; }
    
    public float BARRIER2_BASE_DAMAGE { get; set; }
    
    public float BARRIER2_BASE_STATS { get; set; }
    
    
    // DUPLICATE1
    public bool DUPLICATE1_ENABLED { get; set; }
    
    /// <summary>
    /// DUPLICATE1 has a range but no time-to-live. Its name sorts between CORPSESWAP1 and
    /// RUNEOFEXPLOSION1, so that is where its tags land.
    /// </summary>
    public int DUPLICATE1_BASE_MANACOST { get; set; }
    
    public float DUPLICATE1_BASE_CASTTIME { get; set; }
    
    public float DUPLICATE1_BASE_DURATION { get; set; }
    
    public float DUPLICATE1_BASE_DAMAGE { get; set; }
    
    public float DUPLICATE1_BASE_STATS { get; set; }
    
    public float DUPLICATE1_BASE_RANGE { get; set; }
    
    
    // RUNEOFEXPLOSION2
    public bool RUNEOFEXPLOSION2_ENABLED { get; set; }
    
    public int RUNEOFEXPLOSION2_BASE_MANACOST { get; set; }
    
    public float RUNEOFEXPLOSION2_BASE_CASTTIME { get; set; }
    
    public float RUNEOFEXPLOSION2_BASE_DURATION { get; set; }
    
    public float RUNEOFEXPLOSION2_BASE_DAMAGE { get; set; }
    
    public float RUNEOFEXPLOSION2_BASE_STATS { get; set; }
    
    public float RUNEOFEXPLOSION2_BASE_RANGE { get; set; }
    
    public int RUNEOFEXPLOSION2_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONLIGHT2
    public bool SUMMONLIGHT2_ENABLED { get; set; }
    
    /// <summary>
    /// SUMMONLIGHT2 has the same shape as SUMMONLIGHT1, including the long uncollided time-to-live,
    /// and its tags follow SUMMONLIGHT1's directly.
    /// </summary>
    public int SUMMONLIGHT2_BASE_MANACOST { get; set; }
    
    public float SUMMONLIGHT2_BASE_CASTTIME { get; set; }
    
    public float SUMMONLIGHT2_BASE_DURATION { get; set; }
    
    public float SUMMONLIGHT2_BASE_DAMAGE { get; set; }
    
    public float SUMMONLIGHT2_BASE_STATS { get; set; }
    
    public int SUMMONLIGHT2_BASE_BRIGHTNESS { get; set; }
    
    public int SUMMONLIGHT2_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    public long SUMMONLIGHT2_BASE_TIMETOLIVEUNCOLLIDED { get; set; }
    

    // SUMMONOBJECTAXE2
    public bool SUMMONOBJECTAXE2_ENABLED { get; set; }
    
    public int SUMMONOBJECTAXE2_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTAXE2_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTAXE2_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTAXE2_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTAXE2_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTAXE2_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTAXE2_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTFOOD2
    public bool SUMMONOBJECTFOOD2_ENABLED { get; set; }
    
    /// <summary>
    /// Unlike SUMMONOBJECTFOOD1, this cost is a plain property with no initializer or DefaultValue.
    /// A fresh instance holds 0, and a server value of 0 is not written.
    /// </summary>
    public int SUMMONOBJECTFOOD2_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTFOOD2_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTFOOD2_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTFOOD2_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTFOOD2_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTFOOD2_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTFOOD2_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTHOE2
    public bool SUMMONOBJECTHOE2_ENABLED { get; set; }
    
    /// <summary>
    /// The same holds for the HOE2 cost: it has the zero default, unlike the HOE1 field with its
    /// initializer of 10.
    /// </summary>
    public int SUMMONOBJECTHOE2_BASE_MANACOST { get; set; }
    
    public float SUMMONOBJECTHOE2_BASE_CASTTIME { get; set; }
    
    public float SUMMONOBJECTHOE2_BASE_DURATION { get; set; }
    
    public float SUMMONOBJECTHOE2_BASE_DAMAGE { get; set; }
    
    public float SUMMONOBJECTHOE2_BASE_STATS { get; set; }
    
    public float SUMMONOBJECTHOE2_BASE_RANGE { get; set; }
    
    public int SUMMONOBJECTHOE2_BASE_TIMETOLIVECOLLIDED { get; set; }
    
    
    // SUMMONOBJECTKNIFE2
    public bool SUMMONOBJECTKNIFE2_ENABLED { get; set; }

    public int SUMMONOBJECTKNIFE2_BASE_MANACOST { get; set; }

    public float SUMMONOBJECTKNIFE2_BASE_CASTTIME { get; set; }

    public float SUMMONOBJECTKNIFE2_BASE_DURATION { get; set; }

    public float SUMMONOBJECTKNIFE2_BASE_DAMAGE { get; set; }

    public float SUMMONOBJECTKNIFE2_BASE_STATS { get; set; }

    public float SUMMONOBJECTKNIFE2_BASE_RANGE { get; set; }

    public int SUMMONOBJECTKNIFE2_BASE_TIMETOLIVECOLLIDED { get; set; }
    

    // SUMMONOBJECTPICKAXE2
    public bool SUMMONOBJECTPICKAXE2_ENABLED { get; set; }

    public int SUMMONOBJECTPICKAXE2_BASE_MANACOST { get; set; }

    public float SUMMONOBJECTPICKAXE2_BASE_CASTTIME { get; set; }

    public float SUMMONOBJECTPICKAXE2_BASE_DURATION { get; set; }

    public float SUMMONOBJECTPICKAXE2_BASE_DAMAGE { get; set; }

    public float SUMMONOBJECTPICKAXE2_BASE_STATS { get; set; }

    public float SUMMONOBJECTPICKAXE2_BASE_RANGE { get; set; }

    /// <summary>
    /// SUMMONOBJECTPICKAXE2 adds a brightness value that SUMMONOBJECTPICKAXE1 lacks. Within the
    /// group, _BASE_BRIGHTNESS sorts after _BASE_DURATION and before _BASE_MANACOST, and the tags
    /// follow that order.
    /// </summary>
    public int SUMMONOBJECTPICKAXE2_BASE_BRIGHTNESS { get; set; }

    public int SUMMONOBJECTPICKAXE2_BASE_TIMETOLIVECOLLIDED { get; set; }
    

    // SUMMONOBJECTSAW2
    public bool SUMMONOBJECTSAW2_ENABLED { get; set; }

    public int SUMMONOBJECTSAW2_BASE_MANACOST { get; set; }

    public float SUMMONOBJECTSAW2_BASE_CASTTIME { get; set; }

    public float SUMMONOBJECTSAW2_BASE_DURATION { get; set; }

    public float SUMMONOBJECTSAW2_BASE_DAMAGE { get; set; }

    public float SUMMONOBJECTSAW2_BASE_STATS { get; set; }

    public float SUMMONOBJECTSAW2_BASE_RANGE { get; set; }

    /// <summary>
    /// SUMMONOBJECTSAW2 carries brightness as well, so code moving values between SAW1 and SAW2 has
    /// this one member with no counterpart in SAW1.
    /// </summary>
    public int SUMMONOBJECTSAW2_BASE_BRIGHTNESS { get; set; }

    public int SUMMONOBJECTSAW2_BASE_TIMETOLIVECOLLIDED { get; set; }
    

    // SUMMONOBJECTSHOVEL2
    public bool SUMMONOBJECTSHOVEL2_ENABLED { get; set; }
    
    /// <summary>
    /// The SHOVEL2 cost has the zero default, unlike the SHOVEL1 field with its initializer and
    /// DefaultValue of 14.
    /// </summary>
    public int SUMMONOBJECTSHOVEL2_BASE_MANACOST { get; set; }

    public float SUMMONOBJECTSHOVEL2_BASE_CASTTIME { get; set; }

    public float SUMMONOBJECTSHOVEL2_BASE_DURATION { get; set; }

    public float SUMMONOBJECTSHOVEL2_BASE_DAMAGE { get; set; }

    public float SUMMONOBJECTSHOVEL2_BASE_STATS { get; set; }

    public float SUMMONOBJECTSHOVEL2_BASE_RANGE { get; set; }

    public int SUMMONOBJECTSHOVEL2_BASE_TIMETOLIVECOLLIDED { get; set; }
    

    // SUMMONOBJECTWEAPON2
    public bool SUMMONOBJECTWEAPON2_ENABLED { get; set; }
    
    /// <summary>
    /// SUMMONOBJECTWEAPON2 follows the standard SUMMONOBJECT shape without brightness, unlike the
    /// ULTIMATEWEAPON groups that sort just before the W-named groups.
    /// </summary>
    public int SUMMONOBJECTWEAPON2_BASE_MANACOST { get; set; }

    public float SUMMONOBJECTWEAPON2_BASE_CASTTIME { get; set; }

    public float SUMMONOBJECTWEAPON2_BASE_DURATION { get; set; }

    public float SUMMONOBJECTWEAPON2_BASE_DAMAGE { get; set; }

    public float SUMMONOBJECTWEAPON2_BASE_STATS { get; set; }

    public float SUMMONOBJECTWEAPON2_BASE_RANGE { get; set; }

    public int SUMMONOBJECTWEAPON2_BASE_TIMETOLIVECOLLIDED { get; set; }
    

    // SUMMONOBJECTULTIMATEWEAPONFIRE1
    public bool SUMMONOBJECTULTIMATEWEAPONFIRE1_ENABLED { get; set; }

    /// <summary>
    /// Every SUMMONOBJECTULTIMATEWEAPON group carries brightness alongside range and a collided
    /// time-to-live. Their shared prefix sorts after SUMMONOBJECTSHOVEL2 and before
    /// SUMMONOBJECTWATERWEAPON1. Among themselves they order as ARCANE, EARTH, FIRE, FROST,
    /// LIGHTNING, NATURE, WATER, WIND, not in declaration order.
    /// </summary>
    public int SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_MANACOST { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_CASTTIME { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_DURATION { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_DAMAGE { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_STATS { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_RANGE { get; set; }

    /// <summary>
    /// Brightness is an int varint here too. A 0 is omitted on write and comes back as 0.
    /// </summary>
    public int SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_BRIGHTNESS { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_TIMETOLIVECOLLIDED { get; set; }
    

    // SUMMONOBJECTULTIMATEWEAPONWATER1
    public bool SUMMONOBJECTULTIMATEWEAPONWATER1_ENABLED { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_MANACOST { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_CASTTIME { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_DURATION { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_DAMAGE { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_STATS { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_RANGE { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_BRIGHTNESS { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_TIMETOLIVECOLLIDED { get; set; }
    

    // SUMMONOBJECTULTIMATEWEAPONWIND1
    public bool SUMMONOBJECTULTIMATEWEAPONWIND1_ENABLED { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_MANACOST { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_CASTTIME { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_DURATION { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_DAMAGE { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_STATS { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_RANGE { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_BRIGHTNESS { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_TIMETOLIVECOLLIDED { get; set; }
    

    // SUMMONOBJECTULTIMATEWEAPONEARTH1
    public bool SUMMONOBJECTULTIMATEWEAPONEARTH1_ENABLED { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_MANACOST { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_CASTTIME { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_DURATION { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_DAMAGE { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_STATS { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_RANGE { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_BRIGHTNESS { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_TIMETOLIVECOLLIDED { get; set; }
    

    // SUMMONOBJECTULTIMATEWEAPONLIGHTNING1
    public bool SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_ENABLED { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_MANACOST { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_CASTTIME { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_DURATION { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_DAMAGE { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_STATS { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_RANGE { get; set; }

    /// <summary>
    /// As in every group, the flag, mana cost, brightness and time-to-live are varints, and the
    /// remaining float members are fixed four-byte values.
    /// </summary>
    public int SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_BRIGHTNESS { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_TIMETOLIVECOLLIDED { get; set; }
    

    // SUMMONOBJECTULTIMATEWEAPONFROST1
    public bool SUMMONOBJECTULTIMATEWEAPONFROST1_ENABLED { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_MANACOST { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_CASTTIME { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_DURATION { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_DAMAGE { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_STATS { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_RANGE { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_BRIGHTNESS { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_TIMETOLIVECOLLIDED { get; set; }
    

    // SUMMONOBJECTULTIMATEWEAPONNATURE1
    public bool SUMMONOBJECTULTIMATEWEAPONNATURE1_ENABLED { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_MANACOST { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_CASTTIME { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_DURATION { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_DAMAGE { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_STATS { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_RANGE { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_BRIGHTNESS { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_TIMETOLIVECOLLIDED { get; set; }
    

    // SUMMONOBJECTULTIMATEWEAPONARCANE1
    public bool SUMMONOBJECTULTIMATEWEAPONARCANE1_ENABLED { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_MANACOST { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_CASTTIME { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_DURATION { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_DAMAGE { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_STATS { get; set; }

    public float SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_RANGE { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_BRIGHTNESS { get; set; }

    public int SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_TIMETOLIVECOLLIDED { get; set; }
    

    // SUMMONPORTAL1
    public bool SUMMONPORTAL1_ENABLED { get; set; }

    /// <summary>
    /// SUMMONPORTAL1 has no range. It uses a plain _BASE_TIMETOLIVE name instead of a collided one,
    /// and that different name gives the member its own tag rather than matching the collided
    /// members elsewhere.
    /// </summary>
    public int SUMMONPORTAL1_BASE_MANACOST { get; set; }

    public float SUMMONPORTAL1_BASE_CASTTIME { get; set; }

    public float SUMMONPORTAL1_BASE_DURATION { get; set; }

    public float SUMMONPORTAL1_BASE_DAMAGE { get; set; }

    public float SUMMONPORTAL1_BASE_STATS { get; set; }
    
    /// <summary>
    /// The portal's time-to-live is an int varint. A value of 0 is not written and reads back as 0.
    /// </summary>
    public int SUMMONPORTAL1_BASE_TIMETOLIVE { get; set; }
    

    // SUMMONVOIDVAULT1
    public bool SUMMONVOIDVAULT1_ENABLED { get; set; }

    public int SUMMONVOIDVAULT1_BASE_MANACOST { get; set; }

    public float SUMMONVOIDVAULT1_BASE_CASTTIME { get; set; }

    public float SUMMONVOIDVAULT1_BASE_DURATION { get; set; }

    public float SUMMONVOIDVAULT1_BASE_DAMAGE { get; set; }

    public float SUMMONVOIDVAULT1_BASE_STATS { get; set; }
    
    /// <summary>
    /// SUMMONVOIDVAULT1_ENABLED sorts after every other name in the class, so it holds the highest
    /// tag. Only a new member whose name sorts after it leaves every existing tag where it is.
    /// </summary>
    public int SUMMONVOIDVAULT1_BASE_TIMETOLIVE { get; set; }
    

    // SUMMONERSSOUL2
    public bool SUMMONERSSOUL2_ENABLED { get; set; }

    /// <summary>
    /// SUMMONERSSOUL2 repeats SUMMONERSSOUL1's shape, and its tags come straight after
    /// SUMMONERSSOUL1_ENABLED.
    /// </summary>
    public int SUMMONERSSOUL2_BASE_MANACOST { get; set; }

    public float SUMMONERSSOUL2_BASE_CASTTIME { get; set; }

    public float SUMMONERSSOUL2_BASE_DURATION { get; set; }

    public float SUMMONERSSOUL2_BASE_DAMAGE { get; set; }

    public float SUMMONERSSOUL2_BASE_STATS { get; set; }

    public float SUMMONERSSOUL2_BASE_RANGE { get; set; }

    public int SUMMONERSSOUL2_BASE_TIMETOLIVECOLLIDED { get; set; }
    

    // ANIMATEOBJECT2
    public bool ANIMATEOBJECT2_ENABLED { get; set; }

    /// <summary>
    /// ANIMATEOBJECT2 mirrors ANIMATEOBJECT1, and its members take the tags right after
    /// ANIMATEOBJECT1_ENABLED.
    /// </summary>
    public int ANIMATEOBJECT2_BASE_MANACOST { get; set; }

    public float ANIMATEOBJECT2_BASE_CASTTIME { get; set; }

    public float ANIMATEOBJECT2_BASE_DURATION { get; set; }

    public float ANIMATEOBJECT2_BASE_DAMAGE { get; set; }

    public float ANIMATEOBJECT2_BASE_STATS { get; set; }

    public float ANIMATEOBJECT2_BASE_RANGE { get; set; }

    /// <summary>
    /// Adding a member to ANIMATEOBJECT1, or removing one, shifts every tag from here onward,
    /// because every other group sorts after both ANIMATEOBJECT groups.
    /// </summary>
    public int ANIMATEOBJECT2_BASE_TIMETOLIVECOLLIDED { get; set; }
    
}
