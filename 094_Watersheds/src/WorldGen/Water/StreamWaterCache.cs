/*
 * Supplies a push vector and a width for each stream water block, read from per-chunk-column mod
 * data stored under MODDATA_KEY. On the server, a column's data is decoded into a lock-guarded
 * cache when the column loads and removed when it unloads; a per-column key list makes that
 * removal possible. On the client, a column is decoded on its first query and kept until the
 * player leaves the world. The static TryGet asks the server cache first, then the client cache,
 * then the block entity at that position.
 */
using System.Collections.Concurrent;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Watersheds.BlockEntities;

namespace Watersheds.WorldGen.Water;

public class StreamWaterCache : ModSystem
{
    public const string MODDATA_KEY = "watersheds:streamwater";

    /// <summary>
    /// TryGet reads these static references, so callers need no instance of the system.
    /// </summary>
    private static StreamWaterCache? serverInstance;
    private static StreamWaterCache? clientInstance;

    private ICoreClientAPI? _clientAPI;
    private ICoreServerAPI? _serverAPI;

    /// <summary>
    /// Maps a block position to its push vector and width for every loaded server column. It is
    /// guarded by _serverLock together with _serverColumnKeys.
    /// </summary>
    private readonly Dictionary<(int, int, int), (Vec3d, float)> _serverSideCache = [];
    /// <summary>
    /// Records the keys each column added to _serverSideCache, so unloading a column removes
    /// exactly those entries.
    /// </summary>
    private readonly Dictionary<(int, int), List<(int, int, int)>> _serverColumnKeys = [];
    private readonly Lock _serverLock = new();
    /// <summary>
    /// Holds one dictionary per column. The outer map is concurrent, and each inner dictionary is
    /// only read after it is stored.
    /// </summary>
    private readonly ConcurrentDictionary<(int, int), Dictionary<(int, int, int), (Vec3d, float)>> _clientSideCache = [];

    public override bool ShouldLoad(EnumAppSide side)
    {
        return true;
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        serverInstance = this;
        _serverAPI = api;
        api.Event.ChunkColumnLoaded += OnChunkLoaded;
        api.Event.ChunkColumnUnloaded += OnChunkUnloaded;
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
        clientInstance = this;
        _clientAPI = api;
        api.Event.LeaveWorld += _clientSideCache.Clear;
    }

    /// <summary>
    /// Lookup order is server cache, then client cache, then block entity, and the first hit wins.
    /// A cached value therefore takes precedence over block entity data at the same position.
    /// </summary>
    public static bool TryGet(IBlockAccessor blockAccessor, int x, int y, int z, out Vec3d? push, out float width)
    {
        StreamWaterCache? server = serverInstance;
        if (server != null && server.ServerTryGet(x, y, z, out push, out width)) return true;

        StreamWaterCache? client = clientInstance;
        if (client != null && client.ClientTryGet(x, y, z, out push, out width)) return true;

        if (blockAccessor.GetBlockEntity(new BlockPos(x, y, z)) is BlockEntityStreamWater be)
        {
            push = be.PushVector;
            width = be.WidthFactor;
            return true;
        }

        push = null;
        width = 0f;
        return false;
    }

    private bool ServerTryGet(int x, int y, int z, out Vec3d? push, out float streamWidth)
    {
        // The chunk load and unload handlers write the same dictionaries, so the lookup runs under
        // the lock.
        using (_serverLock.EnterScope())
        {
            if (_serverSideCache.TryGetValue((x, y, z), out (Vec3d, float) cached))
            {
                push = cached.Item1;
                streamWidth = cached.Item2;
                return true;
            }
        }

        push = null;
        streamWidth = 0f;
        return false;
    }

