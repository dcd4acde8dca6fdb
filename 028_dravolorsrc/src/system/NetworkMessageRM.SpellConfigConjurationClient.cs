/*
 * Copies every conjuration spell setting out of a received packet into the shared static spell
 * configuration, DravoLor.configSpell, one member at a time. Data flows one way only: each
 * right-hand side reads the packet, and each left-hand side writes the member of configSpell with
 * the same name. Nothing in the packet is changed and no value is computed or combined. Code that
 * reads configSpell before this handler runs sees the local values, and afterwards it sees the
 * received ones. Members of configSpell that are not named here keep whatever value they already
 * had.
 */
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Threading.Channels;
using HarmonyLib;
using Newtonsoft.Json;
using ProtoBuf;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.Client;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;
using Vintagestory.ServerMods.NoObf;

namespace dravolor.src.system;

public partial class NetworkMessageRM
{
    /// <summary>
    /// The method is static and uses no instance state of NetworkMessageRM, so repeated calls
    /// behave alike: a second call with the same packet writes the same 399 values again. A null
    /// packet makes the first assignment throw NullReferenceException before anything is stored,
    /// which leaves configSpell wholly local. If a member access throws partway, the groups above
    /// that point are already replaced and the groups below are not, because no step is undone. The
    /// method returns nothing, so a caller cannot tell a partial copy from a full one.
    /// </summary>
    public static void ClientPacketSyncSpellConfigsAtLoginSettingsConjuration(PCSyncSpellConfigsAtLoginSettingsConjuration networkMessage)
    {
        // This is the first of 49 spell groups and has the basic seven-member shape: the enabled
        // switch, then base mana cost, cast time, duration, damage, stats and range. BARRIER1,
        // CORPSESWAP1, SUMMONCORPSE1, BARRIER2 and DUPLICATE1 use this shape, which gives 5 × 7 =
        // 35 of the 399 assignments.
        DravoLor.configSpell.BARRIER1_ENABLED = networkMessage.BARRIER1_ENABLED;
        // No value is range-checked. A zero, negative or very large mana cost, cast time or other
        // number lands in configSpell exactly as the packet holds it.
        DravoLor.configSpell.BARRIER1_BASE_MANACOST = networkMessage.BARRIER1_BASE_MANACOST;
        // Nothing here separates a value the sender set from one the packet merely holds by
        // default. A default zero or false therefore replaces the local setting the same way any
        // other value would.
        DravoLor.configSpell.BARRIER1_BASE_CASTTIME = networkMessage.BARRIER1_BASE_CASTTIME;
        DravoLor.configSpell.BARRIER1_BASE_DURATION = networkMessage.BARRIER1_BASE_DURATION;
        DravoLor.configSpell.BARRIER1_BASE_DAMAGE = networkMessage.BARRIER1_BASE_DAMAGE;
        DravoLor.configSpell.BARRIER1_BASE_STATS = networkMessage.BARRIER1_BASE_STATS;
        DravoLor.configSpell.BARRIER1_BASE_RANGE = networkMessage.BARRIER1_BASE_RANGE;
        // This group starts at offset 7, after the seven BARRIER1 lines. The compiler checks only
        // that types are assignable, so every left-hand name must be kept equal to its right-hand
        // name by hand. If both members share a type, a slip such as writing
        // CORPSESWAP1_BASE_RANGE from CORPSESWAP1_BASE_DURATION compiles and syncs the wrong value
        // without any warning.
        DravoLor.configSpell.CORPSESWAP1_ENABLED = networkMessage.CORPSESWAP1_ENABLED;
        DravoLor.configSpell.CORPSESWAP1_BASE_MANACOST = networkMessage.CORPSESWAP1_BASE_MANACOST;
        DravoLor.configSpell.CORPSESWAP1_BASE_CASTTIME = networkMessage.CORPSESWAP1_BASE_CASTTIME;
        DravoLor.configSpell.CORPSESWAP1_BASE_DURATION = networkMessage.CORPSESWAP1_BASE_DURATION;
        DravoLor.configSpell.CORPSESWAP1_BASE_DAMAGE = networkMessage.CORPSESWAP1_BASE_DAMAGE;
        DravoLor.configSpell.CORPSESWAP1_BASE_STATS = networkMessage.CORPSESWAP1_BASE_STATS;
        DravoLor.configSpell.CORPSESWAP1_BASE_RANGE = networkMessage.CORPSESWAP1_BASE_RANGE;
        // RUNEOFEXPLOSION1 adds an eighth member, BASE_TIMETOLIVECOLLIDED, after the basic seven.
        // This eight-line shape is the most common one in the method: 32 of the 49 groups use it,
        // for 32 × 8 = 256 assignments.
        DravoLor.configSpell.RUNEOFEXPLOSION1_ENABLED = networkMessage.RUNEOFEXPLOSION1_ENABLED;
        DravoLor.configSpell.RUNEOFEXPLOSION1_BASE_MANACOST = networkMessage.RUNEOFEXPLOSION1_BASE_MANACOST;
        DravoLor.configSpell.RUNEOFEXPLOSION1_BASE_CASTTIME = networkMessage.RUNEOFEXPLOSION1_BASE_CASTTIME;
        DravoLor.configSpell.RUNEOFEXPLOSION1_BASE_DURATION = networkMessage.RUNEOFEXPLOSION1_BASE_DURATION;
        DravoLor.configSpell.RUNEOFEXPLOSION1_BASE_DAMAGE = networkMessage.RUNEOFEXPLOSION1_BASE_DAMAGE;
        DravoLor.configSpell.RUNEOFEXPLOSION1_BASE_STATS = networkMessage.RUNEOFEXPLOSION1_BASE_STATS;
        DravoLor.configSpell.RUNEOFEXPLOSION1_BASE_RANGE = networkMessage.RUNEOFEXPLOSION1_BASE_RANGE;
        // The collided lifetime is this group's only extra member. Unlike the light groups further
        // down, it has no uncollided counterpart.
        DravoLor.configSpell.RUNEOFEXPLOSION1_BASE_TIMETOLIVECOLLIDED = networkMessage.RUNEOFEXPLOSION1_BASE_TIMETOLIVECOLLIDED;
        // SUMMONCORPSE1 goes back to the seven-member shape with no lifetime at all. It starts at
        // offset 22, after 7 + 7 + 8 assignments.
        DravoLor.configSpell.SUMMONCORPSE1_ENABLED = networkMessage.SUMMONCORPSE1_ENABLED;
        DravoLor.configSpell.SUMMONCORPSE1_BASE_MANACOST = networkMessage.SUMMONCORPSE1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONCORPSE1_BASE_CASTTIME = networkMessage.SUMMONCORPSE1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONCORPSE1_BASE_DURATION = networkMessage.SUMMONCORPSE1_BASE_DURATION;
        DravoLor.configSpell.SUMMONCORPSE1_BASE_DAMAGE = networkMessage.SUMMONCORPSE1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONCORPSE1_BASE_STATS = networkMessage.SUMMONCORPSE1_BASE_STATS;
        DravoLor.configSpell.SUMMONCORPSE1_BASE_RANGE = networkMessage.SUMMONCORPSE1_BASE_RANGE;
        // SUMMONLIGHT1 is the widest group, with ten members: the basic seven plus brightness, a
        // collided lifetime and an uncollided lifetime. Only the two light groups carry
        // BASE_TIMETOLIVEUNCOLLIDED, and together they account for 2 × 10 = 20 assignments.
        DravoLor.configSpell.SUMMONLIGHT1_ENABLED = networkMessage.SUMMONLIGHT1_ENABLED;
        DravoLor.configSpell.SUMMONLIGHT1_BASE_MANACOST = networkMessage.SUMMONLIGHT1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONLIGHT1_BASE_CASTTIME = networkMessage.SUMMONLIGHT1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONLIGHT1_BASE_DURATION = networkMessage.SUMMONLIGHT1_BASE_DURATION;
        DravoLor.configSpell.SUMMONLIGHT1_BASE_DAMAGE = networkMessage.SUMMONLIGHT1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONLIGHT1_BASE_STATS = networkMessage.SUMMONLIGHT1_BASE_STATS;
        DravoLor.configSpell.SUMMONLIGHT1_BASE_RANGE = networkMessage.SUMMONLIGHT1_BASE_RANGE;
        // Brightness appears only in the two light groups and the eight ULTIMATEWEAPON groups. Any
        // configSpell member that has no line in this method keeps its local value, so a new
        // brightness setting is synced only if a line is added here.
        DravoLor.configSpell.SUMMONLIGHT1_BASE_BRIGHTNESS = networkMessage.SUMMONLIGHT1_BASE_BRIGHTNESS;
        // Both lifetimes are overwritten on every call. Neither is derived from the other, so a
        // received value for one never changes the other.
        DravoLor.configSpell.SUMMONLIGHT1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONLIGHT1_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONLIGHT1_BASE_TIMETOLIVEUNCOLLIDED = networkMessage.SUMMONLIGHT1_BASE_TIMETOLIVEUNCOLLIDED;
        // The summoned-object groups start here and run through ARROW1. Each uses the eight-member
        // shape with BASE_TIMETOLIVECOLLIDED last. AXE1 begins at offset 39, after 7 + 7 + 8 + 7 +
        // 10 assignments.
        DravoLor.configSpell.SUMMONOBJECTAXE1_ENABLED = networkMessage.SUMMONOBJECTAXE1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTAXE1_BASE_MANACOST = networkMessage.SUMMONOBJECTAXE1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTAXE1_BASE_CASTTIME = networkMessage.SUMMONOBJECTAXE1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTAXE1_BASE_DURATION = networkMessage.SUMMONOBJECTAXE1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTAXE1_BASE_DAMAGE = networkMessage.SUMMONOBJECTAXE1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTAXE1_BASE_STATS = networkMessage.SUMMONOBJECTAXE1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTAXE1_BASE_RANGE = networkMessage.SUMMONOBJECTAXE1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTAXE1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTAXE1_BASE_TIMETOLIVECOLLIDED;
        // BAG1 follows the object pattern exactly, at offset 47. The bag members appear only in
        // this block of the method.
        DravoLor.configSpell.SUMMONOBJECTBAG1_ENABLED = networkMessage.SUMMONOBJECTBAG1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTBAG1_BASE_MANACOST = networkMessage.SUMMONOBJECTBAG1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTBAG1_BASE_CASTTIME = networkMessage.SUMMONOBJECTBAG1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTBAG1_BASE_DURATION = networkMessage.SUMMONOBJECTBAG1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTBAG1_BASE_DAMAGE = networkMessage.SUMMONOBJECTBAG1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTBAG1_BASE_STATS = networkMessage.SUMMONOBJECTBAG1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTBAG1_BASE_RANGE = networkMessage.SUMMONOBJECTBAG1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTBAG1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTBAG1_BASE_TIMETOLIVECOLLIDED;
        // FOOD1 is handled the same way as the tools around it. The method has no per-spell
        // branching: it copies every member, BASE_DAMAGE included, whatever kind of object the
        // spell names.
        DravoLor.configSpell.SUMMONOBJECTFOOD1_ENABLED = networkMessage.SUMMONOBJECTFOOD1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTFOOD1_BASE_MANACOST = networkMessage.SUMMONOBJECTFOOD1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTFOOD1_BASE_CASTTIME = networkMessage.SUMMONOBJECTFOOD1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTFOOD1_BASE_DURATION = networkMessage.SUMMONOBJECTFOOD1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTFOOD1_BASE_DAMAGE = networkMessage.SUMMONOBJECTFOOD1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTFOOD1_BASE_STATS = networkMessage.SUMMONOBJECTFOOD1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTFOOD1_BASE_RANGE = networkMessage.SUMMONOBJECTFOOD1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTFOOD1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTFOOD1_BASE_TIMETOLIVECOLLIDED;
        // HOE1 starts at offset 63. Each object group is a contiguous run of eight lines in the
        // same member order, so the blocks can be compared line by line to spot a skipped or
        // doubled member.
        DravoLor.configSpell.SUMMONOBJECTHOE1_ENABLED = networkMessage.SUMMONOBJECTHOE1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTHOE1_BASE_MANACOST = networkMessage.SUMMONOBJECTHOE1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTHOE1_BASE_CASTTIME = networkMessage.SUMMONOBJECTHOE1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTHOE1_BASE_DURATION = networkMessage.SUMMONOBJECTHOE1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTHOE1_BASE_DAMAGE = networkMessage.SUMMONOBJECTHOE1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTHOE1_BASE_STATS = networkMessage.SUMMONOBJECTHOE1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTHOE1_BASE_RANGE = networkMessage.SUMMONOBJECTHOE1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTHOE1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTHOE1_BASE_TIMETOLIVECOLLIDED;
        // KNIFE1 starts at offset 71. No right-hand side reads configSpell, so the order of the
        // groups does not change the final state. Order matters only for which values are already
        // received if a member access throws partway.
        DravoLor.configSpell.SUMMONOBJECTKNIFE1_ENABLED = networkMessage.SUMMONOBJECTKNIFE1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTKNIFE1_BASE_MANACOST = networkMessage.SUMMONOBJECTKNIFE1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTKNIFE1_BASE_CASTTIME = networkMessage.SUMMONOBJECTKNIFE1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTKNIFE1_BASE_DURATION = networkMessage.SUMMONOBJECTKNIFE1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTKNIFE1_BASE_DAMAGE = networkMessage.SUMMONOBJECTKNIFE1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTKNIFE1_BASE_STATS = networkMessage.SUMMONOBJECTKNIFE1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTKNIFE1_BASE_RANGE = networkMessage.SUMMONOBJECTKNIFE1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTKNIFE1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTKNIFE1_BASE_TIMETOLIVECOLLIDED;
        // PICKAXE1 starts at offset 79. The two tiers of a tool are separate members with separate
        // names, so PICKAXE1 and PICKAXE2 are synced independently. Neither falls back to the
        // other anywhere in this method.
        DravoLor.configSpell.SUMMONOBJECTPICKAXE1_ENABLED = networkMessage.SUMMONOBJECTPICKAXE1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE1_BASE_MANACOST = networkMessage.SUMMONOBJECTPICKAXE1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE1_BASE_CASTTIME = networkMessage.SUMMONOBJECTPICKAXE1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE1_BASE_DURATION = networkMessage.SUMMONOBJECTPICKAXE1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE1_BASE_DAMAGE = networkMessage.SUMMONOBJECTPICKAXE1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE1_BASE_STATS = networkMessage.SUMMONOBJECTPICKAXE1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE1_BASE_RANGE = networkMessage.SUMMONOBJECTPICKAXE1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTPICKAXE1_BASE_TIMETOLIVECOLLIDED;
        // SAW1 starts at offset 87. The packet type must expose every member read here: a line
        // naming a member the packet type does not have fails to compile. That keeps this handler
        // and the packet definition in step.
        DravoLor.configSpell.SUMMONOBJECTSAW1_ENABLED = networkMessage.SUMMONOBJECTSAW1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTSAW1_BASE_MANACOST = networkMessage.SUMMONOBJECTSAW1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTSAW1_BASE_CASTTIME = networkMessage.SUMMONOBJECTSAW1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTSAW1_BASE_DURATION = networkMessage.SUMMONOBJECTSAW1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTSAW1_BASE_DAMAGE = networkMessage.SUMMONOBJECTSAW1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTSAW1_BASE_STATS = networkMessage.SUMMONOBJECTSAW1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTSAW1_BASE_RANGE = networkMessage.SUMMONOBJECTSAW1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTSAW1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTSAW1_BASE_TIMETOLIVECOLLIDED;
        // SHOVEL1 starts at offset 95. Removing or renaming a member of configSpell breaks
        // compilation at its line here. Such a change must therefore be made on both types and in
        // this method together.
        DravoLor.configSpell.SUMMONOBJECTSHOVEL1_ENABLED = networkMessage.SUMMONOBJECTSHOVEL1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL1_BASE_MANACOST = networkMessage.SUMMONOBJECTSHOVEL1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL1_BASE_CASTTIME = networkMessage.SUMMONOBJECTSHOVEL1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL1_BASE_DURATION = networkMessage.SUMMONOBJECTSHOVEL1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL1_BASE_DAMAGE = networkMessage.SUMMONOBJECTSHOVEL1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL1_BASE_STATS = networkMessage.SUMMONOBJECTSHOVEL1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL1_BASE_RANGE = networkMessage.SUMMONOBJECTSHOVEL1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTSHOVEL1_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTWEAPON1_ENABLED = networkMessage.SUMMONOBJECTWEAPON1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTWEAPON1_BASE_MANACOST = networkMessage.SUMMONOBJECTWEAPON1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTWEAPON1_BASE_CASTTIME = networkMessage.SUMMONOBJECTWEAPON1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTWEAPON1_BASE_DURATION = networkMessage.SUMMONOBJECTWEAPON1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTWEAPON1_BASE_DAMAGE = networkMessage.SUMMONOBJECTWEAPON1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTWEAPON1_BASE_STATS = networkMessage.SUMMONOBJECTWEAPON1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTWEAPON1_BASE_RANGE = networkMessage.SUMMONOBJECTWEAPON1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTWEAPON1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTWEAPON1_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTFIREWEAPON1_ENABLED = networkMessage.SUMMONOBJECTFIREWEAPON1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTFIREWEAPON1_BASE_MANACOST = networkMessage.SUMMONOBJECTFIREWEAPON1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTFIREWEAPON1_BASE_CASTTIME = networkMessage.SUMMONOBJECTFIREWEAPON1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTFIREWEAPON1_BASE_DURATION = networkMessage.SUMMONOBJECTFIREWEAPON1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTFIREWEAPON1_BASE_DAMAGE = networkMessage.SUMMONOBJECTFIREWEAPON1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTFIREWEAPON1_BASE_STATS = networkMessage.SUMMONOBJECTFIREWEAPON1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTFIREWEAPON1_BASE_RANGE = networkMessage.SUMMONOBJECTFIREWEAPON1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTFIREWEAPON1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTFIREWEAPON1_BASE_TIMETOLIVECOLLIDED;
        // The config object is updated in place, one member at a time. This method never reassigns
        // DravoLor.configSpell itself.
        DravoLor.configSpell.SUMMONOBJECTWATERWEAPON1_ENABLED = networkMessage.SUMMONOBJECTWATERWEAPON1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTWATERWEAPON1_BASE_MANACOST = networkMessage.SUMMONOBJECTWATERWEAPON1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTWATERWEAPON1_BASE_CASTTIME = networkMessage.SUMMONOBJECTWATERWEAPON1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTWATERWEAPON1_BASE_DURATION = networkMessage.SUMMONOBJECTWATERWEAPON1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTWATERWEAPON1_BASE_DAMAGE = networkMessage.SUMMONOBJECTWATERWEAPON1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTWATERWEAPON1_BASE_STATS = networkMessage.SUMMONOBJECTWATERWEAPON1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTWATERWEAPON1_BASE_RANGE = networkMessage.SUMMONOBJECTWATERWEAPON1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTWATERWEAPON1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTWATERWEAPON1_BASE_TIMETOLIVECOLLIDED;
        // No lock is taken around these writes. Code on another thread that reads configSpell
        // while this method runs can see some groups already holding received values and others
        // still local.
        DravoLor.configSpell.SUMMONOBJECTWINDWEAPON1_ENABLED = networkMessage.SUMMONOBJECTWINDWEAPON1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTWINDWEAPON1_BASE_MANACOST = networkMessage.SUMMONOBJECTWINDWEAPON1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTWINDWEAPON1_BASE_CASTTIME = networkMessage.SUMMONOBJECTWINDWEAPON1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTWINDWEAPON1_BASE_DURATION = networkMessage.SUMMONOBJECTWINDWEAPON1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTWINDWEAPON1_BASE_DAMAGE = networkMessage.SUMMONOBJECTWINDWEAPON1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTWINDWEAPON1_BASE_STATS = networkMessage.SUMMONOBJECTWINDWEAPON1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTWINDWEAPON1_BASE_RANGE = networkMessage.SUMMONOBJECTWINDWEAPON1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTWINDWEAPON1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTWINDWEAPON1_BASE_TIMETOLIVECOLLIDED;
        // EARTHWEAPON1 starts at offset 135. It keeps the member order of WEAPON1: enabled, mana
        // cost, cast time, duration, damage, stats, range, then collided lifetime. A misplaced
        // line stands out when the blocks are read side by side.
        DravoLor.configSpell.SUMMONOBJECTEARTHWEAPON1_ENABLED = networkMessage.SUMMONOBJECTEARTHWEAPON1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTEARTHWEAPON1_BASE_MANACOST = networkMessage.SUMMONOBJECTEARTHWEAPON1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTEARTHWEAPON1_BASE_CASTTIME = networkMessage.SUMMONOBJECTEARTHWEAPON1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTEARTHWEAPON1_BASE_DURATION = networkMessage.SUMMONOBJECTEARTHWEAPON1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTEARTHWEAPON1_BASE_DAMAGE = networkMessage.SUMMONOBJECTEARTHWEAPON1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTEARTHWEAPON1_BASE_STATS = networkMessage.SUMMONOBJECTEARTHWEAPON1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTEARTHWEAPON1_BASE_RANGE = networkMessage.SUMMONOBJECTEARTHWEAPON1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTEARTHWEAPON1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTEARTHWEAPON1_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTLIGHTNINGWEAPON1_ENABLED = networkMessage.SUMMONOBJECTLIGHTNINGWEAPON1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTLIGHTNINGWEAPON1_BASE_MANACOST = networkMessage.SUMMONOBJECTLIGHTNINGWEAPON1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTLIGHTNINGWEAPON1_BASE_CASTTIME = networkMessage.SUMMONOBJECTLIGHTNINGWEAPON1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTLIGHTNINGWEAPON1_BASE_DURATION = networkMessage.SUMMONOBJECTLIGHTNINGWEAPON1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTLIGHTNINGWEAPON1_BASE_DAMAGE = networkMessage.SUMMONOBJECTLIGHTNINGWEAPON1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTLIGHTNINGWEAPON1_BASE_STATS = networkMessage.SUMMONOBJECTLIGHTNINGWEAPON1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTLIGHTNINGWEAPON1_BASE_RANGE = networkMessage.SUMMONOBJECTLIGHTNINGWEAPON1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTLIGHTNINGWEAPON1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTLIGHTNINGWEAPON1_BASE_TIMETOLIVECOLLIDED;
        // FROSTWEAPON1 starts at offset 151. Calling this handler again with a later packet
        // overwrites these values a second time. Neither the earlier received values nor the
        // original local ones are kept anywhere once they are replaced.
        DravoLor.configSpell.SUMMONOBJECTFROSTWEAPON1_ENABLED = networkMessage.SUMMONOBJECTFROSTWEAPON1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTFROSTWEAPON1_BASE_MANACOST = networkMessage.SUMMONOBJECTFROSTWEAPON1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTFROSTWEAPON1_BASE_CASTTIME = networkMessage.SUMMONOBJECTFROSTWEAPON1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTFROSTWEAPON1_BASE_DURATION = networkMessage.SUMMONOBJECTFROSTWEAPON1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTFROSTWEAPON1_BASE_DAMAGE = networkMessage.SUMMONOBJECTFROSTWEAPON1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTFROSTWEAPON1_BASE_STATS = networkMessage.SUMMONOBJECTFROSTWEAPON1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTFROSTWEAPON1_BASE_RANGE = networkMessage.SUMMONOBJECTFROSTWEAPON1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTFROSTWEAPON1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTFROSTWEAPON1_BASE_TIMETOLIVECOLLIDED;
        // NATUREWEAPON1 starts at offset 159. A local change to any member named in this method,
        // made before the handler runs, does not survive the call.
        DravoLor.configSpell.SUMMONOBJECTNATUREWEAPON1_ENABLED = networkMessage.SUMMONOBJECTNATUREWEAPON1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTNATUREWEAPON1_BASE_MANACOST = networkMessage.SUMMONOBJECTNATUREWEAPON1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTNATUREWEAPON1_BASE_CASTTIME = networkMessage.SUMMONOBJECTNATUREWEAPON1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTNATUREWEAPON1_BASE_DURATION = networkMessage.SUMMONOBJECTNATUREWEAPON1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTNATUREWEAPON1_BASE_DAMAGE = networkMessage.SUMMONOBJECTNATUREWEAPON1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTNATUREWEAPON1_BASE_STATS = networkMessage.SUMMONOBJECTNATUREWEAPON1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTNATUREWEAPON1_BASE_RANGE = networkMessage.SUMMONOBJECTNATUREWEAPON1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTNATUREWEAPON1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTNATUREWEAPON1_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTARCANEWEAPON1_ENABLED = networkMessage.SUMMONOBJECTARCANEWEAPON1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTARCANEWEAPON1_BASE_MANACOST = networkMessage.SUMMONOBJECTARCANEWEAPON1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTARCANEWEAPON1_BASE_CASTTIME = networkMessage.SUMMONOBJECTARCANEWEAPON1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTARCANEWEAPON1_BASE_DURATION = networkMessage.SUMMONOBJECTARCANEWEAPON1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTARCANEWEAPON1_BASE_DAMAGE = networkMessage.SUMMONOBJECTARCANEWEAPON1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTARCANEWEAPON1_BASE_STATS = networkMessage.SUMMONOBJECTARCANEWEAPON1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTARCANEWEAPON1_BASE_RANGE = networkMessage.SUMMONOBJECTARCANEWEAPON1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTARCANEWEAPON1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTARCANEWEAPON1_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONERSSOUL1_ENABLED = networkMessage.SUMMONERSSOUL1_ENABLED;
        DravoLor.configSpell.SUMMONERSSOUL1_BASE_MANACOST = networkMessage.SUMMONERSSOUL1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONERSSOUL1_BASE_CASTTIME = networkMessage.SUMMONERSSOUL1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONERSSOUL1_BASE_DURATION = networkMessage.SUMMONERSSOUL1_BASE_DURATION;
        DravoLor.configSpell.SUMMONERSSOUL1_BASE_DAMAGE = networkMessage.SUMMONERSSOUL1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONERSSOUL1_BASE_STATS = networkMessage.SUMMONERSSOUL1_BASE_STATS;
        DravoLor.configSpell.SUMMONERSSOUL1_BASE_RANGE = networkMessage.SUMMONERSSOUL1_BASE_RANGE;
        DravoLor.configSpell.SUMMONERSSOUL1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONERSSOUL1_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.ANIMATEOBJECT1_ENABLED = networkMessage.ANIMATEOBJECT1_ENABLED;
        DravoLor.configSpell.ANIMATEOBJECT1_BASE_MANACOST = networkMessage.ANIMATEOBJECT1_BASE_MANACOST;
        DravoLor.configSpell.ANIMATEOBJECT1_BASE_CASTTIME = networkMessage.ANIMATEOBJECT1_BASE_CASTTIME;
        DravoLor.configSpell.ANIMATEOBJECT1_BASE_DURATION = networkMessage.ANIMATEOBJECT1_BASE_DURATION;
        DravoLor.configSpell.ANIMATEOBJECT1_BASE_DAMAGE = networkMessage.ANIMATEOBJECT1_BASE_DAMAGE;
        DravoLor.configSpell.ANIMATEOBJECT1_BASE_STATS = networkMessage.ANIMATEOBJECT1_BASE_STATS;
        DravoLor.configSpell.ANIMATEOBJECT1_BASE_RANGE = networkMessage.ANIMATEOBJECT1_BASE_RANGE;
        DravoLor.configSpell.ANIMATEOBJECT1_BASE_TIMETOLIVECOLLIDED = networkMessage.ANIMATEOBJECT1_BASE_TIMETOLIVECOLLIDED;
        // SUMMONOBJECTARROW1 starts at offset 191 and is the last object group in this first run.
        // Once its eight lines have run, 199 assignments are done.
        DravoLor.configSpell.SUMMONOBJECTARROW1_ENABLED = networkMessage.SUMMONOBJECTARROW1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTARROW1_BASE_MANACOST = networkMessage.SUMMONOBJECTARROW1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTARROW1_BASE_CASTTIME = networkMessage.SUMMONOBJECTARROW1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTARROW1_BASE_DURATION = networkMessage.SUMMONOBJECTARROW1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTARROW1_BASE_DAMAGE = networkMessage.SUMMONOBJECTARROW1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTARROW1_BASE_STATS = networkMessage.SUMMONOBJECTARROW1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTARROW1_BASE_RANGE = networkMessage.SUMMONOBJECTARROW1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTARROW1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTARROW1_BASE_TIMETOLIVECOLLIDED;
        // BARRIER2 starts the second half at offset 199 and goes back to the seven-member shape.
        // The numeric suffix does not sort the list: DUPLICATE1, the ULTIMATEWEAPON groups,
        // SUMMONPORTAL1 and SUMMONVOIDVAULT1 all come after it. Search for a spell by its name,
        // not its position.
        DravoLor.configSpell.BARRIER2_ENABLED = networkMessage.BARRIER2_ENABLED;
        DravoLor.configSpell.BARRIER2_BASE_MANACOST = networkMessage.BARRIER2_BASE_MANACOST;
        DravoLor.configSpell.BARRIER2_BASE_CASTTIME = networkMessage.BARRIER2_BASE_CASTTIME;
        DravoLor.configSpell.BARRIER2_BASE_DURATION = networkMessage.BARRIER2_BASE_DURATION;
        DravoLor.configSpell.BARRIER2_BASE_DAMAGE = networkMessage.BARRIER2_BASE_DAMAGE;
        DravoLor.configSpell.BARRIER2_BASE_STATS = networkMessage.BARRIER2_BASE_STATS;
        DravoLor.configSpell.BARRIER2_BASE_RANGE = networkMessage.BARRIER2_BASE_RANGE;
        // DUPLICATE1 starts at offset 206. It has seven members and no lifetime, and it is the
        // last of the five seven-member groups.
        DravoLor.configSpell.DUPLICATE1_ENABLED = networkMessage.DUPLICATE1_ENABLED;
        DravoLor.configSpell.DUPLICATE1_BASE_MANACOST = networkMessage.DUPLICATE1_BASE_MANACOST;
        DravoLor.configSpell.DUPLICATE1_BASE_CASTTIME = networkMessage.DUPLICATE1_BASE_CASTTIME;
        DravoLor.configSpell.DUPLICATE1_BASE_DURATION = networkMessage.DUPLICATE1_BASE_DURATION;
        DravoLor.configSpell.DUPLICATE1_BASE_DAMAGE = networkMessage.DUPLICATE1_BASE_DAMAGE;
        DravoLor.configSpell.DUPLICATE1_BASE_STATS = networkMessage.DUPLICATE1_BASE_STATS;
        DravoLor.configSpell.DUPLICATE1_BASE_RANGE = networkMessage.DUPLICATE1_BASE_RANGE;
        // RUNEOFEXPLOSION2 starts at offset 213 and matches RUNEOFEXPLOSION1 member for member,
        // including the collided lifetime. The two tiers are independent values that share
        // nothing.
        DravoLor.configSpell.RUNEOFEXPLOSION2_ENABLED = networkMessage.RUNEOFEXPLOSION2_ENABLED;
        DravoLor.configSpell.RUNEOFEXPLOSION2_BASE_MANACOST = networkMessage.RUNEOFEXPLOSION2_BASE_MANACOST;
        DravoLor.configSpell.RUNEOFEXPLOSION2_BASE_CASTTIME = networkMessage.RUNEOFEXPLOSION2_BASE_CASTTIME;
        DravoLor.configSpell.RUNEOFEXPLOSION2_BASE_DURATION = networkMessage.RUNEOFEXPLOSION2_BASE_DURATION;
        DravoLor.configSpell.RUNEOFEXPLOSION2_BASE_DAMAGE = networkMessage.RUNEOFEXPLOSION2_BASE_DAMAGE;
        DravoLor.configSpell.RUNEOFEXPLOSION2_BASE_STATS = networkMessage.RUNEOFEXPLOSION2_BASE_STATS;
        DravoLor.configSpell.RUNEOFEXPLOSION2_BASE_RANGE = networkMessage.RUNEOFEXPLOSION2_BASE_RANGE;
        DravoLor.configSpell.RUNEOFEXPLOSION2_BASE_TIMETOLIVECOLLIDED = networkMessage.RUNEOFEXPLOSION2_BASE_TIMETOLIVECOLLIDED;
        // SUMMONLIGHT2 starts at offset 221 and repeats SUMMONLIGHT1's ten-member layout. After
        // it, 221 + 10 = 231 assignments have run.
        DravoLor.configSpell.SUMMONLIGHT2_ENABLED = networkMessage.SUMMONLIGHT2_ENABLED;
        DravoLor.configSpell.SUMMONLIGHT2_BASE_MANACOST = networkMessage.SUMMONLIGHT2_BASE_MANACOST;
        DravoLor.configSpell.SUMMONLIGHT2_BASE_CASTTIME = networkMessage.SUMMONLIGHT2_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONLIGHT2_BASE_DURATION = networkMessage.SUMMONLIGHT2_BASE_DURATION;
        DravoLor.configSpell.SUMMONLIGHT2_BASE_DAMAGE = networkMessage.SUMMONLIGHT2_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONLIGHT2_BASE_STATS = networkMessage.SUMMONLIGHT2_BASE_STATS;
        DravoLor.configSpell.SUMMONLIGHT2_BASE_RANGE = networkMessage.SUMMONLIGHT2_BASE_RANGE;
        // Brightness in both light tiers is copied as received. Nothing here bounds it or relates
        // one tier's value to the other's.
        DravoLor.configSpell.SUMMONLIGHT2_BASE_BRIGHTNESS = networkMessage.SUMMONLIGHT2_BASE_BRIGHTNESS;
        DravoLor.configSpell.SUMMONLIGHT2_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONLIGHT2_BASE_TIMETOLIVECOLLIDED;
        // This is the last line of the light groups. The second-tier object groups that follow
        // have neither brightness nor an uncollided lifetime.
        DravoLor.configSpell.SUMMONLIGHT2_BASE_TIMETOLIVEUNCOLLIDED = networkMessage.SUMMONLIGHT2_BASE_TIMETOLIVEUNCOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTAXE2_ENABLED = networkMessage.SUMMONOBJECTAXE2_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTAXE2_BASE_MANACOST = networkMessage.SUMMONOBJECTAXE2_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTAXE2_BASE_CASTTIME = networkMessage.SUMMONOBJECTAXE2_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTAXE2_BASE_DURATION = networkMessage.SUMMONOBJECTAXE2_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTAXE2_BASE_DAMAGE = networkMessage.SUMMONOBJECTAXE2_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTAXE2_BASE_STATS = networkMessage.SUMMONOBJECTAXE2_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTAXE2_BASE_RANGE = networkMessage.SUMMONOBJECTAXE2_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTAXE2_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTAXE2_BASE_TIMETOLIVECOLLIDED;
        // FOOD2 starts at offset 239 and has the same eight members as FOOD1, in the same order.
        DravoLor.configSpell.SUMMONOBJECTFOOD2_ENABLED = networkMessage.SUMMONOBJECTFOOD2_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTFOOD2_BASE_MANACOST = networkMessage.SUMMONOBJECTFOOD2_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTFOOD2_BASE_CASTTIME = networkMessage.SUMMONOBJECTFOOD2_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTFOOD2_BASE_DURATION = networkMessage.SUMMONOBJECTFOOD2_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTFOOD2_BASE_DAMAGE = networkMessage.SUMMONOBJECTFOOD2_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTFOOD2_BASE_STATS = networkMessage.SUMMONOBJECTFOOD2_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTFOOD2_BASE_RANGE = networkMessage.SUMMONOBJECTFOOD2_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTFOOD2_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTFOOD2_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTHOE2_ENABLED = networkMessage.SUMMONOBJECTHOE2_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTHOE2_BASE_MANACOST = networkMessage.SUMMONOBJECTHOE2_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTHOE2_BASE_CASTTIME = networkMessage.SUMMONOBJECTHOE2_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTHOE2_BASE_DURATION = networkMessage.SUMMONOBJECTHOE2_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTHOE2_BASE_DAMAGE = networkMessage.SUMMONOBJECTHOE2_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTHOE2_BASE_STATS = networkMessage.SUMMONOBJECTHOE2_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTHOE2_BASE_RANGE = networkMessage.SUMMONOBJECTHOE2_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTHOE2_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTHOE2_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTKNIFE2_ENABLED = networkMessage.SUMMONOBJECTKNIFE2_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTKNIFE2_BASE_MANACOST = networkMessage.SUMMONOBJECTKNIFE2_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTKNIFE2_BASE_CASTTIME = networkMessage.SUMMONOBJECTKNIFE2_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTKNIFE2_BASE_DURATION = networkMessage.SUMMONOBJECTKNIFE2_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTKNIFE2_BASE_DAMAGE = networkMessage.SUMMONOBJECTKNIFE2_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTKNIFE2_BASE_STATS = networkMessage.SUMMONOBJECTKNIFE2_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTKNIFE2_BASE_RANGE = networkMessage.SUMMONOBJECTKNIFE2_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTKNIFE2_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTKNIFE2_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE2_ENABLED = networkMessage.SUMMONOBJECTPICKAXE2_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE2_BASE_MANACOST = networkMessage.SUMMONOBJECTPICKAXE2_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE2_BASE_CASTTIME = networkMessage.SUMMONOBJECTPICKAXE2_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE2_BASE_DURATION = networkMessage.SUMMONOBJECTPICKAXE2_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE2_BASE_DAMAGE = networkMessage.SUMMONOBJECTPICKAXE2_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE2_BASE_STATS = networkMessage.SUMMONOBJECTPICKAXE2_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE2_BASE_RANGE = networkMessage.SUMMONOBJECTPICKAXE2_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTPICKAXE2_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTPICKAXE2_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTSAW2_ENABLED = networkMessage.SUMMONOBJECTSAW2_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTSAW2_BASE_MANACOST = networkMessage.SUMMONOBJECTSAW2_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTSAW2_BASE_CASTTIME = networkMessage.SUMMONOBJECTSAW2_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTSAW2_BASE_DURATION = networkMessage.SUMMONOBJECTSAW2_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTSAW2_BASE_DAMAGE = networkMessage.SUMMONOBJECTSAW2_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTSAW2_BASE_STATS = networkMessage.SUMMONOBJECTSAW2_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTSAW2_BASE_RANGE = networkMessage.SUMMONOBJECTSAW2_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTSAW2_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTSAW2_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL2_ENABLED = networkMessage.SUMMONOBJECTSHOVEL2_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL2_BASE_MANACOST = networkMessage.SUMMONOBJECTSHOVEL2_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL2_BASE_CASTTIME = networkMessage.SUMMONOBJECTSHOVEL2_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL2_BASE_DURATION = networkMessage.SUMMONOBJECTSHOVEL2_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL2_BASE_DAMAGE = networkMessage.SUMMONOBJECTSHOVEL2_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL2_BASE_STATS = networkMessage.SUMMONOBJECTSHOVEL2_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL2_BASE_RANGE = networkMessage.SUMMONOBJECTSHOVEL2_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTSHOVEL2_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTSHOVEL2_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTWEAPON2_ENABLED = networkMessage.SUMMONOBJECTWEAPON2_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTWEAPON2_BASE_MANACOST = networkMessage.SUMMONOBJECTWEAPON2_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTWEAPON2_BASE_CASTTIME = networkMessage.SUMMONOBJECTWEAPON2_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTWEAPON2_BASE_DURATION = networkMessage.SUMMONOBJECTWEAPON2_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTWEAPON2_BASE_DAMAGE = networkMessage.SUMMONOBJECTWEAPON2_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTWEAPON2_BASE_STATS = networkMessage.SUMMONOBJECTWEAPON2_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTWEAPON2_BASE_RANGE = networkMessage.SUMMONOBJECTWEAPON2_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTWEAPON2_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTWEAPON2_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_ENABLED = networkMessage.SUMMONOBJECTULTIMATEWEAPONFIRE1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_MANACOST = networkMessage.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_CASTTIME = networkMessage.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_DURATION = networkMessage.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_DAMAGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_STATS = networkMessage.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_RANGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_RANGE;
        // Brightness comes before the collided lifetime in every ultimate group. Keeping that
        // order makes a dropped line easy to see when comparing blocks.
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_BRIGHTNESS = networkMessage.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_BRIGHTNESS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTULTIMATEWEAPONFIRE1_BASE_TIMETOLIVECOLLIDED;
        // The water ultimate starts at offset 304, nine lines after fire, with the same member
        // order.
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWATER1_ENABLED = networkMessage.SUMMONOBJECTULTIMATEWEAPONWATER1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_MANACOST = networkMessage.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_CASTTIME = networkMessage.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_DURATION = networkMessage.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_DAMAGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_STATS = networkMessage.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_RANGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_BRIGHTNESS = networkMessage.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_BRIGHTNESS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTULTIMATEWEAPONWATER1_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_ENABLED = networkMessage.SUMMONOBJECTULTIMATEWEAPONWIND1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_MANACOST = networkMessage.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_CASTTIME = networkMessage.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_DURATION = networkMessage.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_DAMAGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_STATS = networkMessage.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_RANGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_BRIGHTNESS = networkMessage.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_BRIGHTNESS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTULTIMATEWEAPONWIND1_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONEARTH1_ENABLED = networkMessage.SUMMONOBJECTULTIMATEWEAPONEARTH1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_MANACOST = networkMessage.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_CASTTIME = networkMessage.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_DURATION = networkMessage.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_DAMAGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_STATS = networkMessage.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_RANGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_BRIGHTNESS = networkMessage.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_BRIGHTNESS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTULTIMATEWEAPONEARTH1_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_ENABLED = networkMessage.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_MANACOST = networkMessage.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_CASTTIME = networkMessage.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_DURATION = networkMessage.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_DAMAGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_STATS = networkMessage.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_RANGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_BRIGHTNESS = networkMessage.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_BRIGHTNESS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_ENABLED = networkMessage.SUMMONOBJECTULTIMATEWEAPONFROST1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_MANACOST = networkMessage.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_CASTTIME = networkMessage.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_DURATION = networkMessage.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_DAMAGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_STATS = networkMessage.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_RANGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_BRIGHTNESS = networkMessage.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_BRIGHTNESS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTULTIMATEWEAPONFROST1_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_ENABLED = networkMessage.SUMMONOBJECTULTIMATEWEAPONNATURE1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_MANACOST = networkMessage.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_CASTTIME = networkMessage.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_DURATION = networkMessage.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_DAMAGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_STATS = networkMessage.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_RANGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_BRIGHTNESS = networkMessage.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_BRIGHTNESS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTULTIMATEWEAPONNATURE1_BASE_TIMETOLIVECOLLIDED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_ENABLED = networkMessage.SUMMONOBJECTULTIMATEWEAPONARCANE1_ENABLED;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_MANACOST = networkMessage.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_CASTTIME = networkMessage.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_DURATION = networkMessage.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_DURATION;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_DAMAGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_STATS = networkMessage.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_STATS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_RANGE = networkMessage.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_RANGE;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_BRIGHTNESS = networkMessage.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_BRIGHTNESS;
        DravoLor.configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONOBJECTULTIMATEWEAPONARCANE1_BASE_TIMETOLIVECOLLIDED;
        // SUMMONPORTAL1 starts at offset 367. Its eighth member is BASE_TIMETOLIVE, with no
        // collided or uncollided suffix. Only SUMMONVOIDVAULT1 shares this form, so an edit that
        // touches every collided lifetime does not reach these two names.
        DravoLor.configSpell.SUMMONPORTAL1_ENABLED = networkMessage.SUMMONPORTAL1_ENABLED;
        DravoLor.configSpell.SUMMONPORTAL1_BASE_MANACOST = networkMessage.SUMMONPORTAL1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONPORTAL1_BASE_CASTTIME = networkMessage.SUMMONPORTAL1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONPORTAL1_BASE_DURATION = networkMessage.SUMMONPORTAL1_BASE_DURATION;
        DravoLor.configSpell.SUMMONPORTAL1_BASE_DAMAGE = networkMessage.SUMMONPORTAL1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONPORTAL1_BASE_STATS = networkMessage.SUMMONPORTAL1_BASE_STATS;
        DravoLor.configSpell.SUMMONPORTAL1_BASE_RANGE = networkMessage.SUMMONPORTAL1_BASE_RANGE;
        DravoLor.configSpell.SUMMONPORTAL1_BASE_TIMETOLIVE = networkMessage.SUMMONPORTAL1_BASE_TIMETOLIVE;
        // SUMMONVOIDVAULT1 starts at offset 375, with the same eight-member form as the portal,
        // ending in the unsuffixed BASE_TIMETOLIVE.
        DravoLor.configSpell.SUMMONVOIDVAULT1_ENABLED = networkMessage.SUMMONVOIDVAULT1_ENABLED;
        DravoLor.configSpell.SUMMONVOIDVAULT1_BASE_MANACOST = networkMessage.SUMMONVOIDVAULT1_BASE_MANACOST;
        DravoLor.configSpell.SUMMONVOIDVAULT1_BASE_CASTTIME = networkMessage.SUMMONVOIDVAULT1_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONVOIDVAULT1_BASE_DURATION = networkMessage.SUMMONVOIDVAULT1_BASE_DURATION;
        DravoLor.configSpell.SUMMONVOIDVAULT1_BASE_DAMAGE = networkMessage.SUMMONVOIDVAULT1_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONVOIDVAULT1_BASE_STATS = networkMessage.SUMMONVOIDVAULT1_BASE_STATS;
        DravoLor.configSpell.SUMMONVOIDVAULT1_BASE_RANGE = networkMessage.SUMMONVOIDVAULT1_BASE_RANGE;
        DravoLor.configSpell.SUMMONVOIDVAULT1_BASE_TIMETOLIVE = networkMessage.SUMMONVOIDVAULT1_BASE_TIMETOLIVE;
        // SUMMONERSSOUL2 starts at offset 383 and matches SUMMONERSSOUL1's eight members, ending
        // in the collided lifetime.
        DravoLor.configSpell.SUMMONERSSOUL2_ENABLED = networkMessage.SUMMONERSSOUL2_ENABLED;
        DravoLor.configSpell.SUMMONERSSOUL2_BASE_MANACOST = networkMessage.SUMMONERSSOUL2_BASE_MANACOST;
        DravoLor.configSpell.SUMMONERSSOUL2_BASE_CASTTIME = networkMessage.SUMMONERSSOUL2_BASE_CASTTIME;
        DravoLor.configSpell.SUMMONERSSOUL2_BASE_DURATION = networkMessage.SUMMONERSSOUL2_BASE_DURATION;
        DravoLor.configSpell.SUMMONERSSOUL2_BASE_DAMAGE = networkMessage.SUMMONERSSOUL2_BASE_DAMAGE;
        DravoLor.configSpell.SUMMONERSSOUL2_BASE_STATS = networkMessage.SUMMONERSSOUL2_BASE_STATS;
        DravoLor.configSpell.SUMMONERSSOUL2_BASE_RANGE = networkMessage.SUMMONERSSOUL2_BASE_RANGE;
        DravoLor.configSpell.SUMMONERSSOUL2_BASE_TIMETOLIVECOLLIDED = networkMessage.SUMMONERSSOUL2_BASE_TIMETOLIVECOLLIDED;
        // ANIMATEOBJECT2 starts at offset 391 and is the final group: 391 + 8 = 399 assignments in
        // all, for 49 spells.
        DravoLor.configSpell.ANIMATEOBJECT2_ENABLED = networkMessage.ANIMATEOBJECT2_ENABLED;
        DravoLor.configSpell.ANIMATEOBJECT2_BASE_MANACOST = networkMessage.ANIMATEOBJECT2_BASE_MANACOST;
        DravoLor.configSpell.ANIMATEOBJECT2_BASE_CASTTIME = networkMessage.ANIMATEOBJECT2_BASE_CASTTIME;
        DravoLor.configSpell.ANIMATEOBJECT2_BASE_DURATION = networkMessage.ANIMATEOBJECT2_BASE_DURATION;
        DravoLor.configSpell.ANIMATEOBJECT2_BASE_DAMAGE = networkMessage.ANIMATEOBJECT2_BASE_DAMAGE;
        DravoLor.configSpell.ANIMATEOBJECT2_BASE_STATS = networkMessage.ANIMATEOBJECT2_BASE_STATS;
        DravoLor.configSpell.ANIMATEOBJECT2_BASE_RANGE = networkMessage.ANIMATEOBJECT2_BASE_RANGE;
        // The method ends after this line. It does not save configSpell, log, or signal other
        // code, so any value computed from configSpell before this call stays as it was computed.
        DravoLor.configSpell.ANIMATEOBJECT2_BASE_TIMETOLIVECOLLIDED = networkMessage.ANIMATEOBJECT2_BASE_TIMETOLIVECOLLIDED;
    }
}
