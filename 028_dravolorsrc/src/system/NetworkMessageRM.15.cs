/*
 * Replaces the client's spell settings in the static DravoLor.configSpell with the values carried
 * by one PCSyncSpellConfigsAtLoginSettingsAlteration packet. A single static method does the whole
 * job as a straight run of 224 assignments, with no branch, loop or call, so control passes from
 * the first field to the last in one go. The packet is only read and configSpell is only written.
 * Spells are copied in two runs: the first run takes fifteen names ending in 1, and the second
 * takes the other twenty names, each run in alphabetical order.
 */
using Vintagestory.API.Client;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {
        /// <summary>
        /// Called on the client when the server's login packet arrives. It copies every spell
        /// setting from the packet into the shared static DravoLor.configSpell, replacing
        /// whatever the client loaded from its own config. Each field is assigned directly, in the
        /// order of the packet's fields. No value is clamped, range-checked or merged here, so a
        /// zero or negative cost, time or duration reaches the client exactly as the server sent
        /// it. A null packet throws on the first field read, before anything has been overwritten.
        /// </summary>
        public static void ClientPacketSyncSpellConfigsAtLoginSettingsAlteration(PCSyncSpellConfigsAtLoginSettingsAlteration packetClient)
        {
            // AGILITY1
            DravoLor.configSpell.AGILITY1_ENABLED = packetClient.AGILITY1_ENABLED;
            // Most blocks copy the same six settings: ENABLED, BASE_MANACOST, BASE_CASTTIME,
            // BASE_DURATION, BASE_DAMAGE and BASE_STATS. Only a setting that has a line here
            // changes on the client, and any configSpell member without a line keeps the value
            // loaded locally. For example, a local AGILITY1_BASE_MANACOST of 10 and a packet value
            // of 25 leave 25 in configSpell, whatever the client's own file said.
            DravoLor.configSpell.AGILITY1_BASE_MANACOST = packetClient.AGILITY1_BASE_MANACOST;
            DravoLor.configSpell.AGILITY1_BASE_CASTTIME = packetClient.AGILITY1_BASE_CASTTIME;
            DravoLor.configSpell.AGILITY1_BASE_DURATION = packetClient.AGILITY1_BASE_DURATION;
            DravoLor.configSpell.AGILITY1_BASE_DAMAGE = packetClient.AGILITY1_BASE_DAMAGE;
            DravoLor.configSpell.AGILITY1_BASE_STATS = packetClient.AGILITY1_BASE_STATS;
            // BUTCHER1
            DravoLor.configSpell.BUTCHER1_ENABLED = packetClient.BUTCHER1_ENABLED;
            // While this method runs, configSpell holds a mix of server and local values. When
            // these BUTCHER1 lines execute, AGILITY1 already carries the server's settings, and
            // every spell from EQUILIBRIUM1 onward still holds the client's own.
            DravoLor.configSpell.BUTCHER1_BASE_MANACOST = packetClient.BUTCHER1_BASE_MANACOST;
            DravoLor.configSpell.BUTCHER1_BASE_CASTTIME = packetClient.BUTCHER1_BASE_CASTTIME;
            DravoLor.configSpell.BUTCHER1_BASE_DURATION = packetClient.BUTCHER1_BASE_DURATION;
            DravoLor.configSpell.BUTCHER1_BASE_DAMAGE = packetClient.BUTCHER1_BASE_DAMAGE;
            DravoLor.configSpell.BUTCHER1_BASE_STATS = packetClient.BUTCHER1_BASE_STATS;
            // EQUILIBRIUM1
            DravoLor.configSpell.EQUILIBRIUM1_ENABLED = packetClient.EQUILIBRIUM1_ENABLED;
            // Each line compiles only while the packet member's type converts implicitly to the
            // configSpell member of the same name. Changing a type on one side but not the other
            // shows up as a build error on these lines.
            DravoLor.configSpell.EQUILIBRIUM1_BASE_MANACOST = packetClient.EQUILIBRIUM1_BASE_MANACOST;
            DravoLor.configSpell.EQUILIBRIUM1_BASE_CASTTIME = packetClient.EQUILIBRIUM1_BASE_CASTTIME;
            DravoLor.configSpell.EQUILIBRIUM1_BASE_DURATION = packetClient.EQUILIBRIUM1_BASE_DURATION;
            DravoLor.configSpell.EQUILIBRIUM1_BASE_DAMAGE = packetClient.EQUILIBRIUM1_BASE_DAMAGE;
            DravoLor.configSpell.EQUILIBRIUM1_BASE_STATS = packetClient.EQUILIBRIUM1_BASE_STATS;
            // EXCAVATION1
            DravoLor.configSpell.EXCAVATION1_ENABLED = packetClient.EXCAVATION1_ENABLED;
            // Values go into the members of configSpell rather than replacing configSpell itself,
            // so the same configSpell instance stays in place and only its contents change.
            DravoLor.configSpell.EXCAVATION1_BASE_MANACOST = packetClient.EXCAVATION1_BASE_MANACOST;
            DravoLor.configSpell.EXCAVATION1_BASE_CASTTIME = packetClient.EXCAVATION1_BASE_CASTTIME;
            DravoLor.configSpell.EXCAVATION1_BASE_DURATION = packetClient.EXCAVATION1_BASE_DURATION;
            DravoLor.configSpell.EXCAVATION1_BASE_DAMAGE = packetClient.EXCAVATION1_BASE_DAMAGE;
            DravoLor.configSpell.EXCAVATION1_BASE_STATS = packetClient.EXCAVATION1_BASE_STATS;
            // FLASHHEAL1
            DravoLor.configSpell.FLASHHEAL1_ENABLED = packetClient.FLASHHEAL1_ENABLED;
            DravoLor.configSpell.FLASHHEAL1_BASE_MANACOST = packetClient.FLASHHEAL1_BASE_MANACOST;
            DravoLor.configSpell.FLASHHEAL1_BASE_CASTTIME = packetClient.FLASHHEAL1_BASE_CASTTIME;
            DravoLor.configSpell.FLASHHEAL1_BASE_DURATION = packetClient.FLASHHEAL1_BASE_DURATION;
            DravoLor.configSpell.FLASHHEAL1_BASE_DAMAGE = packetClient.FLASHHEAL1_BASE_DAMAGE;
            DravoLor.configSpell.FLASHHEAL1_BASE_STATS = packetClient.FLASHHEAL1_BASE_STATS;
            // FLASHHEAL1 is the first block with a seventh setting, BASE_RANGE, which comes after
            // the common six. Six blocks in all copy a range: FLASHHEAL1, JUDGEMENT1, FLASHHEAL2,
            // HEALINGSURGE1, JUDGEMENT2 and REVIVE1.
            DravoLor.configSpell.FLASHHEAL1_BASE_RANGE = packetClient.FLASHHEAL1_BASE_RANGE;
            // INTELLECT1
            DravoLor.configSpell.INTELLECT1_ENABLED = packetClient.INTELLECT1_ENABLED;
            // Nothing compares the incoming value with the one already held. Applying the same
            // packet twice gives the same configSpell as applying it once, and a packet that
            // matches the local settings leaves every value as it was.
            DravoLor.configSpell.INTELLECT1_BASE_MANACOST = packetClient.INTELLECT1_BASE_MANACOST;
            DravoLor.configSpell.INTELLECT1_BASE_CASTTIME = packetClient.INTELLECT1_BASE_CASTTIME;
            DravoLor.configSpell.INTELLECT1_BASE_DURATION = packetClient.INTELLECT1_BASE_DURATION;
            DravoLor.configSpell.INTELLECT1_BASE_DAMAGE = packetClient.INTELLECT1_BASE_DAMAGE;
            DravoLor.configSpell.INTELLECT1_BASE_STATS = packetClient.INTELLECT1_BASE_STATS;
            // JUDGEMENT1
            DravoLor.configSpell.JUDGEMENT1_ENABLED = packetClient.JUDGEMENT1_ENABLED;
            DravoLor.configSpell.JUDGEMENT1_BASE_MANACOST = packetClient.JUDGEMENT1_BASE_MANACOST;
            DravoLor.configSpell.JUDGEMENT1_BASE_CASTTIME = packetClient.JUDGEMENT1_BASE_CASTTIME;
            DravoLor.configSpell.JUDGEMENT1_BASE_DURATION = packetClient.JUDGEMENT1_BASE_DURATION;
            DravoLor.configSpell.JUDGEMENT1_BASE_DAMAGE = packetClient.JUDGEMENT1_BASE_DAMAGE;
            DravoLor.configSpell.JUDGEMENT1_BASE_STATS = packetClient.JUDGEMENT1_BASE_STATS;
            // Giving a range to another spell takes both a packet member and a line here. With
            // only the packet member, the value would arrive but the client's configSpell would
            // never receive it.
            DravoLor.configSpell.JUDGEMENT1_BASE_RANGE = packetClient.JUDGEMENT1_BASE_RANGE;
            // NOURISHINGAURA1
            DravoLor.configSpell.NOURISHINGAURA1_ENABLED = packetClient.NOURISHINGAURA1_ENABLED;
            // Nothing here tells a packet member the server left at its default apart from one it
            // set on purpose, so both kinds replace the client's value in the same way.
            DravoLor.configSpell.NOURISHINGAURA1_BASE_MANACOST = packetClient.NOURISHINGAURA1_BASE_MANACOST;
            DravoLor.configSpell.NOURISHINGAURA1_BASE_CASTTIME = packetClient.NOURISHINGAURA1_BASE_CASTTIME;
            DravoLor.configSpell.NOURISHINGAURA1_BASE_DURATION = packetClient.NOURISHINGAURA1_BASE_DURATION;
            DravoLor.configSpell.NOURISHINGAURA1_BASE_DAMAGE = packetClient.NOURISHINGAURA1_BASE_DAMAGE;
            DravoLor.configSpell.NOURISHINGAURA1_BASE_STATS = packetClient.NOURISHINGAURA1_BASE_STATS;
            // PLUNDER1
            DravoLor.configSpell.PLUNDER1_ENABLED = packetClient.PLUNDER1_ENABLED;
            // PLUNDER1 and PLUNDER2 use matching names that differ only in the digit. Reading a
            // PLUNDER2 member into a PLUNDER1 field would still compile when the types agree, so
            // the digit on both sides of each line has to be checked by eye when editing.
            DravoLor.configSpell.PLUNDER1_BASE_MANACOST = packetClient.PLUNDER1_BASE_MANACOST;
            DravoLor.configSpell.PLUNDER1_BASE_CASTTIME = packetClient.PLUNDER1_BASE_CASTTIME;
            DravoLor.configSpell.PLUNDER1_BASE_DURATION = packetClient.PLUNDER1_BASE_DURATION;
            DravoLor.configSpell.PLUNDER1_BASE_DAMAGE = packetClient.PLUNDER1_BASE_DAMAGE;
            DravoLor.configSpell.PLUNDER1_BASE_STATS = packetClient.PLUNDER1_BASE_STATS;
            // RAPIDSHOT1
            DravoLor.configSpell.RAPIDSHOT1_ENABLED = packetClient.RAPIDSHOT1_ENABLED;
            // Cast time, duration and the other base values are copied raw, with no scaling or
            // unit conversion. They reach configSpell in whatever unit the server's settings use.
            DravoLor.configSpell.RAPIDSHOT1_BASE_MANACOST = packetClient.RAPIDSHOT1_BASE_MANACOST;
            DravoLor.configSpell.RAPIDSHOT1_BASE_CASTTIME = packetClient.RAPIDSHOT1_BASE_CASTTIME;
            DravoLor.configSpell.RAPIDSHOT1_BASE_DURATION = packetClient.RAPIDSHOT1_BASE_DURATION;
            DravoLor.configSpell.RAPIDSHOT1_BASE_DAMAGE = packetClient.RAPIDSHOT1_BASE_DAMAGE;
            DravoLor.configSpell.RAPIDSHOT1_BASE_STATS = packetClient.RAPIDSHOT1_BASE_STATS;
            // REGENERATION1
            DravoLor.configSpell.REGENERATION1_ENABLED = packetClient.REGENERATION1_ENABLED;
            DravoLor.configSpell.REGENERATION1_BASE_MANACOST = packetClient.REGENERATION1_BASE_MANACOST;
            DravoLor.configSpell.REGENERATION1_BASE_CASTTIME = packetClient.REGENERATION1_BASE_CASTTIME;
            DravoLor.configSpell.REGENERATION1_BASE_DURATION = packetClient.REGENERATION1_BASE_DURATION;
            DravoLor.configSpell.REGENERATION1_BASE_DAMAGE = packetClient.REGENERATION1_BASE_DAMAGE;
            DravoLor.configSpell.REGENERATION1_BASE_STATS = packetClient.REGENERATION1_BASE_STATS;
            // REGENERATION1 copies ten settings, the widest block so far: the common six plus
            // BASE_BRIGHTNESS and three time-to-live values, COLLIDED, UNCOLLIDED and BUBBLE.
            // REGENERATION2 repeats the same ten further down.
            DravoLor.configSpell.REGENERATION1_BASE_BRIGHTNESS = packetClient.REGENERATION1_BASE_BRIGHTNESS;
            DravoLor.configSpell.REGENERATION1_BASE_TIMETOLIVECOLLIDED = packetClient.REGENERATION1_BASE_TIMETOLIVECOLLIDED;
            DravoLor.configSpell.REGENERATION1_BASE_TIMETOLIVEUNCOLLIDED = packetClient.REGENERATION1_BASE_TIMETOLIVEUNCOLLIDED;
            DravoLor.configSpell.REGENERATION1_BASE_TIMETOLIVEBUBBLE = packetClient.REGENERATION1_BASE_TIMETOLIVEBUBBLE;
            // SILENTSTEPS1
            DravoLor.configSpell.SILENTSTEPS1_ENABLED = packetClient.SILENTSTEPS1_ENABLED;
            // ENABLED is copied in the same pass as the other settings and does not gate them. A
            // spell the server switches off still receives the server's cost, time and other
            // values instead of keeping the local ones.
            DravoLor.configSpell.SILENTSTEPS1_BASE_MANACOST = packetClient.SILENTSTEPS1_BASE_MANACOST;
            DravoLor.configSpell.SILENTSTEPS1_BASE_CASTTIME = packetClient.SILENTSTEPS1_BASE_CASTTIME;
            DravoLor.configSpell.SILENTSTEPS1_BASE_DURATION = packetClient.SILENTSTEPS1_BASE_DURATION;
            DravoLor.configSpell.SILENTSTEPS1_BASE_DAMAGE = packetClient.SILENTSTEPS1_BASE_DAMAGE;
            DravoLor.configSpell.SILENTSTEPS1_BASE_STATS = packetClient.SILENTSTEPS1_BASE_STATS;
            // STRENGTHEN1
            DravoLor.configSpell.STRENGTHEN1_ENABLED = packetClient.STRENGTHEN1_ENABLED;
            // No line reads configSpell before writing to it, so the local value of a setting
            // never influences the result. Every member copied here ends the same whatever
            // configSpell held beforehand.
            DravoLor.configSpell.STRENGTHEN1_BASE_MANACOST = packetClient.STRENGTHEN1_BASE_MANACOST;
            DravoLor.configSpell.STRENGTHEN1_BASE_CASTTIME = packetClient.STRENGTHEN1_BASE_CASTTIME;
            DravoLor.configSpell.STRENGTHEN1_BASE_DURATION = packetClient.STRENGTHEN1_BASE_DURATION;
            DravoLor.configSpell.STRENGTHEN1_BASE_DAMAGE = packetClient.STRENGTHEN1_BASE_DAMAGE;
            DravoLor.configSpell.STRENGTHEN1_BASE_STATS = packetClient.STRENGTHEN1_BASE_STATS;
            // SWIFTNESS1
            DravoLor.configSpell.SWIFTNESS1_ENABLED = packetClient.SWIFTNESS1_ENABLED;
            // If an exception interrupts the run part-way, the spells before that point keep the
            // server's values and the rest keep the local ones, because no step is undone.
            DravoLor.configSpell.SWIFTNESS1_BASE_MANACOST = packetClient.SWIFTNESS1_BASE_MANACOST;
            DravoLor.configSpell.SWIFTNESS1_BASE_CASTTIME = packetClient.SWIFTNESS1_BASE_CASTTIME;
            DravoLor.configSpell.SWIFTNESS1_BASE_DURATION = packetClient.SWIFTNESS1_BASE_DURATION;
            DravoLor.configSpell.SWIFTNESS1_BASE_DAMAGE = packetClient.SWIFTNESS1_BASE_DAMAGE;
            DravoLor.configSpell.SWIFTNESS1_BASE_STATS = packetClient.SWIFTNESS1_BASE_STATS;
            // TINKERER1
            DravoLor.configSpell.TINKERER1_ENABLED = packetClient.TINKERER1_ENABLED;
            // TINKERER1 closes the first run: fifteen spells and 96 assignments are done at this
            // point.
            DravoLor.configSpell.TINKERER1_BASE_MANACOST = packetClient.TINKERER1_BASE_MANACOST;
            DravoLor.configSpell.TINKERER1_BASE_CASTTIME = packetClient.TINKERER1_BASE_CASTTIME;
            DravoLor.configSpell.TINKERER1_BASE_DURATION = packetClient.TINKERER1_BASE_DURATION;
            DravoLor.configSpell.TINKERER1_BASE_DAMAGE = packetClient.TINKERER1_BASE_DAMAGE;
            DravoLor.configSpell.TINKERER1_BASE_STATS = packetClient.TINKERER1_BASE_STATS;

            // AGILITY2
            DravoLor.configSpell.AGILITY2_ENABLED = packetClient.AGILITY2_ENABLED;
            // The second run starts here. It keeps alphabetical order across both digits, so names
            // ending in 1 that have no counterpart in the first run, such as HEALINGSURGE1 and
            // PROSPERITY1, sit between the names ending in 2.
            DravoLor.configSpell.AGILITY2_BASE_MANACOST = packetClient.AGILITY2_BASE_MANACOST;
            DravoLor.configSpell.AGILITY2_BASE_CASTTIME = packetClient.AGILITY2_BASE_CASTTIME;
            DravoLor.configSpell.AGILITY2_BASE_DURATION = packetClient.AGILITY2_BASE_DURATION;
            DravoLor.configSpell.AGILITY2_BASE_DAMAGE = packetClient.AGILITY2_BASE_DAMAGE;
            DravoLor.configSpell.AGILITY2_BASE_STATS = packetClient.AGILITY2_BASE_STATS;
            // BUTCHER2
            DravoLor.configSpell.BUTCHER2_ENABLED = packetClient.BUTCHER2_ENABLED;
            // As in the first run, the block for a name ending in 2 is separate from its
            // counterpart ending in 1. Syncing one never touches the other's members.
            DravoLor.configSpell.BUTCHER2_BASE_MANACOST = packetClient.BUTCHER2_BASE_MANACOST;
            DravoLor.configSpell.BUTCHER2_BASE_CASTTIME = packetClient.BUTCHER2_BASE_CASTTIME;
            DravoLor.configSpell.BUTCHER2_BASE_DURATION = packetClient.BUTCHER2_BASE_DURATION;
            DravoLor.configSpell.BUTCHER2_BASE_DAMAGE = packetClient.BUTCHER2_BASE_DAMAGE;
            DravoLor.configSpell.BUTCHER2_BASE_STATS = packetClient.BUTCHER2_BASE_STATS;
            // EQUILIBRIUM2
            DravoLor.configSpell.EQUILIBRIUM2_ENABLED = packetClient.EQUILIBRIUM2_ENABLED;
            DravoLor.configSpell.EQUILIBRIUM2_BASE_MANACOST = packetClient.EQUILIBRIUM2_BASE_MANACOST;
            DravoLor.configSpell.EQUILIBRIUM2_BASE_CASTTIME = packetClient.EQUILIBRIUM2_BASE_CASTTIME;
            DravoLor.configSpell.EQUILIBRIUM2_BASE_DURATION = packetClient.EQUILIBRIUM2_BASE_DURATION;
            DravoLor.configSpell.EQUILIBRIUM2_BASE_DAMAGE = packetClient.EQUILIBRIUM2_BASE_DAMAGE;
            DravoLor.configSpell.EQUILIBRIUM2_BASE_STATS = packetClient.EQUILIBRIUM2_BASE_STATS;
            // EXCAVATION2
            DravoLor.configSpell.EXCAVATION2_ENABLED = packetClient.EXCAVATION2_ENABLED;
            DravoLor.configSpell.EXCAVATION2_BASE_MANACOST = packetClient.EXCAVATION2_BASE_MANACOST;
            DravoLor.configSpell.EXCAVATION2_BASE_CASTTIME = packetClient.EXCAVATION2_BASE_CASTTIME;
            DravoLor.configSpell.EXCAVATION2_BASE_DURATION = packetClient.EXCAVATION2_BASE_DURATION;
            DravoLor.configSpell.EXCAVATION2_BASE_DAMAGE = packetClient.EXCAVATION2_BASE_DAMAGE;
            DravoLor.configSpell.EXCAVATION2_BASE_STATS = packetClient.EXCAVATION2_BASE_STATS;
            // FLASHHEAL2
            DravoLor.configSpell.FLASHHEAL2_ENABLED = packetClient.FLASHHEAL2_ENABLED;
            DravoLor.configSpell.FLASHHEAL2_BASE_MANACOST = packetClient.FLASHHEAL2_BASE_MANACOST;
            DravoLor.configSpell.FLASHHEAL2_BASE_CASTTIME = packetClient.FLASHHEAL2_BASE_CASTTIME;
            DravoLor.configSpell.FLASHHEAL2_BASE_DURATION = packetClient.FLASHHEAL2_BASE_DURATION;
            DravoLor.configSpell.FLASHHEAL2_BASE_DAMAGE = packetClient.FLASHHEAL2_BASE_DAMAGE;
            DravoLor.configSpell.FLASHHEAL2_BASE_STATS = packetClient.FLASHHEAL2_BASE_STATS;
            // FLASHHEAL2 keeps the same seven-setting layout as FLASHHEAL1, with the range last.
            DravoLor.configSpell.FLASHHEAL2_BASE_RANGE = packetClient.FLASHHEAL2_BASE_RANGE;
            // HEALINGSURGE1
            DravoLor.configSpell.HEALINGSURGE1_ENABLED = packetClient.HEALINGSURGE1_ENABLED;
            DravoLor.configSpell.HEALINGSURGE1_BASE_MANACOST = packetClient.HEALINGSURGE1_BASE_MANACOST;
            DravoLor.configSpell.HEALINGSURGE1_BASE_CASTTIME = packetClient.HEALINGSURGE1_BASE_CASTTIME;
            DravoLor.configSpell.HEALINGSURGE1_BASE_DURATION = packetClient.HEALINGSURGE1_BASE_DURATION;
            DravoLor.configSpell.HEALINGSURGE1_BASE_DAMAGE = packetClient.HEALINGSURGE1_BASE_DAMAGE;
            DravoLor.configSpell.HEALINGSURGE1_BASE_STATS = packetClient.HEALINGSURGE1_BASE_STATS;
            // HEALINGSURGE1 appears only in this second run, sorted between FLASHHEAL2 and
            // INTELLECT2, and is one of the six blocks that copy a range.
            DravoLor.configSpell.HEALINGSURGE1_BASE_RANGE = packetClient.HEALINGSURGE1_BASE_RANGE;
            // INTELLECT2
            DravoLor.configSpell.INTELLECT2_ENABLED = packetClient.INTELLECT2_ENABLED;
            DravoLor.configSpell.INTELLECT2_BASE_MANACOST = packetClient.INTELLECT2_BASE_MANACOST;
            DravoLor.configSpell.INTELLECT2_BASE_CASTTIME = packetClient.INTELLECT2_BASE_CASTTIME;
            DravoLor.configSpell.INTELLECT2_BASE_DURATION = packetClient.INTELLECT2_BASE_DURATION;
            DravoLor.configSpell.INTELLECT2_BASE_DAMAGE = packetClient.INTELLECT2_BASE_DAMAGE;
            DravoLor.configSpell.INTELLECT2_BASE_STATS = packetClient.INTELLECT2_BASE_STATS;
            // JUDGEMENT2
            DravoLor.configSpell.JUDGEMENT2_ENABLED = packetClient.JUDGEMENT2_ENABLED;
            DravoLor.configSpell.JUDGEMENT2_BASE_MANACOST = packetClient.JUDGEMENT2_BASE_MANACOST;
            DravoLor.configSpell.JUDGEMENT2_BASE_CASTTIME = packetClient.JUDGEMENT2_BASE_CASTTIME;
            DravoLor.configSpell.JUDGEMENT2_BASE_DURATION = packetClient.JUDGEMENT2_BASE_DURATION;
            DravoLor.configSpell.JUDGEMENT2_BASE_DAMAGE = packetClient.JUDGEMENT2_BASE_DAMAGE;
            DravoLor.configSpell.JUDGEMENT2_BASE_STATS = packetClient.JUDGEMENT2_BASE_STATS;
            // The range again follows the six common settings, as in JUDGEMENT1.
            DravoLor.configSpell.JUDGEMENT2_BASE_RANGE = packetClient.JUDGEMENT2_BASE_RANGE;
            // NOURISHINGAURA2
            DravoLor.configSpell.NOURISHINGAURA2_ENABLED = packetClient.NOURISHINGAURA2_ENABLED;
            DravoLor.configSpell.NOURISHINGAURA2_BASE_MANACOST = packetClient.NOURISHINGAURA2_BASE_MANACOST;
            DravoLor.configSpell.NOURISHINGAURA2_BASE_CASTTIME = packetClient.NOURISHINGAURA2_BASE_CASTTIME;
            DravoLor.configSpell.NOURISHINGAURA2_BASE_DURATION = packetClient.NOURISHINGAURA2_BASE_DURATION;
            DravoLor.configSpell.NOURISHINGAURA2_BASE_DAMAGE = packetClient.NOURISHINGAURA2_BASE_DAMAGE;
            DravoLor.configSpell.NOURISHINGAURA2_BASE_STATS = packetClient.NOURISHINGAURA2_BASE_STATS;
            // PLUNDER2
            DravoLor.configSpell.PLUNDER2_ENABLED = packetClient.PLUNDER2_ENABLED;
            DravoLor.configSpell.PLUNDER2_BASE_MANACOST = packetClient.PLUNDER2_BASE_MANACOST;
            DravoLor.configSpell.PLUNDER2_BASE_CASTTIME = packetClient.PLUNDER2_BASE_CASTTIME;
            DravoLor.configSpell.PLUNDER2_BASE_DURATION = packetClient.PLUNDER2_BASE_DURATION;
            DravoLor.configSpell.PLUNDER2_BASE_DAMAGE = packetClient.PLUNDER2_BASE_DAMAGE;
            DravoLor.configSpell.PLUNDER2_BASE_STATS = packetClient.PLUNDER2_BASE_STATS;
            // PROSPERITY1
            DravoLor.configSpell.PROSPERITY1_ENABLED = packetClient.PROSPERITY1_ENABLED;
            // PROSPERITY1 is the second name ending in 1 that appears only in this run, and it
            // uses the plain six-setting layout with no range.
            DravoLor.configSpell.PROSPERITY1_BASE_MANACOST = packetClient.PROSPERITY1_BASE_MANACOST;
            DravoLor.configSpell.PROSPERITY1_BASE_CASTTIME = packetClient.PROSPERITY1_BASE_CASTTIME;
            DravoLor.configSpell.PROSPERITY1_BASE_DURATION = packetClient.PROSPERITY1_BASE_DURATION;
            DravoLor.configSpell.PROSPERITY1_BASE_DAMAGE = packetClient.PROSPERITY1_BASE_DAMAGE;
            DravoLor.configSpell.PROSPERITY1_BASE_STATS = packetClient.PROSPERITY1_BASE_STATS;
            // RAPIDSHOT2
            DravoLor.configSpell.RAPIDSHOT2_ENABLED = packetClient.RAPIDSHOT2_ENABLED;
            DravoLor.configSpell.RAPIDSHOT2_BASE_MANACOST = packetClient.RAPIDSHOT2_BASE_MANACOST;
            DravoLor.configSpell.RAPIDSHOT2_BASE_CASTTIME = packetClient.RAPIDSHOT2_BASE_CASTTIME;
            DravoLor.configSpell.RAPIDSHOT2_BASE_DURATION = packetClient.RAPIDSHOT2_BASE_DURATION;
            DravoLor.configSpell.RAPIDSHOT2_BASE_DAMAGE = packetClient.RAPIDSHOT2_BASE_DAMAGE;
            DravoLor.configSpell.RAPIDSHOT2_BASE_STATS = packetClient.RAPIDSHOT2_BASE_STATS;
            // REGENERATION2
            DravoLor.configSpell.REGENERATION2_ENABLED = packetClient.REGENERATION2_ENABLED;
            DravoLor.configSpell.REGENERATION2_BASE_MANACOST = packetClient.REGENERATION2_BASE_MANACOST;
            DravoLor.configSpell.REGENERATION2_BASE_CASTTIME = packetClient.REGENERATION2_BASE_CASTTIME;
            DravoLor.configSpell.REGENERATION2_BASE_DURATION = packetClient.REGENERATION2_BASE_DURATION;
            DravoLor.configSpell.REGENERATION2_BASE_DAMAGE = packetClient.REGENERATION2_BASE_DAMAGE;
            DravoLor.configSpell.REGENERATION2_BASE_STATS = packetClient.REGENERATION2_BASE_STATS;
            // The same four extra settings as in REGENERATION1 follow here. These two blocks are
            // the only ones that copy brightness or time-to-live values.
            DravoLor.configSpell.REGENERATION2_BASE_BRIGHTNESS = packetClient.REGENERATION2_BASE_BRIGHTNESS;
            DravoLor.configSpell.REGENERATION2_BASE_TIMETOLIVECOLLIDED = packetClient.REGENERATION2_BASE_TIMETOLIVECOLLIDED;
            DravoLor.configSpell.REGENERATION2_BASE_TIMETOLIVEUNCOLLIDED = packetClient.REGENERATION2_BASE_TIMETOLIVEUNCOLLIDED;
            DravoLor.configSpell.REGENERATION2_BASE_TIMETOLIVEBUBBLE = packetClient.REGENERATION2_BASE_TIMETOLIVEBUBBLE;
            // REVIVE1
            DravoLor.configSpell.REVIVE1_ENABLED = packetClient.REVIVE1_ENABLED;
            DravoLor.configSpell.REVIVE1_BASE_MANACOST = packetClient.REVIVE1_BASE_MANACOST;
            DravoLor.configSpell.REVIVE1_BASE_CASTTIME = packetClient.REVIVE1_BASE_CASTTIME;
            DravoLor.configSpell.REVIVE1_BASE_DURATION = packetClient.REVIVE1_BASE_DURATION;
            DravoLor.configSpell.REVIVE1_BASE_DAMAGE = packetClient.REVIVE1_BASE_DAMAGE;
            DravoLor.configSpell.REVIVE1_BASE_STATS = packetClient.REVIVE1_BASE_STATS;
            // REVIVE1 is the last block to copy a range, bringing the number of range lines to
            // six.
            DravoLor.configSpell.REVIVE1_BASE_RANGE = packetClient.REVIVE1_BASE_RANGE;
            // SILENTSTEPS2
            DravoLor.configSpell.SILENTSTEPS2_ENABLED = packetClient.SILENTSTEPS2_ENABLED;
            DravoLor.configSpell.SILENTSTEPS2_BASE_MANACOST = packetClient.SILENTSTEPS2_BASE_MANACOST;
            DravoLor.configSpell.SILENTSTEPS2_BASE_CASTTIME = packetClient.SILENTSTEPS2_BASE_CASTTIME;
            DravoLor.configSpell.SILENTSTEPS2_BASE_DURATION = packetClient.SILENTSTEPS2_BASE_DURATION;
            DravoLor.configSpell.SILENTSTEPS2_BASE_DAMAGE = packetClient.SILENTSTEPS2_BASE_DAMAGE;
            DravoLor.configSpell.SILENTSTEPS2_BASE_STATS = packetClient.SILENTSTEPS2_BASE_STATS;
            // SOARINGLEAP1
            DravoLor.configSpell.SOARINGLEAP1_ENABLED = packetClient.SOARINGLEAP1_ENABLED;
            // SOARINGLEAP1 is another name ending in 1 found only in this run, sorted between
            // SILENTSTEPS2 and STRENGTHEN2.
            DravoLor.configSpell.SOARINGLEAP1_BASE_MANACOST = packetClient.SOARINGLEAP1_BASE_MANACOST;
            DravoLor.configSpell.SOARINGLEAP1_BASE_CASTTIME = packetClient.SOARINGLEAP1_BASE_CASTTIME;
            DravoLor.configSpell.SOARINGLEAP1_BASE_DURATION = packetClient.SOARINGLEAP1_BASE_DURATION;
            DravoLor.configSpell.SOARINGLEAP1_BASE_DAMAGE = packetClient.SOARINGLEAP1_BASE_DAMAGE;
            DravoLor.configSpell.SOARINGLEAP1_BASE_STATS = packetClient.SOARINGLEAP1_BASE_STATS;
            // STRENGTHEN2
            DravoLor.configSpell.STRENGTHEN2_ENABLED = packetClient.STRENGTHEN2_ENABLED;
            DravoLor.configSpell.STRENGTHEN2_BASE_MANACOST = packetClient.STRENGTHEN2_BASE_MANACOST;
            DravoLor.configSpell.STRENGTHEN2_BASE_CASTTIME = packetClient.STRENGTHEN2_BASE_CASTTIME;
            DravoLor.configSpell.STRENGTHEN2_BASE_DURATION = packetClient.STRENGTHEN2_BASE_DURATION;
            DravoLor.configSpell.STRENGTHEN2_BASE_DAMAGE = packetClient.STRENGTHEN2_BASE_DAMAGE;
            DravoLor.configSpell.STRENGTHEN2_BASE_STATS = packetClient.STRENGTHEN2_BASE_STATS;
            // SWIFTNESS2
            DravoLor.configSpell.SWIFTNESS2_ENABLED = packetClient.SWIFTNESS2_ENABLED;
            DravoLor.configSpell.SWIFTNESS2_BASE_MANACOST = packetClient.SWIFTNESS2_BASE_MANACOST;
            DravoLor.configSpell.SWIFTNESS2_BASE_CASTTIME = packetClient.SWIFTNESS2_BASE_CASTTIME;
            DravoLor.configSpell.SWIFTNESS2_BASE_DURATION = packetClient.SWIFTNESS2_BASE_DURATION;
            DravoLor.configSpell.SWIFTNESS2_BASE_DAMAGE = packetClient.SWIFTNESS2_BASE_DAMAGE;
            DravoLor.configSpell.SWIFTNESS2_BASE_STATS = packetClient.SWIFTNESS2_BASE_STATS;
            // TEMPERANCE1
            DravoLor.configSpell.TEMPERANCE1_ENABLED = packetClient.TEMPERANCE1_ENABLED;
            // TEMPERANCE1 is the fifth and last name ending in 1 in this run, after HEALINGSURGE1,
            // PROSPERITY1, REVIVE1 and SOARINGLEAP1.
            DravoLor.configSpell.TEMPERANCE1_BASE_MANACOST = packetClient.TEMPERANCE1_BASE_MANACOST;
            DravoLor.configSpell.TEMPERANCE1_BASE_CASTTIME = packetClient.TEMPERANCE1_BASE_CASTTIME;
            DravoLor.configSpell.TEMPERANCE1_BASE_DURATION = packetClient.TEMPERANCE1_BASE_DURATION;
            DravoLor.configSpell.TEMPERANCE1_BASE_DAMAGE = packetClient.TEMPERANCE1_BASE_DAMAGE;
            DravoLor.configSpell.TEMPERANCE1_BASE_STATS = packetClient.TEMPERANCE1_BASE_STATS;
            // TINKERER2
            DravoLor.configSpell.TINKERER2_ENABLED = packetClient.TINKERER2_ENABLED;
            // TINKERER2 is the last block. Once its STATS line runs, all 35 spells and 224
            // assignments are done, and configSpell holds no local value for any member copied
            // here. The twenty spells of this second run account for 128 of those assignments.
            DravoLor.configSpell.TINKERER2_BASE_MANACOST = packetClient.TINKERER2_BASE_MANACOST;
            DravoLor.configSpell.TINKERER2_BASE_CASTTIME = packetClient.TINKERER2_BASE_CASTTIME;
            DravoLor.configSpell.TINKERER2_BASE_DURATION = packetClient.TINKERER2_BASE_DURATION;
            DravoLor.configSpell.TINKERER2_BASE_DAMAGE = packetClient.TINKERER2_BASE_DAMAGE;
            DravoLor.configSpell.TINKERER2_BASE_STATS = packetClient.TINKERER2_BASE_STATS;
        }
    }
}
