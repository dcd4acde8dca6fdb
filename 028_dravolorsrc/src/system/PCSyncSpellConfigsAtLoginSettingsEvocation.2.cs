/*
 * Holds one flat set of spell tunables that protobuf-net turns into a single message, with no
 * methods, checks or derived values of its own. Spells appear as groups of auto-properties sharing
 * a name prefix: an enabled flag, an int mana cost, and float cast time, duration, damage, stats
 * and range, with some groups adding an int target cap and a few lacking range. A sender fills one
 * instance and serializes it, and the receiver deserializes into a new instance and reads the
 * properties. Since wire numbers are derived from member names, both ends must be built from this
 * exact property set.
 */
using ProtoBuf;

namespace dravolor.src.system
{
    /// <summary>
    /// ImplicitFields.AllPublic makes protobuf-net serialize every public member without per-member
    /// attributes, numbering them by sorting member names alphabetically rather than by declaration
    /// order. Worked example: the AEROBLAST1 names sort first, so AEROBLAST1_BASE_CASTTIME gets 1,
    /// DAMAGE 2, DURATION 3, MANACOST 4, RANGE 5, STATS 6, ENABLED 7, and AEROBLAST2_BASE_CASTTIME
    /// 8. Adding, removing or renaming any property renumbers every member that sorts after it, so
    /// two builds with different property sets would misread each other's data.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]