    private bool ClientTryGet(int x, int y, int z, out Vec3d? push, out float streamWidth)
    {
        push = null;
        streamWidth = 0f;

        if (_clientAPI == null) return false;

        int chunkX = x / GlobalConstants.ChunkSize;
        int chunkZ = z / GlobalConstants.ChunkSize;

        if (!_clientSideCache.TryGetValue((chunkX, chunkZ),
                out Dictionary<(int, int, int), (Vec3d, float)>? column))
        {
            // A null result means the chunk is not available and is not cached, so the next query
            // tries again. An empty dictionary is cached and stops further reads of that column
            // until the cache is cleared.
            Dictionary<(int, int, int), (Vec3d, float)>? loaded = LoadClientColumn(chunkX, chunkZ);
            if (loaded == null) return false;

            // If another thread stored this column first, GetOrAdd returns that dictionary and the
            // newly loaded one is discarded.
            column = _clientSideCache.GetOrAdd((chunkX, chunkZ), loaded);
        }

        if (column.TryGetValue((x, y, z), out (Vec3d, float) cached))
        {
            push = cached.Item1;
            streamWidth = cached.Item2;
            return true;
        }

        return false;
    }

    private Dictionary<(int, int, int), (Vec3d, float)>? LoadClientColumn(int chunkX, int chunkZ)
    {
        // Mod data is read from the chunk at Y index 0 of the column.
        IWorldChunk? colChunk = _clientAPI!.World.BlockAccessor.GetChunk(chunkX, 0, chunkZ);
        if (colChunk == null) return null;

        byte[]? moddata = colChunk.GetModdata(MODDATA_KEY);
        if (moddata == null) return new Dictionary<(int, int, int), (Vec3d, float)>();

        StreamWaterChunkData? data;
        try
        {
            data = SerializerUtil.Deserialize<StreamWaterChunkData>(moddata);
        }
        catch
        {
            // Data that cannot be decoded is treated like no data instead of failing the query.
            return new Dictionary<(int, int, int), (Vec3d, float)>();
        }

        if (data?.StreamWaterList == null || data.StreamWaterList.Count == 0)
            return new Dictionary<(int, int, int), (Vec3d, float)>();

        // Entries store offsets within the chunk plus an absolute Y, and adding the chunk's base
        // corner gives world keys. For example, chunk X 2 with LocalX 5 gives world X 2 *
        // ChunkSize + 5.
        int baseX = chunkX * GlobalConstants.ChunkSize;
        int baseZ = chunkZ * GlobalConstants.ChunkSize;
        Dictionary<(int, int, int), (Vec3d, float)> dict =
            new Dictionary<(int, int, int), (Vec3d, float)>(data.StreamWaterList.Count);
        foreach (StreamWaterEntry entry in data.StreamWaterList)
            dict[(baseX + entry.LocalX, entry.WorldY, baseZ + entry.LocalZ)] =
                (new Vec3d(entry.PushX, entry.PushY, entry.PushZ), entry.StreamWidth);

        return dict;
    }

    private void OnChunkLoaded(Vec2i chunkCoordinate, IWorldChunk[] chunks)
    {
        // Only the bottom chunk of the column is read, and only when it is a server chunk.
        if (chunks == null || chunks.Length == 0 || chunks[0] is not IServerChunk col) return;

        byte[]? moddata = col.GetModdata(MODDATA_KEY);
        if (moddata == null) return;

        StreamWaterChunkData? data;
        try
        {
            data = SerializerUtil.Deserialize<StreamWaterChunkData>(moddata);
        }
        catch
        {
            return;
        }

        if (data?.StreamWaterList == null || data.StreamWaterList.Count == 0) return;

        int baseX = chunkCoordinate.X * GlobalConstants.ChunkSize;
        int baseZ = chunkCoordinate.Y * GlobalConstants.ChunkSize;
        (int, int) columnKey = (chunkCoordinate.X, chunkCoordinate.Y);
        List<(int, int, int)> keys = new List<(int, int, int)>(data.StreamWaterList.Count);

        using (_serverLock.EnterScope())
        {
            // Removes entries from an earlier load of the same column first, so a reload replaces
            // its key list instead of leaving stale keys.
            RemoveChunkColumnFromCache(columnKey);

            foreach (StreamWaterEntry entry in data.StreamWaterList)
            {
                (int, int, int) key = (baseX + entry.LocalX, entry.WorldY, baseZ + entry.LocalZ);
                _serverSideCache[key] =
                    (new Vec3d(entry.PushX, entry.PushY, entry.PushZ), entry.StreamWidth);
                keys.Add(key);
            }

            _serverColumnKeys[columnKey] = keys;
        }
    }

