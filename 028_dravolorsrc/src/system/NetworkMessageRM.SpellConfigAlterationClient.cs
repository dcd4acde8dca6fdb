/*
 * Applies a settings packet to the client's static spell settings object, member by member, so
 * that later client reads of those settings see the values the packet carried. All the work is in
 * one static method. It reads each member of the incoming message and writes it to the member of
 * the same name on DravoLor.configSpell, with no calculation, filtering or check in between.
 * The only shared state is that static settings object, which must already exist when the method
 * runs. Nothing here sends, acknowledges or stores the packet, so whatever calls the method
 * decides when a sync happens.
 */
using ProtoBuf;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace dravolor.src.system
{
    // Whenever any settings are altered, this packet gets sent from one to another
    public partial class NetworkMessageRM
    {

        /// <summary>
        /// Static, so it needs no NetworkMessageRM instance, and it returns nothing: its whole
        /// result is the changed state of DravoLor.configSpell. Both networkMessage and
        /// configSpell must be non-null. If either is null, the first member access throws a
        /// NullReferenceException before any setting has changed. Every value is taken as sent, so
        /// a zero, a negative number or a false switch from the packet replaces whatever the client
        /// held before.
        /// </summary>
        public static void ClientPacketSyncSpellConfigsAtLoginSettingsAlteration(PCSyncSpellConfigsAtLoginSettingsAlteration networkMessage)
        {
            // Each spell block keeps one order: the enable switch, then base mana cost, cast time,
            // duration, damage and stats, then any extra members that spell has. Keeping that
            // order when adding a spell makes a skipped member easy to spot by eye.
            DravoLor.configSpell.AGILITY1_ENABLED = networkMessage.AGILITY1_ENABLED;
            DravoLor.configSpell.AGILITY1_BASE_MANACOST = networkMessage.AGILITY1_BASE_MANACOST;
            DravoLor.configSpell.AGILITY1_BASE_CASTTIME = networkMessage.AGILITY1_BASE_CASTTIME;
            DravoLor.configSpell.AGILITY1_BASE_DURATION = networkMessage.AGILITY1_BASE_DURATION;
            DravoLor.configSpell.AGILITY1_BASE_DAMAGE = networkMessage.AGILITY1_BASE_DAMAGE;
            DravoLor.configSpell.AGILITY1_BASE_STATS = networkMessage.AGILITY1_BASE_STATS;
            // Member names are identical on both sides, so the compiler checks that every packet
            // member read here exists and can be assigned to its settings counterpart. Renaming a
            // member on only one side breaks the build instead of silently dropping that value.
            DravoLor.configSpell.BUTCHER1_ENABLED = networkMessage.BUTCHER1_ENABLED;
            DravoLor.configSpell.BUTCHER1_BASE_MANACOST = networkMessage.BUTCHER1_BASE_MANACOST;
            DravoLor.configSpell.BUTCHER1_BASE_CASTTIME = networkMessage.BUTCHER1_BASE_CASTTIME;
            DravoLor.configSpell.BUTCHER1_BASE_DURATION = networkMessage.BUTCHER1_BASE_DURATION;
            DravoLor.configSpell.BUTCHER1_BASE_DAMAGE = networkMessage.BUTCHER1_BASE_DAMAGE;
            DravoLor.configSpell.BUTCHER1_BASE_STATS = networkMessage.BUTCHER1_BASE_STATS;
            // ENABLED is copied like any other member and is never consulted. A spell switched off
            // by the packet still has its cost, timing and damage values overwritten here.
            DravoLor.configSpell.EQUILIBRIUM1_ENABLED = networkMessage.EQUILIBRIUM1_ENABLED;
            DravoLor.configSpell.EQUILIBRIUM1_BASE_MANACOST = networkMessage.EQUILIBRIUM1_BASE_MANACOST;
            DravoLor.configSpell.EQUILIBRIUM1_BASE_CASTTIME = networkMessage.EQUILIBRIUM1_BASE_CASTTIME;
            DravoLor.configSpell.EQUILIBRIUM1_BASE_DURATION = networkMessage.EQUILIBRIUM1_BASE_DURATION;
            DravoLor.configSpell.EQUILIBRIUM1_BASE_DAMAGE = networkMessage.EQUILIBRIUM1_BASE_DAMAGE;
            DravoLor.configSpell.EQUILIBRIUM1_BASE_STATS = networkMessage.EQUILIBRIUM1_BASE_STATS;
            // A settings member that has no line here is never touched by this method, so the
            // client keeps its own local value for it. Adding a spell field to the settings and
            // the packet without adding a line here leaves client and server apart on that field.
            DravoLor.configSpell.EXCAVATION1_ENABLED = networkMessage.EXCAVATION1_ENABLED;
            DravoLor.configSpell.EXCAVATION1_BASE_MANACOST = networkMessage.EXCAVATION1_BASE_MANACOST;
            DravoLor.configSpell.EXCAVATION1_BASE_CASTTIME = networkMessage.EXCAVATION1_BASE_CASTTIME;
            DravoLor.configSpell.EXCAVATION1_BASE_DURATION = networkMessage.EXCAVATION1_BASE_DURATION;
            DravoLor.configSpell.EXCAVATION1_BASE_DAMAGE = networkMessage.EXCAVATION1_BASE_DAMAGE;
            DravoLor.configSpell.EXCAVATION1_BASE_STATS = networkMessage.EXCAVATION1_BASE_STATS;
            // FLASHHEAL1 carries a seventh member, the base range, after the shared six. Only some
            // spells have extra members, so the blocks are not all the same length.
            DravoLor.configSpell.FLASHHEAL1_ENABLED = networkMessage.FLASHHEAL1_ENABLED;
            DravoLor.configSpell.FLASHHEAL1_BASE_MANACOST = networkMessage.FLASHHEAL1_BASE_MANACOST;
            DravoLor.configSpell.FLASHHEAL1_BASE_CASTTIME = networkMessage.FLASHHEAL1_BASE_CASTTIME;
            DravoLor.configSpell.FLASHHEAL1_BASE_DURATION = networkMessage.FLASHHEAL1_BASE_DURATION;
            DravoLor.configSpell.FLASHHEAL1_BASE_DAMAGE = networkMessage.FLASHHEAL1_BASE_DAMAGE;
            DravoLor.configSpell.FLASHHEAL1_BASE_STATS = networkMessage.FLASHHEAL1_BASE_STATS;
            DravoLor.configSpell.FLASHHEAL1_BASE_RANGE = networkMessage.FLASHHEAL1_BASE_RANGE;
            // The spells in this first run appear in alphabetical order from AGILITY1 to
            // TINKERER1. That order is the quickest way to find a given spell's lines.
            DravoLor.configSpell.INTELLECT1_ENABLED = networkMessage.INTELLECT1_ENABLED;
            DravoLor.configSpell.INTELLECT1_BASE_MANACOST = networkMessage.INTELLECT1_BASE_MANACOST;
            DravoLor.configSpell.INTELLECT1_BASE_CASTTIME = networkMessage.INTELLECT1_BASE_CASTTIME;
            DravoLor.configSpell.INTELLECT1_BASE_DURATION = networkMessage.INTELLECT1_BASE_DURATION;
            DravoLor.configSpell.INTELLECT1_BASE_DAMAGE = networkMessage.INTELLECT1_BASE_DAMAGE;
            DravoLor.configSpell.INTELLECT1_BASE_STATS = networkMessage.INTELLECT1_BASE_STATS;
            // Like FLASHHEAL1, JUDGEMENT1 syncs a range after its six base members. That member
            // has to exist under the same name in both the packet and the settings.
            DravoLor.configSpell.JUDGEMENT1_ENABLED = networkMessage.JUDGEMENT1_ENABLED;
            DravoLor.configSpell.JUDGEMENT1_BASE_MANACOST = networkMessage.JUDGEMENT1_BASE_MANACOST;
            DravoLor.configSpell.JUDGEMENT1_BASE_CASTTIME = networkMessage.JUDGEMENT1_BASE_CASTTIME;
            DravoLor.configSpell.JUDGEMENT1_BASE_DURATION = networkMessage.JUDGEMENT1_BASE_DURATION;
            DravoLor.configSpell.JUDGEMENT1_BASE_DAMAGE = networkMessage.JUDGEMENT1_BASE_DAMAGE;
            DravoLor.configSpell.JUDGEMENT1_BASE_STATS = networkMessage.JUDGEMENT1_BASE_STATS;
            DravoLor.configSpell.JUDGEMENT1_BASE_RANGE = networkMessage.JUDGEMENT1_BASE_RANGE;
            // Nothing is derived or scaled on the way through. For example, if the packet holds a
            // mana cost of 40, the client holds exactly 40 after this line, whatever value it had
            // before.
            DravoLor.configSpell.NOURISHINGAURA1_ENABLED = networkMessage.NOURISHINGAURA1_ENABLED;
            DravoLor.configSpell.NOURISHINGAURA1_BASE_MANACOST = networkMessage.NOURISHINGAURA1_BASE_MANACOST;
            DravoLor.configSpell.NOURISHINGAURA1_BASE_CASTTIME = networkMessage.NOURISHINGAURA1_BASE_CASTTIME;
            DravoLor.configSpell.NOURISHINGAURA1_BASE_DURATION = networkMessage.NOURISHINGAURA1_BASE_DURATION;
            DravoLor.configSpell.NOURISHINGAURA1_BASE_DAMAGE = networkMessage.NOURISHINGAURA1_BASE_DAMAGE;
            DravoLor.configSpell.NOURISHINGAURA1_BASE_STATS = networkMessage.NOURISHINGAURA1_BASE_STATS;
            // The writes run strictly top to bottom. If an exception stopped the method partway,
            // the spells above the failing line would already hold the new values and those below
            // would still hold the old ones.
            DravoLor.configSpell.PLUNDER1_ENABLED = networkMessage.PLUNDER1_ENABLED;
            DravoLor.configSpell.PLUNDER1_BASE_MANACOST = networkMessage.PLUNDER1_BASE_MANACOST;
            DravoLor.configSpell.PLUNDER1_BASE_CASTTIME = networkMessage.PLUNDER1_BASE_CASTTIME;
            DravoLor.configSpell.PLUNDER1_BASE_DURATION = networkMessage.PLUNDER1_BASE_DURATION;
            DravoLor.configSpell.PLUNDER1_BASE_DAMAGE = networkMessage.PLUNDER1_BASE_DAMAGE;
            DravoLor.configSpell.PLUNDER1_BASE_STATS = networkMessage.PLUNDER1_BASE_STATS;
            // The tier digit is part of the member name on both sides, so RAPIDSHOT1 and
            // RAPIDSHOT2 are synced as separate settings. A change to one tier never reaches the
            // other.
            DravoLor.configSpell.RAPIDSHOT1_ENABLED = networkMessage.RAPIDSHOT1_ENABLED;
            DravoLor.configSpell.RAPIDSHOT1_BASE_MANACOST = networkMessage.RAPIDSHOT1_BASE_MANACOST;
            DravoLor.configSpell.RAPIDSHOT1_BASE_CASTTIME = networkMessage.RAPIDSHOT1_BASE_CASTTIME;
            DravoLor.configSpell.RAPIDSHOT1_BASE_DURATION = networkMessage.RAPIDSHOT1_BASE_DURATION;
            DravoLor.configSpell.RAPIDSHOT1_BASE_DAMAGE = networkMessage.RAPIDSHOT1_BASE_DAMAGE;
            DravoLor.configSpell.RAPIDSHOT1_BASE_STATS = networkMessage.RAPIDSHOT1_BASE_STATS;
            // REGENERATION1 has the longest block. After the six shared members it copies a
            // brightness and three time-to-live values (collided, uncollided and bubble), ten
            // members in all.
            DravoLor.configSpell.REGENERATION1_ENABLED = networkMessage.REGENERATION1_ENABLED;
            DravoLor.configSpell.REGENERATION1_BASE_MANACOST = networkMessage.REGENERATION1_BASE_MANACOST;
            DravoLor.configSpell.REGENERATION1_BASE_CASTTIME = networkMessage.REGENERATION1_BASE_CASTTIME;
            DravoLor.configSpell.REGENERATION1_BASE_DURATION = networkMessage.REGENERATION1_BASE_DURATION;
            DravoLor.configSpell.REGENERATION1_BASE_DAMAGE = networkMessage.REGENERATION1_BASE_DAMAGE;
            DravoLor.configSpell.REGENERATION1_BASE_STATS = networkMessage.REGENERATION1_BASE_STATS;
            DravoLor.configSpell.REGENERATION1_BASE_BRIGHTNESS = networkMessage.REGENERATION1_BASE_BRIGHTNESS;
            DravoLor.configSpell.REGENERATION1_BASE_TIMETOLIVECOLLIDED = networkMessage.REGENERATION1_BASE_TIMETOLIVECOLLIDED;
            DravoLor.configSpell.REGENERATION1_BASE_TIMETOLIVEUNCOLLIDED = networkMessage.REGENERATION1_BASE_TIMETOLIVEUNCOLLIDED;
            DravoLor.configSpell.REGENERATION1_BASE_TIMETOLIVEBUBBLE = networkMessage.REGENERATION1_BASE_TIMETOLIVEBUBBLE;
            // Old and new values are never compared, so every member is written on each call, even
            // when the packet matches what the client already holds.
            DravoLor.configSpell.SILENTSTEPS1_ENABLED = networkMessage.SILENTSTEPS1_ENABLED;
            DravoLor.configSpell.SILENTSTEPS1_BASE_MANACOST = networkMessage.SILENTSTEPS1_BASE_MANACOST;
            DravoLor.configSpell.SILENTSTEPS1_BASE_CASTTIME = networkMessage.SILENTSTEPS1_BASE_CASTTIME;
            DravoLor.configSpell.SILENTSTEPS1_BASE_DURATION = networkMessage.SILENTSTEPS1_BASE_DURATION;
            DravoLor.configSpell.SILENTSTEPS1_BASE_DAMAGE = networkMessage.SILENTSTEPS1_BASE_DAMAGE;
            DravoLor.configSpell.SILENTSTEPS1_BASE_STATS = networkMessage.SILENTSTEPS1_BASE_STATS;
            // Plain six-member block. As with the others, its stats value is copied as a whole,
            // with no merging with the client's previous value.
            DravoLor.configSpell.STRENGTHEN1_ENABLED = networkMessage.STRENGTHEN1_ENABLED;
            DravoLor.configSpell.STRENGTHEN1_BASE_MANACOST = networkMessage.STRENGTHEN1_BASE_MANACOST;
            DravoLor.configSpell.STRENGTHEN1_BASE_CASTTIME = networkMessage.STRENGTHEN1_BASE_CASTTIME;
            DravoLor.configSpell.STRENGTHEN1_BASE_DURATION = networkMessage.STRENGTHEN1_BASE_DURATION;
            DravoLor.configSpell.STRENGTHEN1_BASE_DAMAGE = networkMessage.STRENGTHEN1_BASE_DAMAGE;
            DravoLor.configSpell.STRENGTHEN1_BASE_STATS = networkMessage.STRENGTHEN1_BASE_STATS;
            // Plain six-member block, copied under the same rules as above.
            DravoLor.configSpell.SWIFTNESS1_ENABLED = networkMessage.SWIFTNESS1_ENABLED;
            DravoLor.configSpell.SWIFTNESS1_BASE_MANACOST = networkMessage.SWIFTNESS1_BASE_MANACOST;
            DravoLor.configSpell.SWIFTNESS1_BASE_CASTTIME = networkMessage.SWIFTNESS1_BASE_CASTTIME;
            DravoLor.configSpell.SWIFTNESS1_BASE_DURATION = networkMessage.SWIFTNESS1_BASE_DURATION;
            DravoLor.configSpell.SWIFTNESS1_BASE_DAMAGE = networkMessage.SWIFTNESS1_BASE_DAMAGE;
            DravoLor.configSpell.SWIFTNESS1_BASE_STATS = networkMessage.SWIFTNESS1_BASE_STATS;
            // TINKERER1 closes the tier-1 run. The blocks after it form a second alphabetical run
            // that mixes tier-2 spells with tier-1 spells that never appear in the first run, such
            // as ARCANESIGHT1 and HEALINGSURGE1.
            DravoLor.configSpell.TINKERER1_ENABLED = networkMessage.TINKERER1_ENABLED;
            DravoLor.configSpell.TINKERER1_BASE_MANACOST = networkMessage.TINKERER1_BASE_MANACOST;
            DravoLor.configSpell.TINKERER1_BASE_CASTTIME = networkMessage.TINKERER1_BASE_CASTTIME;
            DravoLor.configSpell.TINKERER1_BASE_DURATION = networkMessage.TINKERER1_BASE_DURATION;
            DravoLor.configSpell.TINKERER1_BASE_DAMAGE = networkMessage.TINKERER1_BASE_DAMAGE;
            DravoLor.configSpell.TINKERER1_BASE_STATS = networkMessage.TINKERER1_BASE_STATS;
            // Tier-2 blocks use the same member suffixes as their tier-1 counterparts, so AGILITY2
            // mirrors AGILITY1 line for line.
            DravoLor.configSpell.AGILITY2_ENABLED = networkMessage.AGILITY2_ENABLED;
            DravoLor.configSpell.AGILITY2_BASE_MANACOST = networkMessage.AGILITY2_BASE_MANACOST;
            DravoLor.configSpell.AGILITY2_BASE_CASTTIME = networkMessage.AGILITY2_BASE_CASTTIME;
            DravoLor.configSpell.AGILITY2_BASE_DURATION = networkMessage.AGILITY2_BASE_DURATION;
            DravoLor.configSpell.AGILITY2_BASE_DAMAGE = networkMessage.AGILITY2_BASE_DAMAGE;
            DravoLor.configSpell.AGILITY2_BASE_STATS = networkMessage.AGILITY2_BASE_STATS;
            // ARCANESIGHT1 adds two members after the shared six, a range and a blocks value. It
            // appears only here, inside the second run, not among the tier-1 spells above.
            DravoLor.configSpell.ARCANESIGHT1_ENABLED = networkMessage.ARCANESIGHT1_ENABLED;
            DravoLor.configSpell.ARCANESIGHT1_BASE_MANACOST = networkMessage.ARCANESIGHT1_BASE_MANACOST;
            DravoLor.configSpell.ARCANESIGHT1_BASE_CASTTIME = networkMessage.ARCANESIGHT1_BASE_CASTTIME;
            DravoLor.configSpell.ARCANESIGHT1_BASE_DURATION = networkMessage.ARCANESIGHT1_BASE_DURATION;
            DravoLor.configSpell.ARCANESIGHT1_BASE_DAMAGE = networkMessage.ARCANESIGHT1_BASE_DAMAGE;
            DravoLor.configSpell.ARCANESIGHT1_BASE_STATS = networkMessage.ARCANESIGHT1_BASE_STATS;
            DravoLor.configSpell.ARCANESIGHT1_BASE_RANGE = networkMessage.ARCANESIGHT1_BASE_RANGE;
            DravoLor.configSpell.ARCANESIGHT1_BASE_BLOCKS = networkMessage.ARCANESIGHT1_BASE_BLOCKS;
            // Same six suffixes as BUTCHER1, written to the tier-2 members.
            DravoLor.configSpell.BUTCHER2_ENABLED = networkMessage.BUTCHER2_ENABLED;
            DravoLor.configSpell.BUTCHER2_BASE_MANACOST = networkMessage.BUTCHER2_BASE_MANACOST;
            DravoLor.configSpell.BUTCHER2_BASE_CASTTIME = networkMessage.BUTCHER2_BASE_CASTTIME;
            DravoLor.configSpell.BUTCHER2_BASE_DURATION = networkMessage.BUTCHER2_BASE_DURATION;
            DravoLor.configSpell.BUTCHER2_BASE_DAMAGE = networkMessage.BUTCHER2_BASE_DAMAGE;
            DravoLor.configSpell.BUTCHER2_BASE_STATS = networkMessage.BUTCHER2_BASE_STATS;
            // Same six suffixes as EQUILIBRIUM1. Its ENABLED switch is synced independently, so
            // tier 1 and tier 2 can be switched on or off separately.
            DravoLor.configSpell.EQUILIBRIUM2_ENABLED = networkMessage.EQUILIBRIUM2_ENABLED;
            DravoLor.configSpell.EQUILIBRIUM2_BASE_MANACOST = networkMessage.EQUILIBRIUM2_BASE_MANACOST;
            DravoLor.configSpell.EQUILIBRIUM2_BASE_CASTTIME = networkMessage.EQUILIBRIUM2_BASE_CASTTIME;
            DravoLor.configSpell.EQUILIBRIUM2_BASE_DURATION = networkMessage.EQUILIBRIUM2_BASE_DURATION;
            DravoLor.configSpell.EQUILIBRIUM2_BASE_DAMAGE = networkMessage.EQUILIBRIUM2_BASE_DAMAGE;
            DravoLor.configSpell.EQUILIBRIUM2_BASE_STATS = networkMessage.EQUILIBRIUM2_BASE_STATS;
            // Same six suffixes as EXCAVATION1, written to the tier-2 members.
            DravoLor.configSpell.EXCAVATION2_ENABLED = networkMessage.EXCAVATION2_ENABLED;
            DravoLor.configSpell.EXCAVATION2_BASE_MANACOST = networkMessage.EXCAVATION2_BASE_MANACOST;
            DravoLor.configSpell.EXCAVATION2_BASE_CASTTIME = networkMessage.EXCAVATION2_BASE_CASTTIME;
            DravoLor.configSpell.EXCAVATION2_BASE_DURATION = networkMessage.EXCAVATION2_BASE_DURATION;
            DravoLor.configSpell.EXCAVATION2_BASE_DAMAGE = networkMessage.EXCAVATION2_BASE_DAMAGE;
            DravoLor.configSpell.EXCAVATION2_BASE_STATS = networkMessage.EXCAVATION2_BASE_STATS;
            // FLASHHEAL2 keeps the range member its tier-1 version has, so both tiers need RANGE
            // in the packet and in the settings.
            DravoLor.configSpell.FLASHHEAL2_ENABLED = networkMessage.FLASHHEAL2_ENABLED;
            DravoLor.configSpell.FLASHHEAL2_BASE_MANACOST = networkMessage.FLASHHEAL2_BASE_MANACOST;
            DravoLor.configSpell.FLASHHEAL2_BASE_CASTTIME = networkMessage.FLASHHEAL2_BASE_CASTTIME;
            DravoLor.configSpell.FLASHHEAL2_BASE_DURATION = networkMessage.FLASHHEAL2_BASE_DURATION;
            DravoLor.configSpell.FLASHHEAL2_BASE_DAMAGE = networkMessage.FLASHHEAL2_BASE_DAMAGE;
            DravoLor.configSpell.FLASHHEAL2_BASE_STATS = networkMessage.FLASHHEAL2_BASE_STATS;
            DravoLor.configSpell.FLASHHEAL2_BASE_RANGE = networkMessage.FLASHHEAL2_BASE_RANGE;
            // HEALINGSURGE1 is a seven-member block with a range. It is another tier-1 spell
            // listed only in the second run.
            DravoLor.configSpell.HEALINGSURGE1_ENABLED = networkMessage.HEALINGSURGE1_ENABLED;
            DravoLor.configSpell.HEALINGSURGE1_BASE_MANACOST = networkMessage.HEALINGSURGE1_BASE_MANACOST;
            DravoLor.configSpell.HEALINGSURGE1_BASE_CASTTIME = networkMessage.HEALINGSURGE1_BASE_CASTTIME;
            DravoLor.configSpell.HEALINGSURGE1_BASE_DURATION = networkMessage.HEALINGSURGE1_BASE_DURATION;
            DravoLor.configSpell.HEALINGSURGE1_BASE_DAMAGE = networkMessage.HEALINGSURGE1_BASE_DAMAGE;
            DravoLor.configSpell.HEALINGSURGE1_BASE_STATS = networkMessage.HEALINGSURGE1_BASE_STATS;
            DravoLor.configSpell.HEALINGSURGE1_BASE_RANGE = networkMessage.HEALINGSURGE1_BASE_RANGE;
            // Same six suffixes as INTELLECT1, written to the tier-2 members.
            DravoLor.configSpell.INTELLECT2_ENABLED = networkMessage.INTELLECT2_ENABLED;
            DravoLor.configSpell.INTELLECT2_BASE_MANACOST = networkMessage.INTELLECT2_BASE_MANACOST;
            DravoLor.configSpell.INTELLECT2_BASE_CASTTIME = networkMessage.INTELLECT2_BASE_CASTTIME;
            DravoLor.configSpell.INTELLECT2_BASE_DURATION = networkMessage.INTELLECT2_BASE_DURATION;
            DravoLor.configSpell.INTELLECT2_BASE_DAMAGE = networkMessage.INTELLECT2_BASE_DAMAGE;
            DravoLor.configSpell.INTELLECT2_BASE_STATS = networkMessage.INTELLECT2_BASE_STATS;
            // JUDGEMENT2 also ends with a range, matching JUDGEMENT1's layout.
            DravoLor.configSpell.JUDGEMENT2_ENABLED = networkMessage.JUDGEMENT2_ENABLED;
            DravoLor.configSpell.JUDGEMENT2_BASE_MANACOST = networkMessage.JUDGEMENT2_BASE_MANACOST;
            DravoLor.configSpell.JUDGEMENT2_BASE_CASTTIME = networkMessage.JUDGEMENT2_BASE_CASTTIME;
            DravoLor.configSpell.JUDGEMENT2_BASE_DURATION = networkMessage.JUDGEMENT2_BASE_DURATION;
            DravoLor.configSpell.JUDGEMENT2_BASE_DAMAGE = networkMessage.JUDGEMENT2_BASE_DAMAGE;
            DravoLor.configSpell.JUDGEMENT2_BASE_STATS = networkMessage.JUDGEMENT2_BASE_STATS;
            DravoLor.configSpell.JUDGEMENT2_BASE_RANGE = networkMessage.JUDGEMENT2_BASE_RANGE;
            // Same six suffixes as NOURISHINGAURA1, written to the tier-2 members.
            DravoLor.configSpell.NOURISHINGAURA2_ENABLED = networkMessage.NOURISHINGAURA2_ENABLED;
            DravoLor.configSpell.NOURISHINGAURA2_BASE_MANACOST = networkMessage.NOURISHINGAURA2_BASE_MANACOST;
            DravoLor.configSpell.NOURISHINGAURA2_BASE_CASTTIME = networkMessage.NOURISHINGAURA2_BASE_CASTTIME;
            DravoLor.configSpell.NOURISHINGAURA2_BASE_DURATION = networkMessage.NOURISHINGAURA2_BASE_DURATION;
            DravoLor.configSpell.NOURISHINGAURA2_BASE_DAMAGE = networkMessage.NOURISHINGAURA2_BASE_DAMAGE;
            DravoLor.configSpell.NOURISHINGAURA2_BASE_STATS = networkMessage.NOURISHINGAURA2_BASE_STATS;
            // Same six suffixes as PLUNDER1, written to the tier-2 members.
            DravoLor.configSpell.PLUNDER2_ENABLED = networkMessage.PLUNDER2_ENABLED;
            DravoLor.configSpell.PLUNDER2_BASE_MANACOST = networkMessage.PLUNDER2_BASE_MANACOST;
            DravoLor.configSpell.PLUNDER2_BASE_CASTTIME = networkMessage.PLUNDER2_BASE_CASTTIME;
            DravoLor.configSpell.PLUNDER2_BASE_DURATION = networkMessage.PLUNDER2_BASE_DURATION;
            DravoLor.configSpell.PLUNDER2_BASE_DAMAGE = networkMessage.PLUNDER2_BASE_DAMAGE;
            DravoLor.configSpell.PLUNDER2_BASE_STATS = networkMessage.PLUNDER2_BASE_STATS;
            // PROSPERITY1 is a tier-1 spell with the plain six members. It appears only here, in
            // the second run.
            DravoLor.configSpell.PROSPERITY1_ENABLED = networkMessage.PROSPERITY1_ENABLED;
            DravoLor.configSpell.PROSPERITY1_BASE_MANACOST = networkMessage.PROSPERITY1_BASE_MANACOST;
            DravoLor.configSpell.PROSPERITY1_BASE_CASTTIME = networkMessage.PROSPERITY1_BASE_CASTTIME;
            DravoLor.configSpell.PROSPERITY1_BASE_DURATION = networkMessage.PROSPERITY1_BASE_DURATION;
            DravoLor.configSpell.PROSPERITY1_BASE_DAMAGE = networkMessage.PROSPERITY1_BASE_DAMAGE;
            DravoLor.configSpell.PROSPERITY1_BASE_STATS = networkMessage.PROSPERITY1_BASE_STATS;
            // Same six suffixes as RAPIDSHOT1, written to the tier-2 members.
            DravoLor.configSpell.RAPIDSHOT2_ENABLED = networkMessage.RAPIDSHOT2_ENABLED;
            DravoLor.configSpell.RAPIDSHOT2_BASE_MANACOST = networkMessage.RAPIDSHOT2_BASE_MANACOST;
            DravoLor.configSpell.RAPIDSHOT2_BASE_CASTTIME = networkMessage.RAPIDSHOT2_BASE_CASTTIME;
            DravoLor.configSpell.RAPIDSHOT2_BASE_DURATION = networkMessage.RAPIDSHOT2_BASE_DURATION;
            DravoLor.configSpell.RAPIDSHOT2_BASE_DAMAGE = networkMessage.RAPIDSHOT2_BASE_DAMAGE;
            DravoLor.configSpell.RAPIDSHOT2_BASE_STATS = networkMessage.RAPIDSHOT2_BASE_STATS;
            // REGENERATION2 copies the same ten members as REGENERATION1: the brightness and all
            // three time-to-live values follow the shared six.
            DravoLor.configSpell.REGENERATION2_ENABLED = networkMessage.REGENERATION2_ENABLED;
            DravoLor.configSpell.REGENERATION2_BASE_MANACOST = networkMessage.REGENERATION2_BASE_MANACOST;
            DravoLor.configSpell.REGENERATION2_BASE_CASTTIME = networkMessage.REGENERATION2_BASE_CASTTIME;
            DravoLor.configSpell.REGENERATION2_BASE_DURATION = networkMessage.REGENERATION2_BASE_DURATION;
            DravoLor.configSpell.REGENERATION2_BASE_DAMAGE = networkMessage.REGENERATION2_BASE_DAMAGE;
            DravoLor.configSpell.REGENERATION2_BASE_STATS = networkMessage.REGENERATION2_BASE_STATS;
            DravoLor.configSpell.REGENERATION2_BASE_BRIGHTNESS = networkMessage.REGENERATION2_BASE_BRIGHTNESS;
            DravoLor.configSpell.REGENERATION2_BASE_TIMETOLIVECOLLIDED = networkMessage.REGENERATION2_BASE_TIMETOLIVECOLLIDED;
            DravoLor.configSpell.REGENERATION2_BASE_TIMETOLIVEUNCOLLIDED = networkMessage.REGENERATION2_BASE_TIMETOLIVEUNCOLLIDED;
            DravoLor.configSpell.REGENERATION2_BASE_TIMETOLIVEBUBBLE = networkMessage.REGENERATION2_BASE_TIMETOLIVEBUBBLE;
            // REVIVE1 is a tier-1 spell with a range as its seventh member. It appears only in
            // this second run.
            DravoLor.configSpell.REVIVE1_ENABLED = networkMessage.REVIVE1_ENABLED;
            DravoLor.configSpell.REVIVE1_BASE_MANACOST = networkMessage.REVIVE1_BASE_MANACOST;
            DravoLor.configSpell.REVIVE1_BASE_CASTTIME = networkMessage.REVIVE1_BASE_CASTTIME;
            DravoLor.configSpell.REVIVE1_BASE_DURATION = networkMessage.REVIVE1_BASE_DURATION;
            DravoLor.configSpell.REVIVE1_BASE_DAMAGE = networkMessage.REVIVE1_BASE_DAMAGE;
            DravoLor.configSpell.REVIVE1_BASE_STATS = networkMessage.REVIVE1_BASE_STATS;
            DravoLor.configSpell.REVIVE1_BASE_RANGE = networkMessage.REVIVE1_BASE_RANGE;
            // Same six suffixes as SILENTSTEPS1, written to the tier-2 members.
            DravoLor.configSpell.SILENTSTEPS2_ENABLED = networkMessage.SILENTSTEPS2_ENABLED;
            DravoLor.configSpell.SILENTSTEPS2_BASE_MANACOST = networkMessage.SILENTSTEPS2_BASE_MANACOST;
            DravoLor.configSpell.SILENTSTEPS2_BASE_CASTTIME = networkMessage.SILENTSTEPS2_BASE_CASTTIME;
            DravoLor.configSpell.SILENTSTEPS2_BASE_DURATION = networkMessage.SILENTSTEPS2_BASE_DURATION;
            DravoLor.configSpell.SILENTSTEPS2_BASE_DAMAGE = networkMessage.SILENTSTEPS2_BASE_DAMAGE;
            DravoLor.configSpell.SILENTSTEPS2_BASE_STATS = networkMessage.SILENTSTEPS2_BASE_STATS;
            // SOARINGLEAP1 is a tier-1 spell with the plain six members. Like PROSPERITY1, it
            // appears only in the second run.
            DravoLor.configSpell.SOARINGLEAP1_ENABLED = networkMessage.SOARINGLEAP1_ENABLED;
            DravoLor.configSpell.SOARINGLEAP1_BASE_MANACOST = networkMessage.SOARINGLEAP1_BASE_MANACOST;
            DravoLor.configSpell.SOARINGLEAP1_BASE_CASTTIME = networkMessage.SOARINGLEAP1_BASE_CASTTIME;
            DravoLor.configSpell.SOARINGLEAP1_BASE_DURATION = networkMessage.SOARINGLEAP1_BASE_DURATION;
            DravoLor.configSpell.SOARINGLEAP1_BASE_DAMAGE = networkMessage.SOARINGLEAP1_BASE_DAMAGE;
            DravoLor.configSpell.SOARINGLEAP1_BASE_STATS = networkMessage.SOARINGLEAP1_BASE_STATS;
            // Same six suffixes as STRENGTHEN1, written to the tier-2 members.
            DravoLor.configSpell.STRENGTHEN2_ENABLED = networkMessage.STRENGTHEN2_ENABLED;
            DravoLor.configSpell.STRENGTHEN2_BASE_MANACOST = networkMessage.STRENGTHEN2_BASE_MANACOST;
            DravoLor.configSpell.STRENGTHEN2_BASE_CASTTIME = networkMessage.STRENGTHEN2_BASE_CASTTIME;
            DravoLor.configSpell.STRENGTHEN2_BASE_DURATION = networkMessage.STRENGTHEN2_BASE_DURATION;
            DravoLor.configSpell.STRENGTHEN2_BASE_DAMAGE = networkMessage.STRENGTHEN2_BASE_DAMAGE;
            DravoLor.configSpell.STRENGTHEN2_BASE_STATS = networkMessage.STRENGTHEN2_BASE_STATS;
            // Same six suffixes as SWIFTNESS1, written to the tier-2 members.
            DravoLor.configSpell.SWIFTNESS2_ENABLED = networkMessage.SWIFTNESS2_ENABLED;
            DravoLor.configSpell.SWIFTNESS2_BASE_MANACOST = networkMessage.SWIFTNESS2_BASE_MANACOST;
            DravoLor.configSpell.SWIFTNESS2_BASE_CASTTIME = networkMessage.SWIFTNESS2_BASE_CASTTIME;
            DravoLor.configSpell.SWIFTNESS2_BASE_DURATION = networkMessage.SWIFTNESS2_BASE_DURATION;
            DravoLor.configSpell.SWIFTNESS2_BASE_DAMAGE = networkMessage.SWIFTNESS2_BASE_DAMAGE;
            DravoLor.configSpell.SWIFTNESS2_BASE_STATS = networkMessage.SWIFTNESS2_BASE_STATS;
            // TEMPERANCE1 is the last tier-1 spell that appears only in the second run. It has the
            // plain six members.
            DravoLor.configSpell.TEMPERANCE1_ENABLED = networkMessage.TEMPERANCE1_ENABLED;
            DravoLor.configSpell.TEMPERANCE1_BASE_MANACOST = networkMessage.TEMPERANCE1_BASE_MANACOST;
            DravoLor.configSpell.TEMPERANCE1_BASE_CASTTIME = networkMessage.TEMPERANCE1_BASE_CASTTIME;
            DravoLor.configSpell.TEMPERANCE1_BASE_DURATION = networkMessage.TEMPERANCE1_BASE_DURATION;
            DravoLor.configSpell.TEMPERANCE1_BASE_DAMAGE = networkMessage.TEMPERANCE1_BASE_DAMAGE;
            DravoLor.configSpell.TEMPERANCE1_BASE_STATS = networkMessage.TEMPERANCE1_BASE_STATS;
            // TINKERER2 is the final block. Once its six members are written, the method returns
            // and every synced setting on the client matches the packet.
            DravoLor.configSpell.TINKERER2_ENABLED = networkMessage.TINKERER2_ENABLED;
            DravoLor.configSpell.TINKERER2_BASE_MANACOST = networkMessage.TINKERER2_BASE_MANACOST;
            DravoLor.configSpell.TINKERER2_BASE_CASTTIME = networkMessage.TINKERER2_BASE_CASTTIME;
            DravoLor.configSpell.TINKERER2_BASE_DURATION = networkMessage.TINKERER2_BASE_DURATION;
            DravoLor.configSpell.TINKERER2_BASE_DAMAGE = networkMessage.TINKERER2_BASE_DAMAGE;
            DravoLor.configSpell.TINKERER2_BASE_STATS = networkMessage.TINKERER2_BASE_STATS;
            DravoLor.configSpell.AGILITY1_BASE_RANGE = networkMessage.AGILITY1_BASE_RANGE;
            DravoLor.configSpell.BREED1_ENABLED = networkMessage.BREED1_ENABLED;
            DravoLor.configSpell.BREED1_BASE_MANACOST = networkMessage.BREED1_BASE_MANACOST;
            DravoLor.configSpell.BREED1_BASE_CASTTIME = networkMessage.BREED1_BASE_CASTTIME;
            DravoLor.configSpell.BREED1_BASE_DURATION = networkMessage.BREED1_BASE_DURATION;
            DravoLor.configSpell.BREED1_BASE_DAMAGE = networkMessage.BREED1_BASE_DAMAGE;
            DravoLor.configSpell.BREED1_BASE_STATS = networkMessage.BREED1_BASE_STATS;
            DravoLor.configSpell.BREED1_BASE_RANGE = networkMessage.BREED1_BASE_RANGE;
            DravoLor.configSpell.BUTCHER1_BASE_RANGE = networkMessage.BUTCHER1_BASE_RANGE;
            DravoLor.configSpell.EQUILIBRIUM1_BASE_RANGE = networkMessage.EQUILIBRIUM1_BASE_RANGE;
            DravoLor.configSpell.EXCAVATION1_BASE_RANGE = networkMessage.EXCAVATION1_BASE_RANGE;
            DravoLor.configSpell.INTELLECT1_BASE_RANGE = networkMessage.INTELLECT1_BASE_RANGE;
            DravoLor.configSpell.NIGHTVISION1_ENABLED = networkMessage.NIGHTVISION1_ENABLED;
            DravoLor.configSpell.NIGHTVISION1_BASE_MANACOST = networkMessage.NIGHTVISION1_BASE_MANACOST;
            DravoLor.configSpell.NIGHTVISION1_BASE_CASTTIME = networkMessage.NIGHTVISION1_BASE_CASTTIME;
            DravoLor.configSpell.NIGHTVISION1_BASE_DURATION = networkMessage.NIGHTVISION1_BASE_DURATION;
            DravoLor.configSpell.NIGHTVISION1_BASE_DAMAGE = networkMessage.NIGHTVISION1_BASE_DAMAGE;
            DravoLor.configSpell.NIGHTVISION1_BASE_STATS = networkMessage.NIGHTVISION1_BASE_STATS;
            DravoLor.configSpell.NIGHTVISION1_BASE_RANGE = networkMessage.NIGHTVISION1_BASE_RANGE;
            DravoLor.configSpell.NOURISHINGAURA1_BASE_RANGE = networkMessage.NOURISHINGAURA1_BASE_RANGE;
            DravoLor.configSpell.PLUNDER1_BASE_RANGE = networkMessage.PLUNDER1_BASE_RANGE;
            DravoLor.configSpell.RAPIDSHOT1_BASE_RANGE = networkMessage.RAPIDSHOT1_BASE_RANGE;
            DravoLor.configSpell.REGENERATION1_BASE_RANGE = networkMessage.REGENERATION1_BASE_RANGE;
            DravoLor.configSpell.SILENTSTEPS1_BASE_RANGE = networkMessage.SILENTSTEPS1_BASE_RANGE;
            DravoLor.configSpell.STONESKIN1_ENABLED = networkMessage.STONESKIN1_ENABLED;
            DravoLor.configSpell.STONESKIN1_BASE_MANACOST = networkMessage.STONESKIN1_BASE_MANACOST;
            DravoLor.configSpell.STONESKIN1_BASE_CASTTIME = networkMessage.STONESKIN1_BASE_CASTTIME;
            DravoLor.configSpell.STONESKIN1_BASE_DURATION = networkMessage.STONESKIN1_BASE_DURATION;
            DravoLor.configSpell.STONESKIN1_BASE_DAMAGE = networkMessage.STONESKIN1_BASE_DAMAGE;
            DravoLor.configSpell.STONESKIN1_BASE_STATS = networkMessage.STONESKIN1_BASE_STATS;
            DravoLor.configSpell.STONESKIN1_BASE_RANGE = networkMessage.STONESKIN1_BASE_RANGE;
            DravoLor.configSpell.STRENGTHEN1_BASE_RANGE = networkMessage.STRENGTHEN1_BASE_RANGE;
            DravoLor.configSpell.SWIFTNESS1_BASE_RANGE = networkMessage.SWIFTNESS1_BASE_RANGE;
            DravoLor.configSpell.TINKERER1_BASE_RANGE = networkMessage.TINKERER1_BASE_RANGE;
            DravoLor.configSpell.AGILITY2_BASE_RANGE = networkMessage.AGILITY2_BASE_RANGE;
            DravoLor.configSpell.BUTCHER2_BASE_RANGE = networkMessage.BUTCHER2_BASE_RANGE;
            DravoLor.configSpell.EQUILIBRIUM2_BASE_RANGE = networkMessage.EQUILIBRIUM2_BASE_RANGE;
            DravoLor.configSpell.EXCAVATION2_BASE_RANGE = networkMessage.EXCAVATION2_BASE_RANGE;
            DravoLor.configSpell.INTELLECT2_BASE_RANGE = networkMessage.INTELLECT2_BASE_RANGE;
            DravoLor.configSpell.NOURISHINGAURA2_BASE_RANGE = networkMessage.NOURISHINGAURA2_BASE_RANGE;
            DravoLor.configSpell.PLUNDER2_BASE_RANGE = networkMessage.PLUNDER2_BASE_RANGE;
            DravoLor.configSpell.POLYMORPH1_ENABLED = networkMessage.POLYMORPH1_ENABLED;
            DravoLor.configSpell.POLYMORPH1_BASE_MANACOST = networkMessage.POLYMORPH1_BASE_MANACOST;
            DravoLor.configSpell.POLYMORPH1_BASE_CASTTIME = networkMessage.POLYMORPH1_BASE_CASTTIME;
            DravoLor.configSpell.POLYMORPH1_BASE_DURATION = networkMessage.POLYMORPH1_BASE_DURATION;
            DravoLor.configSpell.POLYMORPH1_BASE_DAMAGE = networkMessage.POLYMORPH1_BASE_DAMAGE;
            DravoLor.configSpell.POLYMORPH1_BASE_STATS = networkMessage.POLYMORPH1_BASE_STATS;
            DravoLor.configSpell.POLYMORPH1_BASE_RANGE = networkMessage.POLYMORPH1_BASE_RANGE;
            DravoLor.configSpell.PROSPERITY1_BASE_RANGE = networkMessage.PROSPERITY1_BASE_RANGE;
            DravoLor.configSpell.RAPIDSHOT2_BASE_RANGE = networkMessage.RAPIDSHOT2_BASE_RANGE;
            DravoLor.configSpell.REGENERATION2_BASE_RANGE = networkMessage.REGENERATION2_BASE_RANGE;
            DravoLor.configSpell.SILENTSTEPS2_BASE_RANGE = networkMessage.SILENTSTEPS2_BASE_RANGE;
            DravoLor.configSpell.SOARINGLEAP1_BASE_RANGE = networkMessage.SOARINGLEAP1_BASE_RANGE;
            DravoLor.configSpell.STONESKIN2_ENABLED = networkMessage.STONESKIN2_ENABLED;
            DravoLor.configSpell.STONESKIN2_BASE_MANACOST = networkMessage.STONESKIN2_BASE_MANACOST;
            DravoLor.configSpell.STONESKIN2_BASE_CASTTIME = networkMessage.STONESKIN2_BASE_CASTTIME;
            DravoLor.configSpell.STONESKIN2_BASE_DURATION = networkMessage.STONESKIN2_BASE_DURATION;
            DravoLor.configSpell.STONESKIN2_BASE_DAMAGE = networkMessage.STONESKIN2_BASE_DAMAGE;
            DravoLor.configSpell.STONESKIN2_BASE_STATS = networkMessage.STONESKIN2_BASE_STATS;
            DravoLor.configSpell.STONESKIN2_BASE_RANGE = networkMessage.STONESKIN2_BASE_RANGE;
            DravoLor.configSpell.STRENGTHEN2_BASE_RANGE = networkMessage.STRENGTHEN2_BASE_RANGE;
            DravoLor.configSpell.SWIFTNESS2_BASE_RANGE = networkMessage.SWIFTNESS2_BASE_RANGE;
            DravoLor.configSpell.TEMPERANCE1_BASE_RANGE = networkMessage.TEMPERANCE1_BASE_RANGE;
            DravoLor.configSpell.TINKERER2_BASE_RANGE = networkMessage.TINKERER2_BASE_RANGE;
        }
    }
}
