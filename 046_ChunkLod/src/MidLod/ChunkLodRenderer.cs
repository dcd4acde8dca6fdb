using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.Client.NoObf;

namespace ChunkLod.MidLod;

/// <summary>
/// Keeps one low-detail terrain mesh per received chunk, built from the 32×32 height grid at the
/// active grid resolution and coloured with the chunk's dominant colour, and draws the meshes of the
/// chunks beyond the normal view distance.
/// </summary>
public class ChunkLodRenderer : IRenderer
{
    const int StoreGrid = ChunkLodServer.STORE_GRID;

    readonly ChunkLodModSystem mod;
    readonly ICoreClientAPI capi;
    readonly Dictionary<(int x, int z), ChunkLodPacket> chunks = new();
    readonly Dictionary<(int x, int z), MeshRef> meshes = new();
    int grid = 8;

    public double RenderOrder => 0.36;
    public int RenderRange => int.MaxValue;

    public int ActiveGrid => grid;
    public int ChunkCount => meshes.Count;
    public bool HasChunk(int chunkX, int chunkZ) => meshes.ContainsKey((chunkX, chunkZ));

    public ChunkLodRenderer(ChunkLodModSystem mod, ICoreClientAPI capi)
    {
        this.mod = mod;
        this.capi = capi;
        capi.Event.RegisterRenderer(this, EnumRenderStage.Opaque, "chunklod");
    }

    /// <summary>Sets the quads per chunk side (held to 1..32) and rebuilds every mesh at it.</summary>
    public void SetActiveGrid(int grid)
    {
        int g = Math.Clamp(grid, 1, StoreGrid);
        if (g == this.grid && meshes.Count > 0) return;
        this.grid = g;
        foreach (var packet in new List<ChunkLodPacket>(chunks.Values)) BuildChunk(packet);
    }

    public void BuildChunkBatch(ChunkLodPacket[] packets)
    {
        foreach (var packet in packets) if (packet != null) BuildChunk(packet);
    }

    /// <summary>Builds (or replaces) the chunk's mesh; a packet without a full height grid is dropped.</summary>
    public void BuildChunk(ChunkLodPacket packet)
    {
        if (packet.QuadHeights == null || packet.QuadHeights.Length < StoreGrid * StoreGrid) return;
        var key = (packet.ChunkX, packet.ChunkZ);
        var mesh = BuildMesh(packet);
        if (meshes.TryGetValue(key, out var old)) capi.Render.DeleteMesh(old);
        chunks[key] = packet;
        meshes[key] = capi.Render.UploadMesh(mesh);
    }

    /// <summary>A grid×grid quad surface over the chunk: corner heights sampled from the 32×32 grid, vertex positions relative to the chunk's origin.</summary>
    public MeshData BuildMesh(ChunkLodPacket packet)
    {
        int n = grid + 1;
        float cell = (float)StoreGrid / grid;
        var mesh = new MeshData(n * n, grid * grid * 6, false, false, true, false);
        int color = 255 << 24 | packet.ColorB << 16 | packet.ColorG << 8 | packet.ColorR;
        for (int z = 0; z < n; z++)
            for (int x = 0; x < n; x++)
            {
                int sx = Math.Min((int)(x * cell), StoreGrid - 1);
                int sz = Math.Min((int)(z * cell), StoreGrid - 1);
                mesh.AddVertexSkipTex(x * cell, packet.QuadHeights[sz * StoreGrid + sx], z * cell, color);
            }
        for (int z = 0; z < grid; z++)
            for (int x = 0; x < grid; x++)
            {
                int i = z * n + x;
                mesh.AddIndex(i); mesh.AddIndex(i + n); mesh.AddIndex(i + 1);
                mesh.AddIndex(i + 1); mesh.AddIndex(i + n); mesh.AddIndex(i + n + 1);
            }
        return mesh;
    }

    public void UnloadChunk(int chunkX, int chunkZ)
    {
        if (meshes.Remove((chunkX, chunkZ), out var mesh)) capi.Render.DeleteMesh(mesh);
        chunks.Remove((chunkX, chunkZ));
    }

    /// <summary>Draws the chunks farther than the normal view distance and within the LOD distance.</summary>
    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        var config = mod.Client?.Config;
        var pos = capi.World.Player?.Entity?.Pos;
        if (config == null || !config.Enabled || pos == null) return;
        foreach (var (key, mesh) in meshes)
        {
            double dx = key.x * StoreGrid + StoreGrid / 2.0 - pos.X;
            double dz = key.z * StoreGrid + StoreGrid / 2.0 - pos.Z;
            double dist = Math.Sqrt(dx * dx + dz * dz);
            if (dist <= ClientSettings.ViewDistance || dist > config.MaxViewDistance) continue;
            capi.Render.RenderMesh(mesh);
        }
    }

    public void Dispose()
    {
        capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
        foreach (var mesh in meshes.Values) capi.Render.DeleteMesh(mesh);
        meshes.Clear();
        chunks.Clear();
    }
}
