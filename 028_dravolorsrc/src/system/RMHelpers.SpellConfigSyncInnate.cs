/*
 * Builds one packet holding the innate spell settings and sends it from the server to a single
 * player, so that player's client gets the values the server uses. The caller passes every value
 * as a separate argument. The method copies each one into the matching field of a
 * PCSyncSpellConfigsAtLoginSettingsInnate object and hands that object to the serverChannel of
 * NetworkHandlerRM. That channel is reached through the type, so it must be assigned before any
 * call, or the send throws a NullReferenceException. Nothing is stored or returned, and each call
 * sends one packet.
 */
using System.Collections.Concurrent;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system;

public partial class RMHelpers     
{

    /// <summary>
    /// Takes six values per spell in a fixed order: mana cost as an int, then cast time, duration,
    /// damage, stats and range as floats. The TRANSMUTATION1 to 3 spells come first, then SERENITY1
    /// and 2, then ENTROPY1, and MAGICIANSBRICK adds a leading enabled flag before its six. The
    /// floats sit side by side and are passed by position, so swapping two of them still compiles
    /// but sends the wrong values.
    /// </summary>
    public static void SendPacketSyncSpellConfigsAtLoginSettingsInnate(IWorldAccessor world, IServerPlayer playerIn, int TRANSMUTATION1_BASE_MANACOST, float TRANSMUTATION1_BASE_CASTTIME, float TRANSMUTATION1_BASE_DURATION, float TRANSMUTATION1_BASE_DAMAGE, float TRANSMUTATION1_BASE_STATS, float TRANSMUTATION1_BASE_RANGE, int TRANSMUTATION2_BASE_MANACOST, float TRANSMUTATION2_BASE_CASTTIME, float TRANSMUTATION2_BASE_DURATION, float TRANSMUTATION2_BASE_DAMAGE, float TRANSMUTATION2_BASE_STATS, float TRANSMUTATION2_BASE_RANGE, int TRANSMUTATION3_BASE_MANACOST, float TRANSMUTATION3_BASE_CASTTIME, float TRANSMUTATION3_BASE_DURATION, float TRANSMUTATION3_BASE_DAMAGE, float TRANSMUTATION3_BASE_STATS, float TRANSMUTATION3_BASE_RANGE, int SERENITY1_BASE_MANACOST, float SERENITY1_BASE_CASTTIME, float SERENITY1_BASE_DURATION, float SERENITY1_BASE_DAMAGE, float SERENITY1_BASE_STATS, float SERENITY1_BASE_RANGE, int SERENITY2_BASE_MANACOST, float SERENITY2_BASE_CASTTIME, float SERENITY2_BASE_DURATION, float SERENITY2_BASE_DAMAGE, float SERENITY2_BASE_STATS, float SERENITY2_BASE_RANGE, int ENTROPY1_BASE_MANACOST, float ENTROPY1_BASE_CASTTIME, float ENTROPY1_BASE_DURATION, float ENTROPY1_BASE_DAMAGE, float ENTROPY1_BASE_STATS, float ENTROPY1_BASE_RANGE, bool MAGICIANSBRICK_ENABLED, int MAGICIANSBRICK_BASE_MANACOST, float MAGICIANSBRICK_BASE_CASTTIME, float MAGICIANSBRICK_BASE_DURATION, float MAGICIANSBRICK_BASE_DAMAGE, float MAGICIANSBRICK_BASE_STATS, float MAGICIANSBRICK_BASE_RANGE)
    {
        // On a client world this check fails, and the method returns without sending anything and
        // without any error, so a call from client code has no effect.
        if (world.Side.IsServer())
        {

            // Every field is copied one to one from the parameter of the same name, so the packet
            // carries exactly what the caller passed, with no defaults or checks. The second
            // argument, playerIn, sends the packet to that one player only rather than to all
            // connected players. Adding a setting means adding a parameter, a field on the packet
            // type and a line here together.
            NetworkHandlerRM.serverChannel.SendPacket(new PCSyncSpellConfigsAtLoginSettingsInnate()
            {
                TRANSMUTATION1_BASE_MANACOST = TRANSMUTATION1_BASE_MANACOST, 
                TRANSMUTATION1_BASE_CASTTIME = TRANSMUTATION1_BASE_CASTTIME, 
                TRANSMUTATION1_BASE_DURATION = TRANSMUTATION1_BASE_DURATION, 
                TRANSMUTATION1_BASE_DAMAGE = TRANSMUTATION1_BASE_DAMAGE, 
                TRANSMUTATION1_BASE_STATS = TRANSMUTATION1_BASE_STATS, 
                TRANSMUTATION1_BASE_RANGE = TRANSMUTATION1_BASE_RANGE, 
                TRANSMUTATION2_BASE_MANACOST = TRANSMUTATION2_BASE_MANACOST, 
                TRANSMUTATION2_BASE_CASTTIME = TRANSMUTATION2_BASE_CASTTIME, 
                TRANSMUTATION2_BASE_DURATION = TRANSMUTATION2_BASE_DURATION, 
                TRANSMUTATION2_BASE_DAMAGE = TRANSMUTATION2_BASE_DAMAGE, 
                TRANSMUTATION2_BASE_STATS = TRANSMUTATION2_BASE_STATS, 
                TRANSMUTATION2_BASE_RANGE = TRANSMUTATION2_BASE_RANGE, 
                TRANSMUTATION3_BASE_MANACOST = TRANSMUTATION3_BASE_MANACOST, 
                TRANSMUTATION3_BASE_CASTTIME = TRANSMUTATION3_BASE_CASTTIME, 
                TRANSMUTATION3_BASE_DURATION = TRANSMUTATION3_BASE_DURATION, 
                TRANSMUTATION3_BASE_DAMAGE = TRANSMUTATION3_BASE_DAMAGE, 
                TRANSMUTATION3_BASE_STATS = TRANSMUTATION3_BASE_STATS, 
                TRANSMUTATION3_BASE_RANGE = TRANSMUTATION3_BASE_RANGE, 
                SERENITY1_BASE_MANACOST = SERENITY1_BASE_MANACOST, 
                SERENITY1_BASE_CASTTIME = SERENITY1_BASE_CASTTIME, 
                SERENITY1_BASE_DURATION = SERENITY1_BASE_DURATION, 
                SERENITY1_BASE_DAMAGE = SERENITY1_BASE_DAMAGE, 
                SERENITY1_BASE_STATS = SERENITY1_BASE_STATS, 
                SERENITY1_BASE_RANGE = SERENITY1_BASE_RANGE, 
                SERENITY2_BASE_MANACOST = SERENITY2_BASE_MANACOST, 
                SERENITY2_BASE_CASTTIME = SERENITY2_BASE_CASTTIME, 
                SERENITY2_BASE_DURATION = SERENITY2_BASE_DURATION, 
                SERENITY2_BASE_DAMAGE = SERENITY2_BASE_DAMAGE, 
                SERENITY2_BASE_STATS = SERENITY2_BASE_STATS, 
                SERENITY2_BASE_RANGE = SERENITY2_BASE_RANGE, 
                ENTROPY1_BASE_MANACOST = ENTROPY1_BASE_MANACOST, 
                ENTROPY1_BASE_CASTTIME = ENTROPY1_BASE_CASTTIME, 
                ENTROPY1_BASE_DURATION = ENTROPY1_BASE_DURATION, 
                ENTROPY1_BASE_DAMAGE = ENTROPY1_BASE_DAMAGE, 
                ENTROPY1_BASE_STATS = ENTROPY1_BASE_STATS, 
                ENTROPY1_BASE_RANGE = ENTROPY1_BASE_RANGE, 
                MAGICIANSBRICK_ENABLED = MAGICIANSBRICK_ENABLED, 
                MAGICIANSBRICK_BASE_MANACOST = MAGICIANSBRICK_BASE_MANACOST, 
                MAGICIANSBRICK_BASE_CASTTIME = MAGICIANSBRICK_BASE_CASTTIME, 
                MAGICIANSBRICK_BASE_DURATION = MAGICIANSBRICK_BASE_DURATION, 
                MAGICIANSBRICK_BASE_DAMAGE = MAGICIANSBRICK_BASE_DAMAGE, 
                MAGICIANSBRICK_BASE_STATS = MAGICIANSBRICK_BASE_STATS,
                MAGICIANSBRICK_BASE_RANGE = MAGICIANSBRICK_BASE_RANGE,
            }, playerIn);
        }
    }

}