    /// <summary>
    /// Uses only X and Z of the coordinate and removes all of that column's entries.
    /// </summary>
    private void OnChunkUnloaded(Vec3i chunkCoordinate)
    {
        (int, int) columnKey = (chunkCoordinate.X, chunkCoordinate.Z);
        using (_serverLock.EnterScope())
            RemoveChunkColumnFromCache(columnKey);
    }

    /// <summary>
    /// The caller must hold _serverLock. A column with no recorded keys is left unchanged.
    /// </summary>
    private void RemoveChunkColumnFromCache((int chunkX, int chunkZ) chunkCoordinate)
    {
        if (!_serverColumnKeys.TryGetValue(chunkCoordinate, out List<(int, int, int)>? keys)) return;

        foreach ((int, int, int) key in keys) _serverSideCache.Remove(key);

        _serverColumnKeys.Remove(chunkCoordinate);
    }

    /// <summary>
    /// Unsubscribes the handlers and empties all caches. A static instance is cleared only if it
    /// still points at this object, so a newer instance is not affected.
    /// </summary>
    public override void Dispose()
    {
        if (_serverAPI?.Event != null)
        {
            _serverAPI.Event.ChunkColumnLoaded -= OnChunkLoaded;
            _serverAPI.Event.ChunkColumnUnloaded -= OnChunkUnloaded;
        }

        _serverAPI = null;

        if (_clientAPI?.Event != null) _clientAPI.Event.LeaveWorld -= _clientSideCache.Clear;

        _clientAPI = null;

        using (_serverLock.EnterScope())
        {
            _serverSideCache.Clear();
            _serverColumnKeys.Clear();
        }

        _clientSideCache.Clear();

        if (serverInstance == this) serverInstance = null;
        if (clientInstance == this) clientInstance = null;
        base.Dispose();
    }
}

/// <summary>
/// Serialized with protobuf-net. The ProtoMember numbers define the stored format, so they must
/// stay unchanged for existing chunk data to decode.
/// </summary>
[ProtoContract]
public class StreamWaterEntry
{
    /// <summary>
    /// Parameterless constructor that the serializer uses to create instances when decoding.
    /// </summary>
    public StreamWaterEntry()
    {
    }

    /// <summary>
    /// LocalX and LocalZ are offsets inside the chunk, while WorldY is an absolute height. The
    /// widthFactor argument is stored as StreamWidth.
    /// </summary>
    public StreamWaterEntry(byte localX, int worldY, byte localZ, float pushX, float pushY, float pushZ,
        float widthFactor)
    {
        LocalX = localX;
        WorldY = worldY;
        LocalZ = localZ;
        PushX = pushX;
        PushY = pushY;
        PushZ = pushZ;
        StreamWidth = widthFactor;
    }

    [ProtoMember(1)] public byte LocalX { get; set; }

    [ProtoMember(2)] public int WorldY { get; set; }

    [ProtoMember(3)] public byte LocalZ { get; set; }

    [ProtoMember(4)] public float PushX { get; set; }

    [ProtoMember(5)] public float PushY { get; set; }

    [ProtoMember(6)] public float PushZ { get; set; }

    [ProtoMember(7)] public float StreamWidth { get; set; }
}

/// <summary>
/// Root object stored in a chunk's mod data. It holds the entry list as field 2 and a Version
/// field, which defaults to 1, as field 1.
/// </summary>
[ProtoContract]
public class StreamWaterChunkData
{
    [ProtoMember(1)] public int Version { get; set; } = 1;
    [ProtoMember(2)] public List<StreamWaterEntry> StreamWaterList { get; set; } = [];

    public StreamWaterChunkData()
    {
    }

    public StreamWaterChunkData(List<StreamWaterEntry> entries)
    {
        StreamWaterList = entries;
    }
}
