/*
 * Registers the mod's block, block entity and collectible behavior classes on both sides, loads
 * config in Start and asset-driven registries once assets exist, then wires side-specific parts.
 * On the client, a 500 ms tick opens, refreshes or closes the buffs HUD depending on whether the
 * local player has an active stew effect. ShowBlockInfoDialog renders a block entity's info text
 * into a single reused popup. Server-to-client config sync runs only when EnableServerConfigSync
 * is set, and server chunk logging attaches only when the LogChunkRetention flag is on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace EternalStew;

public class EternalStewSystem : ModSystem
{
    private GuiHudEternalStewBuffs stewHud;
    private ICoreClientAPI capi;
    private ICoreServerAPI sapi;

    private GuiDialogEternalStewInfo infoDialog;

    public override void Start(ICoreAPI api)
    {
        base.Start(api);
        if (EsDebugFlags.LogDebug)
            api.Logger.Notification("[EternalStew] EternalStewSystem.Start() called.");
        // Config is loaded in Start, which runs on both sides before any side-specific setup reads
        // it.
        EsConfig.Load(api);
        // The channel and its packet type are registered here, common to both sides, so
        // StartServerSide and StartClientSide can later fetch it by the same name.
        if (EnableServerConfigSync)
            api.Network.RegisterChannel(NetworkChannelName)
                .RegisterMessageType<EsConfigSyncPacket>();

        // Class names are registered in Start on both sides so that blocks loaded from assets can
        // resolve them.
        api.RegisterBlockClass("BlockEternalStewPot", typeof(BlockEternalStewPot));
        api.RegisterBlockClass("BlockEternalStewStove", typeof(BlockEternalStewStove));
        api.RegisterBlockClass("BlockMealEternalStewBowl", typeof(BlockMealEternalStewBowl));
        api.RegisterBlockEntityClass("BlockEntityEternalStewPot", typeof(BlockEntityEternalStewPot));
        api.RegisterBlockEntityClass("BlockEntityEternalStewStove", typeof(BlockEntityEternalStewStove));
        api.RegisterCollectibleBehaviorClass("EternalStewBowlInfo", typeof(BehaviorEternalStewBowlInfo));
    }

    public override void AssetsLoaded(ICoreAPI api)
    {
        base.AssetsLoaded(api);
        // These registries are loaded here rather than in Start because they need the loaded
        // assets.
        EsVisualTokenRegistry.Load(api);
        EsIngredientResolver.Load(api);
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        base.StartServerSide(api);
        sapi = api;
        if (EnableServerConfigSync)
        {
            serverChannel = api.Network.GetChannel(NetworkChannelName);
            // Each player gets the current server config once they are playing, and the client
            // applies it in OnServerConfigSync.
            api.Event.PlayerNowPlaying += OnPlayerNowPlaying;
        }
        if (EsDebugFlags.LogDebug) api.Logger.Notification("[EternalStew] Server side init OK.");
        // Handlers are subscribed only if the flag is on at startup, and each handler checks the
        // flag again before doing any work.
        if (EsDebugFlags.LogChunkRetention)
        {
            api.Event.ChunkDirty += OnChunkDirty;
            api.Event.ChunkColumnLoaded += OnChunkColumnLoaded;
            api.Event.ChunkColumnUnloaded += OnChunkColumnUnloaded;
        }
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
        base.StartClientSide(api);
        capi = api;
        if (EnableServerConfigSync)
        {
            clientChannel = api.Network.GetChannel(NetworkChannelName);
            clientChannel?.SetMessageHandler<EsConfigSyncPacket>(OnServerConfigSync);
        }
        if (EsDebugFlags.LogDebug) api.Logger.Notification("[EternalStew] Client side init OK.");
        stewHud = new GuiHudEternalStewBuffs(api);
        // The HUD is polled every 500 ms, and the listener id is kept in stewHudTickId.
        stewHudTickId = api.World.RegisterGameTickListener(_ => UpdateStewHud(api), 500);
    }

    // ---------------- config sync (server -> client) ----------------

    private const string NetworkChannelName = "eternalstew";
    /// <summary>
    /// Gates the channel registration, both channel lookups and the join-time packet together.
    /// </summary>
    private static readonly bool EnableServerConfigSync;
    private IServerNetworkChannel serverChannel;
    private IClientNetworkChannel clientChannel;

    private void OnPlayerNowPlaying(IServerPlayer player)
    {
        // A fresh packet is built from EsConfig for each player, and nothing is sent if the
        // channel lookup returned null.
        serverChannel?.SendPacket(EsConfig.ToSyncPacket(), player);
    }

    private void OnServerConfigSync(EsConfigSyncPacket packet)
    {
        EsConfig.ApplySyncedServerConfig(capi, packet);
    }

    /// <summary>
    /// Client-side only: returns quietly without a client world or a block entity at pos. One
    /// dialog instance is reused, with its title and text replaced on later calls, and it is opened
    /// only when not already open.
    /// </summary>
    public void ShowBlockInfoDialog(BlockPos pos, string title, IPlayer player)
    {
        if (capi?.World == null) return;
        BlockEntity be = capi.World.BlockAccessor.GetBlockEntity(pos);
        if (be == null) return;

        StringBuilder sb = new StringBuilder();
        be.GetBlockInfo(player, sb);
        // Trailing newlines from GetBlockInfo are trimmed, and a blank result gets a fixed message
        // so the popup is never empty.
        string text = sb.ToString().TrimEnd();
        if (string.IsNullOrWhiteSpace(text)) text = "No information available.";

        if (infoDialog == null)
            infoDialog = new GuiDialogEternalStewInfo(capi, title, text);
        else
            infoDialog.SetText(title, text);

        if (!infoDialog.IsOpened()) infoDialog.TryOpen();
    }

    long stewHudTickId = -1;

    /// <summary>
    /// The HUD is shown only while a warmth or hunger effect is active, and its text is refreshed
    /// on every tick while open. It is closed once both effects have lapsed.
    /// </summary>
    private void UpdateStewHud(ICoreClientAPI api)
    {
        if (stewHud == null || api?.World == null) return;
        bool hasBuffs = stewHud.HasActiveEffects();
        if (hasBuffs)
        {
            if (!stewHud.IsOpened()) stewHud.TryOpen();
            stewHud.UpdateHud();
        }
        else if (stewHud.IsOpened())
            stewHud.TryClose();
    }

    /// <summary>
    /// Holds the last log time per 3D chunk index, so ChunkDirty messages for one chunk are
    /// throttled to at most one per 2000 ms.
    /// </summary>
    private readonly Dictionary<long, long> chunkRetentionLogMs = new Dictionary<long, long>();
    private const long ChunkRetentionLogIntervalMs = 2000;
    /// <summary>
    /// Holds the 2D column indices that held at least one pot or stove when loaded, and only these
    /// columns produce an unload message.
    /// </summary>
    private readonly HashSet<long> trackedColumns = new HashSet<long>();

    private void OnChunkDirty(Vec3i chunkCoord, IWorldChunk chunk, EnumChunkDirtyReason reason)
    {
        if (!EsDebugFlags.LogChunkRetention || sapi == null || chunk == null) return;
        var tes = chunk.BlockEntities;
        if (tes == null || tes.Count == 0) return;

        int pots = 0, stoves = 0;
        BlockPos firstPot = null, firstStove = null;
        // Counts pots and stoves and keeps the first position of each, in the dictionary's
        // enumeration order, as a sample for the log line.
        foreach (var kv in tes)
        {
            if (kv.Value is BlockEntityEternalStewPot) { pots++; if (firstPot == null) firstPot = kv.Key; }
            else if (kv.Value is BlockEntityEternalStewStove) { stoves++; if (firstStove == null) firstStove = kv.Key; }
        }
        if (pots == 0 && stoves == 0) return;

        long now = sapi.World.ElapsedMilliseconds;
        long key = sapi.WorldManager.ChunkIndex3D(chunkCoord.X, chunkCoord.Y, chunkCoord.Z);
        // For example, after a log at 10000 ms, a dirty event at 11500 is dropped (1500 < 2000),
        // while one at 12000 is logged and becomes the new reference time.
        if (chunkRetentionLogMs.TryGetValue(key, out long prev) && now - prev < ChunkRetentionLogIntervalMs) return;
        chunkRetentionLogMs[key] = now;

        string potPos = firstPot == null ? "-" : $"{firstPot.X},{firstPot.Y},{firstPot.Z}";
        string stovePos = firstStove == null ? "-" : $"{firstStove.X},{firstStove.Y},{firstStove.Z}";
        sapi.Logger.Notification("[EternalStew] ChunkDirty reason={0} chunk={1},{2},{3} pots={4} stoves={5} potPos={6} stovePos={7}", reason, chunkCoord.X, chunkCoord.Y, chunkCoord.Z, pots, stoves, potPos, stovePos);
    }

    private void OnChunkColumnLoaded(Vec2i chunkCoord, IWorldChunk[] chunks)
    {
        if (!EsDebugFlags.LogChunkRetention || sapi == null || chunks == null) return;
        int pots = 0, stoves = 0;
        BlockPos firstPot = null, firstStove = null;
        // Totals are summed over every chunk in the column, skipping null or empty chunks.
        foreach (var chunk in chunks)
        {
            if (chunk?.BlockEntities == null || chunk.BlockEntities.Count == 0) continue;
            foreach (var kv in chunk.BlockEntities)
            {
                if (kv.Value is BlockEntityEternalStewPot) { pots++; if (firstPot == null) firstPot = kv.Key; }
                else if (kv.Value is BlockEntityEternalStewStove) { stoves++; if (firstStove == null) firstStove = kv.Key; }
            }
        }
        if (pots == 0 && stoves == 0) return;

        long key = sapi.WorldManager.MapChunkIndex2D(chunkCoord.X, chunkCoord.Y);
        trackedColumns.Add(key);

        string potPos = firstPot == null ? "-" : $"{firstPot.X},{firstPot.Y},{firstPot.Z}";
        string stovePos = firstStove == null ? "-" : $"{firstStove.X},{firstStove.Y},{firstStove.Z}";
        sapi.Logger.Notification("[EternalStew] ChunkColumnLoaded col={0},{1} pots={2} stoves={3} potPos={4} stovePos={5}", chunkCoord.X, chunkCoord.Y, pots, stoves, potPos, stovePos);
    }

    private void OnChunkColumnUnloaded(Vec3i chunkCoord)
    {
        if (!EsDebugFlags.LogChunkRetention || sapi == null) return;
        // The unload event gives a 3D coordinate. Its X and Z form the column key, matching the
        // index the load handler built from its 2D X and Y.
        long key = sapi.WorldManager.MapChunkIndex2D(chunkCoord.X, chunkCoord.Z);
        if (!trackedColumns.Contains(key)) return;
        // Removing the key means each load of a column produces at most one unload message.
        trackedColumns.Remove(key);
        sapi.Logger.Notification("[EternalStew] ChunkColumnUnloaded col={0},{1}", chunkCoord.X, chunkCoord.Z);
    }
}
