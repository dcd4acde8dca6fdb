/*
 * Holds a flat set of spell settings as one protobuf-net message. Each named spell and rank has an
 * enabled flag, an int mana cost, and float cast time, duration, damage and stats values. A few
 * entries add a range value, and the REGENERATION entries add a brightness value and three long
 * time-to-live values. There are no methods: values are set through the public properties and read
 * back after deserialization. The wire layout depends on the full set of property names and types,
 * so any two endpoints exchanging this message need identical definitions.
 */
using Cairo;
using HarmonyLib;
using Newtonsoft.Json;
using ProtoBuf;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system
{
    /// <summary>
    /// ImplicitFields.AllPublic makes protobuf-net number every public property by sorting the
    /// names alphabetically, not by their order in the class. So AGILITY1_BASE_CASTTIME gets tag 1,
    /// AGILITY1_BASE_DAMAGE tag 2, and so on up to AGILITY1_ENABLED at tag 6. The AGILITY2 group
    /// takes tags 7 to 12, and BUTCHER1 starts at 13. Adding, removing or renaming any property
    /// renumbers every property that sorts after it.
    /// </summary>
    [ProtoContract(ImplicitFields=ImplicitFields.AllPublic)]
    public class PCSyncSpellConfigsAtLoginSettingsAlteration {

		/// <summary>
		/// If a payload lacks this field, deserialization leaves the property at its default of
		/// false, so the AGILITY1 entry reads as disabled instead of causing an error.
		/// </summary>
		public bool AGILITY1_ENABLED { get; set; }

		/// <summary>
		/// Mana cost is an int while the other BASE values are floats, so it is written as a
		/// varint. Changing it to float would change its wire type, and payloads written with the
		/// int form would then fail to match.
		/// </summary>
		public int AGILITY1_BASE_MANACOST { get; set; }

		public float AGILITY1_BASE_CASTTIME { get; set; }

		public float AGILITY1_BASE_DURATION { get; set; }

		public float AGILITY1_BASE_DAMAGE { get; set; }

		public float AGILITY1_BASE_STATS { get; set; }



		/// <summary>
		/// BUTCHER1 follows the same six-property pattern as AGILITY1. Its tags come after both
		/// AGILITY groups, because sorting compares the full spell name before the rank digit.
		/// </summary>
		public bool BUTCHER1_ENABLED { get; set; }

		public int BUTCHER1_BASE_MANACOST { get; set; }

		public float BUTCHER1_BASE_CASTTIME { get; set; }

		public float BUTCHER1_BASE_DURATION { get; set; }

		public float BUTCHER1_BASE_DAMAGE { get; set; }

		public float BUTCHER1_BASE_STATS { get; set; }



		/// <summary>
		/// Float properties are written as fixed 32-bit values, so each one costs four bytes
		/// whatever its size. NaN and infinity pass through unchanged.
		/// </summary>
		public bool EQUILIBRIUM1_ENABLED { get; set; }

		public int EQUILIBRIUM1_BASE_MANACOST { get; set; }

		public float EQUILIBRIUM1_BASE_CASTTIME { get; set; }

		public float EQUILIBRIUM1_BASE_DURATION { get; set; }

		public float EQUILIBRIUM1_BASE_DAMAGE { get; set; }

		public float EQUILIBRIUM1_BASE_STATS { get; set; }



		/// <summary>
		/// A zero in any BASE value cannot be told apart, after deserialization, from the field
		/// being absent, since both leave the property at 0.
		/// </summary>
		public bool EXCAVATION1_ENABLED { get; set; }

		public int EXCAVATION1_BASE_MANACOST { get; set; }

		public float EXCAVATION1_BASE_CASTTIME { get; set; }

		public float EXCAVATION1_BASE_DURATION { get; set; }

		public float EXCAVATION1_BASE_DAMAGE { get; set; }

		public float EXCAVATION1_BASE_STATS { get; set; }



		public bool FLASHHEAL1_ENABLED { get; set; }

		public int FLASHHEAL1_BASE_MANACOST { get; set; }

		public float FLASHHEAL1_BASE_CASTTIME { get; set; }

		public float FLASHHEAL1_BASE_DURATION { get; set; }

		public float FLASHHEAL1_BASE_DAMAGE { get; set; }

		public float FLASHHEAL1_BASE_STATS { get; set; }

		/// <summary>
		/// Only six entries carry a RANGE property: FLASHHEAL1, JUDGEMENT1, FLASHHEAL2,
		/// HEALINGSURGE1, JUDGEMENT2 and REVIVE1. Code reading ranges must not assume every spell
		/// has one.
		/// </summary>
		public float FLASHHEAL1_BASE_RANGE { get; set; }



		public bool INTELLECT1_ENABLED { get; set; }

		public int INTELLECT1_BASE_MANACOST { get; set; }

		public float INTELLECT1_BASE_CASTTIME { get; set; }

		public float INTELLECT1_BASE_DURATION { get; set; }

		public float INTELLECT1_BASE_DAMAGE { get; set; }

		public float INTELLECT1_BASE_STATS { get; set; }



		public bool JUDGEMENT1_ENABLED { get; set; }

		public int JUDGEMENT1_BASE_MANACOST { get; set; }

		public float JUDGEMENT1_BASE_CASTTIME { get; set; }

		public float JUDGEMENT1_BASE_DURATION { get; set; }

		public float JUDGEMENT1_BASE_DAMAGE { get; set; }

		public float JUDGEMENT1_BASE_STATS { get; set; }

		/// <summary>
		/// In name order this sorts between JUDGEMENT1_BASE_MANACOST and JUDGEMENT1_BASE_STATS.
		/// That pushes the tags of STATS and ENABLED in this group up by one compared with groups
		/// that have no range.
		/// </summary>
		public float JUDGEMENT1_BASE_RANGE { get; set; }



		public bool NOURISHINGAURA1_ENABLED { get; set; }

		public int NOURISHINGAURA1_BASE_MANACOST { get; set; }

		public float NOURISHINGAURA1_BASE_CASTTIME { get; set; }

		public float NOURISHINGAURA1_BASE_DURATION { get; set; }

		public float NOURISHINGAURA1_BASE_DAMAGE { get; set; }

		public float NOURISHINGAURA1_BASE_STATS { get; set; }



		public bool PLUNDER1_ENABLED { get; set; }

		public int PLUNDER1_BASE_MANACOST { get; set; }

		public float PLUNDER1_BASE_CASTTIME { get; set; }

		public float PLUNDER1_BASE_DURATION { get; set; }

		public float PLUNDER1_BASE_DAMAGE { get; set; }

		public float PLUNDER1_BASE_STATS { get; set; }



		public bool RAPIDSHOT1_ENABLED { get; set; }

		public int RAPIDSHOT1_BASE_MANACOST { get; set; }

		public float RAPIDSHOT1_BASE_CASTTIME { get; set; }

		public float RAPIDSHOT1_BASE_DURATION { get; set; }

		public float RAPIDSHOT1_BASE_DAMAGE { get; set; }

		public float RAPIDSHOT1_BASE_STATS { get; set; }



		public bool REGENERATION1_ENABLED { get; set; }

		public int REGENERATION1_BASE_MANACOST { get; set; }

		public float REGENERATION1_BASE_CASTTIME { get; set; }

		public float REGENERATION1_BASE_DURATION { get; set; }

		public float REGENERATION1_BASE_DAMAGE { get; set; }

		public float REGENERATION1_BASE_STATS { get; set; }

		/// <summary>
		/// Only the two REGENERATION entries have brightness and time-to-live properties, so
		/// REGENERATION1 takes ten tags: six shared ones plus these four.
		/// </summary>
		public int REGENERATION1_BASE_BRIGHTNESS { get; set; }

		/// <summary>
		/// The three time-to-live values are longs. Their varint size grows with magnitude: 127
		/// fits in one byte, while 128 needs two. In tag order BUBBLE comes first, then COLLIDED,
		/// then UNCOLLIDED.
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



		public bool STRENGTHEN1_ENABLED { get; set; }

		public int STRENGTHEN1_BASE_MANACOST { get; set; }

		public float STRENGTHEN1_BASE_CASTTIME { get; set; }

		public float STRENGTHEN1_BASE_DURATION { get; set; }

		public float STRENGTHEN1_BASE_DAMAGE { get; set; }

		public float STRENGTHEN1_BASE_STATS { get; set; }



		public bool SWIFTNESS1_ENABLED { get; set; }

		public int SWIFTNESS1_BASE_MANACOST { get; set; }

		public float SWIFTNESS1_BASE_CASTTIME { get; set; }

		public float SWIFTNESS1_BASE_DURATION { get; set; }

		public float SWIFTNESS1_BASE_DAMAGE { get; set; }

		public float SWIFTNESS1_BASE_STATS { get; set; }



		public bool TINKERER1_ENABLED { get; set; }

		public int TINKERER1_BASE_MANACOST { get; set; }

		public float TINKERER1_BASE_CASTTIME { get; set; }

		public float TINKERER1_BASE_DURATION { get; set; }

		public float TINKERER1_BASE_DAMAGE { get; set; }

		public float TINKERER1_BASE_STATS { get; set; }



		/// <summary>
		/// The rank-2 groups are declared after all rank-1 groups, but the tags interleave them.
		/// AGILITY2 takes the tags directly after AGILITY1, not after TINKERER1.
		/// </summary>
		public bool AGILITY2_ENABLED { get; set; }

		public int AGILITY2_BASE_MANACOST { get; set; }

		public float AGILITY2_BASE_CASTTIME { get; set; }

		public float AGILITY2_BASE_DURATION { get; set; }

		public float AGILITY2_BASE_DAMAGE { get; set; }

		public float AGILITY2_BASE_STATS { get; set; }



		public bool BUTCHER2_ENABLED { get; set; }

		public int BUTCHER2_BASE_MANACOST { get; set; }

		public float BUTCHER2_BASE_CASTTIME { get; set; }

		public float BUTCHER2_BASE_DURATION { get; set; }

		public float BUTCHER2_BASE_DAMAGE { get; set; }

		public float BUTCHER2_BASE_STATS { get; set; }



		public bool EQUILIBRIUM2_ENABLED { get; set; }

		public int EQUILIBRIUM2_BASE_MANACOST { get; set; }

		public float EQUILIBRIUM2_BASE_CASTTIME { get; set; }

		public float EQUILIBRIUM2_BASE_DURATION { get; set; }

		public float EQUILIBRIUM2_BASE_DAMAGE { get; set; }

		public float EQUILIBRIUM2_BASE_STATS { get; set; }



		public bool EXCAVATION2_ENABLED { get; set; }

		public int EXCAVATION2_BASE_MANACOST { get; set; }

		public float EXCAVATION2_BASE_CASTTIME { get; set; }

		public float EXCAVATION2_BASE_DURATION { get; set; }

		public float EXCAVATION2_BASE_DAMAGE { get; set; }

		public float EXCAVATION2_BASE_STATS { get; set; }



		public bool FLASHHEAL2_ENABLED { get; set; }

		public int FLASHHEAL2_BASE_MANACOST { get; set; }

		public float FLASHHEAL2_BASE_CASTTIME { get; set; }

		public float FLASHHEAL2_BASE_DURATION { get; set; }

		public float FLASHHEAL2_BASE_DAMAGE { get; set; }

		public float FLASHHEAL2_BASE_STATS { get; set; }

		public float FLASHHEAL2_BASE_RANGE { get; set; }



		/// <summary>
		/// HEALINGSURGE1 is declared among the rank-2 entries, yet it sorts between FLASHHEAL2 and
		/// INTELLECT1, so its seven tags sit in the middle of the numbering.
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



		public bool PLUNDER2_ENABLED { get; set; }

		public int PLUNDER2_BASE_MANACOST { get; set; }

		public float PLUNDER2_BASE_CASTTIME { get; set; }

		public float PLUNDER2_BASE_DURATION { get; set; }

		public float PLUNDER2_BASE_DAMAGE { get; set; }

		public float PLUNDER2_BASE_STATS { get; set; }



		/// <summary>
		/// PROSPERITY1 is another rank-1 entry declared in this block. It sorts after PLUNDER2 and
		/// before RAPIDSHOT1, shifting the tags of every RAPIDSHOT property and everything after.
		/// </summary>
		public bool PROSPERITY1_ENABLED { get; set; }

		public int PROSPERITY1_BASE_MANACOST { get; set; }

		public float PROSPERITY1_BASE_CASTTIME { get; set; }

		public float PROSPERITY1_BASE_DURATION { get; set; }

		public float PROSPERITY1_BASE_DAMAGE { get; set; }

		public float PROSPERITY1_BASE_STATS { get; set; }



		public bool RAPIDSHOT2_ENABLED { get; set; }

		public int RAPIDSHOT2_BASE_MANACOST { get; set; }

		public float RAPIDSHOT2_BASE_CASTTIME { get; set; }

		public float RAPIDSHOT2_BASE_DURATION { get; set; }

		public float RAPIDSHOT2_BASE_DAMAGE { get; set; }

		public float RAPIDSHOT2_BASE_STATS { get; set; }



		public bool REGENERATION2_ENABLED { get; set; }

		public int REGENERATION2_BASE_MANACOST { get; set; }

		public float REGENERATION2_BASE_CASTTIME { get; set; }

		public float REGENERATION2_BASE_DURATION { get; set; }

		public float REGENERATION2_BASE_DAMAGE { get; set; }

		public float REGENERATION2_BASE_STATS { get; set; }

		/// <summary>
		/// Brightness is an int like the mana costs, so it is written as a varint rather than as a
		/// fixed four-byte float.
		/// </summary>
		public int REGENERATION2_BASE_BRIGHTNESS { get; set; }

		public long REGENERATION2_BASE_TIMETOLIVECOLLIDED { get; set; }

		public long REGENERATION2_BASE_TIMETOLIVEUNCOLLIDED { get; set; }

		public long REGENERATION2_BASE_TIMETOLIVEBUBBLE { get; set; }



		/// <summary>
		/// REVIVE1 sorts directly after REGENERATION2, because G comes before V. Its range property
		/// shifts the following tags by one more than a six-property group would.
		/// </summary>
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



		/// <summary>
		/// SOARINGLEAP1 sorts between SILENTSTEPS2 and STRENGTHEN1, so its six tags separate the
		/// SILENTSTEPS and STRENGTHEN groups in the numbering.
		/// </summary>
		public bool SOARINGLEAP1_ENABLED { get; set; }

		public int SOARINGLEAP1_BASE_MANACOST { get; set; }

		public float SOARINGLEAP1_BASE_CASTTIME { get; set; }

		public float SOARINGLEAP1_BASE_DURATION { get; set; }

		public float SOARINGLEAP1_BASE_DAMAGE { get; set; }

		public float SOARINGLEAP1_BASE_STATS { get; set; }



		public bool STRENGTHEN2_ENABLED { get; set; }

		public int STRENGTHEN2_BASE_MANACOST { get; set; }

		public float STRENGTHEN2_BASE_CASTTIME { get; set; }

		public float STRENGTHEN2_BASE_DURATION { get; set; }

		public float STRENGTHEN2_BASE_DAMAGE { get; set; }

		public float STRENGTHEN2_BASE_STATS { get; set; }



		public bool SWIFTNESS2_ENABLED { get; set; }

		public int SWIFTNESS2_BASE_MANACOST { get; set; }

		public float SWIFTNESS2_BASE_CASTTIME { get; set; }

		public float SWIFTNESS2_BASE_DURATION { get; set; }

		public float SWIFTNESS2_BASE_DAMAGE { get; set; }

		public float SWIFTNESS2_BASE_STATS { get; set; }



		/// <summary>
		/// TEMPERANCE1 sorts between SWIFTNESS2 and TINKERER1, so both TINKERER groups take their
		/// tags only after these six.
		/// </summary>
		public bool TEMPERANCE1_ENABLED { get; set; }

		public int TEMPERANCE1_BASE_MANACOST { get; set; }

		public float TEMPERANCE1_BASE_CASTTIME { get; set; }

		public float TEMPERANCE1_BASE_DURATION { get; set; }

		public float TEMPERANCE1_BASE_DAMAGE { get; set; }

		public float TEMPERANCE1_BASE_STATS { get; set; }



		public bool TINKERER2_ENABLED { get; set; }

		public int TINKERER2_BASE_MANACOST { get; set; }

		public float TINKERER2_BASE_CASTTIME { get; set; }

		public float TINKERER2_BASE_DURATION { get; set; }

		public float TINKERER2_BASE_DAMAGE { get; set; }

		/// <summary>
		/// This property is declared last, but the final tag goes to TINKERER2_ENABLED, because
		/// ENABLED sorts after every BASE name in its group.
		/// </summary>
		public float TINKERER2_BASE_STATS { get; set; }

    }

}
