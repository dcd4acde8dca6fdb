/*
 * Holds one flat protobuf-net message in which every public property is a serialized field, so a
 * single instance carries the whole per-spell settings table in one packet. The sender fills the
 * properties and the receiver reads them back after deserializing. Nothing here checks, clamps or
 * computes a value. The code sets no field tags: ImplicitFields.AllPublic numbers the public
 * members in alphabetical order of their names, starting at 1. The wire layout therefore depends
 * on the exact set of property names, not on the order they are declared below, and both ends must
 * be built from the same names and types.
 */
using ProtoBuf;

namespace dravolor.src.system
{

        // -------------------------
        // PACKETS / MESSAGES
        // -------------------------

        [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
        public class PCSyncSpellConfigsAtLoginSettingsEvocation
        {

        /// <summary>
        /// Each spell gets one block of properties that share a name prefix, and only that shared
        /// prefix ties a block's members together. Code that reads or writes a spell's settings
        /// must use the same prefix for every member. ENABLED is a bool written as a varint. A
        /// false value equals the type default, and protobuf-net omits it, so a receiver's false
        /// comes from the default of a freshly constructed object, not from the wire.
        /// </summary>
        public bool CORPSEEXPLOSION1_ENABLED { get; set; }
        /// <summary>
        /// Mana cost is kept as an int, so any fractional cost must be made a whole number before
        /// it is stored here. An int is written as a varint, which holds seven bits per byte. A
        /// cost of 25 takes one byte, and 300 takes two because it needs nine bits. A negative cost
        /// takes ten bytes, because negative int32 values are sign-extended to 64 bits.
        /// </summary>
        public int CORPSEEXPLOSION1_BASE_MANACOST { get; set; }
        /// <summary>
        /// Floats are written as fixed 32-bit values. Every nonzero float costs four bytes whatever
        /// its size, and its bits arrive unchanged, including NaN or infinity. A value of 0 is
        /// omitted like other defaults and reads back as 0.
        /// </summary>
        public float CORPSEEXPLOSION1_BASE_CASTTIME { get; set; }
        public float CORPSEEXPLOSION1_BASE_DURATION { get; set; }
        public float CORPSEEXPLOSION1_BASE_DAMAGE { get; set; }
        /// <summary>
        /// STATS travels exactly like the other floats. This message gives it no meaning and no
        /// range, and passes through whatever the sender stores.
        /// </summary>
        public float CORPSEEXPLOSION1_BASE_STATS { get; set; }
        /// <summary>
        /// The class declares 434 public properties, so ImplicitFields assigns them tags 1 through
        /// 434. Only the first 15 names in alphabetical order get one-byte field keys, and every
        /// tag from 16 upward needs a two-byte key. As a result, each nonzero field past those
        /// first 15 adds one extra byte to the packet.
        /// </summary>
        public float CORPSEEXPLOSION1_BASE_RANGE { get; set; }

        /// <summary>
        /// This block, like most, has no MAXTARGETS member, so the set of members differs from
        /// spell to spell. Code that walks the spells generically cannot assume every prefix has
        /// the same properties.
        /// </summary>
        public bool DAZE1_ENABLED { get; set; }
        public int DAZE1_BASE_MANACOST { get; set; }
        public float DAZE1_BASE_CASTTIME { get; set; }
        public float DAZE1_BASE_DURATION { get; set; }
        public float DAZE1_BASE_DAMAGE { get; set; }
        public float DAZE1_BASE_STATS { get; set; }
        public float DAZE1_BASE_RANGE { get; set; }

        public bool FEAR1_ENABLED { get; set; }
        public int FEAR1_BASE_MANACOST { get; set; }
        public float FEAR1_BASE_CASTTIME { get; set; }
        public float FEAR1_BASE_DURATION { get; set; }
        public float FEAR1_BASE_DAMAGE { get; set; }
        public float FEAR1_BASE_STATS { get; set; }
        public float FEAR1_BASE_RANGE { get; set; }

        public bool ROOT1_ENABLED { get; set; }
        public int ROOT1_BASE_MANACOST { get; set; }
        public float ROOT1_BASE_CASTTIME { get; set; }
        public float ROOT1_BASE_DURATION { get; set; }
        public float ROOT1_BASE_DAMAGE { get; set; }
        public float ROOT1_BASE_STATS { get; set; }
        public float ROOT1_BASE_RANGE { get; set; }

        public bool RUSTNOVA1_ENABLED { get; set; }
        public int RUSTNOVA1_BASE_MANACOST { get; set; }
        public float RUSTNOVA1_BASE_CASTTIME { get; set; }
        public float RUSTNOVA1_BASE_DURATION { get; set; }
        public float RUSTNOVA1_BASE_DAMAGE { get; set; }
        public float RUSTNOVA1_BASE_STATS { get; set; }
        public float RUSTNOVA1_BASE_RANGE { get; set; }
        /// <summary>
        /// MAXTARGETS is an int, with the same varint sizes as the mana cost. A count of 0 is
        /// omitted on the wire and reads back as 0, so the receiver cannot tell an explicit zero
        /// from a count that was never assigned.
        /// </summary>
        public int RUSTNOVA1_BASE_MAXTARGETS { get; set; }

        public bool INCINERATE1_ENABLED { get; set; }
        public int INCINERATE1_BASE_MANACOST { get; set; }
        public float INCINERATE1_BASE_CASTTIME { get; set; }
        public float INCINERATE1_BASE_DURATION { get; set; }
        public float INCINERATE1_BASE_DAMAGE { get; set; }
        public float INCINERATE1_BASE_STATS { get; set; }
        public float INCINERATE1_BASE_RANGE { get; set; }
        public int INCINERATE1_BASE_MAXTARGETS { get; set; }

        public bool TIDALWAVE1_ENABLED { get; set; }
        public int TIDALWAVE1_BASE_MANACOST { get; set; }
        public float TIDALWAVE1_BASE_CASTTIME { get; set; }
        public float TIDALWAVE1_BASE_DURATION { get; set; }
        public float TIDALWAVE1_BASE_DAMAGE { get; set; }
        public float TIDALWAVE1_BASE_STATS { get; set; }
        public float TIDALWAVE1_BASE_RANGE { get; set; }
        public int TIDALWAVE1_BASE_MAXTARGETS { get; set; }

        public bool WHIRLWIND1_ENABLED { get; set; }
        public int WHIRLWIND1_BASE_MANACOST { get; set; }
        public float WHIRLWIND1_BASE_CASTTIME { get; set; }
        public float WHIRLWIND1_BASE_DURATION { get; set; }
        public float WHIRLWIND1_BASE_DAMAGE { get; set; }
        public float WHIRLWIND1_BASE_STATS { get; set; }
        public float WHIRLWIND1_BASE_RANGE { get; set; }
        public int WHIRLWIND1_BASE_MAXTARGETS { get; set; }

        public bool ROCKSLIDE1_ENABLED { get; set; }
        public int ROCKSLIDE1_BASE_MANACOST { get; set; }
        public float ROCKSLIDE1_BASE_CASTTIME { get; set; }
        public float ROCKSLIDE1_BASE_DURATION { get; set; }
        public float ROCKSLIDE1_BASE_DAMAGE { get; set; }
        public float ROCKSLIDE1_BASE_STATS { get; set; }
        public float ROCKSLIDE1_BASE_RANGE { get; set; }
        public int ROCKSLIDE1_BASE_MAXTARGETS { get; set; }

        /// <summary>
        /// The way blocks are grouped below, with eight-member blocks together and seven-member
        /// blocks together, has no effect on the encoding. Tags follow sorted names, so moving a
        /// whole block elsewhere in the class leaves the packet bytes the same.
        /// </summary>
        public bool ELECTROCUTE1_ENABLED { get; set; }
        public int ELECTROCUTE1_BASE_MANACOST { get; set; }
        public float ELECTROCUTE1_BASE_CASTTIME { get; set; }
        public float ELECTROCUTE1_BASE_DURATION { get; set; }
        public float ELECTROCUTE1_BASE_DAMAGE { get; set; }
        public float ELECTROCUTE1_BASE_STATS { get; set; }
        public float ELECTROCUTE1_BASE_RANGE { get; set; }
        public int ELECTROCUTE1_BASE_MAXTARGETS { get; set; }

        public bool ICESTRIKE1_ENABLED { get; set; }
        public int ICESTRIKE1_BASE_MANACOST { get; set; }
        public float ICESTRIKE1_BASE_CASTTIME { get; set; }
        public float ICESTRIKE1_BASE_DURATION { get; set; }
        public float ICESTRIKE1_BASE_DAMAGE { get; set; }
        public float ICESTRIKE1_BASE_STATS { get; set; }
        public float ICESTRIKE1_BASE_RANGE { get; set; }
        public int ICESTRIKE1_BASE_MAXTARGETS { get; set; }

        public bool VERDANTSURGE1_ENABLED { get; set; }
        public int VERDANTSURGE1_BASE_MANACOST { get; set; }
        public float VERDANTSURGE1_BASE_CASTTIME { get; set; }
        public float VERDANTSURGE1_BASE_DURATION { get; set; }
        public float VERDANTSURGE1_BASE_DAMAGE { get; set; }
        public float VERDANTSURGE1_BASE_STATS { get; set; }
        public float VERDANTSURGE1_BASE_RANGE { get; set; }
        public int VERDANTSURGE1_BASE_MAXTARGETS { get; set; }

        public bool ARCANEEXPLOSION1_ENABLED { get; set; }
        public int ARCANEEXPLOSION1_BASE_MANACOST { get; set; }
        public float ARCANEEXPLOSION1_BASE_CASTTIME { get; set; }
        public float ARCANEEXPLOSION1_BASE_DURATION { get; set; }
        public float ARCANEEXPLOSION1_BASE_DAMAGE { get; set; }
        public float ARCANEEXPLOSION1_BASE_STATS { get; set; }
        public float ARCANEEXPLOSION1_BASE_RANGE { get; set; }
        public int ARCANEEXPLOSION1_BASE_MAXTARGETS { get; set; }

        public bool RUSTORB1_ENABLED { get; set; }
        public int RUSTORB1_BASE_MANACOST { get; set; }
        public float RUSTORB1_BASE_CASTTIME { get; set; }
        public float RUSTORB1_BASE_DURATION { get; set; }
        public float RUSTORB1_BASE_DAMAGE { get; set; }
        public float RUSTORB1_BASE_STATS { get; set; }
        public float RUSTORB1_BASE_RANGE { get; set; }

        public bool FIREBALL1_ENABLED { get; set; }
        public int FIREBALL1_BASE_MANACOST { get; set; }
        public float FIREBALL1_BASE_CASTTIME { get; set; }
        public float FIREBALL1_BASE_DURATION { get; set; }
        public float FIREBALL1_BASE_DAMAGE { get; set; }
        public float FIREBALL1_BASE_STATS { get; set; }
        public float FIREBALL1_BASE_RANGE { get; set; }

        public bool AQUABURST1_ENABLED { get; set; }
        public int AQUABURST1_BASE_MANACOST { get; set; }
        public float AQUABURST1_BASE_CASTTIME { get; set; }
        public float AQUABURST1_BASE_DURATION { get; set; }
        public float AQUABURST1_BASE_DAMAGE { get; set; }
        public float AQUABURST1_BASE_STATS { get; set; }
        public float AQUABURST1_BASE_RANGE { get; set; }

        /// <summary>
        /// AEROBLAST1_BASE_CASTTIME sorts first of all names and so gets tag 1, with the rest of
        /// the AEROBLAST1 block on tags 2 to 7 and AEROBLAST2 on 8 to 14. Suppose a seven-member
        /// block were added whose prefix sorts before AEROBLAST, for example one starting with AB.
        /// Every existing tag would rise by seven, and a receiver built without that block would
        /// read each field under the wrong name or type.
        /// </summary>
        public bool AEROBLAST1_ENABLED { get; set; }
        public int AEROBLAST1_BASE_MANACOST { get; set; }
        public float AEROBLAST1_BASE_CASTTIME { get; set; }
        public float AEROBLAST1_BASE_DURATION { get; set; }
        public float AEROBLAST1_BASE_DAMAGE { get; set; }
        public float AEROBLAST1_BASE_STATS { get; set; }
        public float AEROBLAST1_BASE_RANGE { get; set; }

        public bool STONEFIST1_ENABLED { get; set; }
        public int STONEFIST1_BASE_MANACOST { get; set; }
        public float STONEFIST1_BASE_CASTTIME { get; set; }
        public float STONEFIST1_BASE_DURATION { get; set; }
        public float STONEFIST1_BASE_DAMAGE { get; set; }
        public float STONEFIST1_BASE_STATS { get; set; }
        public float STONEFIST1_BASE_RANGE { get; set; }

        public bool THUNDERBOLT1_ENABLED { get; set; }
        public int THUNDERBOLT1_BASE_MANACOST { get; set; }
        public float THUNDERBOLT1_BASE_CASTTIME { get; set; }
        public float THUNDERBOLT1_BASE_DURATION { get; set; }
        public float THUNDERBOLT1_BASE_DAMAGE { get; set; }
        public float THUNDERBOLT1_BASE_STATS { get; set; }
        public float THUNDERBOLT1_BASE_RANGE { get; set; }

        public bool COLDSNAP1_ENABLED { get; set; }
        public int COLDSNAP1_BASE_MANACOST { get; set; }
        public float COLDSNAP1_BASE_CASTTIME { get; set; }
        public float COLDSNAP1_BASE_DURATION { get; set; }
        public float COLDSNAP1_BASE_DAMAGE { get; set; }
        public float COLDSNAP1_BASE_STATS { get; set; }
        public float COLDSNAP1_BASE_RANGE { get; set; }

        public bool WEALDBURST1_ENABLED { get; set; }
        public int WEALDBURST1_BASE_MANACOST { get; set; }
        public float WEALDBURST1_BASE_CASTTIME { get; set; }
        public float WEALDBURST1_BASE_DURATION { get; set; }
        public float WEALDBURST1_BASE_DAMAGE { get; set; }
        public float WEALDBURST1_BASE_STATS { get; set; }
        public float WEALDBURST1_BASE_RANGE { get; set; }

        public bool SHADOWBOLT1_ENABLED { get; set; }
        public int SHADOWBOLT1_BASE_MANACOST { get; set; }
        public float SHADOWBOLT1_BASE_CASTTIME { get; set; }
        public float SHADOWBOLT1_BASE_DURATION { get; set; }
        public float SHADOWBOLT1_BASE_DAMAGE { get; set; }
        public float SHADOWBOLT1_BASE_STATS { get; set; }
        public float SHADOWBOLT1_BASE_RANGE { get; set; }

        public bool SHOCKWAVE1_ENABLED { get; set; }
        public int SHOCKWAVE1_BASE_MANACOST { get; set; }
        public float SHOCKWAVE1_BASE_CASTTIME { get; set; }
        public float SHOCKWAVE1_BASE_DURATION { get; set; }
        public float SHOCKWAVE1_BASE_DAMAGE { get; set; }
        public float SHOCKWAVE1_BASE_STATS { get; set; }
        public float SHOCKWAVE1_BASE_RANGE { get; set; }

        public bool SLOW1_ENABLED { get; set; }
        public int SLOW1_BASE_MANACOST { get; set; }
        public float SLOW1_BASE_CASTTIME { get; set; }
        public float SLOW1_BASE_DURATION { get; set; }
        public float SLOW1_BASE_DAMAGE { get; set; }
        public float SLOW1_BASE_STATS { get; set; }
        public float SLOW1_BASE_RANGE { get; set; }

        public bool SPIKESHIELD1_ENABLED { get; set; }
        public int SPIKESHIELD1_BASE_MANACOST { get; set; }
        public float SPIKESHIELD1_BASE_CASTTIME { get; set; }
        public float SPIKESHIELD1_BASE_DURATION { get; set; }
        public float SPIKESHIELD1_BASE_DAMAGE { get; set; }
        public float SPIKESHIELD1_BASE_STATS { get; set; }
        public float SPIKESHIELD1_BASE_RANGE { get; set; }

        public bool CATACLYSM1_ENABLED { get; set; }
        public int CATACLYSM1_BASE_MANACOST { get; set; }
        public float CATACLYSM1_BASE_CASTTIME { get; set; }
        public float CATACLYSM1_BASE_DURATION { get; set; }
        public float CATACLYSM1_BASE_DAMAGE { get; set; }
        public float CATACLYSM1_BASE_STATS { get; set; }
        public float CATACLYSM1_BASE_RANGE { get; set; }

        /// <summary>
        /// CORPSEEXPLOSION2 is declared away from CORPSEEXPLOSION1, among suffix-1 blocks. Because
        /// tags come from sorted names, the two blocks still get adjacent tag ranges. Each suffix-2
        /// property is its own field with its own value, not derived from its suffix-1 counterpart,
        /// so the sender has to fill both.
        /// </summary>
        public bool CORPSEEXPLOSION2_ENABLED { get; set; }
        public int CORPSEEXPLOSION2_BASE_MANACOST { get; set; }
        public float CORPSEEXPLOSION2_BASE_CASTTIME { get; set; }
        public float CORPSEEXPLOSION2_BASE_DURATION { get; set; }
        public float CORPSEEXPLOSION2_BASE_DAMAGE { get; set; }
        public float CORPSEEXPLOSION2_BASE_STATS { get; set; }
        public float CORPSEEXPLOSION2_BASE_RANGE { get; set; }

        public bool DELIRIUM1_ENABLED { get; set; }
        public int DELIRIUM1_BASE_MANACOST { get; set; }
        public float DELIRIUM1_BASE_CASTTIME { get; set; }
        public float DELIRIUM1_BASE_DURATION { get; set; }
        public float DELIRIUM1_BASE_DAMAGE { get; set; }
        public float DELIRIUM1_BASE_STATS { get; set; }
        public float DELIRIUM1_BASE_RANGE { get; set; }
        /// <summary>
        /// DELIRIUM1 and IMMOBILIZE1 carry MAXTARGETS even though they are declared among
        /// seven-member blocks. Whether a spell has this member has to be checked by name, not
        /// inferred from where its block sits.
        /// </summary>
        public int DELIRIUM1_BASE_MAXTARGETS { get; set; }

        public bool GRAVITYWELL1_ENABLED { get; set; }
        public int GRAVITYWELL1_BASE_MANACOST { get; set; }
        public float GRAVITYWELL1_BASE_CASTTIME { get; set; }
        public float GRAVITYWELL1_BASE_DURATION { get; set; }
        public float GRAVITYWELL1_BASE_DAMAGE { get; set; }
        public float GRAVITYWELL1_BASE_STATS { get; set; }
        public float GRAVITYWELL1_BASE_RANGE { get; set; }

        public bool IMMOBILIZE1_ENABLED { get; set; }
        public int IMMOBILIZE1_BASE_MANACOST { get; set; }
        public float IMMOBILIZE1_BASE_CASTTIME { get; set; }
        public float IMMOBILIZE1_BASE_DURATION { get; set; }
        public float IMMOBILIZE1_BASE_DAMAGE { get; set; }
        public float IMMOBILIZE1_BASE_STATS { get; set; }
        public float IMMOBILIZE1_BASE_RANGE { get; set; }
        public int IMMOBILIZE1_BASE_MAXTARGETS { get; set; }

        /// <summary>
        /// Renaming any property can change where it sorts and so renumber other fields. Because
        /// tags come from names, a rename changes the wire format of the whole message, not only of
        /// its own block.
        /// </summary>
        public bool RUSTNOVA2_ENABLED { get; set; }
        public int RUSTNOVA2_BASE_MANACOST { get; set; }
        public float RUSTNOVA2_BASE_CASTTIME { get; set; }
        public float RUSTNOVA2_BASE_DURATION { get; set; }
        public float RUSTNOVA2_BASE_DAMAGE { get; set; }
        public float RUSTNOVA2_BASE_STATS { get; set; }
        public float RUSTNOVA2_BASE_RANGE { get; set; }
        public int RUSTNOVA2_BASE_MAXTARGETS { get; set; }

        public bool INCINERATE2_ENABLED { get; set; }
        public int INCINERATE2_BASE_MANACOST { get; set; }
        public float INCINERATE2_BASE_CASTTIME { get; set; }
        public float INCINERATE2_BASE_DURATION { get; set; }
        public float INCINERATE2_BASE_DAMAGE { get; set; }
        public float INCINERATE2_BASE_STATS { get; set; }
        public float INCINERATE2_BASE_RANGE { get; set; }
        public int INCINERATE2_BASE_MAXTARGETS { get; set; }

        public bool TIDALWAVE2_ENABLED { get; set; }
        public int TIDALWAVE2_BASE_MANACOST { get; set; }
        public float TIDALWAVE2_BASE_CASTTIME { get; set; }
        public float TIDALWAVE2_BASE_DURATION { get; set; }
        public float TIDALWAVE2_BASE_DAMAGE { get; set; }
        public float TIDALWAVE2_BASE_STATS { get; set; }
        public float TIDALWAVE2_BASE_RANGE { get; set; }
        public int TIDALWAVE2_BASE_MAXTARGETS { get; set; }

        public bool WHIRLWIND2_ENABLED { get; set; }
        public int WHIRLWIND2_BASE_MANACOST { get; set; }
        public float WHIRLWIND2_BASE_CASTTIME { get; set; }
        public float WHIRLWIND2_BASE_DURATION { get; set; }
        public float WHIRLWIND2_BASE_DAMAGE { get; set; }
        public float WHIRLWIND2_BASE_STATS { get; set; }
        public float WHIRLWIND2_BASE_RANGE { get; set; }
        public int WHIRLWIND2_BASE_MAXTARGETS { get; set; }

        public bool ROCKSLIDE2_ENABLED { get; set; }
        public int ROCKSLIDE2_BASE_MANACOST { get; set; }
        public float ROCKSLIDE2_BASE_CASTTIME { get; set; }
        public float ROCKSLIDE2_BASE_DURATION { get; set; }
        public float ROCKSLIDE2_BASE_DAMAGE { get; set; }
        public float ROCKSLIDE2_BASE_STATS { get; set; }
        public float ROCKSLIDE2_BASE_RANGE { get; set; }
        public int ROCKSLIDE2_BASE_MAXTARGETS { get; set; }

        public bool ELECTROCUTE2_ENABLED { get; set; }
        public int ELECTROCUTE2_BASE_MANACOST { get; set; }
        public float ELECTROCUTE2_BASE_CASTTIME { get; set; }
        public float ELECTROCUTE2_BASE_DURATION { get; set; }
        public float ELECTROCUTE2_BASE_DAMAGE { get; set; }
        public float ELECTROCUTE2_BASE_STATS { get; set; }
        public float ELECTROCUTE2_BASE_RANGE { get; set; }
        public int ELECTROCUTE2_BASE_MAXTARGETS { get; set; }

        public bool ICESTRIKE2_ENABLED { get; set; }
        public int ICESTRIKE2_BASE_MANACOST { get; set; }
        public float ICESTRIKE2_BASE_CASTTIME { get; set; }
        public float ICESTRIKE2_BASE_DURATION { get; set; }
        public float ICESTRIKE2_BASE_DAMAGE { get; set; }
        public float ICESTRIKE2_BASE_STATS { get; set; }
        public float ICESTRIKE2_BASE_RANGE { get; set; }
        public int ICESTRIKE2_BASE_MAXTARGETS { get; set; }

        public bool VERDANTSURGE2_ENABLED { get; set; }
        public int VERDANTSURGE2_BASE_MANACOST { get; set; }
        public float VERDANTSURGE2_BASE_CASTTIME { get; set; }
        public float VERDANTSURGE2_BASE_DURATION { get; set; }
        public float VERDANTSURGE2_BASE_DAMAGE { get; set; }
        public float VERDANTSURGE2_BASE_STATS { get; set; }
        public float VERDANTSURGE2_BASE_RANGE { get; set; }
        public int VERDANTSURGE2_BASE_MAXTARGETS { get; set; }

        public bool ARCANEEXPLOSION2_ENABLED { get; set; }
        public int ARCANEEXPLOSION2_BASE_MANACOST { get; set; }
        public float ARCANEEXPLOSION2_BASE_CASTTIME { get; set; }
        public float ARCANEEXPLOSION2_BASE_DURATION { get; set; }
        public float ARCANEEXPLOSION2_BASE_DAMAGE { get; set; }
        public float ARCANEEXPLOSION2_BASE_STATS { get; set; }
        public float ARCANEEXPLOSION2_BASE_RANGE { get; set; }
        public int ARCANEEXPLOSION2_BASE_MAXTARGETS { get; set; }

        /// <summary>
        /// Changing a member's C# type can also change its wire type. Turning a float such as
        /// RUSTORB2_BASE_RANGE into an int would switch it from fixed32 to varint, and a receiver
        /// expecting a float would not read back the same number.
        /// </summary>
        public bool RUSTORB2_ENABLED { get; set; }
        public int RUSTORB2_BASE_MANACOST { get; set; }
        public float RUSTORB2_BASE_CASTTIME { get; set; }
        public float RUSTORB2_BASE_DURATION { get; set; }
        public float RUSTORB2_BASE_DAMAGE { get; set; }
        public float RUSTORB2_BASE_STATS { get; set; }
        public float RUSTORB2_BASE_RANGE { get; set; }

        public bool FIREBALL2_ENABLED { get; set; }
        public int FIREBALL2_BASE_MANACOST { get; set; }
        public float FIREBALL2_BASE_CASTTIME { get; set; }
        public float FIREBALL2_BASE_DURATION { get; set; }
        public float FIREBALL2_BASE_DAMAGE { get; set; }
        public float FIREBALL2_BASE_STATS { get; set; }
        public float FIREBALL2_BASE_RANGE { get; set; }

        public bool AQUABURST2_ENABLED { get; set; }
        public int AQUABURST2_BASE_MANACOST { get; set; }
        public float AQUABURST2_BASE_CASTTIME { get; set; }
        public float AQUABURST2_BASE_DURATION { get; set; }
        public float AQUABURST2_BASE_DAMAGE { get; set; }
        public float AQUABURST2_BASE_STATS { get; set; }
        public float AQUABURST2_BASE_RANGE { get; set; }

        public bool AEROBLAST2_ENABLED { get; set; }
        public int AEROBLAST2_BASE_MANACOST { get; set; }
        public float AEROBLAST2_BASE_CASTTIME { get; set; }
        public float AEROBLAST2_BASE_DURATION { get; set; }
        public float AEROBLAST2_BASE_DAMAGE { get; set; }
        public float AEROBLAST2_BASE_STATS { get; set; }
        public float AEROBLAST2_BASE_RANGE { get; set; }

        public bool STONEFIST2_ENABLED { get; set; }
        public int STONEFIST2_BASE_MANACOST { get; set; }
        public float STONEFIST2_BASE_CASTTIME { get; set; }
        public float STONEFIST2_BASE_DURATION { get; set; }
        public float STONEFIST2_BASE_DAMAGE { get; set; }
        public float STONEFIST2_BASE_STATS { get; set; }
        public float STONEFIST2_BASE_RANGE { get; set; }

        public bool THUNDERBOLT2_ENABLED { get; set; }
        public int THUNDERBOLT2_BASE_MANACOST { get; set; }
        public float THUNDERBOLT2_BASE_CASTTIME { get; set; }
        public float THUNDERBOLT2_BASE_DURATION { get; set; }
        public float THUNDERBOLT2_BASE_DAMAGE { get; set; }
        public float THUNDERBOLT2_BASE_STATS { get; set; }
        public float THUNDERBOLT2_BASE_RANGE { get; set; }

        public bool COLDSNAP2_ENABLED { get; set; }
        public int COLDSNAP2_BASE_MANACOST { get; set; }
        public float COLDSNAP2_BASE_CASTTIME { get; set; }
        public float COLDSNAP2_BASE_DURATION { get; set; }
        public float COLDSNAP2_BASE_DAMAGE { get; set; }
        public float COLDSNAP2_BASE_STATS { get; set; }
        public float COLDSNAP2_BASE_RANGE { get; set; }

        public bool WEALDBURST2_ENABLED { get; set; }
        public int WEALDBURST2_BASE_MANACOST { get; set; }
        public float WEALDBURST2_BASE_CASTTIME { get; set; }
        public float WEALDBURST2_BASE_DURATION { get; set; }
        public float WEALDBURST2_BASE_DAMAGE { get; set; }
        public float WEALDBURST2_BASE_STATS { get; set; }
        public float WEALDBURST2_BASE_RANGE { get; set; }

        public bool SHADOWBOLT2_ENABLED { get; set; }
        public int SHADOWBOLT2_BASE_MANACOST { get; set; }
        public float SHADOWBOLT2_BASE_CASTTIME { get; set; }
        public float SHADOWBOLT2_BASE_DURATION { get; set; }
        public float SHADOWBOLT2_BASE_DAMAGE { get; set; }
        public float SHADOWBOLT2_BASE_STATS { get; set; }
        public float SHADOWBOLT2_BASE_RANGE { get; set; }

        /// <summary>
        /// ImplicitFields.AllPublic picks up only public members, so these properties must stay
        /// public. A member made non-public drops out of the message. Leaving the sorted list also
        /// shifts the tag of every name that sorts after it.
        /// </summary>
        public bool SPIKESHIELD2_ENABLED { get; set; }
        public int SPIKESHIELD2_BASE_MANACOST { get; set; }
        public float SPIKESHIELD2_BASE_CASTTIME { get; set; }
        public float SPIKESHIELD2_BASE_DURATION { get; set; }
        public float SPIKESHIELD2_BASE_DAMAGE { get; set; }
        public float SPIKESHIELD2_BASE_STATS { get; set; }
        public float SPIKESHIELD2_BASE_RANGE { get; set; }

        /// <summary>
        /// TERROR1 is the last declared block that carries MAXTARGETS. Every block after it has
        /// seven members, ending with RANGE.
        /// </summary>
        public bool TERROR1_ENABLED { get; set; }
        public int TERROR1_BASE_MANACOST { get; set; }
        public float TERROR1_BASE_CASTTIME { get; set; }
        public float TERROR1_BASE_DURATION { get; set; }
        public float TERROR1_BASE_DAMAGE { get; set; }
        public float TERROR1_BASE_STATS { get; set; }
        public float TERROR1_BASE_RANGE { get; set; }
        public int TERROR1_BASE_MAXTARGETS { get; set; }

        /// <summary>
        /// Protobuf-net writes nothing for a spell whose settings are all false or zero. Packet
        /// size therefore grows with the number of nonzero settings, not with the number of spells.
        /// The receiver still has all 434 properties, and any that were not sent hold their C#
        /// defaults.
        /// </summary>
        public bool VOIDPULSE1_ENABLED { get; set; }
        public int VOIDPULSE1_BASE_MANACOST { get; set; }
        public float VOIDPULSE1_BASE_CASTTIME { get; set; }
        public float VOIDPULSE1_BASE_DURATION { get; set; }
        public float VOIDPULSE1_BASE_DAMAGE { get; set; }
        public float VOIDPULSE1_BASE_STATS { get; set; }
        public float VOIDPULSE1_BASE_RANGE { get; set; }

        public bool INFERNO1_ENABLED { get; set; }
        public int INFERNO1_BASE_MANACOST { get; set; }
        public float INFERNO1_BASE_CASTTIME { get; set; }
        public float INFERNO1_BASE_DURATION { get; set; }
        public float INFERNO1_BASE_DAMAGE { get; set; }
        public float INFERNO1_BASE_STATS { get; set; }
        public float INFERNO1_BASE_RANGE { get; set; }

        /// <summary>
        /// The properties are auto-implemented and contain no logic, so they can be assigned in any
        /// order without side effects. Nothing checks that every member of a spell was assigned
        /// before the instance is sent.
        /// </summary>
        public bool TORRENT1_ENABLED { get; set; }
        public int TORRENT1_BASE_MANACOST { get; set; }
        public float TORRENT1_BASE_CASTTIME { get; set; }
        public float TORRENT1_BASE_DURATION { get; set; }
        public float TORRENT1_BASE_DAMAGE { get; set; }
        public float TORRENT1_BASE_STATS { get; set; }
        public float TORRENT1_BASE_RANGE { get; set; }

        public bool CYCLONE1_ENABLED { get; set; }
        public int CYCLONE1_BASE_MANACOST { get; set; }
        public float CYCLONE1_BASE_CASTTIME { get; set; }
        public float CYCLONE1_BASE_DURATION { get; set; }
        public float CYCLONE1_BASE_DAMAGE { get; set; }
        public float CYCLONE1_BASE_STATS { get; set; }
        public float CYCLONE1_BASE_RANGE { get; set; }

        /// <summary>
        /// CASTTIME and DURATION are plain floats with no unit attached in this message. The sender
        /// and the consuming code must agree on the unit, because a value such as 1.5 is passed
        /// through as-is.
        /// </summary>
        public bool EARTHQUAKE1_ENABLED { get; set; }
        public int EARTHQUAKE1_BASE_MANACOST { get; set; }
        public float EARTHQUAKE1_BASE_CASTTIME { get; set; }
        public float EARTHQUAKE1_BASE_DURATION { get; set; }
        public float EARTHQUAKE1_BASE_DAMAGE { get; set; }
        public float EARTHQUAKE1_BASE_STATS { get; set; }
        public float EARTHQUAKE1_BASE_RANGE { get; set; }

        public bool STATICSHOCK1_ENABLED { get; set; }
        public int STATICSHOCK1_BASE_MANACOST { get; set; }
        public float STATICSHOCK1_BASE_CASTTIME { get; set; }
        public float STATICSHOCK1_BASE_DURATION { get; set; }
        public float STATICSHOCK1_BASE_DAMAGE { get; set; }
        public float STATICSHOCK1_BASE_STATS { get; set; }
        public float STATICSHOCK1_BASE_RANGE { get; set; }

        public bool FROSTBITE1_ENABLED { get; set; }
        public int FROSTBITE1_BASE_MANACOST { get; set; }
        public float FROSTBITE1_BASE_CASTTIME { get; set; }
        public float FROSTBITE1_BASE_DURATION { get; set; }
        public float FROSTBITE1_BASE_DAMAGE { get; set; }
        public float FROSTBITE1_BASE_STATS { get; set; }
        public float FROSTBITE1_BASE_RANGE { get; set; }

        public bool SYLVANWRATH1_ENABLED { get; set; }
        public int SYLVANWRATH1_BASE_MANACOST { get; set; }
        public float SYLVANWRATH1_BASE_CASTTIME { get; set; }
        public float SYLVANWRATH1_BASE_DURATION { get; set; }
        public float SYLVANWRATH1_BASE_DAMAGE { get; set; }
        public float SYLVANWRATH1_BASE_STATS { get; set; }
        public float SYLVANWRATH1_BASE_RANGE { get; set; }

        /// <summary>
        /// ARCANESURGE1 is declared last but sorts just after the ARCANEEXPLOSION blocks, since
        /// "ARCANES" follows "ARCANEE". Counting AEROBLAST (14 members), AQUABURST (14) and
        /// ARCANEEXPLOSION (16) before it, its fields take tags 45 to 51. A block appended at the
        /// end of the class can likewise land anywhere in the numbering.
        /// </summary>
        public bool ARCANESURGE1_ENABLED { get; set; }
        public int ARCANESURGE1_BASE_MANACOST { get; set; }
        public float ARCANESURGE1_BASE_CASTTIME { get; set; }
        public float ARCANESURGE1_BASE_DURATION { get; set; }
        public float ARCANESURGE1_BASE_DAMAGE { get; set; }
        public float ARCANESURGE1_BASE_STATS { get; set; }
        /// <summary>
        /// As with every numeric member, a RANGE of 0 looks the same on arrival as a RANGE that was
        /// never set. Any code that treats 0 as a special value gets that value in both cases.
        /// </summary>
        public float ARCANESURGE1_BASE_RANGE { get; set; }


        }
    
}