    public class PCSyncSpellConfigsAtLoginSettingsEvocation
    {
		#region A1 & A2 & A3
	 /// <summary>
	 /// No constructor is declared, so C# provides a public parameterless one, which the
	 /// deserializer uses to create the object before setting properties; adding a constructor with
	 /// parameters removes that default. Each property keeps a public getter and setter so
	 /// AllPublic picks it up, and a private or internal member would never be sent. The region and
	 /// the A2 and A3 marker comments only group lines for readers and change neither order nor
	 /// numbering.
	 /// </summary>
	 public bool   CORPSEEXPLOSION1_ENABLED { get; set; }
     /// <summary>
     /// Mana cost is stored as int and written as a protobuf varint: a cost of 50 takes one byte
     /// after its tag, 300 takes two, and any negative cost takes ten, since int32 varints
     /// sign-extend. No range is enforced here, so whatever the sender sets is what the receiver
     /// gets.
     /// </summary>
     public int    CORPSEEXPLOSION1_BASE_MANACOST { get; set; }
     /// <summary>
     /// Cast time and the other float values in each group are 32-bit floats written as a fixed
     /// four bytes regardless of magnitude. Decimal settings are not exact: 0.1 travels and reads
     /// back as the nearest float, about 0.1000000015, so equality tests on received values can
     /// fail.
     /// </summary>
     public float  CORPSEEXPLOSION1_BASE_CASTTIME { get; set; }
     public float  CORPSEEXPLOSION1_BASE_DURATION { get; set; }
     public float  CORPSEEXPLOSION1_BASE_DAMAGE { get; set; }
     public float  CORPSEEXPLOSION1_BASE_STATS { get; set; }
     /// <summary>
     /// RANGE closes this group's seven members; nothing ties it to DURATION or any other value,
     /// and a receiver whose message lacks the field keeps 0.
     /// </summary>
     public float  CORPSEEXPLOSION1_BASE_RANGE { get; set; }
     
	 
	 /// <summary>
	 /// DAZE1 has the same seven-member shape as CORPSEEXPLOSION1. Because numbering is
	 /// alphabetical, DAZE1 members get numbers after every CORPSEEXPLOSION and CYCLONE member, not
	 /// directly after CORPSEEXPLOSION1.
	 /// </summary>
	 public bool   DAZE1_ENABLED { get; set; }
     public int    DAZE1_BASE_MANACOST { get; set; }
     public float  DAZE1_BASE_CASTTIME { get; set; }
     /// <summary>
     /// DURATION is a float like CASTTIME; the class imposes no unit or lower bound, so 0 and
     /// negative values both pass through unchanged.
     /// </summary>
     public float  DAZE1_BASE_DURATION { get; set; }
     public float  DAZE1_BASE_DAMAGE { get; set; }
     public float  DAZE1_BASE_STATS { get; set; }
     public float  DAZE1_BASE_RANGE { get; set; }
     
	 
	 /// <summary>
	 /// FEAR1 also has no target cap; in numbering its seven members fall between the ELECTROCUTE2
	 /// and FIREBALL1 members, as declaration order does not count.
	 /// </summary>
	 public bool   FEAR1_ENABLED { get; set; }
     public int    FEAR1_BASE_MANACOST { get; set; }
     public float  FEAR1_BASE_CASTTIME { get; set; }
     public float  FEAR1_BASE_DURATION { get; set; }
     public float  FEAR1_BASE_DAMAGE { get; set; }
     public float  FEAR1_BASE_STATS { get; set; }
     public float  FEAR1_BASE_RANGE { get; set; }
     
	 
	 /// <summary>
	 /// ROOT1 is the last seven-member group before a run of groups that carry MAXTARGETS; in
	 /// numbering it sorts after ROCKSLIDE2 and before RUSTNOVA1.
	 /// </summary>
	 public bool   ROOT1_ENABLED { get; set; }
     public int    ROOT1_BASE_MANACOST { get; set; }
     public float  ROOT1_BASE_CASTTIME { get; set; }
     public float  ROOT1_BASE_DURATION { get; set; }
     public float  ROOT1_BASE_DAMAGE { get; set; }
     public float  ROOT1_BASE_STATS { get; set; }
     public float  ROOT1_BASE_RANGE { get; set; }
     
	 
	 /// <summary>
	 /// RUSTNOVA1 starts the groups that add a MAXTARGETS count after RANGE, giving eight members
	 /// instead of seven; every group from here through ARCANEEXPLOSION1 has it.
	 /// </summary>
	 public bool   RUSTNOVA1_ENABLED { get; set; }
     public int    RUSTNOVA1_BASE_MANACOST { get; set; }
     public float  RUSTNOVA1_BASE_CASTTIME { get; set; }
     public float  RUSTNOVA1_BASE_DURATION { get; set; }
     public float  RUSTNOVA1_BASE_DAMAGE { get; set; }
     public float  RUSTNOVA1_BASE_STATS { get; set; }
     public float  RUSTNOVA1_BASE_RANGE { get; set; }
	 /// <summary>
	 /// MAXTARGETS is an int with no bound; if the sender never sets it the receiver sees 0, and
	 /// nothing in this class treats 0 as special.
	 /// </summary>
	 public int    RUSTNOVA1_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   INCINERATE1_ENABLED { get; set; }
     public int    INCINERATE1_BASE_MANACOST { get; set; }
     public float  INCINERATE1_BASE_CASTTIME { get; set; }
     public float  INCINERATE1_BASE_DURATION { get; set; }
     public float  INCINERATE1_BASE_DAMAGE { get; set; }
     public float  INCINERATE1_BASE_STATS { get; set; }
     public float  INCINERATE1_BASE_RANGE { get; set; }
	 /// <summary>
	 /// INCINERATE1's cap is declared last in the group but is numbered by name:
	 /// INCINERATE1_BASE_MAXTARGETS sorts between INCINERATE1_BASE_MANACOST and
	 /// INCINERATE1_BASE_RANGE, since N sorts before X and M before R.
	 /// </summary>
	 public int    INCINERATE1_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   TIDALWAVE1_ENABLED { get; set; }
     public int    TIDALWAVE1_BASE_MANACOST { get; set; }
     public float  TIDALWAVE1_BASE_CASTTIME { get; set; }
     public float  TIDALWAVE1_BASE_DURATION { get; set; }
     public float  TIDALWAVE1_BASE_DAMAGE { get; set; }
     public float  TIDALWAVE1_BASE_STATS { get; set; }
     public float  TIDALWAVE1_BASE_RANGE { get; set; }
	 public int    TIDALWAVE1_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   WHIRLWIND1_ENABLED { get; set; }
     public int    WHIRLWIND1_BASE_MANACOST { get; set; }
     public float  WHIRLWIND1_BASE_CASTTIME { get; set; }
     public float  WHIRLWIND1_BASE_DURATION { get; set; }
     public float  WHIRLWIND1_BASE_DAMAGE { get; set; }
     public float  WHIRLWIND1_BASE_STATS { get; set; }
     public float  WHIRLWIND1_BASE_RANGE { get; set; }
	 public int    WHIRLWIND1_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   ROCKSLIDE1_ENABLED { get; set; }
     public int    ROCKSLIDE1_BASE_MANACOST { get; set; }
     public float  ROCKSLIDE1_BASE_CASTTIME { get; set; }
     public float  ROCKSLIDE1_BASE_DURATION { get; set; }
     public float  ROCKSLIDE1_BASE_DAMAGE { get; set; }
     public float  ROCKSLIDE1_BASE_STATS { get; set; }
     public float  ROCKSLIDE1_BASE_RANGE { get; set; }
	 public int    ROCKSLIDE1_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   ELECTROCUTE1_ENABLED { get; set; }
     public int    ELECTROCUTE1_BASE_MANACOST { get; set; }
     public float  ELECTROCUTE1_BASE_CASTTIME { get; set; }
     public float  ELECTROCUTE1_BASE_DURATION { get; set; }
     public float  ELECTROCUTE1_BASE_DAMAGE { get; set; }
     public float  ELECTROCUTE1_BASE_STATS { get; set; }
     public float  ELECTROCUTE1_BASE_RANGE { get; set; }
	 public int    ELECTROCUTE1_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   ICESTRIKE1_ENABLED { get; set; }
     public int    ICESTRIKE1_BASE_MANACOST { get; set; }
     public float  ICESTRIKE1_BASE_CASTTIME { get; set; }
     public float  ICESTRIKE1_BASE_DURATION { get; set; }
     public float  ICESTRIKE1_BASE_DAMAGE { get; set; }
     public float  ICESTRIKE1_BASE_STATS { get; set; }
     public float  ICESTRIKE1_BASE_RANGE { get; set; }
	 public int    ICESTRIKE1_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   VERDANTSURGE1_ENABLED { get; set; }
     public int    VERDANTSURGE1_BASE_MANACOST { get; set; }
     public float  VERDANTSURGE1_BASE_CASTTIME { get; set; }
     public float  VERDANTSURGE1_BASE_DURATION { get; set; }
     public float  VERDANTSURGE1_BASE_DAMAGE { get; set; }
     public float  VERDANTSURGE1_BASE_STATS { get; set; }
     public float  VERDANTSURGE1_BASE_RANGE { get; set; }
	 public int    VERDANTSURGE1_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   ARCANEEXPLOSION1_ENABLED { get; set; }
     public int    ARCANEEXPLOSION1_BASE_MANACOST { get; set; }
     public float  ARCANEEXPLOSION1_BASE_CASTTIME { get; set; }
     public float  ARCANEEXPLOSION1_BASE_DURATION { get; set; }
     public float  ARCANEEXPLOSION1_BASE_DAMAGE { get; set; }
     public float  ARCANEEXPLOSION1_BASE_STATS { get; set; }
     public float  ARCANEEXPLOSION1_BASE_RANGE { get; set; }
	 public int    ARCANEEXPLOSION1_BASE_MAXTARGETS { get; set; }
	 
	 
	 /// <summary>
	 /// RUSTORB1 has no MAXTARGETS, unlike the RUSTNOVA groups; from here to CATACLYSM1 every group
	 /// stops at RANGE or earlier.
	 /// </summary>
	 public bool   RUSTORB1_ENABLED { get; set; }
     public int    RUSTORB1_BASE_MANACOST { get; set; }
     public float  RUSTORB1_BASE_CASTTIME { get; set; }
     public float  RUSTORB1_BASE_DURATION { get; set; }
     public float  RUSTORB1_BASE_DAMAGE { get; set; }
     public float  RUSTORB1_BASE_STATS { get; set; }
     public float  RUSTORB1_BASE_RANGE { get; set; }
	 
