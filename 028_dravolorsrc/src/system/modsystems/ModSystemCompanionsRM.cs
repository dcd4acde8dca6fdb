/*
 * Ties companions to player sessions on the server. A disconnecting player is handed to
 * CompanionManagerRM.HandlePlayerDisconnect, and a player who is now playing is passed to
 * RestoreSavedCompanion. Both events are logged with the player's name first.
 */
using Vintagestory.API.Server;

namespace dravolor.src.system.modsystems {
    public class ModSystemCompanionsRM :Vintagestory.API.Common.ModSystem {
        public override void StartServerSide(ICoreServerAPI sapi) {
            base.StartServerSide(sapi);

            // The handlers are added once at server start, and each ignores a null player before
            // logging.
            sapi.Event.PlayerDisconnect += OnPlayerDisconnect;
            sapi.Event.PlayerNowPlaying += OnPlayerNowPlaying;
        }
        private void OnPlayerDisconnect(IServerPlayer player) {
            if (player == null) { return; }
            RMReferences.Logger($"-------- Player disconnect: {player.PlayerName}");
            common.entity.companion.CompanionManagerRM.HandlePlayerDisconnect(player);
        }

        private void OnPlayerNowPlaying(IServerPlayer player) {
            if (player == null) { return; }
            RMReferences.Logger($"-------- Player login: {player.PlayerName}");
            common.entity.companion.CompanionManagerRM.RestoreSavedCompanion(player);
        }



    }
}
