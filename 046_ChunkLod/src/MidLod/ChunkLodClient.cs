/*
 * Receives chunk level-of-detail messages on the mod channel and passes them to a renderer that
 * builds or removes per-chunk geometry. The constructor creates the renderer and applies the
 * configured grid before it hooks the packet, batch and unload handlers. Build messages are
 * dropped while the client config is disabled, but unload messages are still applied. A running
 * count of received chunks is only reported in the log on dispose.
 */
using System;
using OpenTK.Graphics.OpenGL;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;


namespace ChunkLod.MidLod;

public class ChunkLodClient : IDisposable
{
    readonly ChunkLodModSystem mod;
    readonly ICoreClientAPI capi;
    readonly ChunkLodRenderer renderer;
    private int totalReceived = 0;

    public ChunkLodClient(ChunkLodModSystem mod, ICoreClientAPI capi)
    {
        this.mod = mod;
        this.capi = capi;

        renderer = new ChunkLodRenderer(mod, capi);
        // Reads the config through mod.Client, so that property must already be non-null with a
        // Config when this is constructed.
        renderer.SetActiveGrid(mod.Client.Config.LodGrid);
        mod.Mod.Logger.Notification("[ChunkLod] Client initialized");

        var channel = capi.Network.GetChannel(ChunkLodModSystem.MOD_CHANNEL_NAME);
        channel.SetMessageHandler<ChunkLodPacket>(OnReceiveChunk);
        channel.SetMessageHandler<ChunkLodBatch>(OnReceiveBatch);
        channel.SetMessageHandler<ChunkLodUnload>(OnReceiveUnload);
    }

    public void SetActiveGrid(int grid) => renderer.SetActiveGrid(grid);

    void OnReceiveChunk(ChunkLodPacket packet)
    {
        if (!mod.Client.Config.Enabled) return;
        totalReceived++;
        renderer.BuildChunk(packet);
    }

    void OnReceiveBatch(ChunkLodBatch batch)
    {
        if (!mod.Client.Config.Enabled) return;
        if (batch.Chunks == null)
        {
            mod.Mod.Logger.Warning("[ChunkLod] Received null batch");
            return;
        }
        totalReceived += batch.Chunks.Length;
        renderer.BuildChunkBatch(batch.Chunks);
    }


    void OnReceiveUnload(ChunkLodUnload packet)
    {
        if (packet.ChunkXs == null || packet.ChunkZs == null) return;
        // Mismatched arrays are tolerated: with 3 X values and 2 Z values, only the first 2 pairs
        // are unloaded.
        int len = Math.Min(packet.ChunkXs.Length, packet.ChunkZs.Length);

        for (int i = 0; i < len; i++)
        {
            renderer.UnloadChunk(packet.ChunkXs[i], packet.ChunkZs[i]);
        }
    }


    public void Dispose()
    {
        mod.Mod.Logger.Notification($"[ChunkLod] Client disposing, total received was {totalReceived}");
        renderer?.Dispose();
        GC.SuppressFinalize(this);
    }
}
