/*
 * Wires the panel mod on both sides. The server loads its config and sends it to each joining
 * player over a shared channel. The client keeps the received copy and builds panels from it. The
 * client also loads its own settings file, opens the panel on join when ShowOnLoad is set, and
 * toggles it with a hotkey. On the client, ServerConfig exists only after the packet arrives.
 */
using VSServerPanel.Gui;
using VSServerPanel.System.LoadedConfigs;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace VSServerPanel;

public class VsServerPanelMod : ModSystem
{
    public ICoreClientAPI CoreClientApi;
    private IClientNetworkChannel _clientChannel;
    public ICoreServerAPI CoreServerApi;
    private IServerNetworkChannel _serverNetworkChannel;
    private GuiServerPanel _serverPanel;

    // Configs
    private const string ConfigFolder = "VsServerPanel";
    public LoadedServerConfig ServerConfig { get; private set; }
    private string ServerFilename => $"{ConfigFolder}/VSServerPanelServerConfig.json";
    public LoadedClientConfig ClientConfig { get; private set; }
    private string ClientFilename => $"{ConfigFolder}/VSServerPanelClientConfig.json";

    /// <summary>
    /// Runs on both sides, so the channel and its message type are registered identically for the
    /// send and receive handlers below.
    /// </summary>
    public override void Start(ICoreAPI api)
    {
        // Register of the server -> client communications
        api
            .Network.RegisterChannel("ServerConfigChannel")
            .RegisterMessageType(typeof(ServerConfigPacket));
    }

    public override void StartClientSide(ICoreClientAPI capi)
    {
        CoreClientApi = capi;

        // Load your client side config here
        try
        {
            // A missing file gives null and is replaced by saved defaults; any exception while
            // loading keeps defaults without writing a file.
            var config = capi.LoadModConfig<LoadedClientConfig>(ClientFilename);
            if (config == null)
            {
                config = new LoadedClientConfig();
                capi.StoreModConfig(config, ClientFilename);
            }

            ClientConfig = config;
        }
        catch
        {
            ClientConfig = new LoadedClientConfig();
        }

        base.StartClientSide(capi);
        _clientChannel = capi.Network.GetChannel("ServerConfigChannel");
        // Each received packet replaces ServerConfig on this client.
        _clientChannel.SetMessageHandler<ServerConfigPacket>(OnReceiveServerConfig);

        // Register a hotkey to toggle the panel.
        capi.Input.RegisterHotKey("VSServerPanel", "Toggle the VS Server Panel UI", GlKeys.Home,
            HotkeyType.CharacterControls);
        capi.Input.SetHotKeyHandler("VSServerPanel", ToggleGui);

        capi.Event.PlayerJoin += TryToggleUi;
    }

    public override void StartServerSide(ICoreServerAPI sapi)
    {
        CoreServerApi = sapi;
        // Load your server side config here, create if doesn't exist
        try
        {
            var config = sapi.LoadModConfig<LoadedServerConfig>(ServerFilename);
            if (config == null)
            {
                config = new LoadedServerConfig();
                sapi.StoreModConfig(config, ServerFilename);
            }

            ServerConfig = config;
            // The loaded config is written back, so the file is rewritten from the object even
            // when it already existed.
            sapi.StoreModConfig(ServerConfig, ServerFilename);
        }
        catch
        {
            ServerConfig = new LoadedServerConfig();
        }

        _serverNetworkChannel = sapi.Network.GetChannel("ServerConfigChannel");
        // Every joining player gets the full config in one packet.
        sapi.Event.PlayerJoin += SendServerConfig;
    }

    private void SendServerConfig(IServerPlayer player)
    {
        // Send the server configuration to the client
        var serverConfigPacket = new ServerConfigPacket
        {
            ServerName = ServerConfig.ServerName,
            ServerDescription = ServerConfig.ServerDescription,
            Rules = ServerConfig.Rules,
            DisableAllSocials = ServerConfig.DisableAllSocials,
            NoSocialsText = ServerConfig.NoSocialsText,
            Socials = ServerConfig.Socials,
            ActiveSocials = ServerConfig.ActiveSocials
        };
        _serverNetworkChannel.SendPacket(serverConfigPacket, player);
    }

    private void OnReceiveServerConfig(ServerConfigPacket packet)
    {
        // The packet's arrays and dictionaries are used as received, and the client never saves
        // this config to disk.
        var serverConfig = new LoadedServerConfig
        {
            ServerName = packet.ServerName,
            ServerDescription = packet.ServerDescription,
            Rules = packet.Rules,
            DisableAllSocials = packet.DisableAllSocials,
            NoSocialsText = packet.NoSocialsText,
            Socials = packet.Socials,
            ActiveSocials = packet.ActiveSocials
        };
        ServerConfig = serverConfig;
    }

    private void TryToggleUi(IClientPlayer player)
    {
        // Only show the panel for the local player
        if (player != CoreClientApi.World.Player) return;

        // Open the ui
        var ui = new GuiServerPanel(CoreClientApi);
        _serverPanel = ui;
        // The panel is kept in _serverPanel even when not opened, so the hotkey handler can check
        // and close it.
        if (ClientConfig.ShowOnLoad.Equals(true)) ui.TryOpen();
    }

    private bool ToggleGui(KeyCombination comb)
    {
        if (_serverPanel != null && _serverPanel.IsOpened())
        {
            _serverPanel.TryClose();
        }
        else
        {
            // A new panel is built on every open, so it shows the latest received config and
            // starts on the Description tab.
            _serverPanel = new GuiServerPanel(CoreClientApi);
            _serverPanel.TryOpen();
        }

        return true;
    }

    public void UpdateClientConfig(ICoreClientAPI capi)
    {
        // Called by the panel's startup toggle after it flips ShowOnLoad.
        capi.StoreModConfig(ClientConfig, ClientFilename);
    }
}
