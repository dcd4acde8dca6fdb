/*
 * Two protobuf-net records carry the server-set values for spells and effects, most of them as a
 * block of seven: an enabled flag, an integer mana cost, and float cast time, duration, damage,
 * stats and range. The blocks are only a naming pattern on flat auto-properties, and no code here
 * groups, validates or links them. The first record holds effects and cooldowns, each with a flag.
 * The second holds innate spells, where only one block has a flag. Both records must match exactly
 * on server and client, because their wire layout comes from the property names.
 */
using ProtoBuf;

namespace dravolor.src.system
{
    /// <summary>
    /// With ImplicitFields.AllPublic, protobuf-net sorts the public properties by name and numbers
    /// them from tag 1. A new property such as AURA_ENABLED would sort ahead of everything here and
    /// shift every tag, so an older client would read values into the wrong properties.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncSpellConfigsAtLoginSettingsGlobalBuffDebuff
    {
        /// <summary>
        /// false is the protobuf default and is not written to the wire. A disabled effect
        /// therefore arrives as an absent field and reads back as false, and the same holds for
        /// every ENABLED flag in this record.
        /// </summary>
        public bool STABILIZE_ENABLED { get; set; }
        /// <summary>
        /// Mana cost is the only int in each block, so it carries whole numbers only. A negative
        /// value is still accepted and takes ten bytes on the wire as a protobuf int32.
        /// </summary>
        public int STABILIZE_BASE_MANACOST { get; set; }
        /// <summary>
        /// Floats go out as fixed four-byte values and keep about seven significant digits.
        /// Changing any of them to int or double would change the wire type, and the value would no
        /// longer decode correctly against a peer built with the float version.
        /// </summary>
        public float STABILIZE_BASE_CASTTIME { get; set; }
        /// <summary>
        /// A zero duration, damage, stats or range is also left off the wire and comes back as 0.
        /// The receiver cannot tell an explicit zero from a value the sender never set.
        /// </summary>
        public float STABILIZE_BASE_DURATION { get; set; }
        public float STABILIZE_BASE_DAMAGE { get; set; }
        public float STABILIZE_BASE_STATS { get; set; }
        public float STABILIZE_BASE_RANGE { get; set; }
        /// <summary>
        /// The three tea tiers are three independent blocks. Nothing here requires tier 2 values to
        /// exceed tier 1, or ties one tier's flag to the others.
        /// </summary>
        public bool RIFTBLOOMTEA1_ENABLED { get; set; }
        public int RIFTBLOOMTEA1_BASE_MANACOST { get; set; }
        public float RIFTBLOOMTEA1_BASE_CASTTIME { get; set; }
        public float RIFTBLOOMTEA1_BASE_DURATION { get; set; }
        public float RIFTBLOOMTEA1_BASE_DAMAGE { get; set; }
        public float RIFTBLOOMTEA1_BASE_STATS { get; set; }
        public float RIFTBLOOMTEA1_BASE_RANGE { get; set; }
        public bool RIFTBLOOMTEA2_ENABLED { get; set; }
        public int RIFTBLOOMTEA2_BASE_MANACOST { get; set; }
        public float RIFTBLOOMTEA2_BASE_CASTTIME { get; set; }
        public float RIFTBLOOMTEA2_BASE_DURATION { get; set; }
        public float RIFTBLOOMTEA2_BASE_DAMAGE { get; set; }
        public float RIFTBLOOMTEA2_BASE_STATS { get; set; }
        public float RIFTBLOOMTEA2_BASE_RANGE { get; set; }
        public bool RIFTBLOOMTEA3_ENABLED { get; set; }
        public int RIFTBLOOMTEA3_BASE_MANACOST { get; set; }
        public float RIFTBLOOMTEA3_BASE_CASTTIME { get; set; }
        public float RIFTBLOOMTEA3_BASE_DURATION { get; set; }
        public float RIFTBLOOMTEA3_BASE_DAMAGE { get; set; }
        public float RIFTBLOOMTEA3_BASE_STATS { get; set; }
        public float RIFTBLOOMTEA3_BASE_RANGE { get; set; }
        /// <summary>
        /// The enchanted tea blocks also stand alone: they share no values with the plain tea block
        /// of the same tier number.
        /// </summary>
        public bool ENCHANTEDRIFTBLOOMTEA1_ENABLED { get; set; }
        public int ENCHANTEDRIFTBLOOMTEA1_BASE_MANACOST { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA1_BASE_CASTTIME { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA1_BASE_DURATION { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA1_BASE_DAMAGE { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA1_BASE_STATS { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA1_BASE_RANGE { get; set; }
        public bool ENCHANTEDRIFTBLOOMTEA2_ENABLED { get; set; }
        public int ENCHANTEDRIFTBLOOMTEA2_BASE_MANACOST { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA2_BASE_CASTTIME { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA2_BASE_DURATION { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA2_BASE_DAMAGE { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA2_BASE_STATS { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA2_BASE_RANGE { get; set; }
        public bool ENCHANTEDRIFTBLOOMTEA3_ENABLED { get; set; }
        public int ENCHANTEDRIFTBLOOMTEA3_BASE_MANACOST { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA3_BASE_CASTTIME { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA3_BASE_DURATION { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA3_BASE_DAMAGE { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA3_BASE_STATS { get; set; }
        public float ENCHANTEDRIFTBLOOMTEA3_BASE_RANGE { get; set; }
        /// <summary>
        /// Cooldown entries use the same seven-value shape as the effects, so each nonzero field
        /// costs its own tag and wire bytes whether or not a reader uses it.
        /// </summary>
        public bool GLOBALCOOLDOWN_ENABLED { get; set; }
        public int GLOBALCOOLDOWN_BASE_MANACOST { get; set; }
        public float GLOBALCOOLDOWN_BASE_CASTTIME { get; set; }
        public float GLOBALCOOLDOWN_BASE_DURATION { get; set; }
        public float GLOBALCOOLDOWN_BASE_DAMAGE { get; set; }
        public float GLOBALCOOLDOWN_BASE_STATS { get; set; }
        public float GLOBALCOOLDOWN_BASE_RANGE { get; set; }
        /// <summary>
        /// The pet spawning and gateway teleport cooldowns are separate blocks from the general
        /// cooldown above. Their values travel on their own, and nothing here derives them from the
        /// GLOBALCOOLDOWN values.
        /// </summary>
        public bool GLOBALCOOLDOWNFORPETSPAWNING_ENABLED { get; set; }
        public int GLOBALCOOLDOWNFORPETSPAWNING_BASE_MANACOST { get; set; }
        public float GLOBALCOOLDOWNFORPETSPAWNING_BASE_CASTTIME { get; set; }
        public float GLOBALCOOLDOWNFORPETSPAWNING_BASE_DURATION { get; set; }
        public float GLOBALCOOLDOWNFORPETSPAWNING_BASE_DAMAGE { get; set; }
        public float GLOBALCOOLDOWNFORPETSPAWNING_BASE_STATS { get; set; }
        public float GLOBALCOOLDOWNFORPETSPAWNING_BASE_RANGE { get; set; }
        /// <summary>
        /// The gateway teleport cooldown travels in this effects record. The gateway essence cost
        /// modifier travels in a different record type.
        /// </summary>
        public bool GLOBALCOOLDOWNFORGATEWAYTELEPORT_ENABLED { get; set; }
        public int GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_MANACOST { get; set; }
        public float GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_CASTTIME { get; set; }
        public float GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_DURATION { get; set; }
        public float GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_DAMAGE { get; set; }
        public float GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_STATS { get; set; }
        public float GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_RANGE { get; set; }
        /// <summary>
        /// No unit is attached to any value. The record passes the numbers on and leaves their
        /// meaning to the code that reads them.
        /// </summary>
        public bool ESSENCEEXHAUSTION_ENABLED { get; set; }
        public int ESSENCEEXHAUSTION_BASE_MANACOST { get; set; }
        public float ESSENCEEXHAUSTION_BASE_CASTTIME { get; set; }
        public float ESSENCEEXHAUSTION_BASE_DURATION { get; set; }
        public float ESSENCEEXHAUSTION_BASE_DAMAGE { get; set; }
        public float ESSENCEEXHAUSTION_BASE_STATS { get; set; }
        public float ESSENCEEXHAUSTION_BASE_RANGE { get; set; }
        /// <summary>
        /// Setting SPELLSCROLLEXHAUSTION_ENABLED to true with all its other values at 0 sends a
        /// single field for this block, since each zero field is skipped.
        /// </summary>
        public bool SPELLSCROLLEXHAUSTION_ENABLED { get; set; }
        public int SPELLSCROLLEXHAUSTION_BASE_MANACOST { get; set; }
        public float SPELLSCROLLEXHAUSTION_BASE_CASTTIME { get; set; }
        public float SPELLSCROLLEXHAUSTION_BASE_DURATION { get; set; }
        public float SPELLSCROLLEXHAUSTION_BASE_DAMAGE { get; set; }
        public float SPELLSCROLLEXHAUSTION_BASE_STATS { get; set; }
        public float SPELLSCROLLEXHAUSTION_BASE_RANGE { get; set; }
        /// <summary>
        /// BLIND sorts first in this record, so BLIND_BASE_CASTTIME gets tag 1 and BLIND_ENABLED
        /// gets tag 7, after the six BASE names. This holds even though STABILIZE is declared
        /// first.
        /// </summary>
        public bool BLIND_ENABLED { get; set; }
        public int BLIND_BASE_MANACOST { get; set; }
        public float BLIND_BASE_CASTTIME { get; set; }
        public float BLIND_BASE_DURATION { get; set; }
        public float BLIND_BASE_DAMAGE { get; set; }
        public float BLIND_BASE_STATS { get; set; }
        public float BLIND_BASE_RANGE { get; set; }
        public bool CONFUSION_ENABLED { get; set; }
        public int CONFUSION_BASE_MANACOST { get; set; }
        public float CONFUSION_BASE_CASTTIME { get; set; }
        public float CONFUSION_BASE_DURATION { get; set; }
        public float CONFUSION_BASE_DAMAGE { get; set; }
        public float CONFUSION_BASE_STATS { get; set; }
        public float CONFUSION_BASE_RANGE { get; set; }
        public bool DISARM_ENABLED { get; set; }
        public int DISARM_BASE_MANACOST { get; set; }
        public float DISARM_BASE_CASTTIME { get; set; }
        public float DISARM_BASE_DURATION { get; set; }
        public float DISARM_BASE_DAMAGE { get; set; }
        public float DISARM_BASE_STATS { get; set; }
        public float DISARM_BASE_RANGE { get; set; }
        public bool DRIFT_ENABLED { get; set; }
        public int DRIFT_BASE_MANACOST { get; set; }
        public float DRIFT_BASE_CASTTIME { get; set; }
        public float DRIFT_BASE_DURATION { get; set; }
        public float DRIFT_BASE_DAMAGE { get; set; }
        public float DRIFT_BASE_STATS { get; set; }
        public float DRIFT_BASE_RANGE { get; set; }
        public bool FATIGUE_ENABLED { get; set; }
        public int FATIGUE_BASE_MANACOST { get; set; }
        public float FATIGUE_BASE_CASTTIME { get; set; }
        public float FATIGUE_BASE_DURATION { get; set; }
        public float FATIGUE_BASE_DAMAGE { get; set; }
        public float FATIGUE_BASE_STATS { get; set; }
        public float FATIGUE_BASE_RANGE { get; set; }
        public bool FLICKERFIRE_ENABLED { get; set; }
        public int FLICKERFIRE_BASE_MANACOST { get; set; }
        public float FLICKERFIRE_BASE_CASTTIME { get; set; }
        public float FLICKERFIRE_BASE_DURATION { get; set; }
        public float FLICKERFIRE_BASE_DAMAGE { get; set; }
        public float FLICKERFIRE_BASE_STATS { get; set; }
        public float FLICKERFIRE_BASE_RANGE { get; set; }
        public bool FROZEN_ENABLED { get; set; }
        public int FROZEN_BASE_MANACOST { get; set; }
        public float FROZEN_BASE_CASTTIME { get; set; }
        public float FROZEN_BASE_DURATION { get; set; }
        public float FROZEN_BASE_DAMAGE { get; set; }
        public float FROZEN_BASE_STATS { get; set; }
        public float FROZEN_BASE_RANGE { get; set; }
        /// <summary>
        /// LUCENTAGONY and UMBRALAGONY are separate blocks with no shared values, so setting one
        /// leaves the other as configured.
        /// </summary>
        public bool LUCENTAGONY_ENABLED { get; set; }
        public int LUCENTAGONY_BASE_MANACOST { get; set; }
        public float LUCENTAGONY_BASE_CASTTIME { get; set; }
        public float LUCENTAGONY_BASE_DURATION { get; set; }
        public float LUCENTAGONY_BASE_DAMAGE { get; set; }
        public float LUCENTAGONY_BASE_STATS { get; set; }
        public float LUCENTAGONY_BASE_RANGE { get; set; }
        public bool MANABURN_ENABLED { get; set; }
        public int MANABURN_BASE_MANACOST { get; set; }
        public float MANABURN_BASE_CASTTIME { get; set; }
        public float MANABURN_BASE_DURATION { get; set; }
        public float MANABURN_BASE_DAMAGE { get; set; }
        public float MANABURN_BASE_STATS { get; set; }
        public float MANABURN_BASE_RANGE { get; set; }
        public bool OVERGROWTH_ENABLED { get; set; }
        public int OVERGROWTH_BASE_MANACOST { get; set; }
        public float OVERGROWTH_BASE_CASTTIME { get; set; }
        public float OVERGROWTH_BASE_DURATION { get; set; }
        public float OVERGROWTH_BASE_DAMAGE { get; set; }
        public float OVERGROWTH_BASE_STATS { get; set; }
        public float OVERGROWTH_BASE_RANGE { get; set; }
        public bool PARALYSIS_ENABLED { get; set; }
        public int PARALYSIS_BASE_MANACOST { get; set; }
        public float PARALYSIS_BASE_CASTTIME { get; set; }
        public float PARALYSIS_BASE_DURATION { get; set; }
        public float PARALYSIS_BASE_DAMAGE { get; set; }
        public float PARALYSIS_BASE_STATS { get; set; }
        public float PARALYSIS_BASE_RANGE { get; set; }
        public bool RECOIL_ENABLED { get; set; }
        public int RECOIL_BASE_MANACOST { get; set; }
        public float RECOIL_BASE_CASTTIME { get; set; }
        public float RECOIL_BASE_DURATION { get; set; }
        public float RECOIL_BASE_DAMAGE { get; set; }
        public float RECOIL_BASE_STATS { get; set; }
        public float RECOIL_BASE_RANGE { get; set; }
        /// <summary>
        /// RUSTSICKNESS and SOULROT values, like every other value here, pass through with no range
        /// check. A negative damage or a NaN float reaches the client as sent.
        /// </summary>
        public bool RUSTSICKNESS_ENABLED { get; set; }
        public int RUSTSICKNESS_BASE_MANACOST { get; set; }
        public float RUSTSICKNESS_BASE_CASTTIME { get; set; }
        public float RUSTSICKNESS_BASE_DURATION { get; set; }
        public float RUSTSICKNESS_BASE_DAMAGE { get; set; }
        public float RUSTSICKNESS_BASE_STATS { get; set; }
        public float RUSTSICKNESS_BASE_RANGE { get; set; }
        public bool SILENCE_ENABLED { get; set; }
        public int SILENCE_BASE_MANACOST { get; set; }
        public float SILENCE_BASE_CASTTIME { get; set; }
        public float SILENCE_BASE_DURATION { get; set; }
        public float SILENCE_BASE_DAMAGE { get; set; }
        public float SILENCE_BASE_STATS { get; set; }
        public float SILENCE_BASE_RANGE { get; set; }
        public bool SOULROT_ENABLED { get; set; }
        public int SOULROT_BASE_MANACOST { get; set; }
        public float SOULROT_BASE_CASTTIME { get; set; }
        public float SOULROT_BASE_DURATION { get; set; }
        public float SOULROT_BASE_DAMAGE { get; set; }
        public float SOULROT_BASE_STATS { get; set; }
        public float SOULROT_BASE_RANGE { get; set; }
        /// <summary>
        /// STASIS, PARALYSIS and FROZEN each have their own duration field, and the record sets no
        /// order or cap among them.
        /// </summary>
        public bool STASIS_ENABLED { get; set; }
        public int STASIS_BASE_MANACOST { get; set; }
        public float STASIS_BASE_CASTTIME { get; set; }
        public float STASIS_BASE_DURATION { get; set; }
        public float STASIS_BASE_DAMAGE { get; set; }
        public float STASIS_BASE_STATS { get; set; }
        public float STASIS_BASE_RANGE { get; set; }
        public bool UMBRALAGONY_ENABLED { get; set; }
        public int UMBRALAGONY_BASE_MANACOST { get; set; }
        public float UMBRALAGONY_BASE_CASTTIME { get; set; }
        public float UMBRALAGONY_BASE_DURATION { get; set; }
        public float UMBRALAGONY_BASE_DAMAGE { get; set; }
        public float UMBRALAGONY_BASE_STATS { get; set; }
        public float UMBRALAGONY_BASE_RANGE { get; set; }
        public bool WEAKNESS_ENABLED { get; set; }
        public int WEAKNESS_BASE_MANACOST { get; set; }
        public float WEAKNESS_BASE_CASTTIME { get; set; }
        public float WEAKNESS_BASE_DURATION { get; set; }
        public float WEAKNESS_BASE_DAMAGE { get; set; }
        public float WEAKNESS_BASE_STATS { get; set; }
        public float WEAKNESS_BASE_RANGE { get; set; }
        public bool WEIGHTED_ENABLED { get; set; }
        public int WEIGHTED_BASE_MANACOST { get; set; }
        public float WEIGHTED_BASE_CASTTIME { get; set; }
        public float WEIGHTED_BASE_DURATION { get; set; }
        public float WEIGHTED_BASE_DAMAGE { get; set; }
        public float WEIGHTED_BASE_STATS { get; set; }
        public float WEIGHTED_BASE_RANGE { get; set; }
        /// <summary>
        /// WITHER sorts last, so its block takes tags 218 to 224 of the 224 in this record. Only a
        /// new property whose name sorts after WITHER_ENABLED can be added without renumbering
        /// existing ones.
        /// </summary>
        public bool WITHER_ENABLED { get; set; }
        public int WITHER_BASE_MANACOST { get; set; }
        public float WITHER_BASE_CASTTIME { get; set; }
        public float WITHER_BASE_DURATION { get; set; }
        public float WITHER_BASE_DAMAGE { get; set; }
        public float WITHER_BASE_STATS { get; set; }
        public float WITHER_BASE_RANGE { get; set; }
    }
    /// <summary>
    /// Tags here also come from sorted names. The ENTROPY1 block sorts first, so
    /// ENTROPY1_BASE_CASTTIME gets tag 1 even though thirty other properties are declared before
    /// its block.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncSpellConfigsAtLoginSettingsInnate
    {
        public float GLOBALBUFF_RIFTBLOOMTEA1_DURATION { get; set; }
        public float GLOBALBUFF_RIFTBLOOMTEA2_DURATION { get; set; }
        public float GLOBALBUFF_RIFTBLOOMTEA3_DURATION { get; set; }
        public float GLOBALBUFF_ENCHANTEDRIFTBLOOMTEA1_DURATION { get; set; }
        public float GLOBALBUFF_ENCHANTEDRIFTBLOOMTEA2_DURATION { get; set; }
        public float GLOBALBUFF_ENCHANTEDRIFTBLOOMTEA3_DURATION { get; set; }
        public float GLOBALDEBUFF_ESSENCEEXHAUSTION_DURATION { get; set; }
        /// <summary>
        /// The TRANSMUTATION, SERENITY and ENTROPY blocks have six values and no ENABLED property,
        /// so this record carries no on/off state for them. Only their numeric fields can differ
        /// between servers.
        /// </summary>
        public int TRANSMUTATION1_BASE_MANACOST { get; set; }
        public float TRANSMUTATION1_BASE_CASTTIME { get; set; }
        public float TRANSMUTATION1_BASE_DURATION { get; set; }
        public float TRANSMUTATION1_BASE_DAMAGE { get; set; }
        public float TRANSMUTATION1_BASE_STATS { get; set; }
        public float TRANSMUTATION1_BASE_RANGE { get; set; }
        public int TRANSMUTATION2_BASE_MANACOST { get; set; }
        public float TRANSMUTATION2_BASE_CASTTIME { get; set; }
        public float TRANSMUTATION2_BASE_DURATION { get; set; }
        public float TRANSMUTATION2_BASE_DAMAGE { get; set; }
        public float TRANSMUTATION2_BASE_STATS { get; set; }
        public float TRANSMUTATION2_BASE_RANGE { get; set; }
        public int TRANSMUTATION3_BASE_MANACOST { get; set; }
        public float TRANSMUTATION3_BASE_CASTTIME { get; set; }
        public float TRANSMUTATION3_BASE_DURATION { get; set; }
        public float TRANSMUTATION3_BASE_DAMAGE { get; set; }
        public float TRANSMUTATION3_BASE_STATS { get; set; }
        public float TRANSMUTATION3_BASE_RANGE { get; set; }
        /// <summary>
        /// SERENITY has two tiers and ENTROPY has one, against three for TRANSMUTATION. A further
        /// tier means six new properties, whose names also decide their tags.
        /// </summary>
        public int SERENITY1_BASE_MANACOST { get; set; }
        public float SERENITY1_BASE_CASTTIME { get; set; }
        public float SERENITY1_BASE_DURATION { get; set; }
        public float SERENITY1_BASE_DAMAGE { get; set; }
        public float SERENITY1_BASE_STATS { get; set; }
        public float SERENITY1_BASE_RANGE { get; set; }
        public int SERENITY2_BASE_MANACOST { get; set; }
        public float SERENITY2_BASE_CASTTIME { get; set; }
        public float SERENITY2_BASE_DURATION { get; set; }
        public float SERENITY2_BASE_DAMAGE { get; set; }
        public float SERENITY2_BASE_STATS { get; set; }
        public float SERENITY2_BASE_RANGE { get; set; }
        public int ENTROPY1_BASE_MANACOST { get; set; }
        public float ENTROPY1_BASE_CASTTIME { get; set; }
        public float ENTROPY1_BASE_DURATION { get; set; }
        public float ENTROPY1_BASE_DAMAGE { get; set; }
        public float ENTROPY1_BASE_STATS { get; set; }
        public float ENTROPY1_BASE_RANGE { get; set; }
        /// <summary>
        /// MAGICIANSBRICK is the only block in this record with an ENABLED flag, so it alone can be
        /// reported as switched off. Its flag sorts after its six BASE names and takes tag 20.
        /// </summary>
        public bool MAGICIANSBRICK_ENABLED { get; set; }
        public int MAGICIANSBRICK_BASE_MANACOST { get; set; }
        public float MAGICIANSBRICK_BASE_CASTTIME { get; set; }
        public float MAGICIANSBRICK_BASE_DURATION { get; set; }
        public float MAGICIANSBRICK_BASE_DAMAGE { get; set; }
        public float MAGICIANSBRICK_BASE_STATS { get; set; }
        /// <summary>
        /// MAGICIANSBRICK_BASE_RANGE is declared last but takes tag 18 of 50. The SERENITY and
        /// TRANSMUTATION properties declared above it take tags 21 to 50.
        /// </summary>
        public float MAGICIANSBRICK_BASE_RANGE { get; set; }
    }
}
