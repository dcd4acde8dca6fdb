/*
 * Holds one flat set of conjuration spell values that protobuf-net turns into a single message,
 * with no methods, so a sender fills the members and a receiver reads them back unchanged. Members
 * come in groups, one per spell. Each group is an enabled flag, an int mana cost and five float
 * base values for cast time, duration, damage, stats and range, and some groups add brightness or
 * lifetime values. Because ImplicitFields.AllPublic is used, every public property and public
 * field is serialized, and the wire numbers come from the members themselves rather than from
 * explicit tags. A fresh instance holds false and zero everywhere except three mana-cost fields
 * that start at 14, 10 and 14.
 */
using System.ComponentModel;
using ProtoBuf;

namespace dravolor.src.system
{
    /// <summary>
    /// With ImplicitFields.AllPublic and no ProtoMember attributes, protobuf-net gives each public
    /// property and field a tag number by ordering the member names. Adding, removing or renaming
    /// any member can therefore renumber others. The sending and receiving sides must be built from
    /// the identical class, or values land in the wrong members without any error. Public fields
    /// are included as well as properties, so the three plain fields below travel with the rest.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncSpellConfigsAtLoginSettingsConjuration
    {
        //B1
        public bool BARRIER1_ENABLED { get; set; }

        /// <summary>
        /// Every group begins with its ENABLED flag and then this mana cost. On a new instance the
        /// flag is false and the numbers are 0, so a spell reads as disabled and free unless the
        /// sender assigns each member of its group. Mana cost is an int, so only whole amounts are
        /// carried.
        /// </summary>
        public int BARRIER1_BASE_MANACOST { get; set; }

        /// <summary>
        /// Cast time, duration, damage, stats and range are floats in every group. A value such as
        /// 1.5 round-trips exactly as set, and no member here validates its input, so negatives or
        /// NaN reach the receiver as sent.
        /// </summary>
        public float BARRIER1_BASE_CASTTIME { get; set; }

        public float BARRIER1_BASE_DURATION { get; set; }

        public float BARRIER1_BASE_DAMAGE { get; set; }

        public float BARRIER1_BASE_STATS { get; set; }

        /// <summary>
        /// The barrier group ends at range. Unlike the rune and summon groups further down, it
        /// carries no brightness or lifetime value.
        /// </summary>
        public float BARRIER1_BASE_RANGE { get; set; }

        //C1
        public bool CORPSESWAP1_ENABLED { get; set; }

        /// <summary>
        /// Corpse swap uses the same seven-member layout as the barrier group, again with no
        /// lifetime value.
        /// </summary>
        public int CORPSESWAP1_BASE_MANACOST { get; set; }

        public float CORPSESWAP1_BASE_CASTTIME { get; set; }

        public float CORPSESWAP1_BASE_DURATION { get; set; }

        public float CORPSESWAP1_BASE_DAMAGE { get; set; }

        public float CORPSESWAP1_BASE_STATS { get; set; }

        public float CORPSESWAP1_BASE_RANGE { get; set; }

        //RE1
        public bool RUNEOFEXPLOSION1_ENABLED { get; set; }

        /// <summary>
        /// The first rune group repeats the shared seven values and adds one int lifetime for the
        /// collided case.
        /// </summary>
        public int RUNEOFEXPLOSION1_BASE_MANACOST { get; set; }

        public float RUNEOFEXPLOSION1_BASE_CASTTIME { get; set; }

        public float RUNEOFEXPLOSION1_BASE_DURATION { get; set; }

        public float RUNEOFEXPLOSION1_BASE_DAMAGE { get; set; }

        public float RUNEOFEXPLOSION1_BASE_STATS { get; set; }

        public float RUNEOFEXPLOSION1_BASE_RANGE { get; set; }

        /// <summary>
        /// As an int, this lifetime holds at most 2,147,483,647 in whatever unit its reader
        /// applies. The same name and type recur in most summon groups below.
        /// </summary>
        public int RUNEOFEXPLOSION1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //S1
        public bool SUMMONCORPSE1_ENABLED { get; set; }

        /// <summary>
        /// Summon corpse follows the plain seven-member layout, with no lifetime or brightness
        /// value.
        /// </summary>
        public int SUMMONCORPSE1_BASE_MANACOST { get; set; }

        public float SUMMONCORPSE1_BASE_CASTTIME { get; set; }

        public float SUMMONCORPSE1_BASE_DURATION { get; set; }

        public float SUMMONCORPSE1_BASE_DAMAGE { get; set; }

        public float SUMMONCORPSE1_BASE_STATS { get; set; }

        public float SUMMONCORPSE1_BASE_RANGE { get; set; }

        //SL1
        public bool SUMMONLIGHT1_ENABLED { get; set; }

        /// <summary>
        /// The first summon light group has three extras after the shared seven: brightness, a
        /// collided lifetime and an uncollided lifetime of a wider type.
        /// </summary>
        public int SUMMONLIGHT1_BASE_MANACOST { get; set; }

        public float SUMMONLIGHT1_BASE_CASTTIME { get; set; }

        public float SUMMONLIGHT1_BASE_DURATION { get; set; }

        public float SUMMONLIGHT1_BASE_DAMAGE { get; set; }

        public float SUMMONLIGHT1_BASE_STATS { get; set; }

        public float SUMMONLIGHT1_BASE_RANGE { get; set; }

        /// <summary>
        /// Brightness is a whole number. No range is enforced here, so any int the sender sets is
        /// passed through.
        /// </summary>
        public int SUMMONLIGHT1_BASE_BRIGHTNESS { get; set; }

        public int SUMMONLIGHT1_BASE_TIMETOLIVECOLLIDED { get; set; }

        /// <summary>
        /// The uncollided lifetime is a long while the collided one above is an int. Copying it
        /// into an int needs an explicit cast, and any value above 2,147,483,647 would not fit.
        /// Both are written as variable-length integers by default, so small values take the same
        /// few bytes either way.
        /// </summary>
        public long SUMMONLIGHT1_BASE_TIMETOLIVEUNCOLLIDED { get; set; }

        //SAX1
        public bool SUMMONOBJECTAXE1_ENABLED { get; set; }

        /// <summary>
        /// The summoned tool and weapon groups from here to the arrow group mostly share one
        /// layout: the seven shared members plus an int collided lifetime.
        /// </summary>
        public int SUMMONOBJECTAXE1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTAXE1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTAXE1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTAXE1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTAXE1_BASE_STATS { get; set; }

        public float SUMMONOBJECTAXE1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTAXE1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SBAG1
        public bool SUMMONOBJECTBAG1_ENABLED { get; set; }

        /// <summary>
        /// The bag group has exactly the axe layout: the flag, the seven shared values and one
        /// collided lifetime.
        /// </summary>
        public int SUMMONOBJECTBAG1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTBAG1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTBAG1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTBAG1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTBAG1_BASE_STATS { get; set; }

        public float SUMMONOBJECTBAG1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTBAG1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SFOOD1
        public bool SUMMONOBJECTFOOD1_ENABLED { get; set; }

        /// <summary>
        /// In the first food group, the mana cost is not a property beside the flag. It is a plain
        /// field declared after the lifetime, so this group's properties run straight from cast
        /// time to lifetime.
        /// </summary>
        public float SUMMONOBJECTFOOD1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTFOOD1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTFOOD1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTFOOD1_BASE_STATS { get; set; }

        public float SUMMONOBJECTFOOD1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTFOOD1_BASE_TIMETOLIVECOLLIDED { get; set; }
        /// <summary>
        /// This plain field starts at 14 on every new instance, while the neighbouring properties
        /// start at 0. The value stays 14 until something assigns it. Because
        /// ImplicitFields.AllPublic covers public fields, it is still part of the message.
        /// </summary>
        [DefaultValue(14)]
        public int SUMMONOBJECTFOOD1_BASE_MANACOST = 14;


        //SOHE1
        public bool SUMMONOBJECTHOE1_ENABLED { get; set; }

        /// <summary>
        /// The first hoe group uses the same arrangement as the first food group, with its mana
        /// cost held in a field after the lifetime.
        /// </summary>
        public float SUMMONOBJECTHOE1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTHOE1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTHOE1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTHOE1_BASE_STATS { get; set; }

        public float SUMMONOBJECTHOE1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTHOE1_BASE_TIMETOLIVECOLLIDED { get; set; }

        /// <summary>
        /// This field starts at 10 on a new instance and is serialized like the properties. If a
        /// sender assigns no other value, a receiver building its own instance also sees 10.
        /// </summary>
        [DefaultValue(10)]
        public int SUMMONOBJECTHOE1_BASE_MANACOST = 10;


        //SK1
        public bool SUMMONOBJECTKNIFE1_ENABLED { get; set; }

        /// <summary>
        /// The knife group returns to the usual order, with mana cost as a property directly after
        /// the flag and no starting value.
        /// </summary>
        public int SUMMONOBJECTKNIFE1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTKNIFE1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTKNIFE1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTKNIFE1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTKNIFE1_BASE_STATS { get; set; }

        public float SUMMONOBJECTKNIFE1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTKNIFE1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SP1
        public bool SUMMONOBJECTPICKAXE1_ENABLED { get; set; }

        /// <summary>
        /// The first pickaxe group has the plain tool layout. Its second-tier counterpart below
        /// adds a brightness value that this one lacks.
        /// </summary>
        public int SUMMONOBJECTPICKAXE1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTPICKAXE1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTPICKAXE1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTPICKAXE1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTPICKAXE1_BASE_STATS { get; set; }

        public float SUMMONOBJECTPICKAXE1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTPICKAXE1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SSAW1
        public bool SUMMONOBJECTSAW1_ENABLED { get; set; }

        /// <summary>
        /// The first saw group likewise has no brightness. That value appears only on the
        /// second-tier saw.
        /// </summary>
        public int SUMMONOBJECTSAW1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTSAW1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTSAW1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTSAW1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTSAW1_BASE_STATS { get; set; }

        public float SUMMONOBJECTSAW1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTSAW1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SSHO1
        public bool SUMMONOBJECTSHOVEL1_ENABLED { get; set; }

        /// <summary>
        /// The first shovel group is the third group with its mana cost moved to a field, declared
        /// just after the collided lifetime.
        /// </summary>
        public float SUMMONOBJECTSHOVEL1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTSHOVEL1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTSHOVEL1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTSHOVEL1_BASE_STATS { get; set; }

        public float SUMMONOBJECTSHOVEL1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTSHOVEL1_BASE_TIMETOLIVECOLLIDED { get; set; }
        /// <summary>
        /// Like the food field, this starts at 14 on every new instance and is sent as part of the
        /// message because it is public.
        /// </summary>
        [DefaultValue(14)]
        public int SUMMONOBJECTSHOVEL1_BASE_MANACOST = 14;

        //SWEA1
        public bool SUMMONOBJECTWEAPON1_ENABLED { get; set; }

        /// <summary>
        /// The generic summoned weapon group uses the standard tool layout. The elemental weapon
        /// groups that follow repeat it member for member, changing only the name.
        /// </summary>
        public int SUMMONOBJECTWEAPON1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTWEAPON1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTWEAPON1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTWEAPON1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTWEAPON1_BASE_STATS { get; set; }

        public float SUMMONOBJECTWEAPON1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOWF1
        public bool SUMMONOBJECTFIREWEAPON1_ENABLED { get; set; }

        /// <summary>
        /// Each elemental weapon group has its own flag and numbers. Disabling one element's weapon
        /// leaves the others and the generic weapon group untouched.
        /// </summary>
        public int SUMMONOBJECTFIREWEAPON1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTFIREWEAPON1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTFIREWEAPON1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTFIREWEAPON1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTFIREWEAPON1_BASE_STATS { get; set; }

        public float SUMMONOBJECTFIREWEAPON1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTFIREWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOWW1
        public bool SUMMONOBJECTWATERWEAPON1_ENABLED { get; set; }

        /// <summary>
        /// The water weapon members are independent of the fire weapon members above. A receiver
        /// reads each element's values only from its own group.
        /// </summary>
        public int SUMMONOBJECTWATERWEAPON1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTWATERWEAPON1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTWATERWEAPON1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTWATERWEAPON1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTWATERWEAPON1_BASE_STATS { get; set; }

        public float SUMMONOBJECTWATERWEAPON1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTWATERWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOWW1
        public bool SUMMONOBJECTWINDWEAPON1_ENABLED { get; set; }

        /// <summary>
        /// Wind weapon values, with the same eight-member layout as the other elemental weapons.
        /// </summary>
        public int SUMMONOBJECTWINDWEAPON1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTWINDWEAPON1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTWINDWEAPON1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTWINDWEAPON1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTWINDWEAPON1_BASE_STATS { get; set; }

        public float SUMMONOBJECTWINDWEAPON1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTWINDWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOEW1
        public bool SUMMONOBJECTEARTHWEAPON1_ENABLED { get; set; }

        /// <summary>
        /// Earth weapon values, with the same eight-member layout.
        /// </summary>
        public int SUMMONOBJECTEARTHWEAPON1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTEARTHWEAPON1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTEARTHWEAPON1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTEARTHWEAPON1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTEARTHWEAPON1_BASE_STATS { get; set; }

        public float SUMMONOBJECTEARTHWEAPON1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTEARTHWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOLW1
        public bool SUMMONOBJECTLIGHTNINGWEAPON1_ENABLED { get; set; }

        /// <summary>
        /// Lightning weapon values. The int collided lifetime at the end of the group shares the
        /// int range limit of the rune lifetime.
        /// </summary>
        public int SUMMONOBJECTLIGHTNINGWEAPON1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTLIGHTNINGWEAPON1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTLIGHTNINGWEAPON1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTLIGHTNINGWEAPON1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTLIGHTNINGWEAPON1_BASE_STATS { get; set; }

        public float SUMMONOBJECTLIGHTNINGWEAPON1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTLIGHTNINGWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOFW1
        public bool SUMMONOBJECTFROSTWEAPON1_ENABLED { get; set; }

        /// <summary>
        /// Frost weapon values, with the same layout as the other elemental weapons.
        /// </summary>
        public int SUMMONOBJECTFROSTWEAPON1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTFROSTWEAPON1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTFROSTWEAPON1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTFROSTWEAPON1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTFROSTWEAPON1_BASE_STATS { get; set; }

        public float SUMMONOBJECTFROSTWEAPON1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTFROSTWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SONW1
        public bool SUMMONOBJECTNATUREWEAPON1_ENABLED { get; set; }

        /// <summary>
        /// Nature weapon values, with the same layout.
        /// </summary>
        public int SUMMONOBJECTNATUREWEAPON1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTNATUREWEAPON1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTNATUREWEAPON1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTNATUREWEAPON1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTNATUREWEAPON1_BASE_STATS { get; set; }

        public float SUMMONOBJECTNATUREWEAPON1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTNATUREWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOAW1
        public bool SUMMONOBJECTARCANEWEAPON1_ENABLED { get; set; }

        /// <summary>
        /// Arcane weapon values, the last of the first-tier elemental weapons.
        /// </summary>
        public int SUMMONOBJECTARCANEWEAPON1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTARCANEWEAPON1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTARCANEWEAPON1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTARCANEWEAPON1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTARCANEWEAPON1_BASE_STATS { get; set; }

        public float SUMMONOBJECTARCANEWEAPON1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTARCANEWEAPON1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SERSSOUL1
        public bool SUMMONERSSOUL1_ENABLED { get; set; }

        /// <summary>
        /// The first summoner's soul group has the standard seven values plus an int collided
        /// lifetime, the same shape as the summoned objects.
        /// </summary>
        public int SUMMONERSSOUL1_BASE_MANACOST { get; set; }

        public float SUMMONERSSOUL1_BASE_CASTTIME { get; set; }

        public float SUMMONERSSOUL1_BASE_DURATION { get; set; }

        public float SUMMONERSSOUL1_BASE_DAMAGE { get; set; }

        public float SUMMONERSSOUL1_BASE_STATS { get; set; }

        public float SUMMONERSSOUL1_BASE_RANGE { get; set; }

        public int SUMMONERSSOUL1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SERAN1
        public bool ANIMATEOBJECT1_ENABLED { get; set; }

        /// <summary>
        /// The first animate object group has the same eight-member shape, placed directly after
        /// the summoner's soul group.
        /// </summary>
        public int ANIMATEOBJECT1_BASE_MANACOST { get; set; }

        public float ANIMATEOBJECT1_BASE_CASTTIME { get; set; }

        public float ANIMATEOBJECT1_BASE_DURATION { get; set; }

        public float ANIMATEOBJECT1_BASE_DAMAGE { get; set; }

        public float ANIMATEOBJECT1_BASE_STATS { get; set; }

        public float ANIMATEOBJECT1_BASE_RANGE { get; set; }

        public int ANIMATEOBJECT1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOA1
        public bool SUMMONOBJECTARROW1_ENABLED { get; set; }

        /// <summary>
        /// The arrow group closes the first-tier summons with the usual eight members.
        /// </summary>
        public int SUMMONOBJECTARROW1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTARROW1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTARROW1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTARROW1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTARROW1_BASE_STATS { get; set; }

        public float SUMMONOBJECTARROW1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTARROW1_BASE_TIMETOLIVECOLLIDED { get; set; }




        //B2
        public bool BARRIER2_ENABLED { get; set; }

        /// <summary>
        /// The second-tier groups start here. Each has its own members, so nothing copies or
        /// inherits a first-tier value. A second-tier spell that the sender leaves unset reads as
        /// disabled with zero values even if its first-tier version is set.
        /// </summary>
        public int BARRIER2_BASE_MANACOST { get; set; }

        public float BARRIER2_BASE_CASTTIME { get; set; }

        public float BARRIER2_BASE_DURATION { get; set; }

        public float BARRIER2_BASE_DAMAGE { get; set; }

        public float BARRIER2_BASE_STATS { get; set; }

        public float BARRIER2_BASE_RANGE { get; set; }

        //D1
        public bool DUPLICATE1_ENABLED { get; set; }

        /// <summary>
        /// Duplicate has the plain seven-member layout with no lifetime, like the barrier groups.
        /// </summary>
        public int DUPLICATE1_BASE_MANACOST { get; set; }

        public float DUPLICATE1_BASE_CASTTIME { get; set; }

        public float DUPLICATE1_BASE_DURATION { get; set; }

        public float DUPLICATE1_BASE_DAMAGE { get; set; }

        public float DUPLICATE1_BASE_STATS { get; set; }

        public float DUPLICATE1_BASE_RANGE { get; set; }

        //RE2
        public bool RUNEOFEXPLOSION2_ENABLED { get; set; }

        /// <summary>
        /// The second rune group mirrors the first rune group, including the int collided lifetime.
        /// </summary>
        public int RUNEOFEXPLOSION2_BASE_MANACOST { get; set; }

        public float RUNEOFEXPLOSION2_BASE_CASTTIME { get; set; }

        public float RUNEOFEXPLOSION2_BASE_DURATION { get; set; }

        public float RUNEOFEXPLOSION2_BASE_DAMAGE { get; set; }

        public float RUNEOFEXPLOSION2_BASE_STATS { get; set; }

        public float RUNEOFEXPLOSION2_BASE_RANGE { get; set; }

        public int RUNEOFEXPLOSION2_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SL2
        public bool SUMMONLIGHT2_ENABLED { get; set; }

        /// <summary>
        /// The second summon light group mirrors the first, including the split between an int
        /// collided lifetime and a long uncollided lifetime.
        /// </summary>
        public int SUMMONLIGHT2_BASE_MANACOST { get; set; }

        public float SUMMONLIGHT2_BASE_CASTTIME { get; set; }

        public float SUMMONLIGHT2_BASE_DURATION { get; set; }

        public float SUMMONLIGHT2_BASE_DAMAGE { get; set; }

        public float SUMMONLIGHT2_BASE_STATS { get; set; }

        public float SUMMONLIGHT2_BASE_RANGE { get; set; }

        public int SUMMONLIGHT2_BASE_BRIGHTNESS { get; set; }

        public int SUMMONLIGHT2_BASE_TIMETOLIVECOLLIDED { get; set; }

        /// <summary>
        /// This is a long, as in the first summon light group. Code that stores both lifetimes in
        /// one int variable needs a cast here.
        /// </summary>
        public long SUMMONLIGHT2_BASE_TIMETOLIVEUNCOLLIDED { get; set; }

        //SAX2
        public bool SUMMONOBJECTAXE2_ENABLED { get; set; }

        /// <summary>
        /// The second axe group has the standard summoned-object layout.
        /// </summary>
        public int SUMMONOBJECTAXE2_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTAXE2_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTAXE2_BASE_DURATION { get; set; }

        public float SUMMONOBJECTAXE2_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTAXE2_BASE_STATS { get; set; }

        public float SUMMONOBJECTAXE2_BASE_RANGE { get; set; }

        public int SUMMONOBJECTAXE2_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SFOOD2
        public bool SUMMONOBJECTFOOD2_ENABLED { get; set; }

        /// <summary>
        /// Unlike the first food group, the second food group keeps its mana cost as a property
        /// beside the flag, with no starting value. A new instance therefore holds 0 here, not 14.
        /// </summary>
        public int SUMMONOBJECTFOOD2_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTFOOD2_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTFOOD2_BASE_DURATION { get; set; }

        public float SUMMONOBJECTFOOD2_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTFOOD2_BASE_STATS { get; set; }

        public float SUMMONOBJECTFOOD2_BASE_RANGE { get; set; }

        public int SUMMONOBJECTFOOD2_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOHE2
        public bool SUMMONOBJECTHOE2_ENABLED { get; set; }

        /// <summary>
        /// The second hoe's mana cost is also a property starting at 0, so it does not share the
        /// first hoe's starting value of 10.
        /// </summary>
        public int SUMMONOBJECTHOE2_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTHOE2_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTHOE2_BASE_DURATION { get; set; }

        public float SUMMONOBJECTHOE2_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTHOE2_BASE_STATS { get; set; }

        public float SUMMONOBJECTHOE2_BASE_RANGE { get; set; }

        public int SUMMONOBJECTHOE2_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SK2
        public bool SUMMONOBJECTKNIFE2_ENABLED { get; set; }

        /// <summary>
        /// The second knife group has the standard summoned-object layout.
        /// </summary>
        public int SUMMONOBJECTKNIFE2_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTKNIFE2_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTKNIFE2_BASE_DURATION { get; set; }

        public float SUMMONOBJECTKNIFE2_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTKNIFE2_BASE_STATS { get; set; }

        public float SUMMONOBJECTKNIFE2_BASE_RANGE { get; set; }

        public int SUMMONOBJECTKNIFE2_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SP2
        public bool SUMMONOBJECTPICKAXE2_ENABLED { get; set; }

        public int SUMMONOBJECTPICKAXE2_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTPICKAXE2_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTPICKAXE2_BASE_DURATION { get; set; }

        public float SUMMONOBJECTPICKAXE2_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTPICKAXE2_BASE_STATS { get; set; }

        public float SUMMONOBJECTPICKAXE2_BASE_RANGE { get; set; }

        /// <summary>
        /// The second pickaxe group adds a brightness value that the first pickaxe group does not
        /// have.
        /// </summary>
        public int SUMMONOBJECTPICKAXE2_BASE_BRIGHTNESS { get; set; }

        public int SUMMONOBJECTPICKAXE2_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SSAW2
        public bool SUMMONOBJECTSAW2_ENABLED { get; set; }

        public int SUMMONOBJECTSAW2_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTSAW2_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTSAW2_BASE_DURATION { get; set; }

        public float SUMMONOBJECTSAW2_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTSAW2_BASE_STATS { get; set; }

        public float SUMMONOBJECTSAW2_BASE_RANGE { get; set; }

        /// <summary>
        /// The second saw group also carries brightness, which the first saw group lacks.
        /// </summary>
        public int SUMMONOBJECTSAW2_BASE_BRIGHTNESS { get; set; }

        public int SUMMONOBJECTSAW2_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SSHO2
        public bool SUMMONOBJECTSHOVEL2_ENABLED { get; set; }

        /// <summary>
        /// The second shovel's mana cost is a property with no starting value, unlike the first
        /// shovel's field that starts at 14.
        /// </summary>
        public int SUMMONOBJECTSHOVEL2_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTSHOVEL2_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTSHOVEL2_BASE_DURATION { get; set; }

        public float SUMMONOBJECTSHOVEL2_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTSHOVEL2_BASE_STATS { get; set; }

        public float SUMMONOBJECTSHOVEL2_BASE_RANGE { get; set; }

        public int SUMMONOBJECTSHOVEL2_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SWEA2
        public bool SUMMONOBJECTWEAPON2_ENABLED { get; set; }

        /// <summary>
        /// The second generic weapon group has the standard eight members.
        /// </summary>
        public int SUMMONOBJECTWEAPON2_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTWEAPON2_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTWEAPON2_BASE_DURATION { get; set; }

        public float SUMMONOBJECTWEAPON2_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTWEAPON2_BASE_STATS { get; set; }

        public float SUMMONOBJECTWEAPON2_BASE_RANGE { get; set; }

        public int SUMMONOBJECTWEAPON2_BASE_TIMETOLIVECOLLIDED { get; set; }


        //SOWFR2
        public bool SUMMONOBJECTULTIMATEWEAPONFIRE1_ENABLED { get; set; }

        /// <summary>
        /// The ultimate elemental weapon groups each have nine members: the shared seven, a
        /// brightness value and an int collided lifetime. This first one is for fire.
        /// </summary>
        public int SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_STATS { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_RANGE { get; set; }

        /// <summary>
        /// Brightness is set per ultimate weapon, so each element can carry a different value.
        /// </summary>
        public int SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_BRIGHTNESS { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOWWR2
        public bool SUMMONOBJECTULTIMATEWEAPONWATER1_ENABLED { get; set; }

        /// <summary>
        /// Ultimate water weapon values, with the same nine-member layout.
        /// </summary>
        public int SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_STATS { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_BRIGHTNESS { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOWWR2
        public bool SUMMONOBJECTULTIMATEWEAPONWIND1_ENABLED { get; set; }

        /// <summary>
        /// Ultimate wind weapon values, with the same nine-member layout.
        /// </summary>
        public int SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_STATS { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_BRIGHTNESS { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOEWR2
        public bool SUMMONOBJECTULTIMATEWEAPONEARTH1_ENABLED { get; set; }

        /// <summary>
        /// Ultimate earth weapon values, with the same nine-member layout.
        /// </summary>
        public int SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_STATS { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_BRIGHTNESS { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOLWR2
        public bool SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_ENABLED { get; set; }

        /// <summary>
        /// Ultimate lightning weapon values, with the same nine-member layout.
        /// </summary>
        public int SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_STATS { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_BRIGHTNESS { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOFWR2
        public bool SUMMONOBJECTULTIMATEWEAPONFROST1_ENABLED { get; set; }

        /// <summary>
        /// Ultimate frost weapon values, with the same nine-member layout.
        /// </summary>
        public int SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_STATS { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_BRIGHTNESS { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SONWR2
        public bool SUMMONOBJECTULTIMATEWEAPONNATURE1_ENABLED { get; set; }

        /// <summary>
        /// Ultimate nature weapon values, with the same nine-member layout.
        /// </summary>
        public int SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_STATS { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_BRIGHTNESS { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SOAWR2
        public bool SUMMONOBJECTULTIMATEWEAPONARCANE1_ENABLED { get; set; }

        /// <summary>
        /// Ultimate arcane weapon values, the last of the ultimate weapon groups.
        /// </summary>
        public int SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_MANACOST { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_CASTTIME { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_DURATION { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_DAMAGE { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_STATS { get; set; }

        public float SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_RANGE { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_BRIGHTNESS { get; set; }

        public int SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_TIMETOLIVECOLLIDED { get; set; }


        /// <summary>
        /// The portal and void vault groups have no label comment. Each ends with a single
        /// TIMETOLIVE value instead of the collided and uncollided lifetimes used elsewhere.
        /// </summary>
        public bool SUMMONPORTAL1_ENABLED { get; set; }

        public int SUMMONPORTAL1_BASE_MANACOST { get; set; }

        public float SUMMONPORTAL1_BASE_CASTTIME { get; set; }

        public float SUMMONPORTAL1_BASE_DURATION { get; set; }

        public float SUMMONPORTAL1_BASE_DAMAGE { get; set; }

        public float SUMMONPORTAL1_BASE_STATS { get; set; }

        public float SUMMONPORTAL1_BASE_RANGE { get; set; }

        /// <summary>
        /// This portal lifetime is an int with no collided or uncollided split, so it has one value
        /// for every case.
        /// </summary>
        public int SUMMONPORTAL1_BASE_TIMETOLIVE { get; set; }

        /// <summary>
        /// The void vault group has the same eight members as the portal group, ending in its own
        /// int TIMETOLIVE.
        /// </summary>
        public bool SUMMONVOIDVAULT1_ENABLED { get; set; }

        public int SUMMONVOIDVAULT1_BASE_MANACOST { get; set; }

        public float SUMMONVOIDVAULT1_BASE_CASTTIME { get; set; }

        public float SUMMONVOIDVAULT1_BASE_DURATION { get; set; }

        public float SUMMONVOIDVAULT1_BASE_DAMAGE { get; set; }

        public float SUMMONVOIDVAULT1_BASE_STATS { get; set; }

        public float SUMMONVOIDVAULT1_BASE_RANGE { get; set; }

        /// <summary>
        /// The void vault lifetime is independent of the portal lifetime, though both are plain
        /// ints.
        /// </summary>
        public int SUMMONVOIDVAULT1_BASE_TIMETOLIVE { get; set; }




        //SERSSOUL2
        public bool SUMMONERSSOUL2_ENABLED { get; set; }

        /// <summary>
        /// The second summoner's soul group mirrors the first, with the shared seven values and an
        /// int collided lifetime.
        /// </summary>
        public int SUMMONERSSOUL2_BASE_MANACOST { get; set; }

        public float SUMMONERSSOUL2_BASE_CASTTIME { get; set; }

        public float SUMMONERSSOUL2_BASE_DURATION { get; set; }

        public float SUMMONERSSOUL2_BASE_DAMAGE { get; set; }

        public float SUMMONERSSOUL2_BASE_STATS { get; set; }

        public float SUMMONERSSOUL2_BASE_RANGE { get; set; }

        public int SUMMONERSSOUL2_BASE_TIMETOLIVECOLLIDED { get; set; }

        //SERAN1
        public bool ANIMATEOBJECT2_ENABLED { get; set; }

        /// <summary>
        /// The second animate object group mirrors the first animate object group member for
        /// member.
        /// </summary>
        public int ANIMATEOBJECT2_BASE_MANACOST { get; set; }

        public float ANIMATEOBJECT2_BASE_CASTTIME { get; set; }

        public float ANIMATEOBJECT2_BASE_DURATION { get; set; }

        public float ANIMATEOBJECT2_BASE_DAMAGE { get; set; }

        public float ANIMATEOBJECT2_BASE_STATS { get; set; }

        public float ANIMATEOBJECT2_BASE_RANGE { get; set; }

        /// <summary>
        /// This is the last member. Wire numbers follow the member names, not their position, so a
        /// member added here can still shift the numbers of members declared earlier.
        /// </summary>
        public int ANIMATEOBJECT2_BASE_TIMETOLIVECOLLIDED { get; set; }
    }
}
