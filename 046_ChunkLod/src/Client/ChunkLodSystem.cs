using System;
using ChunkLod.MidLod;
using Vintagestory.API.Client;

namespace ChunkLod.Client;

/// <summary>The client's far-view settings, kept in ModConfig/ChunkLodClient.json.</summary>
public class ChunkLodClientConfig
{
    public bool Enabled { get; set; } = true;
    /// <summary>Quads per chunk side of the distant terrain mesh (1 to 32).</summary>
    public int LodGrid { get; set; } = 8;
    /// <summary>How far, in blocks, the server streams LOD chunks.</summary>
    public int MaxViewDistance { get; set; } = ChunkLodServer.DEFAULT_MAX_BLOCKS;
}

/// <summary>
/// Client side of the far view: loads the client config and, once the world is in (the mod's Client
/// is assigned by then, which ChunkLodClient needs), starts the receiver and renderer and tells the
/// server this player's settings.
/// </summary>
public class ChunkLodSystem : IDisposable
{
    public const string ConfigFile = "ChunkLodClient.json";

    readonly ChunkLodModSystem mod;
    readonly ICoreClientAPI capi;

    public ChunkLodClientConfig Config { get; }
    public ChunkLodClient Receiver { get; private set; }

    public ChunkLodSystem(ChunkLodModSystem mod, ICoreClientAPI capi)
    {
        this.mod = mod;
        this.capi = capi;
        Config = capi.LoadModConfig<ChunkLodClientConfig>(ConfigFile) ?? new ChunkLodClientConfig();
        capi.StoreModConfig(Config, ConfigFile);
        capi.Event.LevelFinalize += OnLevelFinalize;
    }

    void OnLevelFinalize()
    {
        Receiver ??= new ChunkLodClient(mod, capi);
        SendConfig();
    }

    /// <summary>Tells the server whether and how far to stream LOD chunks to this player.</summary>
    public void SendConfig()
    {
        capi.Network.GetChannel(ChunkLodModSystem.MOD_CHANNEL_NAME).SendPacket(new ChunkLodConfigPacket
        {
            Enabled = Config.Enabled,
            MaxViewDistance = Config.MaxViewDistance
        });
    }

    public void Dispose()
    {
        capi.Event.LevelFinalize -= OnLevelFinalize;
        Receiver?.Dispose();
        Receiver = null;
    }
}