	 public bool   FIREBALL1_ENABLED { get; set; }
     public int    FIREBALL1_BASE_MANACOST { get; set; }
     public float  FIREBALL1_BASE_CASTTIME { get; set; }
     public float  FIREBALL1_BASE_DURATION { get; set; }
     public float  FIREBALL1_BASE_DAMAGE { get; set; }
     public float  FIREBALL1_BASE_STATS { get; set; }
     public float  FIREBALL1_BASE_RANGE { get; set; }
	 
	 public bool   AQUABURST1_ENABLED { get; set; }
     public int    AQUABURST1_BASE_MANACOST { get; set; }
     public float  AQUABURST1_BASE_CASTTIME { get; set; }
     public float  AQUABURST1_BASE_DURATION { get; set; }
     public float  AQUABURST1_BASE_DAMAGE { get; set; }
     public float  AQUABURST1_BASE_STATS { get; set; }
     public float  AQUABURST1_BASE_RANGE { get; set; }
	 
	 public bool   AEROBLAST1_ENABLED { get; set; }
     public int    AEROBLAST1_BASE_MANACOST { get; set; }
     public float  AEROBLAST1_BASE_CASTTIME { get; set; }
     public float  AEROBLAST1_BASE_DURATION { get; set; }
     public float  AEROBLAST1_BASE_DAMAGE { get; set; }
     public float  AEROBLAST1_BASE_STATS { get; set; }
     public float  AEROBLAST1_BASE_RANGE { get; set; }
	 
	 public bool   STONEFIST1_ENABLED { get; set; }
     public int    STONEFIST1_BASE_MANACOST { get; set; }
     public float  STONEFIST1_BASE_CASTTIME { get; set; }
     public float  STONEFIST1_BASE_DURATION { get; set; }
     public float  STONEFIST1_BASE_DAMAGE { get; set; }
     public float  STONEFIST1_BASE_STATS { get; set; }
     public float  STONEFIST1_BASE_RANGE { get; set; }
	 
