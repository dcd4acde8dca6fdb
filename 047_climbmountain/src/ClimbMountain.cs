/*
 * Carries two climb messages on one channel: an empty jump notice from client to server, and a
 * climbing on/off state that can go either way. The server answers a jump by calling
 * VigorReflection.TryConsumeJumpStamina and stores a received state in the player's watched
 * attributes. A client that receives a false state calls MountainClimbing.Stop. Both sides
 * register the same channel name and the same two message types in the same order.
 */
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace climbmountain
{
    /// <summary>
    /// Has no fields; the packet's arrival is the whole message.
    /// </summary>
    [ProtoContract]
    public class ClimbJumpPacket
    {
    }

    [ProtoContract]
    public class ClimbStatePacket
    {
        [ProtoMember(1)]
        public bool Climbing { get; set; }
    }

    internal static class ClimbMountainNetworking
    {
        const string ChannelName = "climbmountain_jump";
        static IClientNetworkChannel clientChannel;
        static IServerNetworkChannel serverChannel;

        public static void InitClient(ICoreClientAPI capi)
        {
            clientChannel = capi.Network.RegisterChannel(ChannelName)
                .RegisterMessageType<ClimbJumpPacket>()
                .RegisterMessageType<ClimbStatePacket>()
                .SetMessageHandler<ClimbStatePacket>(pkt =>
                {
                    // Only false is acted on; a true state arriving at the client is ignored.
                    if (!pkt.Climbing)
                    {
                        MountainClimbing.Stop(capi);
                    }
                });
        }

        public static void InitServer(ICoreServerAPI sapi)
        {
            serverChannel = sapi.Network.RegisterChannel(ChannelName)
                .RegisterMessageType<ClimbJumpPacket>()
                .RegisterMessageType<ClimbStatePacket>()
                .SetMessageHandler<ClimbJumpPacket>((serverPlayer, _pkt) =>
                {
                    VigorReflection.TryConsumeJumpStamina(serverPlayer);
                })
                .SetMessageHandler<ClimbStatePacket>((serverPlayer, pkt) =>
                {
                    EntityPlayer ep = serverPlayer.Entity;
                    SyncedTreeAttribute tree = ep?.WatchedAttributes;
                    if (tree == null) return;
                    // Watched attributes are synced to clients, so other players' clients can see
                    // this entity's climbing state.
                    tree.SetBool("climbmountain:climbing", pkt.Climbing);
                });
        }

        public static void Shutdown()
        {
            clientChannel = null;
            serverChannel = null;
        }

        public static void SendJump(ICoreClientAPI capi)
        {
            // Looks the channel up by name when the cached one is null, as it is before InitClient
            // and after Shutdown.
            var channel = clientChannel ?? capi.Network.GetChannel(ChannelName);
            channel.SendPacket(new ClimbJumpPacket());
        }

        public static void SendClimbState(ICoreClientAPI capi, bool climbing)
        {
            var channel = clientChannel ?? capi.Network.GetChannel(ChannelName);
            channel.SendPacket(new ClimbStatePacket { Climbing = climbing });
        }

        public static void SendClimbStateTo(IServerPlayer player, bool climbing)
        {
            // Does nothing before InitServer or after Shutdown.
            if (serverChannel == null || player == null) return;
            serverChannel.SendPacket(new ClimbStatePacket { Climbing = climbing }, player);
        }
    }
}
