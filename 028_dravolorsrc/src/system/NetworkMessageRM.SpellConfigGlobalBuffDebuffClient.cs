/*
 * Copies every value of a received settings message into the shared static
 * DravoLor.configSpell object, one field at a time. Each named entry is a group of seven
 * fields: the enabled flag, mana cost, cast time, duration, damage, stats and range. Each field is
 * written from the message field with the same name. This method checks, clamps and converts
 * nothing, so the copied fields take the values as they arrive. Fields of configSpell outside
 * these groups are left untouched.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {
        /// <summary>
        /// Static handler that takes the decoded message and returns nothing; its only effect is
        /// overwriting configSpell. Every line dereferences both networkMessage and
        /// DravoLor.configSpell. A null in either therefore throws at the first assignment,
        /// before any field changes. Each message field name matches a configSpell field name. A
        /// new setting needs a field in both types and one line here, or its value is never copied.
        /// </summary>
        public static void ClientPacketSyncSpellConfigsAtLoginSettingsGlobalBuffDebuff(PCSyncSpellConfigsAtLoginSettingsGlobalBuffDebuff networkMessage)
        {
            // The STABILIZE group comes first. Copying is unconditional, so the six numeric fields
            // are overwritten even when STABILIZE_ENABLED arrives false. Example: a message
            // holding false and BASE_MANACOST 20 leaves configSpell with false and 20, not the old
            // cost.
            DravoLor.configSpell.STABILIZE_ENABLED = networkMessage.STABILIZE_ENABLED;
            DravoLor.configSpell.STABILIZE_BASE_MANACOST = networkMessage.STABILIZE_BASE_MANACOST;
            DravoLor.configSpell.STABILIZE_BASE_CASTTIME = networkMessage.STABILIZE_BASE_CASTTIME;
            DravoLor.configSpell.STABILIZE_BASE_DURATION = networkMessage.STABILIZE_BASE_DURATION;
            DravoLor.configSpell.STABILIZE_BASE_DAMAGE = networkMessage.STABILIZE_BASE_DAMAGE;
            DravoLor.configSpell.STABILIZE_BASE_STATS = networkMessage.STABILIZE_BASE_STATS;
            DravoLor.configSpell.STABILIZE_BASE_RANGE = networkMessage.STABILIZE_BASE_RANGE;

            // RIFTBLOOMTEA1, 2 and 3 are separate field sets, and each tier reads only its own
            // message fields. If the server sends a tier 1 duration of 30 and a tier 2 duration of
            // 60, the client ends with 30 and 60.
            DravoLor.configSpell.RIFTBLOOMTEA1_ENABLED = networkMessage.RIFTBLOOMTEA1_ENABLED;
            DravoLor.configSpell.RIFTBLOOMTEA1_BASE_MANACOST = networkMessage.RIFTBLOOMTEA1_BASE_MANACOST;
            DravoLor.configSpell.RIFTBLOOMTEA1_BASE_CASTTIME = networkMessage.RIFTBLOOMTEA1_BASE_CASTTIME;
            DravoLor.configSpell.RIFTBLOOMTEA1_BASE_DURATION = networkMessage.RIFTBLOOMTEA1_BASE_DURATION;
            DravoLor.configSpell.RIFTBLOOMTEA1_BASE_DAMAGE = networkMessage.RIFTBLOOMTEA1_BASE_DAMAGE;
            DravoLor.configSpell.RIFTBLOOMTEA1_BASE_STATS = networkMessage.RIFTBLOOMTEA1_BASE_STATS;
            DravoLor.configSpell.RIFTBLOOMTEA1_BASE_RANGE = networkMessage.RIFTBLOOMTEA1_BASE_RANGE;

            // Only the name prefix differs from the tier 1 block. Assigning a tier 1 target from a
            // tier 2 field would still compile if both names exist, and one tier would then
            // silently carry the other's value.
            DravoLor.configSpell.RIFTBLOOMTEA2_ENABLED = networkMessage.RIFTBLOOMTEA2_ENABLED;
            DravoLor.configSpell.RIFTBLOOMTEA2_BASE_MANACOST = networkMessage.RIFTBLOOMTEA2_BASE_MANACOST;
            DravoLor.configSpell.RIFTBLOOMTEA2_BASE_CASTTIME = networkMessage.RIFTBLOOMTEA2_BASE_CASTTIME;
            DravoLor.configSpell.RIFTBLOOMTEA2_BASE_DURATION = networkMessage.RIFTBLOOMTEA2_BASE_DURATION;
            DravoLor.configSpell.RIFTBLOOMTEA2_BASE_DAMAGE = networkMessage.RIFTBLOOMTEA2_BASE_DAMAGE;
            DravoLor.configSpell.RIFTBLOOMTEA2_BASE_STATS = networkMessage.RIFTBLOOMTEA2_BASE_STATS;
            DravoLor.configSpell.RIFTBLOOMTEA2_BASE_RANGE = networkMessage.RIFTBLOOMTEA2_BASE_RANGE;

            // Tier 3 closes the RIFTBLOOMTEA set. A zero or negative value in the message is
            // stored as it is, because range limits are not applied anywhere in this method.
            DravoLor.configSpell.RIFTBLOOMTEA3_ENABLED = networkMessage.RIFTBLOOMTEA3_ENABLED;
            DravoLor.configSpell.RIFTBLOOMTEA3_BASE_MANACOST = networkMessage.RIFTBLOOMTEA3_BASE_MANACOST;
            DravoLor.configSpell.RIFTBLOOMTEA3_BASE_CASTTIME = networkMessage.RIFTBLOOMTEA3_BASE_CASTTIME;
            DravoLor.configSpell.RIFTBLOOMTEA3_BASE_DURATION = networkMessage.RIFTBLOOMTEA3_BASE_DURATION;
            DravoLor.configSpell.RIFTBLOOMTEA3_BASE_DAMAGE = networkMessage.RIFTBLOOMTEA3_BASE_DAMAGE;
            DravoLor.configSpell.RIFTBLOOMTEA3_BASE_STATS = networkMessage.RIFTBLOOMTEA3_BASE_STATS;
            DravoLor.configSpell.RIFTBLOOMTEA3_BASE_RANGE = networkMessage.RIFTBLOOMTEA3_BASE_RANGE;

            // The ENCHANTEDRIFTBLOOMTEA tiers have their own names in both the message and
            // configSpell, so copying them never touches the RIFTBLOOMTEA fields. Example:
            // ENCHANTEDRIFTBLOOMTEA1_BASE_DAMAGE 5 and RIFTBLOOMTEA1_BASE_DAMAGE 2 both come
            // through unchanged.
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA1_ENABLED = networkMessage.ENCHANTEDRIFTBLOOMTEA1_ENABLED;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA1_BASE_MANACOST = networkMessage.ENCHANTEDRIFTBLOOMTEA1_BASE_MANACOST;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA1_BASE_CASTTIME = networkMessage.ENCHANTEDRIFTBLOOMTEA1_BASE_CASTTIME;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA1_BASE_DURATION = networkMessage.ENCHANTEDRIFTBLOOMTEA1_BASE_DURATION;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA1_BASE_DAMAGE = networkMessage.ENCHANTEDRIFTBLOOMTEA1_BASE_DAMAGE;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA1_BASE_STATS = networkMessage.ENCHANTEDRIFTBLOOMTEA1_BASE_STATS;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA1_BASE_RANGE = networkMessage.ENCHANTEDRIFTBLOOMTEA1_BASE_RANGE;

            // Tier 2 of the enchanted set. All seven fields are written even when a value already
            // equals the local one. A second identical message therefore writes the same values
            // again.
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA2_ENABLED = networkMessage.ENCHANTEDRIFTBLOOMTEA2_ENABLED;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA2_BASE_MANACOST = networkMessage.ENCHANTEDRIFTBLOOMTEA2_BASE_MANACOST;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA2_BASE_CASTTIME = networkMessage.ENCHANTEDRIFTBLOOMTEA2_BASE_CASTTIME;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA2_BASE_DURATION = networkMessage.ENCHANTEDRIFTBLOOMTEA2_BASE_DURATION;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA2_BASE_DAMAGE = networkMessage.ENCHANTEDRIFTBLOOMTEA2_BASE_DAMAGE;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA2_BASE_STATS = networkMessage.ENCHANTEDRIFTBLOOMTEA2_BASE_STATS;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA2_BASE_RANGE = networkMessage.ENCHANTEDRIFTBLOOMTEA2_BASE_RANGE;

            // Tier 3 of the enchanted set. Every block reads all seven suffixes by name, so the
            // message type must declare all seven for every entry, even where a setting has no
            // use.
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA3_ENABLED = networkMessage.ENCHANTEDRIFTBLOOMTEA3_ENABLED;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA3_BASE_MANACOST = networkMessage.ENCHANTEDRIFTBLOOMTEA3_BASE_MANACOST;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA3_BASE_CASTTIME = networkMessage.ENCHANTEDRIFTBLOOMTEA3_BASE_CASTTIME;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA3_BASE_DURATION = networkMessage.ENCHANTEDRIFTBLOOMTEA3_BASE_DURATION;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA3_BASE_DAMAGE = networkMessage.ENCHANTEDRIFTBLOOMTEA3_BASE_DAMAGE;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA3_BASE_STATS = networkMessage.ENCHANTEDRIFTBLOOMTEA3_BASE_STATS;
            DravoLor.configSpell.ENCHANTEDRIFTBLOOMTEA3_BASE_RANGE = networkMessage.ENCHANTEDRIFTBLOOMTEA3_BASE_RANGE;

            // The global cooldown entries use the same seven-field shape as the spells, so they
            // too carry mana cost, cast time, damage and range. All seven are copied here.
            // Example: a server GLOBALCOOLDOWN_BASE_DURATION of 3 becomes 3 locally.
            DravoLor.configSpell.GLOBALCOOLDOWN_ENABLED = networkMessage.GLOBALCOOLDOWN_ENABLED;
            DravoLor.configSpell.GLOBALCOOLDOWN_BASE_MANACOST = networkMessage.GLOBALCOOLDOWN_BASE_MANACOST;
            DravoLor.configSpell.GLOBALCOOLDOWN_BASE_CASTTIME = networkMessage.GLOBALCOOLDOWN_BASE_CASTTIME;
            DravoLor.configSpell.GLOBALCOOLDOWN_BASE_DURATION = networkMessage.GLOBALCOOLDOWN_BASE_DURATION;
            DravoLor.configSpell.GLOBALCOOLDOWN_BASE_DAMAGE = networkMessage.GLOBALCOOLDOWN_BASE_DAMAGE;
            DravoLor.configSpell.GLOBALCOOLDOWN_BASE_STATS = networkMessage.GLOBALCOOLDOWN_BASE_STATS;
            DravoLor.configSpell.GLOBALCOOLDOWN_BASE_RANGE = networkMessage.GLOBALCOOLDOWN_BASE_RANGE;

            // GLOBALCOOLDOWNFORPETSPAWNING is a set separate from GLOBALCOOLDOWN. A duration of 10
            // here and 3 above stay apart, and each ENABLED flag is copied on its own.
            DravoLor.configSpell.GLOBALCOOLDOWNFORPETSPAWNING_ENABLED = networkMessage.GLOBALCOOLDOWNFORPETSPAWNING_ENABLED;
            DravoLor.configSpell.GLOBALCOOLDOWNFORPETSPAWNING_BASE_MANACOST = networkMessage.GLOBALCOOLDOWNFORPETSPAWNING_BASE_MANACOST;
            DravoLor.configSpell.GLOBALCOOLDOWNFORPETSPAWNING_BASE_CASTTIME = networkMessage.GLOBALCOOLDOWNFORPETSPAWNING_BASE_CASTTIME;
            DravoLor.configSpell.GLOBALCOOLDOWNFORPETSPAWNING_BASE_DURATION = networkMessage.GLOBALCOOLDOWNFORPETSPAWNING_BASE_DURATION;
            DravoLor.configSpell.GLOBALCOOLDOWNFORPETSPAWNING_BASE_DAMAGE = networkMessage.GLOBALCOOLDOWNFORPETSPAWNING_BASE_DAMAGE;
            DravoLor.configSpell.GLOBALCOOLDOWNFORPETSPAWNING_BASE_STATS = networkMessage.GLOBALCOOLDOWNFORPETSPAWNING_BASE_STATS;
            DravoLor.configSpell.GLOBALCOOLDOWNFORPETSPAWNING_BASE_RANGE = networkMessage.GLOBALCOOLDOWNFORPETSPAWNING_BASE_RANGE;

            // GLOBALCOOLDOWNFORGATEWAYTELEPORT has its own ENABLED field. The server can therefore
            // send this one as false while the general and pet spawning flags arrive true.
            DravoLor.configSpell.GLOBALCOOLDOWNFORGATEWAYTELEPORT_ENABLED = networkMessage.GLOBALCOOLDOWNFORGATEWAYTELEPORT_ENABLED;
            DravoLor.configSpell.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_MANACOST = networkMessage.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_MANACOST;
            DravoLor.configSpell.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_CASTTIME = networkMessage.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_CASTTIME;
            DravoLor.configSpell.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_DURATION = networkMessage.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_DURATION;
            DravoLor.configSpell.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_DAMAGE = networkMessage.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_DAMAGE;
            DravoLor.configSpell.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_STATS = networkMessage.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_STATS;
            DravoLor.configSpell.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_RANGE = networkMessage.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_RANGE;

            // No block reads a value written by an earlier block. Moving a block within the method
            // changes nothing in the values copied.
            DravoLor.configSpell.ESSENCEEXHAUSTION_ENABLED = networkMessage.ESSENCEEXHAUSTION_ENABLED;
            DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_MANACOST = networkMessage.ESSENCEEXHAUSTION_BASE_MANACOST;
            DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_CASTTIME = networkMessage.ESSENCEEXHAUSTION_BASE_CASTTIME;
            DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_DURATION = networkMessage.ESSENCEEXHAUSTION_BASE_DURATION;
            DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_DAMAGE = networkMessage.ESSENCEEXHAUSTION_BASE_DAMAGE;
            DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_STATS = networkMessage.ESSENCEEXHAUSTION_BASE_STATS;
            DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_RANGE = networkMessage.ESSENCEEXHAUSTION_BASE_RANGE;

            // SPELLSCROLLEXHAUSTION and ESSENCEEXHAUSTION share a suffix but have separate fields.
            // A server duration of 120 for one and 60 for the other gives 120 and 60 locally.
            DravoLor.configSpell.SPELLSCROLLEXHAUSTION_ENABLED = networkMessage.SPELLSCROLLEXHAUSTION_ENABLED;
            DravoLor.configSpell.SPELLSCROLLEXHAUSTION_BASE_MANACOST = networkMessage.SPELLSCROLLEXHAUSTION_BASE_MANACOST;
            DravoLor.configSpell.SPELLSCROLLEXHAUSTION_BASE_CASTTIME = networkMessage.SPELLSCROLLEXHAUSTION_BASE_CASTTIME;
            DravoLor.configSpell.SPELLSCROLLEXHAUSTION_BASE_DURATION = networkMessage.SPELLSCROLLEXHAUSTION_BASE_DURATION;
            DravoLor.configSpell.SPELLSCROLLEXHAUSTION_BASE_DAMAGE = networkMessage.SPELLSCROLLEXHAUSTION_BASE_DAMAGE;
            DravoLor.configSpell.SPELLSCROLLEXHAUSTION_BASE_STATS = networkMessage.SPELLSCROLLEXHAUSTION_BASE_STATS;
            DravoLor.configSpell.SPELLSCROLLEXHAUSTION_BASE_RANGE = networkMessage.SPELLSCROLLEXHAUSTION_BASE_RANGE;

            // From BLIND to WITHER the blocks run in alphabetical order, and that order does not
            // affect the result. A zero such as BLIND_BASE_RANGE 0 is stored as 0, with no default
            // put in its place.
            DravoLor.configSpell.BLIND_ENABLED = networkMessage.BLIND_ENABLED;
            DravoLor.configSpell.BLIND_BASE_MANACOST = networkMessage.BLIND_BASE_MANACOST;
            DravoLor.configSpell.BLIND_BASE_CASTTIME = networkMessage.BLIND_BASE_CASTTIME;
            DravoLor.configSpell.BLIND_BASE_DURATION = networkMessage.BLIND_BASE_DURATION;
            DravoLor.configSpell.BLIND_BASE_DAMAGE = networkMessage.BLIND_BASE_DAMAGE;
            DravoLor.configSpell.BLIND_BASE_STATS = networkMessage.BLIND_BASE_STATS;
            DravoLor.configSpell.BLIND_BASE_RANGE = networkMessage.BLIND_BASE_RANGE;

            // Whatever CONFUSION values configSpell held before the call are discarded. Any value
            // set locally earlier is replaced by the server's.
            DravoLor.configSpell.CONFUSION_ENABLED = networkMessage.CONFUSION_ENABLED;
            DravoLor.configSpell.CONFUSION_BASE_MANACOST = networkMessage.CONFUSION_BASE_MANACOST;
            DravoLor.configSpell.CONFUSION_BASE_CASTTIME = networkMessage.CONFUSION_BASE_CASTTIME;
            DravoLor.configSpell.CONFUSION_BASE_DURATION = networkMessage.CONFUSION_BASE_DURATION;
            DravoLor.configSpell.CONFUSION_BASE_DAMAGE = networkMessage.CONFUSION_BASE_DAMAGE;
            DravoLor.configSpell.CONFUSION_BASE_STATS = networkMessage.CONFUSION_BASE_STATS;
            DravoLor.configSpell.CONFUSION_BASE_RANGE = networkMessage.CONFUSION_BASE_RANGE;

            // DISARM values are taken directly and never computed from other settings. A server
            // cast time of 2 and mana cost of 15 become exactly 2 and 15.
            DravoLor.configSpell.DISARM_ENABLED = networkMessage.DISARM_ENABLED;
            DravoLor.configSpell.DISARM_BASE_MANACOST = networkMessage.DISARM_BASE_MANACOST;
            DravoLor.configSpell.DISARM_BASE_CASTTIME = networkMessage.DISARM_BASE_CASTTIME;
            DravoLor.configSpell.DISARM_BASE_DURATION = networkMessage.DISARM_BASE_DURATION;
            DravoLor.configSpell.DISARM_BASE_DAMAGE = networkMessage.DISARM_BASE_DAMAGE;
            DravoLor.configSpell.DISARM_BASE_STATS = networkMessage.DISARM_BASE_STATS;
            DravoLor.configSpell.DISARM_BASE_RANGE = networkMessage.DISARM_BASE_RANGE;

            // The enabled flag is written first but does not decide whether the rest run; all
            // seven lines execute in order every time.
            DravoLor.configSpell.DRIFT_ENABLED = networkMessage.DRIFT_ENABLED;
            DravoLor.configSpell.DRIFT_BASE_MANACOST = networkMessage.DRIFT_BASE_MANACOST;
            DravoLor.configSpell.DRIFT_BASE_CASTTIME = networkMessage.DRIFT_BASE_CASTTIME;
            DravoLor.configSpell.DRIFT_BASE_DURATION = networkMessage.DRIFT_BASE_DURATION;
            DravoLor.configSpell.DRIFT_BASE_DAMAGE = networkMessage.DRIFT_BASE_DAMAGE;
            DravoLor.configSpell.DRIFT_BASE_STATS = networkMessage.DRIFT_BASE_STATS;
            DravoLor.configSpell.DRIFT_BASE_RANGE = networkMessage.DRIFT_BASE_RANGE;

            // Fields map one to one with no renaming. The message field FATIGUE_BASE_STATS lands
            // in configSpell.FATIGUE_BASE_STATS and nowhere else.
            DravoLor.configSpell.FATIGUE_ENABLED = networkMessage.FATIGUE_ENABLED;
            DravoLor.configSpell.FATIGUE_BASE_MANACOST = networkMessage.FATIGUE_BASE_MANACOST;
            DravoLor.configSpell.FATIGUE_BASE_CASTTIME = networkMessage.FATIGUE_BASE_CASTTIME;
            DravoLor.configSpell.FATIGUE_BASE_DURATION = networkMessage.FATIGUE_BASE_DURATION;
            DravoLor.configSpell.FATIGUE_BASE_DAMAGE = networkMessage.FATIGUE_BASE_DAMAGE;
            DravoLor.configSpell.FATIGUE_BASE_STATS = networkMessage.FATIGUE_BASE_STATS;
            DravoLor.configSpell.FATIGUE_BASE_RANGE = networkMessage.FATIGUE_BASE_RANGE;

            // The prefix must match on both sides of each line. A mismatched pair that still names
            // existing fields would compile and move one entry's value into another.
            DravoLor.configSpell.FLICKERFIRE_ENABLED = networkMessage.FLICKERFIRE_ENABLED;
            DravoLor.configSpell.FLICKERFIRE_BASE_MANACOST = networkMessage.FLICKERFIRE_BASE_MANACOST;
            DravoLor.configSpell.FLICKERFIRE_BASE_CASTTIME = networkMessage.FLICKERFIRE_BASE_CASTTIME;
            DravoLor.configSpell.FLICKERFIRE_BASE_DURATION = networkMessage.FLICKERFIRE_BASE_DURATION;
            DravoLor.configSpell.FLICKERFIRE_BASE_DAMAGE = networkMessage.FLICKERFIRE_BASE_DAMAGE;
            DravoLor.configSpell.FLICKERFIRE_BASE_STATS = networkMessage.FLICKERFIRE_BASE_STATS;
            DravoLor.configSpell.FLICKERFIRE_BASE_RANGE = networkMessage.FLICKERFIRE_BASE_RANGE;

            // Values are copied, not added. A local FROZEN_BASE_DURATION of 8 and a server value
            // of 5 leave 5, not 13.
            DravoLor.configSpell.FROZEN_ENABLED = networkMessage.FROZEN_ENABLED;
            DravoLor.configSpell.FROZEN_BASE_MANACOST = networkMessage.FROZEN_BASE_MANACOST;
            DravoLor.configSpell.FROZEN_BASE_CASTTIME = networkMessage.FROZEN_BASE_CASTTIME;
            DravoLor.configSpell.FROZEN_BASE_DURATION = networkMessage.FROZEN_BASE_DURATION;
            DravoLor.configSpell.FROZEN_BASE_DAMAGE = networkMessage.FROZEN_BASE_DAMAGE;
            DravoLor.configSpell.FROZEN_BASE_STATS = networkMessage.FROZEN_BASE_STATS;
            DravoLor.configSpell.FROZEN_BASE_RANGE = networkMessage.FROZEN_BASE_RANGE;

            // Each of the seven LUCENTAGONY targets gets exactly one write in this method, so no
            // later line overrides it.
            DravoLor.configSpell.LUCENTAGONY_ENABLED = networkMessage.LUCENTAGONY_ENABLED;
            DravoLor.configSpell.LUCENTAGONY_BASE_MANACOST = networkMessage.LUCENTAGONY_BASE_MANACOST;
            DravoLor.configSpell.LUCENTAGONY_BASE_CASTTIME = networkMessage.LUCENTAGONY_BASE_CASTTIME;
            DravoLor.configSpell.LUCENTAGONY_BASE_DURATION = networkMessage.LUCENTAGONY_BASE_DURATION;
            DravoLor.configSpell.LUCENTAGONY_BASE_DAMAGE = networkMessage.LUCENTAGONY_BASE_DAMAGE;
            DravoLor.configSpell.LUCENTAGONY_BASE_STATS = networkMessage.LUCENTAGONY_BASE_STATS;
            DravoLor.configSpell.LUCENTAGONY_BASE_RANGE = networkMessage.LUCENTAGONY_BASE_RANGE;

            // BASE_MANACOST and BASE_DAMAGE are independent fields. A server value of 25 for one
            // never changes the other.
            DravoLor.configSpell.MANABURN_ENABLED = networkMessage.MANABURN_ENABLED;
            DravoLor.configSpell.MANABURN_BASE_MANACOST = networkMessage.MANABURN_BASE_MANACOST;
            DravoLor.configSpell.MANABURN_BASE_CASTTIME = networkMessage.MANABURN_BASE_CASTTIME;
            DravoLor.configSpell.MANABURN_BASE_DURATION = networkMessage.MANABURN_BASE_DURATION;
            DravoLor.configSpell.MANABURN_BASE_DAMAGE = networkMessage.MANABURN_BASE_DAMAGE;
            DravoLor.configSpell.MANABURN_BASE_STATS = networkMessage.MANABURN_BASE_STATS;
            DravoLor.configSpell.MANABURN_BASE_RANGE = networkMessage.MANABURN_BASE_RANGE;

            // Like every entry, OVERGROWTH takes seven writes. With 32 entries in all, one message
            // performs 32 × 7 = 224 assignments.
            DravoLor.configSpell.OVERGROWTH_ENABLED = networkMessage.OVERGROWTH_ENABLED;
            DravoLor.configSpell.OVERGROWTH_BASE_MANACOST = networkMessage.OVERGROWTH_BASE_MANACOST;
            DravoLor.configSpell.OVERGROWTH_BASE_CASTTIME = networkMessage.OVERGROWTH_BASE_CASTTIME;
            DravoLor.configSpell.OVERGROWTH_BASE_DURATION = networkMessage.OVERGROWTH_BASE_DURATION;
            DravoLor.configSpell.OVERGROWTH_BASE_DAMAGE = networkMessage.OVERGROWTH_BASE_DAMAGE;
            DravoLor.configSpell.OVERGROWTH_BASE_STATS = networkMessage.OVERGROWTH_BASE_STATS;
            DravoLor.configSpell.OVERGROWTH_BASE_RANGE = networkMessage.OVERGROWTH_BASE_RANGE;

            // If PARALYSIS_ENABLED arrives true while the client held false, the client now holds
            // true. The reverse also holds, so the local flag follows the server either way.
            DravoLor.configSpell.PARALYSIS_ENABLED = networkMessage.PARALYSIS_ENABLED;
            DravoLor.configSpell.PARALYSIS_BASE_MANACOST = networkMessage.PARALYSIS_BASE_MANACOST;
            DravoLor.configSpell.PARALYSIS_BASE_CASTTIME = networkMessage.PARALYSIS_BASE_CASTTIME;
            DravoLor.configSpell.PARALYSIS_BASE_DURATION = networkMessage.PARALYSIS_BASE_DURATION;
            DravoLor.configSpell.PARALYSIS_BASE_DAMAGE = networkMessage.PARALYSIS_BASE_DAMAGE;
            DravoLor.configSpell.PARALYSIS_BASE_STATS = networkMessage.PARALYSIS_BASE_STATS;
            DravoLor.configSpell.PARALYSIS_BASE_RANGE = networkMessage.PARALYSIS_BASE_RANGE;

            // Range, duration and cast time are copied without any unit conversion. Both sides
            // read the same numbers in the same units only if they interpret these fields alike.
            DravoLor.configSpell.RECOIL_ENABLED = networkMessage.RECOIL_ENABLED;
            DravoLor.configSpell.RECOIL_BASE_MANACOST = networkMessage.RECOIL_BASE_MANACOST;
            DravoLor.configSpell.RECOIL_BASE_CASTTIME = networkMessage.RECOIL_BASE_CASTTIME;
            DravoLor.configSpell.RECOIL_BASE_DURATION = networkMessage.RECOIL_BASE_DURATION;
            DravoLor.configSpell.RECOIL_BASE_DAMAGE = networkMessage.RECOIL_BASE_DAMAGE;
            DravoLor.configSpell.RECOIL_BASE_STATS = networkMessage.RECOIL_BASE_STATS;
            DravoLor.configSpell.RECOIL_BASE_RANGE = networkMessage.RECOIL_BASE_RANGE;

            // RUSTSICKNESS is copied whole. A server BASE_STATS value of 4 is stored as 4, with no
            // scaling.
            DravoLor.configSpell.RUSTSICKNESS_ENABLED = networkMessage.RUSTSICKNESS_ENABLED;
            DravoLor.configSpell.RUSTSICKNESS_BASE_MANACOST = networkMessage.RUSTSICKNESS_BASE_MANACOST;
            DravoLor.configSpell.RUSTSICKNESS_BASE_CASTTIME = networkMessage.RUSTSICKNESS_BASE_CASTTIME;
            DravoLor.configSpell.RUSTSICKNESS_BASE_DURATION = networkMessage.RUSTSICKNESS_BASE_DURATION;
            DravoLor.configSpell.RUSTSICKNESS_BASE_DAMAGE = networkMessage.RUSTSICKNESS_BASE_DAMAGE;
            DravoLor.configSpell.RUSTSICKNESS_BASE_STATS = networkMessage.RUSTSICKNESS_BASE_STATS;
            DravoLor.configSpell.RUSTSICKNESS_BASE_RANGE = networkMessage.RUSTSICKNESS_BASE_RANGE;

            // The SILENCE fields are written every time the method runs, not only when a value
            // differs. No record of changed fields is kept.
            DravoLor.configSpell.SILENCE_ENABLED = networkMessage.SILENCE_ENABLED;
            DravoLor.configSpell.SILENCE_BASE_MANACOST = networkMessage.SILENCE_BASE_MANACOST;
            DravoLor.configSpell.SILENCE_BASE_CASTTIME = networkMessage.SILENCE_BASE_CASTTIME;
            DravoLor.configSpell.SILENCE_BASE_DURATION = networkMessage.SILENCE_BASE_DURATION;
            DravoLor.configSpell.SILENCE_BASE_DAMAGE = networkMessage.SILENCE_BASE_DAMAGE;
            DravoLor.configSpell.SILENCE_BASE_STATS = networkMessage.SILENCE_BASE_STATS;
            DravoLor.configSpell.SILENCE_BASE_RANGE = networkMessage.SILENCE_BASE_RANGE;

            // Whatever value the message holds for a SOULROT field replaces the local one,
            // including that type's default value.
            DravoLor.configSpell.SOULROT_ENABLED = networkMessage.SOULROT_ENABLED;
            DravoLor.configSpell.SOULROT_BASE_MANACOST = networkMessage.SOULROT_BASE_MANACOST;
            DravoLor.configSpell.SOULROT_BASE_CASTTIME = networkMessage.SOULROT_BASE_CASTTIME;
            DravoLor.configSpell.SOULROT_BASE_DURATION = networkMessage.SOULROT_BASE_DURATION;
            DravoLor.configSpell.SOULROT_BASE_DAMAGE = networkMessage.SOULROT_BASE_DAMAGE;
            DravoLor.configSpell.SOULROT_BASE_STATS = networkMessage.SOULROT_BASE_STATS;
            DravoLor.configSpell.SOULROT_BASE_RANGE = networkMessage.SOULROT_BASE_RANGE;

            // STASIS reads only STASIS_ fields. A server duration of 6 and range of 12 give
            // exactly 6 and 12 here.
            DravoLor.configSpell.STASIS_ENABLED = networkMessage.STASIS_ENABLED;
            DravoLor.configSpell.STASIS_BASE_MANACOST = networkMessage.STASIS_BASE_MANACOST;
            DravoLor.configSpell.STASIS_BASE_CASTTIME = networkMessage.STASIS_BASE_CASTTIME;
            DravoLor.configSpell.STASIS_BASE_DURATION = networkMessage.STASIS_BASE_DURATION;
            DravoLor.configSpell.STASIS_BASE_DAMAGE = networkMessage.STASIS_BASE_DAMAGE;
            DravoLor.configSpell.STASIS_BASE_STATS = networkMessage.STASIS_BASE_STATS;
            DravoLor.configSpell.STASIS_BASE_RANGE = networkMessage.STASIS_BASE_RANGE;

            // UMBRALAGONY shares a name ending with LUCENTAGONY above, but that creates no link in
            // code. Each has its own seven fields.
            DravoLor.configSpell.UMBRALAGONY_ENABLED = networkMessage.UMBRALAGONY_ENABLED;
            DravoLor.configSpell.UMBRALAGONY_BASE_MANACOST = networkMessage.UMBRALAGONY_BASE_MANACOST;
            DravoLor.configSpell.UMBRALAGONY_BASE_CASTTIME = networkMessage.UMBRALAGONY_BASE_CASTTIME;
            DravoLor.configSpell.UMBRALAGONY_BASE_DURATION = networkMessage.UMBRALAGONY_BASE_DURATION;
            DravoLor.configSpell.UMBRALAGONY_BASE_DAMAGE = networkMessage.UMBRALAGONY_BASE_DAMAGE;
            DravoLor.configSpell.UMBRALAGONY_BASE_STATS = networkMessage.UMBRALAGONY_BASE_STATS;
            DravoLor.configSpell.UMBRALAGONY_BASE_RANGE = networkMessage.UMBRALAGONY_BASE_RANGE;

            // WEAKNESS comes before WEIGHTED only by alphabetical order, and neither block reads
            // the other.
            DravoLor.configSpell.WEAKNESS_ENABLED = networkMessage.WEAKNESS_ENABLED;
            DravoLor.configSpell.WEAKNESS_BASE_MANACOST = networkMessage.WEAKNESS_BASE_MANACOST;
            DravoLor.configSpell.WEAKNESS_BASE_CASTTIME = networkMessage.WEAKNESS_BASE_CASTTIME;
            DravoLor.configSpell.WEAKNESS_BASE_DURATION = networkMessage.WEAKNESS_BASE_DURATION;
            DravoLor.configSpell.WEAKNESS_BASE_DAMAGE = networkMessage.WEAKNESS_BASE_DAMAGE;
            DravoLor.configSpell.WEAKNESS_BASE_STATS = networkMessage.WEAKNESS_BASE_STATS;
            DravoLor.configSpell.WEAKNESS_BASE_RANGE = networkMessage.WEAKNESS_BASE_RANGE;

            // WEIGHTED has its own fields despite the prefix being close to WEAKNESS. Each value
            // is copied one to one.
            DravoLor.configSpell.WEIGHTED_ENABLED = networkMessage.WEIGHTED_ENABLED;
            DravoLor.configSpell.WEIGHTED_BASE_MANACOST = networkMessage.WEIGHTED_BASE_MANACOST;
            DravoLor.configSpell.WEIGHTED_BASE_CASTTIME = networkMessage.WEIGHTED_BASE_CASTTIME;
            DravoLor.configSpell.WEIGHTED_BASE_DURATION = networkMessage.WEIGHTED_BASE_DURATION;
            DravoLor.configSpell.WEIGHTED_BASE_DAMAGE = networkMessage.WEIGHTED_BASE_DAMAGE;
            DravoLor.configSpell.WEIGHTED_BASE_STATS = networkMessage.WEIGHTED_BASE_STATS;
            DravoLor.configSpell.WEIGHTED_BASE_RANGE = networkMessage.WEIGHTED_BASE_RANGE;

            // WITHER is the last block. After its BASE_RANGE line the method returns with all 224
            // assignments done; no save, event or reply follows inside this method.
            DravoLor.configSpell.WITHER_ENABLED = networkMessage.WITHER_ENABLED;
            DravoLor.configSpell.WITHER_BASE_MANACOST = networkMessage.WITHER_BASE_MANACOST;
            DravoLor.configSpell.WITHER_BASE_CASTTIME = networkMessage.WITHER_BASE_CASTTIME;
            DravoLor.configSpell.WITHER_BASE_DURATION = networkMessage.WITHER_BASE_DURATION;
            DravoLor.configSpell.WITHER_BASE_DAMAGE = networkMessage.WITHER_BASE_DAMAGE;
            DravoLor.configSpell.WITHER_BASE_STATS = networkMessage.WITHER_BASE_STATS;
            DravoLor.configSpell.WITHER_BASE_RANGE = networkMessage.WITHER_BASE_RANGE;
        }
    }
}