	 public bool   THUNDERBOLT1_ENABLED { get; set; }
     public int    THUNDERBOLT1_BASE_MANACOST { get; set; }
     public float  THUNDERBOLT1_BASE_CASTTIME { get; set; }
     public float  THUNDERBOLT1_BASE_DURATION { get; set; }
     public float  THUNDERBOLT1_BASE_DAMAGE { get; set; }
     public float  THUNDERBOLT1_BASE_STATS { get; set; }
     public float  THUNDERBOLT1_BASE_RANGE { get; set; }
	 
	 public bool   COLDSNAP1_ENABLED { get; set; }
     public int    COLDSNAP1_BASE_MANACOST { get; set; }
     public float  COLDSNAP1_BASE_CASTTIME { get; set; }
     public float  COLDSNAP1_BASE_DURATION { get; set; }
     public float  COLDSNAP1_BASE_DAMAGE { get; set; }
     public float  COLDSNAP1_BASE_STATS { get; set; }
     public float  COLDSNAP1_BASE_RANGE { get; set; }
	 
	 public bool   WEALDBURST1_ENABLED { get; set; }
     public int    WEALDBURST1_BASE_MANACOST { get; set; }
     public float  WEALDBURST1_BASE_CASTTIME { get; set; }
     public float  WEALDBURST1_BASE_DURATION { get; set; }
     public float  WEALDBURST1_BASE_DAMAGE { get; set; }
     public float  WEALDBURST1_BASE_STATS { get; set; }
     public float  WEALDBURST1_BASE_RANGE { get; set; }

	 public bool   SHADOWBOLT1_ENABLED { get; set; }
     public int    SHADOWBOLT1_BASE_MANACOST { get; set; }
     public float  SHADOWBOLT1_BASE_CASTTIME { get; set; }
     public float  SHADOWBOLT1_BASE_DURATION { get; set; }
     public float  SHADOWBOLT1_BASE_DAMAGE { get; set; }
     public float  SHADOWBOLT1_BASE_STATS { get; set; }
     public float  SHADOWBOLT1_BASE_RANGE { get; set; }
	 
	 /// <summary>
	 /// SHOCKWAVE1 has six members and ends at STATS with no RANGE property, so this message
	 /// carries no range value for it.
	 /// </summary>
	 public bool   SHOCKWAVE1_ENABLED { get; set; }
     public int    SHOCKWAVE1_BASE_MANACOST { get; set; }
     public float  SHOCKWAVE1_BASE_CASTTIME { get; set; }
     public float  SHOCKWAVE1_BASE_DURATION { get; set; }
     public float  SHOCKWAVE1_BASE_DAMAGE { get; set; }
     public float  SHOCKWAVE1_BASE_STATS { get; set; }
	 
	 /// <summary>
	 /// SPIKESHIELD1 likewise ends at STATS with six members; SPIKESHIELD2 further down has the
	 /// same shape.
	 /// </summary>
	 public bool   SPIKESHIELD1_ENABLED { get; set; }
     public int    SPIKESHIELD1_BASE_MANACOST { get; set; }
     public float  SPIKESHIELD1_BASE_CASTTIME { get; set; }
     public float  SPIKESHIELD1_BASE_DURATION { get; set; }
     public float  SPIKESHIELD1_BASE_DAMAGE { get; set; }
     public float  SPIKESHIELD1_BASE_STATS { get; set; }
	 
	 /// <summary>
	 /// CATACLYSM1 is declared last in the first block, but its names sort near the front: the 51
	 /// AEROBLAST, AQUABURST and ARCANE members come before it, so CATACLYSM1_BASE_CASTTIME is
	 /// number 52.
	 /// </summary>
	 public bool   CATACLYSM1_ENABLED { get; set; }
     public int    CATACLYSM1_BASE_MANACOST { get; set; }
     public float  CATACLYSM1_BASE_CASTTIME { get; set; }
     public float  CATACLYSM1_BASE_DURATION { get; set; }
     public float  CATACLYSM1_BASE_DAMAGE { get; set; }
     public float  CATACLYSM1_BASE_STATS { get; set; }
     public float  CATACLYSM1_BASE_RANGE { get; set; }
     
    //A2 
	
