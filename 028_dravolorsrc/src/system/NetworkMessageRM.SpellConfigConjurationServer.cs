/*
 * Adds a server-side handler for a conjuration spell-config login-sync packet to the shared
 * message class.
 */
using dravolor;
using Vintagestory.API.Common;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {

        /// <summary>
        /// Takes the sending player and the received message, and its body reads and changes no
        /// state.
        /// </summary>
        public static void ServerPacketSyncSpellConfigsAtLoginSettingsConjuration(IPlayer fromPlayer, PCSyncSpellConfigsAtLoginSettingsConjuration networkMessage)
        {

        }


    }
}
