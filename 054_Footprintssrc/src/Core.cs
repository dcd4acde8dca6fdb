/*
 * Wires the Footprints mod into the game's startup and shutdown. StartPre loads the side's JSON
 * config, and Start registers the two entity behaviour classes. StartClientSide and
 * StartServerSide each open the same three network channels. The client builds the renderer and
 * tracker and applies server pushes to ConfigClient. The server greets each joining player with
 * the AffectPlayer flag and, when broadcasting is on, the lifespans and surface list. The static
 * fields are shared state read elsewhere; Footprint, for example, reads cApi's calendar,
 * renderer's count and ConfigClient's lifespans.
 */
using Footprints;
using Footprints.src.behaviors.client;
using Footprints.src.behaviors.server;
using Footprints.src.Config;
using Footprints.src.configs;
using Footprints.src.eventsListeners;
using Footprints.src.managers;
using Footprints.src.managers.rendering;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

public class Core : ModSystem
{
    public const string ConfigServerName = "Footprints-Server.json";
    public const string ConfigClientName = "Footprints-Client.json";

    /// <summary>
    /// Filled only on the server side, in StartPre; it stays null on a client that is not also
    /// hosting.
    /// </summary>
    public static ConfigServer ConfigServer { get; set; }
    /// <summary>
    /// Filled only on the client side, in StartPre, before any of the client network handlers below
    /// can run and read it.
    /// </summary>
    public static ConfigClient ConfigClient { get; set; }
    /// <summary>
    /// Static so footprints can read its list size; Dispose nulls it so a later session does not
    /// keep a disposed instance.
    /// </summary>
    public static FootprintRenderer renderer;
    private PlayerFootprintTracker tracker;
    public static ICoreClientAPI cApi;
    public static ICoreServerAPI sApi;
    /// <summary>The server config as last received, kept apart from the live one that the settings page edits.</summary>
    public static ConfigServer OriginalConfigServer { get; set; }
    public static ICoreAPI Api;

    public override void StartClientSide(ICoreClientAPI capi)
    {
        // Stored first because objects built below, and every Footprint, read the calendar and
        // world through this static.
        cApi = capi;
        capi.Network
            .RegisterChannel(PlayerFootprintsSync.FootprintsPlayerToggleChannel)
            .RegisterMessageType(typeof(PlayerFootprintsSync.NetworkApiConfigAffectPlayerMsg));
        capi.Network
            .RegisterChannel(ServerConfigsSync.ServerConfigsSyncChannel)
            .RegisterMessageType(typeof(ServerConfigsSync.NetworkApiConfigServerSync));
        // Each channel is registered with the same message type here and in StartServerSide, so
        // both sides agree on the channel layout.
        ClientServerConfigSync.clientChannel = capi.Network
            .RegisterChannel(ClientServerConfigSync.Channel)
            .RegisterMessageType(typeof(ClientServerConfigSync.NetworkApiConfigClientServerSync))
            .SetMessageHandler<ClientServerConfigSync.NetworkApiConfigClientServerSync>(ClientServerConfigSync.OnClientReceivedConfig);


        renderer = new FootprintRenderer(capi);
        tracker = new PlayerFootprintTracker(capi, renderer);
        capi.Event.BlockChanged += BlockChangeListener.OnBlockChanged;
        // The handler writes into the tracker created just above, so the AffectPlayer value the
        // server sends on join lands on a live object.
        capi.Network.GetChannel(PlayerFootprintsSync.FootprintsPlayerToggleChannel)
            .SetMessageHandler<PlayerFootprintsSync.NetworkApiConfigAffectPlayerMsg>(data =>
            {
                tracker.AffectPlayer = data.value;
            });
        capi.Network.GetChannel(ServerConfigsSync.ServerConfigsSyncChannel)
            .SetMessageHandler<ServerConfigsSync.NetworkApiConfigServerSync>(data =>
            {
                // Only logs the sync status; whether values are copied is decided by the next
                // check.
                if (data.BroadcastServerConfigs == true)
                {
                    capi.Logger.Notification($"[Footprints->ServerConfigsSync] Broadcast of server configs is enabled.");
                    string accepted = ConfigClient.AcceptServerConfig ? "accepted" : "refused";
                    capi.Logger.Notification($"[Footprints->ServerConfigsSync] Configs synchronization status: {accepted}.");

                }
                // Server values overwrite the client's own lifespans and surface list only when
                // the server broadcasts and this client accepts. Footprints read lifespans live,
                // so existing prints are affected too.
                if (data.BroadcastServerConfigs == true && ConfigClient.AcceptServerConfig == true)
                {
                    ConfigClient.PlayerFootprintLifespan = data.PlayerFootprintLifespan;
                    ConfigClient.AnimalFootprintLifespan = data.AnimalFootprintLifespan;
                    ConfigClient.SurfaceMaterials = data.SurfaceMaterials;
                }
            });
    }