	 public bool   CORPSEEXPLOSION2_ENABLED { get; set; }
     /// <summary>
     /// Although declared after CATACLYSM1 under the A2 marker, the CORPSEEXPLOSION2 members are
     /// numbered directly after CORPSEEXPLOSION1's, because CORPSEEXPLOSION1_ENABLED and
     /// CORPSEEXPLOSION2_BASE_CASTTIME are adjacent in name order.
     /// </summary>
     public int    CORPSEEXPLOSION2_BASE_MANACOST { get; set; }
     public float  CORPSEEXPLOSION2_BASE_CASTTIME { get; set; }
     public float  CORPSEEXPLOSION2_BASE_DURATION { get; set; }
     public float  CORPSEEXPLOSION2_BASE_DAMAGE { get; set; }
     public float  CORPSEEXPLOSION2_BASE_STATS { get; set; }
     public float  CORPSEEXPLOSION2_BASE_RANGE { get; set; }
     
	 /// <summary>
	 /// DELIRIUM1 carries a 1 suffix though declared in the A2 block; the suffix is only part of
	 /// the name, and the group has eight members including MAXTARGETS.
	 /// </summary>
	 public bool   DELIRIUM1_ENABLED { get; set; }
     public int    DELIRIUM1_BASE_MANACOST { get; set; }
     public float  DELIRIUM1_BASE_CASTTIME { get; set; }
     public float  DELIRIUM1_BASE_DURATION { get; set; }
     public float  DELIRIUM1_BASE_DAMAGE { get; set; }
     public float  DELIRIUM1_BASE_STATS { get; set; }
     public float  DELIRIUM1_BASE_RANGE { get; set; }
	 public int    DELIRIUM1_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   IMMOBILIZE1_ENABLED { get; set; }
     public int    IMMOBILIZE1_BASE_MANACOST { get; set; }
     public float  IMMOBILIZE1_BASE_CASTTIME { get; set; }
     public float  IMMOBILIZE1_BASE_DURATION { get; set; }
     public float  IMMOBILIZE1_BASE_DAMAGE { get; set; }
     public float  IMMOBILIZE1_BASE_STATS { get; set; }
     public float  IMMOBILIZE1_BASE_RANGE { get; set; }
	 public int    IMMOBILIZE1_BASE_MAXTARGETS { get; set; }
	 
