/*
 * Takes a PCSyncSpellConfigsAtLoginSettingsAlteration message from a player; the empty method body
 * leaves all state unchanged.
 */
using Vintagestory.API.Common;

namespace dravolor.src.system;

public partial class NetworkMessageRM
{
    public static void ServerPacketSyncSpellConfigsAtLoginSettingsAlteration(IPlayer fromPlayer, PCSyncSpellConfigsAtLoginSettingsAlteration networkMessage)
    {
    }
}
