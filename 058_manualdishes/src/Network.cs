/*
 * Owns one named channel that carries two packets. The first is an empty wash request from client
 * to server, handled by WashDish.OnWashRequest. The second is an animation start/stop flag,
 * handled by Animation.OnAnimationRequest. The channels live in static fields set by the start
 * methods, and every send returns silently until the client channel exists or after Dispose clears
 * it.
 */
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace manualdishes;

public static class Network
{
    // ---------------- packets ----------------

    [ProtoContract]
    public sealed class WashDishRequestPacket
    {
    }

    [ProtoContract]
    public sealed class DishwashAnimationPacket
    {
        [ProtoMember(1)]
        public bool Start { get; set; }
    }

    // ---------------- network state ----------------

    private const string ChannelName = "manualdishes";

    private static IClientNetworkChannel? clientChannel;
    private static IServerNetworkChannel? serverChannel;

    public static void StartClientSide(ICoreClientAPI capi)
    {
        if (capi == null) return;

        // Message types are registered in the same order as on the server, because the game
        // matches packet types across sides by registration order.
        clientChannel = capi.Network
            .RegisterChannel(ChannelName)
            .RegisterMessageType<WashDishRequestPacket>()
            .RegisterMessageType<DishwashAnimationPacket>();
    }

    public static void StartServerSide(ICoreServerAPI sapi)
    {
        if (sapi == null) return;

        serverChannel = sapi.Network
            .RegisterChannel(ChannelName)
            .RegisterMessageType<WashDishRequestPacket>()
            .RegisterMessageType<DishwashAnimationPacket>()
            .SetMessageHandler<WashDishRequestPacket>(WashDish.OnWashRequest)
            .SetMessageHandler<DishwashAnimationPacket>(Animation.OnAnimationRequest);
    }

    public static void SendWashRequest(ICoreClientAPI capi)
    {
        if (capi == null) return;
        if (clientChannel == null) return;

        // Triple check conditions before sending
        if (!AvailableContainers.IsLookingAtWater(capi)) return;

        // Only the water target is rechecked here; the held item was checked by CanWashNow when
        // the button was pressed.
        clientChannel.SendPacket(new WashDishRequestPacket());
    }

    public static void Dispose()
    {
        clientChannel = null;
        serverChannel = null;
    }

    public static void SendDishwashAnimation(ICoreClientAPI capi, bool start)
    {
        if (capi == null) return;
        if (clientChannel == null) return;

        clientChannel.SendPacket(new DishwashAnimationPacket { Start = start });
    }
}
