/*
 * Applies the server's innate spell settings on the client, and declares server-side handlers that
 * take a sending player together with a settings packet. When the innate settings packet arrives,
 * each value it carries overwrites the matching field of the shared static
 * DravoLor.configSpell. From then on the client works from the server's numbers. The
 * handlers are static and receive the packet already deserialized, so they keep no state of their
 * own apart from that shared configuration object.
 */
using Vintagestory.API.Common;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {
        /// <summary>
        /// Server-side handler for the same innate settings packet type; unlike the client handler,
        /// it also receives the player who sent the packet.
        /// </summary>
        public static void ServerPacketSyncSpellConfigsAtLoginSettingsInnate(IPlayer fromPlayer, PCSyncSpellConfigsAtLoginSettingsInnate networkMessage)
        {

        }
        /// <summary>
        /// Copies the fields one to one, grouped by spell: three transmutation tiers, two serenity
        /// tiers, one entropy tier and the magician's brick, each with mana cost, cast time,
        /// duration, damage, stats and range. Code that reads configSpell before this runs sees the
        /// client's local values, and code that reads it afterwards sees the server's. A field of
        /// configSpell that is not copied here keeps its local value, so a new synced setting has
        /// to be added both to the packet type and to this list.
        /// </summary>
        public static void ClientPacketSyncSpellConfigsAtLoginSettingsInnate(PCSyncSpellConfigsAtLoginSettingsInnate networkMessage)
        {
            // Each assignment replaces the local value outright, with no range check or merge: a
            // packet carrying zero here sets the client's mana cost for this spell to zero.
            DravoLor.configSpell.TRANSMUTATION1_BASE_MANACOST = networkMessage.TRANSMUTATION1_BASE_MANACOST;
            DravoLor.configSpell.TRANSMUTATION1_BASE_CASTTIME = networkMessage.TRANSMUTATION1_BASE_CASTTIME;
            DravoLor.configSpell.TRANSMUTATION1_BASE_DURATION = networkMessage.TRANSMUTATION1_BASE_DURATION;
            DravoLor.configSpell.TRANSMUTATION1_BASE_DAMAGE = networkMessage.TRANSMUTATION1_BASE_DAMAGE;
            DravoLor.configSpell.TRANSMUTATION1_BASE_STATS = networkMessage.TRANSMUTATION1_BASE_STATS;
            DravoLor.configSpell.TRANSMUTATION1_BASE_RANGE = networkMessage.TRANSMUTATION1_BASE_RANGE;
            DravoLor.configSpell.TRANSMUTATION2_BASE_MANACOST = networkMessage.TRANSMUTATION2_BASE_MANACOST;
            DravoLor.configSpell.TRANSMUTATION2_BASE_CASTTIME = networkMessage.TRANSMUTATION2_BASE_CASTTIME;
            DravoLor.configSpell.TRANSMUTATION2_BASE_DURATION = networkMessage.TRANSMUTATION2_BASE_DURATION;
            DravoLor.configSpell.TRANSMUTATION2_BASE_DAMAGE = networkMessage.TRANSMUTATION2_BASE_DAMAGE;
            DravoLor.configSpell.TRANSMUTATION2_BASE_STATS = networkMessage.TRANSMUTATION2_BASE_STATS;
            DravoLor.configSpell.TRANSMUTATION2_BASE_RANGE = networkMessage.TRANSMUTATION2_BASE_RANGE;
            DravoLor.configSpell.TRANSMUTATION3_BASE_MANACOST = networkMessage.TRANSMUTATION3_BASE_MANACOST;
            DravoLor.configSpell.TRANSMUTATION3_BASE_CASTTIME = networkMessage.TRANSMUTATION3_BASE_CASTTIME;
            DravoLor.configSpell.TRANSMUTATION3_BASE_DURATION = networkMessage.TRANSMUTATION3_BASE_DURATION;
            DravoLor.configSpell.TRANSMUTATION3_BASE_DAMAGE = networkMessage.TRANSMUTATION3_BASE_DAMAGE;
            DravoLor.configSpell.TRANSMUTATION3_BASE_STATS = networkMessage.TRANSMUTATION3_BASE_STATS;
            DravoLor.configSpell.TRANSMUTATION3_BASE_RANGE = networkMessage.TRANSMUTATION3_BASE_RANGE;
            DravoLor.configSpell.SERENITY1_BASE_MANACOST = networkMessage.SERENITY1_BASE_MANACOST;
            DravoLor.configSpell.SERENITY1_BASE_CASTTIME = networkMessage.SERENITY1_BASE_CASTTIME;
            DravoLor.configSpell.SERENITY1_BASE_DURATION = networkMessage.SERENITY1_BASE_DURATION;
            DravoLor.configSpell.SERENITY1_BASE_DAMAGE = networkMessage.SERENITY1_BASE_DAMAGE;
            DravoLor.configSpell.SERENITY1_BASE_STATS = networkMessage.SERENITY1_BASE_STATS;
            DravoLor.configSpell.SERENITY1_BASE_RANGE = networkMessage.SERENITY1_BASE_RANGE;
            DravoLor.configSpell.SERENITY2_BASE_MANACOST = networkMessage.SERENITY2_BASE_MANACOST;
            DravoLor.configSpell.SERENITY2_BASE_CASTTIME = networkMessage.SERENITY2_BASE_CASTTIME;
            DravoLor.configSpell.SERENITY2_BASE_DURATION = networkMessage.SERENITY2_BASE_DURATION;
            DravoLor.configSpell.SERENITY2_BASE_DAMAGE = networkMessage.SERENITY2_BASE_DAMAGE;
            DravoLor.configSpell.SERENITY2_BASE_STATS = networkMessage.SERENITY2_BASE_STATS;
            DravoLor.configSpell.SERENITY2_BASE_RANGE = networkMessage.SERENITY2_BASE_RANGE;
            DravoLor.configSpell.ENTROPY1_BASE_MANACOST = networkMessage.ENTROPY1_BASE_MANACOST;
            DravoLor.configSpell.ENTROPY1_BASE_CASTTIME = networkMessage.ENTROPY1_BASE_CASTTIME;
            DravoLor.configSpell.ENTROPY1_BASE_DURATION = networkMessage.ENTROPY1_BASE_DURATION;
            DravoLor.configSpell.ENTROPY1_BASE_DAMAGE = networkMessage.ENTROPY1_BASE_DAMAGE;
            DravoLor.configSpell.ENTROPY1_BASE_STATS = networkMessage.ENTROPY1_BASE_STATS;
            DravoLor.configSpell.ENTROPY1_BASE_RANGE = networkMessage.ENTROPY1_BASE_RANGE;
            // The brick is the only spell in this list that also syncs an enabled flag, so the
            // client follows the server on whether that spell is available.
            DravoLor.configSpell.MAGICIANSBRICK_ENABLED = networkMessage.MAGICIANSBRICK_ENABLED;
            DravoLor.configSpell.MAGICIANSBRICK_BASE_MANACOST = networkMessage.MAGICIANSBRICK_BASE_MANACOST;
            DravoLor.configSpell.MAGICIANSBRICK_BASE_CASTTIME = networkMessage.MAGICIANSBRICK_BASE_CASTTIME;
            DravoLor.configSpell.MAGICIANSBRICK_BASE_DURATION = networkMessage.MAGICIANSBRICK_BASE_DURATION;
            DravoLor.configSpell.MAGICIANSBRICK_BASE_DAMAGE = networkMessage.MAGICIANSBRICK_BASE_DAMAGE;
            DravoLor.configSpell.MAGICIANSBRICK_BASE_STATS = networkMessage.MAGICIANSBRICK_BASE_STATS;
            DravoLor.configSpell.MAGICIANSBRICK_BASE_RANGE = networkMessage.MAGICIANSBRICK_BASE_RANGE;
        }
        /// <summary>
        /// Server-side handler for the general settings packet, which is a separate type from the
        /// innate settings packet handled above.
        /// </summary>
        public static void ServerPacketSyncSpellConfigsAtLoginSettingsGeneral(IPlayer fromPlayer, PCSyncSpellConfigsAtLoginSettingsGeneral networkMessage)
        {

        }
    }
}
