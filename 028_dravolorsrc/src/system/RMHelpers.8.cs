/*
 * Packs one set of spell settings into a single PCSyncSpellConfigsAtLoginSettingsAlteration packet
 * and sends it over NetworkHandlerRM.serverChannel to exactly one player. The caller supplies
 * every value as a separate positional argument, one block per spell. The method copies each
 * argument unchanged into the packet member of the same name, so nothing is computed, clamped or
 * checked here. Control goes from the side check straight to a single SendPacket call, and on a
 * client world the method returns without doing anything. The imported spell namespaces list the
 * falling spells first and the standing spells second, and the parameter blocks follow that same
 * grouping and order.
 */
using dravolor.src.spells.utility.falling.agility;
using dravolor.src.spells.utility.falling.breed;
using dravolor.src.spells.utility.falling.butcher;
using dravolor.src.spells.utility.falling.equilibrium;
using dravolor.src.spells.utility.falling.excavation;
using dravolor.src.spells.utility.falling.flashheal;
using dravolor.src.spells.utility.falling.intellect;
using dravolor.src.spells.utility.falling.judgement;
using dravolor.src.spells.utility.falling.nightvision;
using dravolor.src.spells.utility.falling.nourishingaura;
using dravolor.src.spells.utility.falling.plunder;
using dravolor.src.spells.utility.falling.rapidshot;
using dravolor.src.spells.utility.falling.regeneration;
using dravolor.src.spells.utility.falling.silentsteps;
using dravolor.src.spells.utility.falling.stoneskin;
using dravolor.src.spells.utility.falling.strengthen;
using dravolor.src.spells.utility.falling.swiftness;
using dravolor.src.spells.utility.falling.tinkerer;
using dravolor.src.spells.utility.standing.agility2;
using dravolor.src.spells.utility.standing.arcanesight;
using dravolor.src.spells.utility.standing.butcher2;
using dravolor.src.spells.utility.standing.equilibrium2;
using dravolor.src.spells.utility.standing.excavation2;
using dravolor.src.spells.utility.standing.flashheal2;
using dravolor.src.spells.utility.standing.healingsurge;
using dravolor.src.spells.utility.standing.intellect2;
using dravolor.src.spells.utility.standing.judgement2;
using dravolor.src.spells.utility.standing.nourishingaura2;
using dravolor.src.spells.utility.standing.plunder2;
using dravolor.src.spells.utility.standing.polymorph;
using dravolor.src.spells.utility.standing.prosperity;
using dravolor.src.spells.utility.standing.rapidshot2;
using dravolor.src.spells.utility.standing.regeneration2;
using dravolor.src.spells.utility.standing.revive;
using dravolor.src.spells.utility.standing.silentsteps2;
using dravolor.src.spells.utility.standing.soaringleap;
using dravolor.src.spells.utility.standing.stoneskin2;
using dravolor.src.spells.utility.standing.strengthen2;
using dravolor.src.spells.utility.standing.swiftness2;
using dravolor.src.spells.utility.standing.temperance;
using dravolor.src.spells.utility.standing.tinkerer2;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace dravolor.src.system
{
    public partial class RMHelpers
    {
        /// <summary>
        /// Each spell block is an enabled flag, an int mana cost and five floats for cast time,
        /// duration, damage, stats and range. The two regeneration blocks add an int brightness and
        /// three long time-to-live values, and the arcane sight block adds a string array of
        /// blocks. Long runs of same-typed float parameters sit next to each other, so swapping two
        /// arguments at a call site still compiles and silently sends the wrong value; callers must
        /// keep the exact order. Adding a spell needs a new parameter block here, a matching
        /// initializer line below and a same-named member on the packet type.
        /// </summary>
        public static void SendPacketSyncSpellConfigsAtLoginSettingsAlteration(IWorldAccessor world
            , IServerPlayer playerIn
            , bool AGILITY1_ENABLED
            , int AGILITY1_BASE_MANACOST
            , float AGILITY1_BASE_CASTTIME
            , float AGILITY1_BASE_DURATION
            , float AGILITY1_BASE_DAMAGE
            , float AGILITY1_BASE_STATS
            , float AGILITY1_BASE_RANGE

            , bool BREED1_ENABLED
            , int BREED1_BASE_MANACOST
            , float BREED1_BASE_CASTTIME
            , float BREED1_BASE_DURATION
            , float BREED1_BASE_DAMAGE
            , float BREED1_BASE_STATS
            , float BREED1_BASE_RANGE

            , bool BUTCHER1_ENABLED
            , int BUTCHER1_BASE_MANACOST
            , float BUTCHER1_BASE_CASTTIME
            , float BUTCHER1_BASE_DURATION
            , float BUTCHER1_BASE_DAMAGE
            , float BUTCHER1_BASE_STATS
            , float BUTCHER1_BASE_RANGE

            , bool EQUILIBRIUM1_ENABLED
            , int EQUILIBRIUM1_BASE_MANACOST
            , float EQUILIBRIUM1_BASE_CASTTIME
            , float EQUILIBRIUM1_BASE_DURATION
            , float EQUILIBRIUM1_BASE_DAMAGE
            , float EQUILIBRIUM1_BASE_STATS
            , float EQUILIBRIUM1_BASE_RANGE

            , bool EXCAVATION1_ENABLED
            , int EXCAVATION1_BASE_MANACOST
            , float EXCAVATION1_BASE_CASTTIME
            , float EXCAVATION1_BASE_DURATION
            , float EXCAVATION1_BASE_DAMAGE
            , float EXCAVATION1_BASE_STATS
            , float EXCAVATION1_BASE_RANGE

            , bool FLASHHEAL1_ENABLED
            , int FLASHHEAL1_BASE_MANACOST
            , float FLASHHEAL1_BASE_CASTTIME
            , float FLASHHEAL1_BASE_DURATION
            , float FLASHHEAL1_BASE_DAMAGE
            , float FLASHHEAL1_BASE_STATS
            , float FLASHHEAL1_BASE_RANGE

            , bool INTELLECT1_ENABLED
            , int INTELLECT1_BASE_MANACOST
            , float INTELLECT1_BASE_CASTTIME
            , float INTELLECT1_BASE_DURATION
            , float INTELLECT1_BASE_DAMAGE
            , float INTELLECT1_BASE_STATS
            , float INTELLECT1_BASE_RANGE

            , bool JUDGEMENT1_ENABLED
            , int JUDGEMENT1_BASE_MANACOST
            , float JUDGEMENT1_BASE_CASTTIME
            , float JUDGEMENT1_BASE_DURATION
            , float JUDGEMENT1_BASE_DAMAGE
            , float JUDGEMENT1_BASE_STATS
            , float JUDGEMENT1_BASE_RANGE

            , bool NIGHTVISION1_ENABLED
            , int NIGHTVISION1_BASE_MANACOST
            , float NIGHTVISION1_BASE_CASTTIME
            , float NIGHTVISION1_BASE_DURATION
            , float NIGHTVISION1_BASE_DAMAGE
            , float NIGHTVISION1_BASE_STATS
            , float NIGHTVISION1_BASE_RANGE

            , bool NOURISHINGAURA1_ENABLED
            , int NOURISHINGAURA1_BASE_MANACOST
            , float NOURISHINGAURA1_BASE_CASTTIME
            , float NOURISHINGAURA1_BASE_DURATION
            , float NOURISHINGAURA1_BASE_DAMAGE
            , float NOURISHINGAURA1_BASE_STATS
            , float NOURISHINGAURA1_BASE_RANGE

            , bool PLUNDER1_ENABLED
            , int PLUNDER1_BASE_MANACOST
            , float PLUNDER1_BASE_CASTTIME
            , float PLUNDER1_BASE_DURATION
            , float PLUNDER1_BASE_DAMAGE
            , float PLUNDER1_BASE_STATS
            , float PLUNDER1_BASE_RANGE

            , bool RAPIDSHOT1_ENABLED
            , int RAPIDSHOT1_BASE_MANACOST
            , float RAPIDSHOT1_BASE_CASTTIME
            , float RAPIDSHOT1_BASE_DURATION
            , float RAPIDSHOT1_BASE_DAMAGE
            , float RAPIDSHOT1_BASE_STATS
            , float RAPIDSHOT1_BASE_RANGE

            , bool REGENERATION1_ENABLED
            , int REGENERATION1_BASE_MANACOST
            , float REGENERATION1_BASE_CASTTIME
            , float REGENERATION1_BASE_DURATION
            , float REGENERATION1_BASE_DAMAGE
            , float REGENERATION1_BASE_STATS
            , float REGENERATION1_BASE_RANGE
            , int REGENERATION1_BASE_BRIGHTNESS
            , long REGENERATION1_BASE_TIMETOLIVECOLLIDED
            , long REGENERATION1_BASE_TIMETOLIVEUNCOLLIDED
            , long REGENERATION1_BASE_TIMETOLIVEBUBBLE

            , bool SILENTSTEPS1_ENABLED
            , int SILENTSTEPS1_BASE_MANACOST
            , float SILENTSTEPS1_BASE_CASTTIME
            , float SILENTSTEPS1_BASE_DURATION
            , float SILENTSTEPS1_BASE_DAMAGE
            , float SILENTSTEPS1_BASE_STATS
            , float SILENTSTEPS1_BASE_RANGE

            , bool STONESKIN1_ENABLED
            , int STONESKIN1_BASE_MANACOST
            , float STONESKIN1_BASE_CASTTIME
            , float STONESKIN1_BASE_DURATION
            , float STONESKIN1_BASE_DAMAGE
            , float STONESKIN1_BASE_STATS
            , float STONESKIN1_BASE_RANGE

            , bool STRENGTHEN1_ENABLED
            , int STRENGTHEN1_BASE_MANACOST
            , float STRENGTHEN1_BASE_CASTTIME
            , float STRENGTHEN1_BASE_DURATION
            , float STRENGTHEN1_BASE_DAMAGE
            , float STRENGTHEN1_BASE_STATS
            , float STRENGTHEN1_BASE_RANGE

            , bool SWIFTNESS1_ENABLED
            , int SWIFTNESS1_BASE_MANACOST
            , float SWIFTNESS1_BASE_CASTTIME
            , float SWIFTNESS1_BASE_DURATION
            , float SWIFTNESS1_BASE_DAMAGE
            , float SWIFTNESS1_BASE_STATS
            , float SWIFTNESS1_BASE_RANGE

            , bool TINKERER1_ENABLED
            , int TINKERER1_BASE_MANACOST
            , float TINKERER1_BASE_CASTTIME
            , float TINKERER1_BASE_DURATION
            , float TINKERER1_BASE_DAMAGE
            , float TINKERER1_BASE_STATS
            , float TINKERER1_BASE_RANGE

            , bool AGILITY2_ENABLED
            , int AGILITY2_BASE_MANACOST
            , float AGILITY2_BASE_CASTTIME
            , float AGILITY2_BASE_DURATION
            , float AGILITY2_BASE_DAMAGE
            , float AGILITY2_BASE_STATS
            , float AGILITY2_BASE_RANGE

            , bool ARCANESIGHT1_ENABLED
            , int ARCANESIGHT1_BASE_MANACOST
            , float ARCANESIGHT1_BASE_CASTTIME
            , float ARCANESIGHT1_BASE_DURATION
            , float ARCANESIGHT1_BASE_DAMAGE
            , float ARCANESIGHT1_BASE_STATS
            , float ARCANESIGHT1_BASE_RANGE
            , string[] ARCANESIGHT1_BASE_BLOCKS

            , bool BUTCHER2_ENABLED
            , int BUTCHER2_BASE_MANACOST
            , float BUTCHER2_BASE_CASTTIME
            , float BUTCHER2_BASE_DURATION
            , float BUTCHER2_BASE_DAMAGE
            , float BUTCHER2_BASE_STATS
            , float BUTCHER2_BASE_RANGE

            , bool EQUILIBRIUM2_ENABLED
            , int EQUILIBRIUM2_BASE_MANACOST
            , float EQUILIBRIUM2_BASE_CASTTIME
            , float EQUILIBRIUM2_BASE_DURATION
            , float EQUILIBRIUM2_BASE_DAMAGE
            , float EQUILIBRIUM2_BASE_STATS
            , float EQUILIBRIUM2_BASE_RANGE

            , bool EXCAVATION2_ENABLED
            , int EXCAVATION2_BASE_MANACOST
            , float EXCAVATION2_BASE_CASTTIME
            , float EXCAVATION2_BASE_DURATION
            , float EXCAVATION2_BASE_DAMAGE
            , float EXCAVATION2_BASE_STATS
            , float EXCAVATION2_BASE_RANGE

            , bool FLASHHEAL2_ENABLED
            , int FLASHHEAL2_BASE_MANACOST
            , float FLASHHEAL2_BASE_CASTTIME
            , float FLASHHEAL2_BASE_DURATION
            , float FLASHHEAL2_BASE_DAMAGE
            , float FLASHHEAL2_BASE_STATS
            , float FLASHHEAL2_BASE_RANGE

            , bool HEALINGSURGE1_ENABLED
            , int HEALINGSURGE1_BASE_MANACOST
            , float HEALINGSURGE1_BASE_CASTTIME
            , float HEALINGSURGE1_BASE_DURATION
            , float HEALINGSURGE1_BASE_DAMAGE
            , float HEALINGSURGE1_BASE_STATS
            , float HEALINGSURGE1_BASE_RANGE

            , bool INTELLECT2_ENABLED
            , int INTELLECT2_BASE_MANACOST
            , float INTELLECT2_BASE_CASTTIME
            , float INTELLECT2_BASE_DURATION
            , float INTELLECT2_BASE_DAMAGE
            , float INTELLECT2_BASE_STATS
            , float INTELLECT2_BASE_RANGE

            , bool JUDGEMENT2_ENABLED
            , int JUDGEMENT2_BASE_MANACOST
            , float JUDGEMENT2_BASE_CASTTIME
            , float JUDGEMENT2_BASE_DURATION
            , float JUDGEMENT2_BASE_DAMAGE
            , float JUDGEMENT2_BASE_STATS
            , float JUDGEMENT2_BASE_RANGE

            , bool NOURISHINGAURA2_ENABLED
            , int NOURISHINGAURA2_BASE_MANACOST
            , float NOURISHINGAURA2_BASE_CASTTIME
            , float NOURISHINGAURA2_BASE_DURATION
            , float NOURISHINGAURA2_BASE_DAMAGE
            , float NOURISHINGAURA2_BASE_STATS
            , float NOURISHINGAURA2_BASE_RANGE

            , bool PLUNDER2_ENABLED
            , int PLUNDER2_BASE_MANACOST
            , float PLUNDER2_BASE_CASTTIME
            , float PLUNDER2_BASE_DURATION
            , float PLUNDER2_BASE_DAMAGE
            , float PLUNDER2_BASE_STATS
            , float PLUNDER2_BASE_RANGE

            , bool POLYMORPH1_ENABLED
            , int POLYMORPH1_BASE_MANACOST
            , float POLYMORPH1_BASE_CASTTIME
            , float POLYMORPH1_BASE_DURATION
            , float POLYMORPH1_BASE_DAMAGE
            , float POLYMORPH1_BASE_STATS
            , float POLYMORPH1_BASE_RANGE

            , bool PROSPERITY1_ENABLED
            , int PROSPERITY1_BASE_MANACOST
            , float PROSPERITY1_BASE_CASTTIME
            , float PROSPERITY1_BASE_DURATION
            , float PROSPERITY1_BASE_DAMAGE
            , float PROSPERITY1_BASE_STATS
            , float PROSPERITY1_BASE_RANGE

            , bool RAPIDSHOT2_ENABLED
            , int RAPIDSHOT2_BASE_MANACOST
            , float RAPIDSHOT2_BASE_CASTTIME
            , float RAPIDSHOT2_BASE_DURATION
            , float RAPIDSHOT2_BASE_DAMAGE
            , float RAPIDSHOT2_BASE_STATS
            , float RAPIDSHOT2_BASE_RANGE

            , bool REGENERATION2_ENABLED
            , int REGENERATION2_BASE_MANACOST
            , float REGENERATION2_BASE_CASTTIME
            , float REGENERATION2_BASE_DURATION
            , float REGENERATION2_BASE_DAMAGE
            , float REGENERATION2_BASE_STATS
            , float REGENERATION2_BASE_RANGE
            , int REGENERATION2_BASE_BRIGHTNESS
            , long REGENERATION2_BASE_TIMETOLIVECOLLIDED
            , long REGENERATION2_BASE_TIMETOLIVEUNCOLLIDED
            , long REGENERATION2_BASE_TIMETOLIVEBUBBLE
            , bool REVIVE1_ENABLED
            , int REVIVE1_BASE_MANACOST
            , float REVIVE1_BASE_CASTTIME
            , float REVIVE1_BASE_DURATION
            , float REVIVE1_BASE_DAMAGE
            , float REVIVE1_BASE_STATS
            , float REVIVE1_BASE_RANGE

            , bool SILENTSTEPS2_ENABLED
            , int SILENTSTEPS2_BASE_MANACOST
            , float SILENTSTEPS2_BASE_CASTTIME
            , float SILENTSTEPS2_BASE_DURATION
            , float SILENTSTEPS2_BASE_DAMAGE
            , float SILENTSTEPS2_BASE_STATS
            , float SILENTSTEPS2_BASE_RANGE

            , bool SOARINGLEAP1_ENABLED
            , int SOARINGLEAP1_BASE_MANACOST
            , float SOARINGLEAP1_BASE_CASTTIME
            , float SOARINGLEAP1_BASE_DURATION
            , float SOARINGLEAP1_BASE_DAMAGE
            , float SOARINGLEAP1_BASE_STATS
            , float SOARINGLEAP1_BASE_RANGE

            , bool STONESKIN2_ENABLED
            , int STONESKIN2_BASE_MANACOST
            , float STONESKIN2_BASE_CASTTIME
            , float STONESKIN2_BASE_DURATION
            , float STONESKIN2_BASE_DAMAGE
            , float STONESKIN2_BASE_STATS
            , float STONESKIN2_BASE_RANGE

            , bool STRENGTHEN2_ENABLED
            , int STRENGTHEN2_BASE_MANACOST
            , float STRENGTHEN2_BASE_CASTTIME
            , float STRENGTHEN2_BASE_DURATION
            , float STRENGTHEN2_BASE_DAMAGE
            , float STRENGTHEN2_BASE_STATS
            , float STRENGTHEN2_BASE_RANGE

            , bool SWIFTNESS2_ENABLED
            , int SWIFTNESS2_BASE_MANACOST
            , float SWIFTNESS2_BASE_CASTTIME
            , float SWIFTNESS2_BASE_DURATION
            , float SWIFTNESS2_BASE_DAMAGE
            , float SWIFTNESS2_BASE_STATS
            , float SWIFTNESS2_BASE_RANGE

            , bool TEMPERANCE1_ENABLED
            , int TEMPERANCE1_BASE_MANACOST
            , float TEMPERANCE1_BASE_CASTTIME
            , float TEMPERANCE1_BASE_DURATION
            , float TEMPERANCE1_BASE_DAMAGE
            , float TEMPERANCE1_BASE_STATS
            , float TEMPERANCE1_BASE_RANGE

            , bool TINKERER2_ENABLED
            , int TINKERER2_BASE_MANACOST
            , float TINKERER2_BASE_CASTTIME
            , float TINKERER2_BASE_DURATION
            , float TINKERER2_BASE_DAMAGE
            , float TINKERER2_BASE_STATS
            , float TINKERER2_BASE_RANGE
            )
        {
            // This check confines sending to the server side. If the method is called with a
            // client-side world, it does nothing: it sends no packet and raises no error. world
            // must not be null, because its Side is read before anything else happens.
            if (world.Side.IsServer())
            {
                // One packet is built with an object initializer that copies every argument by
                // name into the matching member. It is then sent to playerIn alone rather than
                // broadcast, so each player who needs the settings needs a separate call. The
                // arcane sight string array is assigned by reference, not cloned, so the packet
                // and the caller share the same array object. A packet member that is renamed or
                // removed without changing this initializer stops the build here.
                NetworkHandlerRM.serverChannel.SendPacket(new PCSyncSpellConfigsAtLoginSettingsAlteration()
                {
                    AGILITY1_ENABLED = AGILITY1_ENABLED,
                    AGILITY1_BASE_MANACOST = AGILITY1_BASE_MANACOST,
                    AGILITY1_BASE_CASTTIME = AGILITY1_BASE_CASTTIME,
                    AGILITY1_BASE_DURATION = AGILITY1_BASE_DURATION,
                    AGILITY1_BASE_DAMAGE = AGILITY1_BASE_DAMAGE,
                    AGILITY1_BASE_STATS = AGILITY1_BASE_STATS,
                    AGILITY1_BASE_RANGE = AGILITY1_BASE_RANGE,

                    BREED1_ENABLED = BREED1_ENABLED,
                    BREED1_BASE_MANACOST = BREED1_BASE_MANACOST,
                    BREED1_BASE_CASTTIME = BREED1_BASE_CASTTIME,
                    BREED1_BASE_DURATION = BREED1_BASE_DURATION,
                    BREED1_BASE_DAMAGE = BREED1_BASE_DAMAGE,
                    BREED1_BASE_STATS = BREED1_BASE_STATS,
                    BREED1_BASE_RANGE = BREED1_BASE_RANGE,

                    BUTCHER1_ENABLED = BUTCHER1_ENABLED,
                    BUTCHER1_BASE_MANACOST = BUTCHER1_BASE_MANACOST,
                    BUTCHER1_BASE_CASTTIME = BUTCHER1_BASE_CASTTIME,
                    BUTCHER1_BASE_DURATION = BUTCHER1_BASE_DURATION,
                    BUTCHER1_BASE_DAMAGE = BUTCHER1_BASE_DAMAGE,
                    BUTCHER1_BASE_STATS = BUTCHER1_BASE_STATS,
                    BUTCHER1_BASE_RANGE = BUTCHER1_BASE_RANGE,

                    EQUILIBRIUM1_ENABLED = EQUILIBRIUM1_ENABLED,
                    EQUILIBRIUM1_BASE_MANACOST = EQUILIBRIUM1_BASE_MANACOST,
                    EQUILIBRIUM1_BASE_CASTTIME = EQUILIBRIUM1_BASE_CASTTIME,
                    EQUILIBRIUM1_BASE_DURATION = EQUILIBRIUM1_BASE_DURATION,
                    EQUILIBRIUM1_BASE_DAMAGE = EQUILIBRIUM1_BASE_DAMAGE,
                    EQUILIBRIUM1_BASE_STATS = EQUILIBRIUM1_BASE_STATS,
                    EQUILIBRIUM1_BASE_RANGE = EQUILIBRIUM1_BASE_RANGE,

                    EXCAVATION1_ENABLED = EXCAVATION1_ENABLED,
                    EXCAVATION1_BASE_MANACOST = EXCAVATION1_BASE_MANACOST,
                    EXCAVATION1_BASE_CASTTIME = EXCAVATION1_BASE_CASTTIME,
                    EXCAVATION1_BASE_DURATION = EXCAVATION1_BASE_DURATION,
                    EXCAVATION1_BASE_DAMAGE = EXCAVATION1_BASE_DAMAGE,
                    EXCAVATION1_BASE_STATS = EXCAVATION1_BASE_STATS,
                    EXCAVATION1_BASE_RANGE = EXCAVATION1_BASE_RANGE,

                    FLASHHEAL1_ENABLED = FLASHHEAL1_ENABLED,
                    FLASHHEAL1_BASE_MANACOST = FLASHHEAL1_BASE_MANACOST,
                    FLASHHEAL1_BASE_CASTTIME = FLASHHEAL1_BASE_CASTTIME,
                    FLASHHEAL1_BASE_DURATION = FLASHHEAL1_BASE_DURATION,
                    FLASHHEAL1_BASE_DAMAGE = FLASHHEAL1_BASE_DAMAGE,
                    FLASHHEAL1_BASE_STATS = FLASHHEAL1_BASE_STATS,
                    FLASHHEAL1_BASE_RANGE = FLASHHEAL1_BASE_RANGE,

                    INTELLECT1_ENABLED = INTELLECT1_ENABLED,
                    INTELLECT1_BASE_MANACOST = INTELLECT1_BASE_MANACOST,
                    INTELLECT1_BASE_CASTTIME = INTELLECT1_BASE_CASTTIME,
                    INTELLECT1_BASE_DURATION = INTELLECT1_BASE_DURATION,
                    INTELLECT1_BASE_DAMAGE = INTELLECT1_BASE_DAMAGE,
                    INTELLECT1_BASE_STATS = INTELLECT1_BASE_STATS,
                    INTELLECT1_BASE_RANGE = INTELLECT1_BASE_RANGE,

                    JUDGEMENT1_ENABLED = JUDGEMENT1_ENABLED,
                    JUDGEMENT1_BASE_MANACOST = JUDGEMENT1_BASE_MANACOST,
                    JUDGEMENT1_BASE_CASTTIME = JUDGEMENT1_BASE_CASTTIME,
                    JUDGEMENT1_BASE_DURATION = JUDGEMENT1_BASE_DURATION,
                    JUDGEMENT1_BASE_DAMAGE = JUDGEMENT1_BASE_DAMAGE,
                    JUDGEMENT1_BASE_STATS = JUDGEMENT1_BASE_STATS,
                    JUDGEMENT1_BASE_RANGE = JUDGEMENT1_BASE_RANGE,

                    NIGHTVISION1_ENABLED = NIGHTVISION1_ENABLED,
                    NIGHTVISION1_BASE_MANACOST = NIGHTVISION1_BASE_MANACOST,
                    NIGHTVISION1_BASE_CASTTIME = NIGHTVISION1_BASE_CASTTIME,
                    NIGHTVISION1_BASE_DURATION = NIGHTVISION1_BASE_DURATION,
                    NIGHTVISION1_BASE_DAMAGE = NIGHTVISION1_BASE_DAMAGE,
                    NIGHTVISION1_BASE_STATS = NIGHTVISION1_BASE_STATS,
                    NIGHTVISION1_BASE_RANGE = NIGHTVISION1_BASE_RANGE,

                    NOURISHINGAURA1_ENABLED = NOURISHINGAURA1_ENABLED,
                    NOURISHINGAURA1_BASE_MANACOST = NOURISHINGAURA1_BASE_MANACOST,
                    NOURISHINGAURA1_BASE_CASTTIME = NOURISHINGAURA1_BASE_CASTTIME,
                    NOURISHINGAURA1_BASE_DURATION = NOURISHINGAURA1_BASE_DURATION,
                    NOURISHINGAURA1_BASE_DAMAGE = NOURISHINGAURA1_BASE_DAMAGE,
                    NOURISHINGAURA1_BASE_STATS = NOURISHINGAURA1_BASE_STATS,
                    NOURISHINGAURA1_BASE_RANGE = NOURISHINGAURA1_BASE_RANGE,

                    PLUNDER1_ENABLED = PLUNDER1_ENABLED,
                    PLUNDER1_BASE_MANACOST = PLUNDER1_BASE_MANACOST,
                    PLUNDER1_BASE_CASTTIME = PLUNDER1_BASE_CASTTIME,
                    PLUNDER1_BASE_DURATION = PLUNDER1_BASE_DURATION,
                    PLUNDER1_BASE_DAMAGE = PLUNDER1_BASE_DAMAGE,
                    PLUNDER1_BASE_STATS = PLUNDER1_BASE_STATS,
                    PLUNDER1_BASE_RANGE = PLUNDER1_BASE_RANGE,

                    RAPIDSHOT1_ENABLED = RAPIDSHOT1_ENABLED,
                    RAPIDSHOT1_BASE_MANACOST = RAPIDSHOT1_BASE_MANACOST,
                    RAPIDSHOT1_BASE_CASTTIME = RAPIDSHOT1_BASE_CASTTIME,
                    RAPIDSHOT1_BASE_DURATION = RAPIDSHOT1_BASE_DURATION,
                    RAPIDSHOT1_BASE_DAMAGE = RAPIDSHOT1_BASE_DAMAGE,
                    RAPIDSHOT1_BASE_STATS = RAPIDSHOT1_BASE_STATS,
                    RAPIDSHOT1_BASE_RANGE = RAPIDSHOT1_BASE_RANGE,

                    REGENERATION1_ENABLED = REGENERATION1_ENABLED,
                    REGENERATION1_BASE_MANACOST = REGENERATION1_BASE_MANACOST,
                    REGENERATION1_BASE_CASTTIME = REGENERATION1_BASE_CASTTIME,
                    REGENERATION1_BASE_DURATION = REGENERATION1_BASE_DURATION,
                    REGENERATION1_BASE_DAMAGE = REGENERATION1_BASE_DAMAGE,
                    REGENERATION1_BASE_STATS = REGENERATION1_BASE_STATS,
                    REGENERATION1_BASE_RANGE = REGENERATION1_BASE_RANGE,
                    REGENERATION1_BASE_BRIGHTNESS = REGENERATION1_BASE_BRIGHTNESS,
                    REGENERATION1_BASE_TIMETOLIVECOLLIDED = REGENERATION1_BASE_TIMETOLIVECOLLIDED,
                    REGENERATION1_BASE_TIMETOLIVEUNCOLLIDED = REGENERATION1_BASE_TIMETOLIVEUNCOLLIDED,
                    REGENERATION1_BASE_TIMETOLIVEBUBBLE = REGENERATION1_BASE_TIMETOLIVEBUBBLE,

                    SILENTSTEPS1_ENABLED = SILENTSTEPS1_ENABLED,
                    SILENTSTEPS1_BASE_MANACOST = SILENTSTEPS1_BASE_MANACOST,
                    SILENTSTEPS1_BASE_CASTTIME = SILENTSTEPS1_BASE_CASTTIME,
                    SILENTSTEPS1_BASE_DURATION = SILENTSTEPS1_BASE_DURATION,
                    SILENTSTEPS1_BASE_DAMAGE = SILENTSTEPS1_BASE_DAMAGE,
                    SILENTSTEPS1_BASE_STATS = SILENTSTEPS1_BASE_STATS,
                    SILENTSTEPS1_BASE_RANGE = SILENTSTEPS1_BASE_RANGE,

                    STONESKIN1_ENABLED = STONESKIN1_ENABLED,
                    STONESKIN1_BASE_MANACOST = STONESKIN1_BASE_MANACOST,
                    STONESKIN1_BASE_CASTTIME = STONESKIN1_BASE_CASTTIME,
                    STONESKIN1_BASE_DURATION = STONESKIN1_BASE_DURATION,
                    STONESKIN1_BASE_DAMAGE = STONESKIN1_BASE_DAMAGE,
                    STONESKIN1_BASE_STATS = STONESKIN1_BASE_STATS,
                    STONESKIN1_BASE_RANGE = STONESKIN1_BASE_RANGE,

                    STRENGTHEN1_ENABLED = STRENGTHEN1_ENABLED,
                    STRENGTHEN1_BASE_MANACOST = STRENGTHEN1_BASE_MANACOST,
                    STRENGTHEN1_BASE_CASTTIME = STRENGTHEN1_BASE_CASTTIME,
                    STRENGTHEN1_BASE_DURATION = STRENGTHEN1_BASE_DURATION,
                    STRENGTHEN1_BASE_DAMAGE = STRENGTHEN1_BASE_DAMAGE,
                    STRENGTHEN1_BASE_STATS = STRENGTHEN1_BASE_STATS,
                    STRENGTHEN1_BASE_RANGE = STRENGTHEN1_BASE_RANGE,

                    SWIFTNESS1_ENABLED = SWIFTNESS1_ENABLED,
                    SWIFTNESS1_BASE_MANACOST = SWIFTNESS1_BASE_MANACOST,
                    SWIFTNESS1_BASE_CASTTIME = SWIFTNESS1_BASE_CASTTIME,
                    SWIFTNESS1_BASE_DURATION = SWIFTNESS1_BASE_DURATION,
                    SWIFTNESS1_BASE_DAMAGE = SWIFTNESS1_BASE_DAMAGE,
                    SWIFTNESS1_BASE_STATS = SWIFTNESS1_BASE_STATS,
                    SWIFTNESS1_BASE_RANGE = SWIFTNESS1_BASE_RANGE,

                    TINKERER1_ENABLED = TINKERER1_ENABLED,
                    TINKERER1_BASE_MANACOST = TINKERER1_BASE_MANACOST,
                    TINKERER1_BASE_CASTTIME = TINKERER1_BASE_CASTTIME,
                    TINKERER1_BASE_DURATION = TINKERER1_BASE_DURATION,
                    TINKERER1_BASE_DAMAGE = TINKERER1_BASE_DAMAGE,
                    TINKERER1_BASE_STATS = TINKERER1_BASE_STATS,
                    TINKERER1_BASE_RANGE = TINKERER1_BASE_RANGE,

                    AGILITY2_ENABLED = AGILITY2_ENABLED,
                    AGILITY2_BASE_MANACOST = AGILITY2_BASE_MANACOST,
                    AGILITY2_BASE_CASTTIME = AGILITY2_BASE_CASTTIME,
                    AGILITY2_BASE_DURATION = AGILITY2_BASE_DURATION,
                    AGILITY2_BASE_DAMAGE = AGILITY2_BASE_DAMAGE,
                    AGILITY2_BASE_STATS = AGILITY2_BASE_STATS,
                    AGILITY2_BASE_RANGE = AGILITY2_BASE_RANGE,

                    ARCANESIGHT1_ENABLED = ARCANESIGHT1_ENABLED,
                    ARCANESIGHT1_BASE_MANACOST = ARCANESIGHT1_BASE_MANACOST,
                    ARCANESIGHT1_BASE_CASTTIME = ARCANESIGHT1_BASE_CASTTIME,
                    ARCANESIGHT1_BASE_DURATION = ARCANESIGHT1_BASE_DURATION,
                    ARCANESIGHT1_BASE_DAMAGE = ARCANESIGHT1_BASE_DAMAGE,
                    ARCANESIGHT1_BASE_STATS = ARCANESIGHT1_BASE_STATS,
                    ARCANESIGHT1_BASE_RANGE = ARCANESIGHT1_BASE_RANGE,
                    ARCANESIGHT1_BASE_BLOCKS = ARCANESIGHT1_BASE_BLOCKS,

                    BUTCHER2_ENABLED = BUTCHER2_ENABLED,
                    BUTCHER2_BASE_MANACOST = BUTCHER2_BASE_MANACOST,
                    BUTCHER2_BASE_CASTTIME = BUTCHER2_BASE_CASTTIME,
                    BUTCHER2_BASE_DURATION = BUTCHER2_BASE_DURATION,
                    BUTCHER2_BASE_DAMAGE = BUTCHER2_BASE_DAMAGE,
                    BUTCHER2_BASE_STATS = BUTCHER2_BASE_STATS,
                    BUTCHER2_BASE_RANGE = BUTCHER2_BASE_RANGE,

                    EQUILIBRIUM2_ENABLED = EQUILIBRIUM2_ENABLED,
                    EQUILIBRIUM2_BASE_MANACOST = EQUILIBRIUM2_BASE_MANACOST,
                    EQUILIBRIUM2_BASE_CASTTIME = EQUILIBRIUM2_BASE_CASTTIME,
                    EQUILIBRIUM2_BASE_DURATION = EQUILIBRIUM2_BASE_DURATION,
                    EQUILIBRIUM2_BASE_DAMAGE = EQUILIBRIUM2_BASE_DAMAGE,
                    EQUILIBRIUM2_BASE_STATS = EQUILIBRIUM2_BASE_STATS,
                    EQUILIBRIUM2_BASE_RANGE = EQUILIBRIUM2_BASE_RANGE,

                    EXCAVATION2_ENABLED = EXCAVATION2_ENABLED,
                    EXCAVATION2_BASE_MANACOST = EXCAVATION2_BASE_MANACOST,
                    EXCAVATION2_BASE_CASTTIME = EXCAVATION2_BASE_CASTTIME,
                    EXCAVATION2_BASE_DURATION = EXCAVATION2_BASE_DURATION,
                    EXCAVATION2_BASE_DAMAGE = EXCAVATION2_BASE_DAMAGE,
                    EXCAVATION2_BASE_STATS = EXCAVATION2_BASE_STATS,
                    EXCAVATION2_BASE_RANGE = EXCAVATION2_BASE_RANGE,

                    FLASHHEAL2_ENABLED = FLASHHEAL2_ENABLED,
                    FLASHHEAL2_BASE_MANACOST = FLASHHEAL2_BASE_MANACOST,
                    FLASHHEAL2_BASE_CASTTIME = FLASHHEAL2_BASE_CASTTIME,
                    FLASHHEAL2_BASE_DURATION = FLASHHEAL2_BASE_DURATION,
                    FLASHHEAL2_BASE_DAMAGE = FLASHHEAL2_BASE_DAMAGE,
                    FLASHHEAL2_BASE_STATS = FLASHHEAL2_BASE_STATS,
                    FLASHHEAL2_BASE_RANGE = FLASHHEAL2_BASE_RANGE,

                    HEALINGSURGE1_ENABLED = HEALINGSURGE1_ENABLED,
                    HEALINGSURGE1_BASE_MANACOST = HEALINGSURGE1_BASE_MANACOST,
                    HEALINGSURGE1_BASE_CASTTIME = HEALINGSURGE1_BASE_CASTTIME,
                    HEALINGSURGE1_BASE_DURATION = HEALINGSURGE1_BASE_DURATION,
                    HEALINGSURGE1_BASE_DAMAGE = HEALINGSURGE1_BASE_DAMAGE,
                    HEALINGSURGE1_BASE_STATS = HEALINGSURGE1_BASE_STATS,
                    HEALINGSURGE1_BASE_RANGE = HEALINGSURGE1_BASE_RANGE,

                    INTELLECT2_ENABLED = INTELLECT2_ENABLED,
                    INTELLECT2_BASE_MANACOST = INTELLECT2_BASE_MANACOST,
                    INTELLECT2_BASE_CASTTIME = INTELLECT2_BASE_CASTTIME,
                    INTELLECT2_BASE_DURATION = INTELLECT2_BASE_DURATION,
                    INTELLECT2_BASE_DAMAGE = INTELLECT2_BASE_DAMAGE,
                    INTELLECT2_BASE_STATS = INTELLECT2_BASE_STATS,
                    INTELLECT2_BASE_RANGE = INTELLECT2_BASE_RANGE,

                    JUDGEMENT2_ENABLED = JUDGEMENT2_ENABLED,
                    JUDGEMENT2_BASE_MANACOST = JUDGEMENT2_BASE_MANACOST,
                    JUDGEMENT2_BASE_CASTTIME = JUDGEMENT2_BASE_CASTTIME,
                    JUDGEMENT2_BASE_DURATION = JUDGEMENT2_BASE_DURATION,
                    JUDGEMENT2_BASE_DAMAGE = JUDGEMENT2_BASE_DAMAGE,
                    JUDGEMENT2_BASE_STATS = JUDGEMENT2_BASE_STATS,
                    JUDGEMENT2_BASE_RANGE = JUDGEMENT2_BASE_RANGE,

                    NOURISHINGAURA2_ENABLED = NOURISHINGAURA2_ENABLED,
                    NOURISHINGAURA2_BASE_MANACOST = NOURISHINGAURA2_BASE_MANACOST,
                    NOURISHINGAURA2_BASE_CASTTIME = NOURISHINGAURA2_BASE_CASTTIME,
                    NOURISHINGAURA2_BASE_DURATION = NOURISHINGAURA2_BASE_DURATION,
                    NOURISHINGAURA2_BASE_DAMAGE = NOURISHINGAURA2_BASE_DAMAGE,
                    NOURISHINGAURA2_BASE_STATS = NOURISHINGAURA2_BASE_STATS,
                    NOURISHINGAURA2_BASE_RANGE = NOURISHINGAURA2_BASE_RANGE,

                    PLUNDER2_ENABLED = PLUNDER2_ENABLED,
                    PLUNDER2_BASE_MANACOST = PLUNDER2_BASE_MANACOST,
                    PLUNDER2_BASE_CASTTIME = PLUNDER2_BASE_CASTTIME,
                    PLUNDER2_BASE_DURATION = PLUNDER2_BASE_DURATION,
                    PLUNDER2_BASE_DAMAGE = PLUNDER2_BASE_DAMAGE,
                    PLUNDER2_BASE_STATS = PLUNDER2_BASE_STATS,
                    PLUNDER2_BASE_RANGE = PLUNDER2_BASE_RANGE,

                    POLYMORPH1_ENABLED = POLYMORPH1_ENABLED,
                    POLYMORPH1_BASE_MANACOST = POLYMORPH1_BASE_MANACOST,
                    POLYMORPH1_BASE_CASTTIME = POLYMORPH1_BASE_CASTTIME,
                    POLYMORPH1_BASE_DURATION = POLYMORPH1_BASE_DURATION,
                    POLYMORPH1_BASE_DAMAGE = POLYMORPH1_BASE_DAMAGE,
                    POLYMORPH1_BASE_STATS = POLYMORPH1_BASE_STATS,
                    POLYMORPH1_BASE_RANGE = POLYMORPH1_BASE_RANGE,

                    PROSPERITY1_ENABLED = PROSPERITY1_ENABLED,
                    PROSPERITY1_BASE_MANACOST = PROSPERITY1_BASE_MANACOST,
                    PROSPERITY1_BASE_CASTTIME = PROSPERITY1_BASE_CASTTIME,
                    PROSPERITY1_BASE_DURATION = PROSPERITY1_BASE_DURATION,
                    PROSPERITY1_BASE_DAMAGE = PROSPERITY1_BASE_DAMAGE,
                    PROSPERITY1_BASE_STATS = PROSPERITY1_BASE_STATS,
                    PROSPERITY1_BASE_RANGE = PROSPERITY1_BASE_RANGE,

                    RAPIDSHOT2_ENABLED = RAPIDSHOT2_ENABLED,
                    RAPIDSHOT2_BASE_MANACOST = RAPIDSHOT2_BASE_MANACOST,
                    RAPIDSHOT2_BASE_CASTTIME = RAPIDSHOT2_BASE_CASTTIME,
                    RAPIDSHOT2_BASE_DURATION = RAPIDSHOT2_BASE_DURATION,
                    RAPIDSHOT2_BASE_DAMAGE = RAPIDSHOT2_BASE_DAMAGE,
                    RAPIDSHOT2_BASE_STATS = RAPIDSHOT2_BASE_STATS,
                    RAPIDSHOT2_BASE_RANGE = RAPIDSHOT2_BASE_RANGE,

                    REGENERATION2_ENABLED = REGENERATION2_ENABLED,
                    REGENERATION2_BASE_MANACOST = REGENERATION2_BASE_MANACOST,
                    REGENERATION2_BASE_CASTTIME = REGENERATION2_BASE_CASTTIME,
                    REGENERATION2_BASE_DURATION = REGENERATION2_BASE_DURATION,
                    REGENERATION2_BASE_DAMAGE = REGENERATION2_BASE_DAMAGE,
                    REGENERATION2_BASE_STATS = REGENERATION2_BASE_STATS,
                    REGENERATION2_BASE_RANGE = REGENERATION2_BASE_RANGE,
                    REGENERATION2_BASE_BRIGHTNESS = REGENERATION2_BASE_BRIGHTNESS,
                    REGENERATION2_BASE_TIMETOLIVECOLLIDED = REGENERATION2_BASE_TIMETOLIVECOLLIDED,
                    REGENERATION2_BASE_TIMETOLIVEUNCOLLIDED = REGENERATION2_BASE_TIMETOLIVEUNCOLLIDED,
                    REGENERATION2_BASE_TIMETOLIVEBUBBLE = REGENERATION2_BASE_TIMETOLIVEBUBBLE,
                    REVIVE1_ENABLED = REVIVE1_ENABLED,
                    REVIVE1_BASE_MANACOST = REVIVE1_BASE_MANACOST,
                    REVIVE1_BASE_CASTTIME = REVIVE1_BASE_CASTTIME,
                    REVIVE1_BASE_DURATION = REVIVE1_BASE_DURATION,
                    REVIVE1_BASE_DAMAGE = REVIVE1_BASE_DAMAGE,
                    REVIVE1_BASE_STATS = REVIVE1_BASE_STATS,
                    REVIVE1_BASE_RANGE = REVIVE1_BASE_RANGE,

                    SILENTSTEPS2_ENABLED = SILENTSTEPS2_ENABLED,
                    SILENTSTEPS2_BASE_MANACOST = SILENTSTEPS2_BASE_MANACOST,
                    SILENTSTEPS2_BASE_CASTTIME = SILENTSTEPS2_BASE_CASTTIME,
                    SILENTSTEPS2_BASE_DURATION = SILENTSTEPS2_BASE_DURATION,
                    SILENTSTEPS2_BASE_DAMAGE = SILENTSTEPS2_BASE_DAMAGE,
                    SILENTSTEPS2_BASE_STATS = SILENTSTEPS2_BASE_STATS,
                    SILENTSTEPS2_BASE_RANGE = SILENTSTEPS2_BASE_RANGE,

                    SOARINGLEAP1_ENABLED = SOARINGLEAP1_ENABLED,
                    SOARINGLEAP1_BASE_MANACOST = SOARINGLEAP1_BASE_MANACOST,
                    SOARINGLEAP1_BASE_CASTTIME = SOARINGLEAP1_BASE_CASTTIME,
                    SOARINGLEAP1_BASE_DURATION = SOARINGLEAP1_BASE_DURATION,
                    SOARINGLEAP1_BASE_DAMAGE = SOARINGLEAP1_BASE_DAMAGE,
                    SOARINGLEAP1_BASE_STATS = SOARINGLEAP1_BASE_STATS,
                    SOARINGLEAP1_BASE_RANGE = SOARINGLEAP1_BASE_RANGE,

                    STONESKIN2_ENABLED = STONESKIN2_ENABLED,
                    STONESKIN2_BASE_MANACOST = STONESKIN2_BASE_MANACOST,
                    STONESKIN2_BASE_CASTTIME = STONESKIN2_BASE_CASTTIME,
                    STONESKIN2_BASE_DURATION = STONESKIN2_BASE_DURATION,
                    STONESKIN2_BASE_DAMAGE = STONESKIN2_BASE_DAMAGE,
                    STONESKIN2_BASE_STATS = STONESKIN2_BASE_STATS,
                    STONESKIN2_BASE_RANGE = STONESKIN2_BASE_RANGE,

                    STRENGTHEN2_ENABLED = STRENGTHEN2_ENABLED,
                    STRENGTHEN2_BASE_MANACOST = STRENGTHEN2_BASE_MANACOST,
                    STRENGTHEN2_BASE_CASTTIME = STRENGTHEN2_BASE_CASTTIME,
                    STRENGTHEN2_BASE_DURATION = STRENGTHEN2_BASE_DURATION,
                    STRENGTHEN2_BASE_DAMAGE = STRENGTHEN2_BASE_DAMAGE,
                    STRENGTHEN2_BASE_STATS = STRENGTHEN2_BASE_STATS,
                    STRENGTHEN2_BASE_RANGE = STRENGTHEN2_BASE_RANGE,

                    SWIFTNESS2_ENABLED = SWIFTNESS2_ENABLED,
                    SWIFTNESS2_BASE_MANACOST = SWIFTNESS2_BASE_MANACOST,
                    SWIFTNESS2_BASE_CASTTIME = SWIFTNESS2_BASE_CASTTIME,
                    SWIFTNESS2_BASE_DURATION = SWIFTNESS2_BASE_DURATION,
                    SWIFTNESS2_BASE_DAMAGE = SWIFTNESS2_BASE_DAMAGE,
                    SWIFTNESS2_BASE_STATS = SWIFTNESS2_BASE_STATS,
                    SWIFTNESS2_BASE_RANGE = SWIFTNESS2_BASE_RANGE,

                    TEMPERANCE1_ENABLED = TEMPERANCE1_ENABLED,
                    TEMPERANCE1_BASE_MANACOST = TEMPERANCE1_BASE_MANACOST,
                    TEMPERANCE1_BASE_CASTTIME = TEMPERANCE1_BASE_CASTTIME,
                    TEMPERANCE1_BASE_DURATION = TEMPERANCE1_BASE_DURATION,
                    TEMPERANCE1_BASE_DAMAGE = TEMPERANCE1_BASE_DAMAGE,
                    TEMPERANCE1_BASE_STATS = TEMPERANCE1_BASE_STATS,
                    TEMPERANCE1_BASE_RANGE = TEMPERANCE1_BASE_RANGE,

                    TINKERER2_ENABLED = TINKERER2_ENABLED,
                    TINKERER2_BASE_MANACOST = TINKERER2_BASE_MANACOST,
                    TINKERER2_BASE_CASTTIME = TINKERER2_BASE_CASTTIME,
                    TINKERER2_BASE_DURATION = TINKERER2_BASE_DURATION,
                    TINKERER2_BASE_DAMAGE = TINKERER2_BASE_DAMAGE,
                    TINKERER2_BASE_STATS = TINKERER2_BASE_STATS,
                    TINKERER2_BASE_RANGE = TINKERER2_BASE_RANGE,
                }, playerIn);
            }
        }
    }
}
