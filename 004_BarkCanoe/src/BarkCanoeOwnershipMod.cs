/*
 * Relays passenger paddling between clients and the server over one network channel. Input packets
 * go from client to server, and sync packets go from server to clients. Each handler finds the
 * canoe by the packet's EntityId and passes the data to that canoe's EntityBehaviorCanoeOwnership.
 * Packets for an entity that isn't loaded, or that lacks that behavior, are dropped.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using System.Linq;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using ProtoBuf;

namespace BarkCanoe
{
    public class BarkCanoeOwnershipMod : ModSystem
    {
        /// <summary>
        /// Stored in Start so the client handler, which receives only the packet, can reach the
        /// client world.
        /// </summary>
        private ICoreAPI api;
        private IClientNetworkChannel clientChannel;
        private IServerNetworkChannel serverChannel;
        public const string ChannelName = "barkcanoe_paddling";

        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            this.api = api;

            // Register entity behaviors
            api.RegisterEntityBehaviorClass("canoeownership", typeof(EntityBehaviorCanoeOwnership));

            // Register network channel and handlers for passenger input (client <-> server sync)
            if (api.Side == EnumAppSide.Client)
            {
                // Both sides register the two packet types in the same order so their message ids
                // match, even though the client handles only the sync packet.
                clientChannel = (api as ICoreClientAPI).Network.RegisterChannel(ChannelName).RegisterMessageType(typeof(PassengerPaddlingPacket)).RegisterMessageType(typeof(PassengerPaddlingSyncPacket)).SetMessageHandler<PassengerPaddlingSyncPacket>(OnClientReceivePaddlingSync);
            }
            else
            {
                serverChannel = (api as Vintagestory.API.Server.ICoreServerAPI).Network.RegisterChannel(ChannelName).RegisterMessageType(typeof(PassengerPaddlingPacket)).RegisterMessageType(typeof(PassengerPaddlingSyncPacket)).SetMessageHandler<PassengerPaddlingPacket>(OnServerReceivePaddling);
            }
        }

        /// <summary>
        /// Client receives paddling sync from server (server updates passenger paddling states; clients should know)
        /// </summary>
        private void OnClientReceivePaddlingSync(PassengerPaddlingSyncPacket packet)
        {
            var clientApi = api as ICoreClientAPI;
            if (clientApi == null) return;

            var entity = clientApi.World.GetEntityById(packet.EntityId);
            if (entity != null)
            {
                var behavior = entity.GetBehavior<EntityBehaviorCanoeOwnership>();
                if (behavior != null) {
                    behavior.ReceivePaddlingSyncFromServer(packet);
                }
            }
        }

        /// <summary>
        /// Server receives passenger paddling input from client.
        /// </summary>
        private void OnServerReceivePaddling(IServerPlayer fromPlayer, PassengerPaddlingPacket packet)
        {
            // Route to the canoe entity's behavior for processing
            var entity = fromPlayer.Entity.World.GetEntityById(packet.EntityId);
            if (entity != null)
            {
                var behavior = entity.GetBehavior<EntityBehaviorCanoeOwnership>();
                if (behavior != null) {
                    // The passenger id comes from the sending player's own entity, not from the
                    // packet's PlayerId, so a client can set paddling only for itself.
                    behavior.SetPassengerPaddling(fromPlayer.Entity.EntityId, packet.Direction);
                }
            }
        }

    }

}
