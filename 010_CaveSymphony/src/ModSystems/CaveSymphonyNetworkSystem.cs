/*
 * Sets up the quake network channel at mod start on each side by asking QuakeChannel for its
 * per-side instance, with log lines around each call.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using CaveSymphony.Network;

namespace CaveSymphony.ModSystems {
    public class CaveSymphonyNetworkSystem : ModSystem {
        public override void Start(ICoreAPI api) {
            api.Logger.Notification("[CaveSymphony] Start(ICoreAPI) running – registering quake channel");
            QuakeChannel.GetOrCreate(api);
            api.Logger.Notification("[CaveSymphony] Start(ICoreAPI) done – QuakeChannel invoked");
        }

        /// <summary>
        /// Start runs for this side too. If it received the same api object, GetOrCreate reuses
        /// that instance rather than registering the channel a second time.
        /// </summary>
        public override void StartClientSide(ICoreClientAPI api) {
            api.Logger.Notification("[CaveSymphony] StartClientSide(ICoreClientAPI) running – registering quake channel");
            QuakeChannel.GetOrCreate(api);
            api.Logger.Notification("[CaveSymphony] StartClientSide(ICoreClientAPI) done – QuakeChannel invoked");
        }

        public override void StartServerSide(ICoreServerAPI api) {
            api.Logger.Notification("[CaveSymphony] StartServerSide(ICoreServerAPI) running – registering quake channel");
            QuakeChannel.GetOrCreate(api);
            api.Logger.Notification("[CaveSymphony] StartServerSide(ICoreServerAPI) done – QuakeChannel invoked");
        }
    }
}
