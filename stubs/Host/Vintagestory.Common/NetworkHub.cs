// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    /// <summary>Joins the server's and the client's channels of one name: a sent message goes through protobuf-net to the other side's handler.</summary>
    public class NetworkHub
    {
        public readonly Dictionary<string, ServerChannel> ServerChannels = new Dictionary<string, ServerChannel>();
        public readonly Dictionary<string, ClientChannel> ClientChannels = new Dictionary<string, ClientChannel>();
        /// <summary>The player whose client the stand-in client is; messages from the client come from it.</summary>
        public Func<IServerPlayer> ClientPlayer;
        public readonly List<string> Log = new List<string>();

        /// <summary>Each side's loaded entity by id, for entity packets.</summary>
        public Func<long, Vintagestory.API.Common.Entities.Entity> ServerEntity, ClientEntity;

        /// <summary>The server's block entity at a position, for block entity packets.</summary>
        public Func<Vintagestory.API.MathTools.BlockPos, Vintagestory.API.Common.BlockEntity> ServerBlockEntity;

        /// <summary>A right click (button 1) on a block: the server runs the block's interaction for the client's player.</summary>
        public void HandInteractionToServer(int mouseButton, Vintagestory.API.Common.BlockSelection blockSel)
        {
            var from = ClientPlayer?.Invoke();
            var world = from?.Entity?.World;
            // Only the start of a right click is run; the game also calls the block's interaction
            // step and stop while the button is held and released.
            if (world == null || blockSel?.Position == null || mouseButton != 1) return;
            world.BlockAccessor.GetBlock(blockSel.Position)?.OnBlockInteractStart(world, from, blockSel);
        }

        internal void BlockEntityPacketToServer(Vintagestory.API.MathTools.BlockPos pos, int packetId, byte[] data)
        {
            Log.Add($"client->server block entity {pos} packet {packetId}");
            var from = ClientPlayer?.Invoke();
            if (from != null) ServerBlockEntity?.Invoke(pos)?.OnReceivedClientPacket(from, packetId, data == null ? null : (byte[])data.Clone());
        }

        /// <summary>The client's block entity at a position, for block entity packets.</summary>
        public Func<Vintagestory.API.MathTools.BlockPos, Vintagestory.API.Common.BlockEntity> ClientBlockEntity;

        internal void BlockEntityPacketToClient(IServerPlayer player, Vintagestory.API.MathTools.BlockPos pos, int packetId, byte[] data)
        {
            Log.Add($"server->client block entity {pos} packet {packetId}");
            var me = ClientPlayer?.Invoke();
            if (player != null && me != null && player.PlayerUID != me.PlayerUID) return;
            ClientBlockEntity?.Invoke(pos)?.OnReceivedServerPacket(packetId, data == null ? null : (byte[])data.Clone());
        }

        internal void EntityPacketToServer(long entityId, int packetId, byte[] data)
        {
            Log.Add($"client->server entity {entityId} packet {packetId}");
            var from = ClientPlayer?.Invoke();
            if (from != null) ServerEntity?.Invoke(entityId)?.OnReceivedClientPacket(from, packetId, data == null ? null : (byte[])data.Clone());
        }

        internal void EntityPacketToClient(IServerPlayer player, long entityId, int packetId, byte[] data)
        {
            Log.Add($"server->client entity {entityId} packet {packetId}");
            var me = ClientPlayer?.Invoke();
            if (player != null && me != null && player.PlayerUID != me.PlayerUID) return;
            ClientEntity?.Invoke(entityId)?.OnReceivedServerPacket(packetId, data == null ? null : (byte[])data.Clone());
        }

        public static T RoundTrip<T>(T message)
        {
            using var ms = new MemoryStream();
            Serializer.Serialize(ms, message);
            ms.Position = 0;
            return Serializer.Deserialize<T>(ms);
        }

        internal void ToClient<T>(string channel, T message, IServerPlayer player)
        {
            Log.Add($"server->client {channel} {typeof(T).Name}");
            var me = ClientPlayer?.Invoke();
            // There is one client here: a packet addressed to any other player is logged and
            // dropped, while a null player or unset ClientPlayer still reaches it.
            if (player != null && me != null && player.PlayerUID != me.PlayerUID) return;
            // Delivery runs inside the send call, so the client's handler has run before
            // SendPacket returns; in the game the packet arrives later over the network.
            if (ClientChannels.TryGetValue(channel, out var ch)) ch.Receive(RoundTrip(message));
        }

        internal void ToServer<T>(string channel, T message)
        {
            Log.Add($"client->server {channel} {typeof(T).Name}");
            // The sender is always the one client's player, null when ClientPlayer is unset,
            // unlike the game, where it is the player whose connection sent the packet.
            if (ServerChannels.TryGetValue(channel, out var ch)) ch.Receive(ClientPlayer?.Invoke(), RoundTrip(message));
        }

        public class ServerChannel : IServerNetworkChannel
        {
            readonly NetworkHub hub;
            readonly Func<IServerPlayer[]> onlinePlayers;
            public readonly List<Type> MessageTypes = new List<Type>();
            public readonly Dictionary<Type, Delegate> Handlers = new Dictionary<Type, Delegate>();
            public string ChannelName { get; }

            public ServerChannel(NetworkHub hub, string name, Func<IServerPlayer[]> onlinePlayers) { this.hub = hub; ChannelName = name; this.onlinePlayers = onlinePlayers; }

            public IServerNetworkChannel RegisterMessageType(Type type) { MessageTypes.Add(type); return this; }
            public IServerNetworkChannel RegisterMessageType<T>() => RegisterMessageType(typeof(T));
            INetworkChannel INetworkChannel.RegisterMessageType(Type type) => RegisterMessageType(type);
            INetworkChannel INetworkChannel.RegisterMessageType<T>() => RegisterMessageType<T>();
            public IServerNetworkChannel SetMessageHandler<T>(NetworkClientMessageHandler<T> handler) { Handlers[typeof(T)] = handler; return this; }

            void CheckType(Type t) { if (!MessageTypes.Contains(t)) throw new ArgumentException("Message type " + t.Name + " is not registered on channel " + ChannelName); }

            public void SendPacket<T>(T message, params IServerPlayer[] players)
            {
                CheckType(typeof(T));
                foreach (var p in players) hub.ToClient(ChannelName, message, p);
            }

            public void SendPacket<T>(T message, IServerPlayer player) => SendPacket(message, new[] { player });

            public void BroadcastPacket<T>(T message, params IServerPlayer[] exceptPlayers)
            {
                CheckType(typeof(T));
                foreach (var p in onlinePlayers()) if (Array.IndexOf(exceptPlayers ?? new IServerPlayer[0], p) < 0) hub.ToClient(ChannelName, message, p);
            }

            internal void Receive<T>(IServerPlayer from, T message)
            {
                if (Handlers.TryGetValue(typeof(T), out var h)) ((NetworkClientMessageHandler<T>)h)(from, message);
            }
        }

        public class ClientChannel : IClientNetworkChannel
        {
            readonly NetworkHub hub;
            public readonly List<Type> MessageTypes = new List<Type>();
            public readonly Dictionary<Type, Delegate> Handlers = new Dictionary<Type, Delegate>();
            public string ChannelName { get; }
            public bool Connected => hub.ServerChannels.ContainsKey(ChannelName);

            public ClientChannel(NetworkHub hub, string name) { this.hub = hub; ChannelName = name; }

            public IClientNetworkChannel RegisterMessageType(Type type) { MessageTypes.Add(type); return this; }
            public IClientNetworkChannel RegisterMessageType<T>() => RegisterMessageType(typeof(T));
            INetworkChannel INetworkChannel.RegisterMessageType(Type type) => RegisterMessageType(type);
            INetworkChannel INetworkChannel.RegisterMessageType<T>() => RegisterMessageType<T>();
            public IClientNetworkChannel SetMessageHandler<T>(NetworkServerMessageHandler<T> handler) { Handlers[typeof(T)] = handler; return this; }

            public void SendPacket<T>(T message)
            {
                if (!MessageTypes.Contains(typeof(T))) throw new ArgumentException("Message type " + typeof(T).Name + " is not registered on channel " + ChannelName);
                hub.ToServer(ChannelName, message);
            }

            internal void Receive<T>(T message)
            {
                if (Handlers.TryGetValue(typeof(T), out var h)) ((NetworkServerMessageHandler<T>)h)(message);
            }
        }
    }
}
