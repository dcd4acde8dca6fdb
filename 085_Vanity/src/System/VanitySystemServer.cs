/*
 * Relays gear-visibility choices between clients. Each client's full state is masked by the
 * server's permissions, stored by player UID and broadcast to the other players. Single-slot
 * changes are checked against the same permissions and relayed only when they alter the stored
 * state. A player entering play first receives the permissions, then every other online player's
 * stored state.
 */
using System.Collections.Generic;
using Vanity.Data;
using Vanity.Net;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Vanity.System {

    internal sealed class VanitySystemServer {

        private readonly ICoreServerAPI api;

        private readonly VanityPermissions serverPermissions;
        /// <summary>
        /// An entry lives from a player's first state packet until that player disconnects.
        /// </summary>
        private readonly Dictionary<string, VanityState> playerStates = [];

        private readonly IServerNetworkChannel channel;

        public VanitySystemServer (ICoreServerAPI api) {
            this.api = api;
            serverPermissions = VanityPermissions.FromFile(api, "Vanity-Server.json");
            channel = api.Network.RegisterChannel(VanitySystem.ModId)
                .RegisterMessageType<VanityStatePacket>()
                .RegisterMessageType<VanitySlotPacket>()
                .RegisterMessageType<VanityPermissionsPacket>()
                .SetMessageHandler<VanityStatePacket>(HandleVanityStatePacket)
                .SetMessageHandler<VanitySlotPacket>(HandleVanitySlotPacket);
            api.Event.PlayerNowPlaying += OnPlayerNowPlaying;
            api.Event.PlayerDisconnect += OnPlayerDisconnect;
        }

        private void OnPlayerNowPlaying (IServerPlayer player) {
            channel.SendPacket(new VanityPermissionsPacket {
                Permissions = serverPermissions
            }, player);
            // send existing player states
            string joinedPlayerUID = player.PlayerUID;
            foreach (IPlayer onlinePlayer in api.World.AllOnlinePlayers) {
                string playerUID = onlinePlayer.PlayerUID;
                // Skips the joining player and any online player who has not yet sent a state.
                if (playerUID == joinedPlayerUID || !playerStates.TryGetValue(playerUID, out VanityState state)) {
                    continue;
                }
                channel.SendPacket(new VanityStatePacket {
                    PlayerUID = playerUID,
                    State = state
                }, player);
            }
        }

        private void OnPlayerDisconnect (IServerPlayer player) {
            _ = playerStates.Remove(player.PlayerUID);
        }

        private void HandleVanityStatePacket (IServerPlayer player, VanityStatePacket packet) {
            string playerUID = player.PlayerUID;
            VanityState state = packet.State;
            // The mask is applied before storing and rebroadcasting, so both the stored copy and
            // the relayed copy reflect the server's permissions.
            state.ApplyPermissionsMask(serverPermissions);
            playerStates[playerUID] = state;
            // The sender is passed as the excluded player, since it already has this state.
            channel.BroadcastPacket(new VanityStatePacket {
                PlayerUID = playerUID,
                State = state
            }, player);
        }

        private void HandleVanitySlotPacket (IServerPlayer player, VanitySlotPacket packet) {
            EquipmentSlot slot = packet.Slot;
            // A disallowed slot is dropped silently, and the client gets no reply.
            if (!serverPermissions.CanSetSlotVisibility(slot)) {
                return;
            }
            string playerUID = player.PlayerUID;
            bool visible = packet.Visible;
            // Takes effect only after the player has sent a full state, and only when the value
            // actually changes.
            if (playerStates.TryGetValue(playerUID, out VanityState state) && state.SetSlotVisible(slot, visible)) {
                channel.BroadcastPacket(new VanitySlotPacket {
                    PlayerUID = playerUID,
                    Slot = slot,
                    Visible = visible
                }, player);
            }
        }
    }
}