	 /// <summary>
	 /// RUSTNOVA2 through ARCANEEXPLOSION2 mirror their 1-suffixed groups, MAXTARGETS included, as
	 /// separate members with independent values; nothing here copies or derives a 2 value from its
	 /// 1 counterpart.
	 /// </summary>
	 public bool   RUSTNOVA2_ENABLED { get; set; }
     public int    RUSTNOVA2_BASE_MANACOST { get; set; }
     public float  RUSTNOVA2_BASE_CASTTIME { get; set; }
     public float  RUSTNOVA2_BASE_DURATION { get; set; }
     public float  RUSTNOVA2_BASE_DAMAGE { get; set; }
     public float  RUSTNOVA2_BASE_STATS { get; set; }
     public float  RUSTNOVA2_BASE_RANGE { get; set; }
	 public int    RUSTNOVA2_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   INCINERATE2_ENABLED { get; set; }
     public int    INCINERATE2_BASE_MANACOST { get; set; }
     public float  INCINERATE2_BASE_CASTTIME { get; set; }
     public float  INCINERATE2_BASE_DURATION { get; set; }
     public float  INCINERATE2_BASE_DAMAGE { get; set; }
     public float  INCINERATE2_BASE_STATS { get; set; }
     public float  INCINERATE2_BASE_RANGE { get; set; }
	 public int    INCINERATE2_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   TIDALWAVE2_ENABLED { get; set; }
     public int    TIDALWAVE2_BASE_MANACOST { get; set; }
     public float  TIDALWAVE2_BASE_CASTTIME { get; set; }
     public float  TIDALWAVE2_BASE_DURATION { get; set; }
     public float  TIDALWAVE2_BASE_DAMAGE { get; set; }
     public float  TIDALWAVE2_BASE_STATS { get; set; }
     public float  TIDALWAVE2_BASE_RANGE { get; set; }
	 public int    TIDALWAVE2_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   WHIRLWIND2_ENABLED { get; set; }
     public int    WHIRLWIND2_BASE_MANACOST { get; set; }
     public float  WHIRLWIND2_BASE_CASTTIME { get; set; }
     public float  WHIRLWIND2_BASE_DURATION { get; set; }
     public float  WHIRLWIND2_BASE_DAMAGE { get; set; }
     public float  WHIRLWIND2_BASE_STATS { get; set; }
     public float  WHIRLWIND2_BASE_RANGE { get; set; }
	 public int    WHIRLWIND2_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   ROCKSLIDE2_ENABLED { get; set; }
     public int    ROCKSLIDE2_BASE_MANACOST { get; set; }
     public float  ROCKSLIDE2_BASE_CASTTIME { get; set; }
     public float  ROCKSLIDE2_BASE_DURATION { get; set; }
     public float  ROCKSLIDE2_BASE_DAMAGE { get; set; }
     public float  ROCKSLIDE2_BASE_STATS { get; set; }
     public float  ROCKSLIDE2_BASE_RANGE { get; set; }
	 public int    ROCKSLIDE2_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   ELECTROCUTE2_ENABLED { get; set; }
     public int    ELECTROCUTE2_BASE_MANACOST { get; set; }
     public float  ELECTROCUTE2_BASE_CASTTIME { get; set; }
     public float  ELECTROCUTE2_BASE_DURATION { get; set; }
     public float  ELECTROCUTE2_BASE_DAMAGE { get; set; }
     public float  ELECTROCUTE2_BASE_STATS { get; set; }
     public float  ELECTROCUTE2_BASE_RANGE { get; set; }
	 public int    ELECTROCUTE2_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   ICESTRIKE2_ENABLED { get; set; }
     public int    ICESTRIKE2_BASE_MANACOST { get; set; }
     public float  ICESTRIKE2_BASE_CASTTIME { get; set; }
     public float  ICESTRIKE2_BASE_DURATION { get; set; }
     public float  ICESTRIKE2_BASE_DAMAGE { get; set; }
     public float  ICESTRIKE2_BASE_STATS { get; set; }
     public float  ICESTRIKE2_BASE_RANGE { get; set; }
	 public int    ICESTRIKE2_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   VERDANTSURGE2_ENABLED { get; set; }
     public int    VERDANTSURGE2_BASE_MANACOST { get; set; }
     public float  VERDANTSURGE2_BASE_CASTTIME { get; set; }
     public float  VERDANTSURGE2_BASE_DURATION { get; set; }
     public float  VERDANTSURGE2_BASE_DAMAGE { get; set; }
     public float  VERDANTSURGE2_BASE_STATS { get; set; }
     public float  VERDANTSURGE2_BASE_RANGE { get; set; }
	 public int    VERDANTSURGE2_BASE_MAXTARGETS { get; set; }
	 
	 
	 public bool   ARCANEEXPLOSION2_ENABLED { get; set; }
     public int    ARCANEEXPLOSION2_BASE_MANACOST { get; set; }
     public float  ARCANEEXPLOSION2_BASE_CASTTIME { get; set; }
     public float  ARCANEEXPLOSION2_BASE_DURATION { get; set; }
     public float  ARCANEEXPLOSION2_BASE_DAMAGE { get; set; }
     public float  ARCANEEXPLOSION2_BASE_STATS { get; set; }
     public float  ARCANEEXPLOSION2_BASE_RANGE { get; set; }
	 public int    ARCANEEXPLOSION2_BASE_MAXTARGETS { get; set; }
	 
	 /// <summary>
	 /// From RUSTORB2 to SHADOWBOLT2 the groups again have seven members without a target cap,
	 /// matching their 1-suffixed counterparts.
	 /// </summary>
	 public bool   RUSTORB2_ENABLED { get; set; }
     public int    RUSTORB2_BASE_MANACOST { get; set; }
     public float  RUSTORB2_BASE_CASTTIME { get; set; }
     public float  RUSTORB2_BASE_DURATION { get; set; }
     public float  RUSTORB2_BASE_DAMAGE { get; set; }
     public float  RUSTORB2_BASE_STATS { get; set; }
     public float  RUSTORB2_BASE_RANGE { get; set; }
	 
	 public bool   FIREBALL2_ENABLED { get; set; }
     public int    FIREBALL2_BASE_MANACOST { get; set; }
     public float  FIREBALL2_BASE_CASTTIME { get; set; }
     public float  FIREBALL2_BASE_DURATION { get; set; }
     public float  FIREBALL2_BASE_DAMAGE { get; set; }
     public float  FIREBALL2_BASE_STATS { get; set; }
     public float  FIREBALL2_BASE_RANGE { get; set; }
	 
	 public bool   AQUABURST2_ENABLED { get; set; }
     public int    AQUABURST2_BASE_MANACOST { get; set; }
     public float  AQUABURST2_BASE_CASTTIME { get; set; }
     public float  AQUABURST2_BASE_DURATION { get; set; }
     public float  AQUABURST2_BASE_DAMAGE { get; set; }
     public float  AQUABURST2_BASE_STATS { get; set; }
     public float  AQUABURST2_BASE_RANGE { get; set; }
	 
