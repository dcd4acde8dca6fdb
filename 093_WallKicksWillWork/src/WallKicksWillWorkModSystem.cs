/*
 * Loads WallKickConfig from the mod config file into a static shared with the kick logic, writing
 * it back and falling back to defaults when missing or unreadable. The server sends its copy to
 * each joining player over the "wallkick_config" channel, and the client replaces its own copy on
 * receipt and starts the kick logic once block textures are loaded. Dispose clears both.
 */
using System;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace WallKicksWillWork;

public class WallKicksWillWorkModSystem : ModSystem
{
    public static WallKickConfig config;

    public override void Start(ICoreAPI api)
    {
        TryToLoadConfig(api);
    }

    private void TryToLoadConfig(ICoreAPI api)
    {
        try
        {
            Mod.Logger.Debug("Loading Config");
            config = api.LoadModConfig<WallKickConfig>("WallKickConfig.json");

            if (config == null)
            {
                Mod.Logger.Debug("Creating new config file");
                config = new();
            }

            // Writing back creates the file with defaults when it was missing.
            api.StoreModConfig(config, "WallKickConfig.json");
        }
        catch (Exception ex)
        {
            Mod.Logger.Error("Could not load config! Loading default settings instead.");
            Mod.Logger.Error(ex);
            config = new();
        }
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
        base.StartClientSide(api);
        // Start normally loaded the config already; it is reloaded only if it is still null.
        if (config == null) TryToLoadConfig(api);

        IClientNetworkChannel clientChannel = api.Network
            .RegisterChannel("wallkick_config")
            .RegisterMessageType<WallKickConfig>();

        // The server's copy replaces the local one, and the kick logic reads it on every tick.
        clientChannel.SetMessageHandler<WallKickConfig>(
            config => OnConfigReceived(config, api)
        );

        api.Event.BlockTexturesLoaded += () =>
        {
            WallKick.Init(api);
        };

    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        base.StartServerSide(api);
        if (config == null) TryToLoadConfig(api);

        IServerNetworkChannel serverChannel =
            api.Network
                .RegisterChannel("wallkick_config")
                .RegisterMessageType<WallKickConfig>();

        api.Event.PlayerJoin += player =>
        {
            // Each joining player gets the server's settings, overriding their local file.
            serverChannel.SendPacket(config, player);
        };
    }

    private void OnConfigReceived(WallKickConfig cfg, ICoreAPI api)
    {
        config = cfg;

        api.Logger.Chat("Hello world");

    }

    public override void Dispose()
    {
        // Clearing the static and the kick logic's instance lets a later start load everything
        // again.
        config = null;
        WallKick.Shutdown();
    }
}