    public override void Start(ICoreAPI api)
    {
        base.Start(api);
        Api = api;
        // register the entity behaviors
        api.RegisterEntityBehaviorClass("EntityFootprintsBehavior",
            typeof(EntityFootprintsBehavior));
        api.RegisterEntityBehaviorClass("EntityFootprintsBehaviorSync",
            typeof(EntityFootprintsBehaviorSync));
    }

    public override void StartPre(ICoreAPI api)
    {
        switch (api.Side)
        {
            case EnumAppSide.Server:
                {
                    // Reading the configs
                    ConfigServer = ModConfig.ReadConfig<ConfigServer>(api, ConfigServerName);
                    break;
                }
            case EnumAppSide.Client:
                {
                    ConfigClient = ModConfig.ReadConfig<ConfigClient>(api, ConfigClientName);
                    CompatibilityManager.init(api);
                    TexturesManager.Init();
                    break;
                }
        }
        // Runs on both sides after the side's config has been read.
        if (api.ModLoader.IsModEnabled("configlib"))
        {
            // ConfigLib is available so we can register our settings that are configurable in-game
            new ConfigLibCompatibility(api);
        }
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        sApi = api;
        ClientServerConfigSync.serverChannel = api.Network
            .RegisterChannel(ClientServerConfigSync.Channel)
            .RegisterMessageType(typeof(ClientServerConfigSync.NetworkApiConfigClientServerSync))
            .SetMessageHandler<ClientServerConfigSync.NetworkApiConfigClientServerSync>(ClientServerConfigSync.OnServerReceivedConfig);
        api.Network
            .RegisterChannel(PlayerFootprintsSync.FootprintsPlayerToggleChannel)
            .RegisterMessageType(typeof(PlayerFootprintsSync.NetworkApiConfigAffectPlayerMsg));
        api.Network
            .RegisterChannel(ServerConfigsSync.ServerConfigsSyncChannel)
            .RegisterMessageType(typeof(ServerConfigsSync.NetworkApiConfigServerSync));

        // Kept in static fields so the join handler below and code outside this class can send on
        // them.
        PlayerFootprintsSync.serverChannel = api.Network.GetChannel(PlayerFootprintsSync.FootprintsPlayerToggleChannel);
        ServerConfigsSync.serverChannel = api.Network.GetChannel(ServerConfigsSync.ServerConfigsSyncChannel);

        // Every join gets the AffectPlayer packet. The config packet is sent only when
        // BroadcastServerConfigs is true, and the client applies it only if it also accepts.
        api.Event.PlayerJoin += player =>
        {
            PlayerFootprintsSync.serverChannel.SendPacket(new PlayerFootprintsSync.NetworkApiConfigAffectPlayerMsg
            {
                value = ConfigServer.AffectPlayer
            }, player);

            if (ConfigServer.BroadcastServerConfigs == true)
            {
                ServerConfigsSync.serverChannel.SendPacket(new ServerConfigsSync.NetworkApiConfigServerSync
                {
                    BroadcastServerConfigs = ConfigServer.BroadcastServerConfigs,
                    PlayerFootprintLifespan = ConfigServer.PlayerFootprintLifespan,
                    AnimalFootprintLifespan = ConfigServer.AnimalFootprintLifespan,
                    SurfaceMaterials = ConfigServer.SurfaceMaterials
                }, player);
            }

        };
    }

    public override void Dispose()
    {
        renderer?.Dispose();
        renderer = null;
        tracker?.Dispose();

        FootprintTickManager.Dispose();
        TexturesManager.Dispose();
        UVCoordStorage.Dispose();

        // When StartClientSide never ran, cApi is null and the dereference throws; the empty catch
        // absorbs that so the rest of shutdown is not affected.
        try { cApi.Event.BlockChanged -= BlockChangeListener.OnBlockChanged; } catch { }
    }
}