	 public bool   AEROBLAST2_ENABLED { get; set; }
     public int    AEROBLAST2_BASE_MANACOST { get; set; }
     public float  AEROBLAST2_BASE_CASTTIME { get; set; }
     public float  AEROBLAST2_BASE_DURATION { get; set; }
     public float  AEROBLAST2_BASE_DAMAGE { get; set; }
     public float  AEROBLAST2_BASE_STATS { get; set; }
     public float  AEROBLAST2_BASE_RANGE { get; set; }
	 
	 public bool   STONEFIST2_ENABLED { get; set; }
     public int    STONEFIST2_BASE_MANACOST { get; set; }
     public float  STONEFIST2_BASE_CASTTIME { get; set; }
     public float  STONEFIST2_BASE_DURATION { get; set; }
     public float  STONEFIST2_BASE_DAMAGE { get; set; }
     public float  STONEFIST2_BASE_STATS { get; set; }
     public float  STONEFIST2_BASE_RANGE { get; set; }
	 
	 public bool   THUNDERBOLT2_ENABLED { get; set; }
     public int    THUNDERBOLT2_BASE_MANACOST { get; set; }
     public float  THUNDERBOLT2_BASE_CASTTIME { get; set; }
     public float  THUNDERBOLT2_BASE_DURATION { get; set; }
     public float  THUNDERBOLT2_BASE_DAMAGE { get; set; }
     public float  THUNDERBOLT2_BASE_STATS { get; set; }
     public float  THUNDERBOLT2_BASE_RANGE { get; set; }
	 
	 public bool   COLDSNAP2_ENABLED { get; set; }
     public int    COLDSNAP2_BASE_MANACOST { get; set; }
     public float  COLDSNAP2_BASE_CASTTIME { get; set; }
     public float  COLDSNAP2_BASE_DURATION { get; set; }
     public float  COLDSNAP2_BASE_DAMAGE { get; set; }
     public float  COLDSNAP2_BASE_STATS { get; set; }
     public float  COLDSNAP2_BASE_RANGE { get; set; }
	 
	 public bool   WEALDBURST2_ENABLED { get; set; }
     public int    WEALDBURST2_BASE_MANACOST { get; set; }
     public float  WEALDBURST2_BASE_CASTTIME { get; set; }
     public float  WEALDBURST2_BASE_DURATION { get; set; }
     public float  WEALDBURST2_BASE_DAMAGE { get; set; }
     public float  WEALDBURST2_BASE_STATS { get; set; }
     public float  WEALDBURST2_BASE_RANGE { get; set; }
	 
	 public bool   SHADOWBOLT2_ENABLED { get; set; }
     public int    SHADOWBOLT2_BASE_MANACOST { get; set; }
     public float  SHADOWBOLT2_BASE_CASTTIME { get; set; }
     public float  SHADOWBOLT2_BASE_DURATION { get; set; }
     public float  SHADOWBOLT2_BASE_DAMAGE { get; set; }
     public float  SHADOWBOLT2_BASE_STATS { get; set; }
     public float  SHADOWBOLT2_BASE_RANGE { get; set; }
	 
	 /// <summary>
	 /// SPIKESHIELD2 ends at STATS like SPIKESHIELD1, so it too has no RANGE in the message.
	 /// </summary>
	 public bool   SPIKESHIELD2_ENABLED { get; set; }
     public int    SPIKESHIELD2_BASE_MANACOST { get; set; }
     public float  SPIKESHIELD2_BASE_CASTTIME { get; set; }
     public float  SPIKESHIELD2_BASE_DURATION { get; set; }
     public float  SPIKESHIELD2_BASE_DAMAGE { get; set; }
     public float  SPIKESHIELD2_BASE_STATS { get; set; }
	#endregion
	
    //A3 
     public bool   TERROR1_ENABLED { get; set; }
     /// <summary>
     /// TERROR1 and the groups after it sit outside the region, which has no effect on
     /// serialization; TERROR1 is the only group below this point with MAXTARGETS.
     /// </summary>
     public int    TERROR1_BASE_MANACOST { get; set; }
     public float  TERROR1_BASE_CASTTIME { get; set; }
     public float  TERROR1_BASE_DURATION { get; set; }
     public float  TERROR1_BASE_DAMAGE { get; set; }
     public float  TERROR1_BASE_STATS { get; set; }
     public float  TERROR1_BASE_RANGE { get; set; }
     public int    TERROR1_BASE_MAXTARGETS { get; set; }
     
     /// <summary>
     /// VOIDPULSE1 is declared near the end, yet in numbering it falls between the VERDANTSURGE2
     /// and WEALDBURST1 members, with the WEALDBURST and WHIRLWIND groups still after it.
     /// </summary>
     public bool   VOIDPULSE1_ENABLED { get; set; }
     public int    VOIDPULSE1_BASE_MANACOST { get; set; }
     public float  VOIDPULSE1_BASE_CASTTIME { get; set; }
     public float  VOIDPULSE1_BASE_DURATION { get; set; }
     public float  VOIDPULSE1_BASE_DAMAGE { get; set; }
     public float  VOIDPULSE1_BASE_STATS { get; set; }
     public float  VOIDPULSE1_BASE_RANGE { get; set; }
    
     public bool   INFERNO1_ENABLED { get; set; }
     public int    INFERNO1_BASE_MANACOST { get; set; }
     public float  INFERNO1_BASE_CASTTIME { get; set; }
     public float  INFERNO1_BASE_DURATION { get; set; }
     public float  INFERNO1_BASE_DAMAGE { get; set; }
     public float  INFERNO1_BASE_STATS { get; set; }
     public float  INFERNO1_BASE_RANGE { get; set; }
    
     public bool   TORRENT1_ENABLED { get; set; }
     public int    TORRENT1_BASE_MANACOST { get; set; }
     public float  TORRENT1_BASE_CASTTIME { get; set; }
     public float  TORRENT1_BASE_DURATION { get; set; }
     public float  TORRENT1_BASE_DAMAGE { get; set; }
     public float  TORRENT1_BASE_STATS { get; set; }
     public float  TORRENT1_BASE_RANGE { get; set; }
    
     public bool   CYCLONE1_ENABLED { get; set; }
     public int    CYCLONE1_BASE_MANACOST { get; set; }
     public float  CYCLONE1_BASE_CASTTIME { get; set; }
     public float  CYCLONE1_BASE_DURATION { get; set; }
     public float  CYCLONE1_BASE_DAMAGE { get; set; }
     public float  CYCLONE1_BASE_STATS { get; set; }
     public float  CYCLONE1_BASE_RANGE { get; set; }
    
     public bool   EARTHQUAKE1_ENABLED { get; set; }
     public int    EARTHQUAKE1_BASE_MANACOST { get; set; }
     public float  EARTHQUAKE1_BASE_CASTTIME { get; set; }
     public float  EARTHQUAKE1_BASE_DURATION { get; set; }
     public float  EARTHQUAKE1_BASE_DAMAGE { get; set; }
     public float  EARTHQUAKE1_BASE_STATS { get; set; }
     public float  EARTHQUAKE1_BASE_RANGE { get; set; }
    
     public bool   STATICSHOCK1_ENABLED { get; set; }
     public int    STATICSHOCK1_BASE_MANACOST { get; set; }
     public float  STATICSHOCK1_BASE_CASTTIME { get; set; }
     public float  STATICSHOCK1_BASE_DURATION { get; set; }
     public float  STATICSHOCK1_BASE_DAMAGE { get; set; }
     public float  STATICSHOCK1_BASE_STATS { get; set; }
     public float  STATICSHOCK1_BASE_RANGE { get; set; }
    
     public bool   FROSTBITE1_ENABLED { get; set; }
     public int    FROSTBITE1_BASE_MANACOST { get; set; }
     public float  FROSTBITE1_BASE_CASTTIME { get; set; }
     public float  FROSTBITE1_BASE_DURATION { get; set; }
     public float  FROSTBITE1_BASE_DAMAGE { get; set; }
     public float  FROSTBITE1_BASE_STATS { get; set; }
     public float  FROSTBITE1_BASE_RANGE { get; set; }
    
     public bool   SYLVANWRATH1_ENABLED { get; set; }
     public int    SYLVANWRATH1_BASE_MANACOST { get; set; }
     public float  SYLVANWRATH1_BASE_CASTTIME { get; set; }
     public float  SYLVANWRATH1_BASE_DURATION { get; set; }
     public float  SYLVANWRATH1_BASE_DAMAGE { get; set; }
     public float  SYLVANWRATH1_BASE_STATS { get; set; }
     public float  SYLVANWRATH1_BASE_RANGE { get; set; }
    
     /// <summary>
     /// ARCANESURGE1 is declared last, but its members sort right after ARCANEEXPLOSION2's, since E
     /// sorts before S. Appending a new property at the end of the class therefore does not append
     /// its wire number; it lands wherever its name sorts and shifts every member after it.
     /// </summary>
     public bool   ARCANESURGE1_ENABLED { get; set; }
     public int    ARCANESURGE1_BASE_MANACOST { get; set; }
     public float  ARCANESURGE1_BASE_CASTTIME { get; set; }
     public float  ARCANESURGE1_BASE_DURATION { get; set; }
     public float  ARCANESURGE1_BASE_DAMAGE { get; set; }
     public float  ARCANESURGE1_BASE_STATS { get; set; }
     public float  ARCANESURGE1_BASE_RANGE { get; set; }
     
    }
}
