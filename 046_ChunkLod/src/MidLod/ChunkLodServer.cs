/*
 * Keeps, on the server, a low-detail height and colour summary for each map chunk and streams it
 * to each player's client over the "farseer" network channel. Each summary is a 32×32 height grid
 * plus one averaged colour, held in two in-memory caches and persisted to a per-savegame database.
 * Join, config and chunk-load events seed the caches and per-player state. A 7-second tick then
 * drains debounced terrain edits and periodic rescans before rebuilding each player's circular
 * view and sending queued chunks in capped batches. When a cached chunk's heights change, it is
 * cleared from every player's sent set and pushed again to those still viewing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace ChunkLod.MidLod;

/// <summary>
/// Everything here runs from server events and tick listeners, and all collections are plain
/// dictionaries and sets shared between those handlers.
/// </summary>
public class ChunkLodServer : IDisposable {
    /// <summary>
    /// Hard upper cap on a client's requested view distance in blocks; OnConfig clamps to it.
    /// </summary>
    public const int ABSOLUTE_MAX_BLOCKS = 16384;
    public const int DEFAULT_MAX_BLOCKS = 2048;
    public const int MIN_BLOCKS = 0;
    /// <summary>
    /// Samples per side of a stored height grid, giving 1024 heights per chunk.
    /// </summary>
    public const int STORE_GRID = 32;
    /// <summary>
    /// Packets per network message in both the join burst and Flush.
    /// </summary>
    private const int BATCH_SIZE = 50;
    /// <summary>
    /// Shared per-tick budget across all players, counted through sentThisTick.
    /// </summary>
    private const int MAX_PER_TICK = 200;
    /// <summary>
    /// Per-player streaming state, created on join and dropped on disconnect.
    /// </summary>
    private class TrackedPlayer {
        public IServerPlayer Player      = null!;
        /// <summary>
        /// Map chunk indices inside the player's current view circle.
        /// </summary>
        public HashSet<long> InView      = new();
        /// <summary>
        /// Indices whose packet has been queued or sent to this client; cleared on config change
        /// and pruned when chunks leave range or their terrain changes.
        /// </summary>
        public HashSet<long> Sent        = new();
        /// <summary>
        /// Indices waiting for SendPending; entries may be stale and are rechecked on dequeue.
        /// </summary>
        public Queue<long>   ToSend      = new();
        /// <summary>
        /// Player position at the last view rebuild; null forces the next UpdateView to rebuild.
        /// </summary>
        public Vec3i?        LastPos;
        /// <summary>
        /// Packets built this tick, sent and cleared by Flush.
        /// </summary>
        public List<ChunkLodPacket> Batch = new();
        public int MaxViewDistance = DEFAULT_MAX_BLOCKS;
        public bool Enabled = true;

        /// <summary>
        /// True when the player has streaming on, the chunk is in view and the client does not
        /// already have it.
        /// </summary>
        public bool Wants(long idx) => Enabled && InView.Contains(idx) && !Sent.Contains(idx);
    }

    private readonly ICoreServerAPI sapi;
    private readonly ChunkLodModSystem mod;
    private readonly ChunkLodDB db;
    /// <summary>
    /// Keyed by player object; entries are removed in OnPlayerLeave.
    /// </summary>
    private readonly Dictionary<IServerPlayer, TrackedPlayer> tracked = new();
    /// <summary>
    /// Height grids keyed by 2D map chunk index, filled from the database, world-gen heights or
    /// dynamic rescans.
    /// </summary>
    private readonly Dictionary<long, ushort[]> cache = new();
    private readonly Dictionary<long, (byte r, byte g, byte b)> colorCache = new();
    /// <summary>
    /// Last time each column was marked dirty; repeated marks overwrite the time and restart the
    /// debounce.
    /// </summary>
    private readonly Dictionary<long, DateTime> dirtyChunks = new();
    /// <summary>
    /// Not deduplicated, so one index can be queued more than once.
    /// </summary>
    private readonly Queue<long> rescanQueue = new();
    /// <summary>
    /// Reset at the start of each Tick and compared against MAX_PER_TICK in SendPending.
    /// </summary>
    private int sentThisTick;
    private const int DIRTY_DEBOUNCE_MS = 10000;
    private const int MAX_DIRTY_PER_TICK = 5;
    private const int MAX_RESCAN_PER_TICK = 10;
    private const int RESCAN_INTERVAL_MS = 600000;

    /// <summary>
    /// Opens the database at DataPath/ChunkLod/&lt;savegame id&gt;.db and hooks the event, network
    /// and timer entry points that drive every other method.
    /// </summary>
    public ChunkLodServer(ChunkLodModSystem mod, ICoreServerAPI sapi) {
        this.mod = mod; this.sapi = sapi;
        db = new ChunkLodDB(mod.Mod.Logger);
        string? err = null; var path = GetDbPath();
        // An open failure is only logged, and construction continues with the same db instance.
        db.OpenOrCreate(path, ref err, true, true, false);
        if (err != null) mod.Mod.Logger.Error($"[ChunkLod] DB open error: {err}");

        sapi.Event.PlayerNowPlaying               += OnPlayerJoin;
        sapi.Event.PlayerDisconnect               += OnPlayerLeave;
        sapi.Event.ChunkColumnLoaded              += OnChunkColumnLoaded;
        sapi.Event.ChunkDirty                     += OnChunkDirty;
        sapi.Network.GetChannel("farseer").SetMessageHandler<ChunkLodConfigPacket>(OnConfig);
        // Main tick every 7000 ms, first run 3000 ms after registration.
        sapi.Event.RegisterGameTickListener(_ => Tick(), 7000, 3000);
        // Full rescan of all viewed chunks every 10 minutes.
        sapi.Event.RegisterGameTickListener(_ => ScheduleRescan(), RESCAN_INTERVAL_MS, RESCAN_INTERVAL_MS);
    }

    private string GetDbPath() {
        var dir = Path.Combine(GamePaths.DataPath, "ChunkLod");
        GamePaths.EnsurePathExists(dir);
        return Path.Combine(dir, sapi.World.SavegameIdentifier + ".db");
    }

    /// <summary>
    /// Ignores config from players not yet tracked.
    /// </summary>
    private void OnConfig(IServerPlayer from, ChunkLodConfigPacket p) {
        if (!tracked.TryGetValue(from, out var t)) return;
        // Compares against the stored, already clamped value, so a changed request resets the view
        // even if the clamp yields the same number.
        bool viewChanged = t.MaxViewDistance != p.MaxViewDistance || t.Enabled != p.Enabled;
        // Only the upper bound is enforced here.
        t.MaxViewDistance = Math.Min(p.MaxViewDistance, ABSOLUTE_MAX_BLOCKS);
        t.Enabled = p.Enabled;
        // Clearing Sent, InView and LastPos makes the next UpdateView rebuild the view and queue
        // everything again under the new settings.
        if (viewChanged) { t.Sent.Clear(); t.InView = new(); t.LastPos = null; }
    }

    /// <summary>
    /// Registers the player at once but delays the initial view build and send by 1000 ms, so the
    /// entity position has time to exist.
    /// </summary>
    private void OnPlayerJoin(IServerPlayer player) {
        mod.Mod.Logger.Notification("[ChunkLod] Player joining: {0}", player.PlayerName);
        tracked[player] = new TrackedPlayer { Player = player };
        // The player may have left during the delay, so tracking is rechecked.
        sapi.Event.RegisterCallback(_ => {
            if (!tracked.TryGetValue(player, out var t)) return;

            // Compute in-view set directly from map chunk dimensions.
            var blockPos    = player.Entity?.Pos?.AsBlockPos;
            // Without a position the player gets nothing now; the regular tick will build the view
            // once LastPos is null and a position exists.
            if (blockPos == null) return;
            int cs          = sapi.WorldManager.ChunkSize;
            int mapW        = sapi.WorldManager.MapSizeX / cs;
            int mapH        = sapi.WorldManager.MapSizeZ / cs;
            int px          = blockPos.X / cs, pz = blockPos.Z / cs;
            // Square search half-width in chunks; rs is the squared radius, so with 2048 blocks
            // and 32-block chunks r = 65, rs = 4096. That keeps dx = 64, dz = 0 (4096) and skips
            // dx = 65 (4225).
            int r           = t.MaxViewDistance / cs + 1;
            float rs        = (float)t.MaxViewDistance / cs;
            rs *= rs;
            var inView = new HashSet<long>();
            for (int dz = -r; dz <= r; dz++)
            for (int dx = -r; dx <= r; dx++) {
                // Circle test, then map-edge test, so chunks off the map are never indexed.
                if (dx * dx + dz * dz > rs) continue;
                int cx = px + dx, cz = pz + dz;
                if (cx < 0 || cz < 0 || cx >= mapW || cz >= mapH) continue;
                inView.Add(sapi.WorldManager.MapChunkIndex2D(cx, cz));
            }

            t.InView   = inView;
            // LastPos stays null so the first tick rebuilds the view; because InView already
            // matches, that rebuild queues nothing already covered here.
            t.LastPos  = null;

            // Pre-populate cache only for chunks already generated (no generation side-effect).
            foreach (var idx in inView) {
                // Fills the cache from already loaded map chunks; StoreGrid32 checks the database
                // before extracting.
                if (cache.ContainsKey(idx)) continue;
                int ccx = (int)(idx % mapW);
                int ccz = (int)(idx / mapW);
                var mc = sapi.WorldManager.GetMapChunk(ccx, ccz);
                if (mc != null) StoreGrid32(idx, mc, cs);
            }

            // Pull any height entries not yet in memory from SQLite.
            var uncachedH = inView.Where(i => !cache.ContainsKey(i)).ToList();
            foreach (var kv in db.GetAllChunkHeights(uncachedH)) cache[kv.Key] = kv.Value;

            // Pull any color entries not yet in memory from SQLite.
            var uncachedC = inView.Where(i => !colorCache.ContainsKey(i)).ToList();
            foreach (var kv in db.GetAllChunkColors(uncachedC)) colorCache[kv.Key] = kv.Value;

            // Send all in-range chunks we have cached.
            var channel = sapi.Network.GetChannel("farseer");
            var batch = new List<ChunkLodPacket>();
            int sent = 0;
            // This burst is not limited by MAX_PER_TICK; every cached in-view chunk goes out now
            // in messages of 50, while uncached ones wait for later loading or UpdateView.
            foreach (var idx in inView) {
                if (!cache.TryGetValue(idx, out var heights)) continue;
                // Marking Sent first keeps later UpdateView and QueueForWanting calls from sending
                // this chunk twice.
                if (t.Sent.Contains(idx)) continue;
                t.Sent.Add(idx);
                int ccx = (int)(idx % mapW), ccz = (int)(idx / mapW);
                colorCache.TryGetValue(idx, out var col);
                batch.Add(new ChunkLodPacket { ChunkX = ccx, ChunkZ = ccz, QuadHeights = heights,
                    ColorR = col.r, ColorG = col.g, ColorB = col.b });
                sent++;
                if (batch.Count >= BATCH_SIZE)  {
                    channel.SendPacket(new ChunkLodBatch { Chunks = batch.ToArray() }, player);
                    batch.Clear();
                }
            }
            if (batch.Count > 0) channel.SendPacket(new ChunkLodBatch { Chunks = batch.ToArray() }, player);
            mod.Mod.Logger.Notification("[ChunkLod] {0} joined: sent {1} LOD chunks", player.PlayerName, sent);
        }, 1000);
    }

    private void OnPlayerLeave(IServerPlayer p) { tracked.Remove(p); }

    /// <summary>
    /// Fills heights and colour independently, each from memory, then the database, then by
    /// extraction that is also persisted; stored values take precedence over a fresh world-gen
    /// read.
    /// </summary>
    private void StoreGrid32(long idx, IMapChunk mc, int cs) {
        if (!cache.ContainsKey(idx)) {
            // The index is decoded elsewhere as z * mapW + x, which is how cx and cz are recovered
            // below.
            var fromDb = db.GetChunkHeights(idx);
            if (fromDb != null) { cache[idx] = fromDb; }
            else { var h = ExtractHeights(mc, cs); cache[idx] = h; db.InsertChunkHeights(idx, h); }
        }
        // Colour is checked separately because the database may hold one without the other.
        if (!colorCache.ContainsKey(idx)) {
            int mapW = sapi.WorldManager.MapSizeX / cs;
            int cx = (int)(idx % mapW), cz = (int)(idx / mapW);
            var fromDb = db.GetChunkColor(idx);
            if (fromDb.HasValue) { colorCache[idx] = fromDb.Value; }
            else {
                var dominant = ExtractDominantColor(mc, cx, cz, cs);
                colorCache[idx] = dominant;
                db.InsertChunkColor(idx, dominant.r, dominant.g, dominant.b);
            }
        }
    }

    // Averages the surface color of every block column in the chunk, then
    // blends in a vegetation tint derived from the climate at the chunk's
    // center, weighted by forest density and faded out on high terrain.
    private (byte r, byte g, byte b) ExtractDominantColor(IMapChunk mc, int chunkX, int chunkZ, int cs) {
        // Both maps are read as row-major cs×cs arrays indexed z * cs + x; a missing or short map
        // falls back to sea level or block id 0.
        var rain = mc.RainHeightMap;
        var topRock = mc.TopRockIdMap;
        int sea = sapi.World.SeaLevel;
        int n = cs * cs;

        long sumR = 0, sumG = 0, sumB = 0;
        long sumSurfaceY = 0;
        for (int z = 0; z < cs; z++)
            for (int x = 0; x < cs; x++) {
                int idx = z * cs + x;
                // Missing rain heights count as sea level, which is not below sea, so those
                // columns take the rock-colour branch.
                int surfaceY = rain != null && idx < rain.Length ? rain[idx] : sea;
                sumSurfaceY += surfaceY;
                // Below sea level the column is water, shaded darker and bluer
                // with depth; otherwise the top rock block decides the color.
                (int r, int g, int b) c;
                if (surfaceY < sea) {
                    // Depth saturates at 15 blocks: a column 15 below sea gets depth 1 and colour
                    // (48, 80, 200).
                    float depth = Math.Clamp((sea - surfaceY) / 15f, 0f, 1f);
                    c = ((int)(48 + (1f - depth) * 30), (int)(118 - depth * 38), (int)(175 + depth * 25));
                }
                else {
                    int rockId = topRock != null && idx < topRock.Length ? topRock[idx] : 0;
                    c = ClassifyBlock(sapi.World.GetBlock(rockId));
                }
                sumR += c.r; sumG += c.g; sumB += c.b;
            }

        // Average surface height relative to sea level, used below to fade vegetation.
        float avgSurfaceY = (float)sumSurfaceY / n - sea;
        float fr = (float)sumR / n / 255f, fg = (float)sumG / n / 255f, fb = (float)sumB / n / 255f;

        // Climate is sampled once at the chunk centre at height 100 using world-gen values.
        var climatePos = new BlockPos(chunkX * cs + cs / 2, 100, chunkZ * cs + cs / 2);
        var climate = sapi.World.BlockAccessor.GetClimateAt(climatePos, EnumGetClimateMode.WorldGenValues);
        if (climate != null) {
            float temp = Math.Clamp(climate.Temperature, 0f, 1f);
            float rainfall = Math.Clamp(climate.Rainfall, 0f, 1f);
            float fdens = Math.Clamp(climate.ForestDensity, 0f, 1f);
            // The inner Lerps blend each pair by rainfall, and the outer Lerp blends the dry and
            // wet results by temperature.
            var dry = (lush: (0.53f, 0.58f, 0.44f), ground: (0.19f, 0.42f, 0.23f));
            var wet = (lush: (0.57f, 0.60f, 0.24f), ground: (0.15f, 0.54f, 0.19f));
            float vr = Lerp(Lerp(dry.lush.Item1, dry.ground.Item1, rainfall),
                            Lerp(wet.lush.Item1, wet.ground.Item1, rainfall), temp);
            float vg = Lerp(Lerp(dry.lush.Item2, dry.ground.Item2, rainfall),
                            Lerp(wet.lush.Item2, wet.ground.Item2, rainfall), temp);
            float vb = Lerp(Lerp(dry.lush.Item3, dry.ground.Item3, rainfall),
                            Lerp(wet.lush.Item3, wet.ground.Item3, rainfall), temp);
            // Vegetation tint fades out as the average terrain rises high above sea level.
            float veg = Math.Clamp(1f - (avgSurfaceY - 60) / 70f, 0f, 1f);
            // veg is 1 up to 60 blocks above sea and 0 from 130; at 95 it is 0.5. Blend is capped
            // at 0.8, so with density 1 and veg 1 (1.3) the rock colour keeps 20%; density 0.5
            // with veg 0.5 gives 0.325.
            float blend = Math.Clamp(fdens * 1.3f * veg, 0f, 0.8f);
            fr = fr * (1 - blend) + vr * blend;
            fg = fg * (1 - blend) + vg * blend;
            fb = fb * (1 - blend) + vb * blend;
        }

        // Channels are clamped to 0..1 before the byte conversion so the cast cannot wrap.
        return ((byte)(Math.Clamp(fr, 0f, 1f) * 255), (byte)(Math.Clamp(fg, 0f, 1f) * 255), (byte)(Math.Clamp(fb, 0f, 1f) * 255));
    }

    private static float Lerp(float a, float b, float t) => a + (b - a) * t;

    /// <summary>
    /// Maps a block to a fixed RGB by code path and material; a null block and unmatched materials
    /// get the default green.
    /// </summary>
    private static (int r, int g, int b) ClassifyBlock(Block block) {
        if (block == null) return (85, 130, 65);
        var path = block.Code?.Path ?? "";

        // Liquids are matched by path before the material switch so they always come out blue or
        // orange.
        if (path.StartsWith("water") || path.StartsWith("saltwater") ||
            path.StartsWith("rapidwater") || path.StartsWith("rivulet"))
            return (48, 118, 175);
        if (path.StartsWith("lava"))   return (220, 85, 15);

        switch (block.BlockMaterial) {
            case EnumBlockMaterial.Snow:  return ClassifySnow(path);
            case EnumBlockMaterial.Ice:   return ClassifyIce(path);
            case EnumBlockMaterial.Sand:  return (218, 190, 98);
            case EnumBlockMaterial.Gravel:return ClassifyGravel(path);
            case EnumBlockMaterial.Plant: return (68, 155, 50);
            case EnumBlockMaterial.Leaves:return (45, 138, 34);
            case EnumBlockMaterial.Soil:  return ClassifySoil(path);
            case EnumBlockMaterial.Wood:  return (98, 72, 44);
            case EnumBlockMaterial.Stone: return ClassifyStone(path);
            case EnumBlockMaterial.Ore:   return (105, 100, 95);
            default:                      return (85, 130, 65);
        }
    }

    private static (int r, int g, int b) ClassifySnow(string path) {
        if (path.StartsWith("snowlayer")) return (222, 230, 238);
        return (232, 238, 244);
    }

    private static (int r, int g, int b) ClassifyIce(string path) {
        if (path.StartsWith("glacierice")) return (170, 208, 234);
        return (152, 192, 218);
    }

    private static (int r, int g, int b) ClassifyGravel(string path) {
        if (path.StartsWith("muddy") || path.StartsWith("sludgy"))
            return (102, 92, 75);
        return (148, 135, 114);
    }

    private static (int r, int g, int b) ClassifySoil(string path) {
        if (path.StartsWith("peat"))             return (52, 40, 26);
        if (path.StartsWith("forestfloor"))       return (70, 54, 34);
        if (path.StartsWith("rawclay"))           return (158, 108, 70);
        if (path.StartsWith("muddygravel"))       return (102, 92, 75);
        // Plain soil paths are green unless they end in "-none", which falls through to the brown
        // default, as does any unmatched soil.
        if (path.StartsWith("soil") && !path.EndsWith("-none")) return (70, 140, 52);
        return (108, 80, 52);
    }

    /// <summary>
    /// Uses substring tests in order, so the first matching group decides; "whitemarble" is caught
    /// by the first group before the coloured marble checks.
    /// </summary>
    private static (int r, int g, int b) ClassifyStone(string path) {
        if (path.Contains("chalk") || path.Contains("limestone") ||
            path.Contains("travertine") || path.Contains("whitemarble") ||
            path.Contains("halite")) return (190, 184, 168);

        if (path.Contains("sandstone") || path.Contains("conglomerate") ||
            path.Contains("chert") || path.Contains("shale") ||
            path.Contains("claystone") || path.Contains("tuff"))
            return (188, 158, 105);

        if (path.Contains("basalt") || path.Contains("obsidian") || path.Contains("scoria"))
            return (58, 54, 52);

        if (path.Contains("andesite") || path.Contains("peridotite") ||
            path.Contains("kimberlite") || path.Contains("suevite"))
            return (105, 100, 95);

        if (path.Contains("granite")) return (155, 132, 118);

        if (path.Contains("slate") || path.Contains("phyllite")) return (100, 96, 92);

        if (path.Contains("greenmarble")) return (118, 148, 115);
        if (path.Contains("redmarble"))   return (165, 105, 92);
        if (path.Contains("bauxite"))     return (165, 110, 70);

        return (118, 112, 108);
    }

    /// <summary>
    /// Order matters: edits and rescans refresh the cache and fill player batches first, so those
    /// packets leave in this same tick's Flush alongside view-driven sends.
    /// </summary>
    private void Tick() {
        sentThisTick = 0;
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // Times each phase separately for the slow-tick warning; Flush time is not counted.
        DrainDirtyChunks();
        long dirtyMs = sw.ElapsedMilliseconds; sw.Restart();
        DrainRescanQueue();
        long rescanMs = sw.ElapsedMilliseconds; sw.Restart();
        long viewMs = 0, sendMs = 0;
        // Iterates a snapshot of the players.
        foreach (var t in tracked.Values.ToArray()) {
            sw.Restart();
            UpdateView(t);
            viewMs += sw.ElapsedMilliseconds;
            sw.Restart();
            SendPending(t);
            sendMs += sw.ElapsedMilliseconds;
            Flush(t);
        }
        long total = dirtyMs + rescanMs + viewMs + sendMs;
        // Logs a breakdown only when the measured phases together exceed 50 ms.
        if (total > 50)
            mod.Mod.Logger.Warning("[ChunkLod] Slow tick {0}ms (dirty={1} rescan={2} view={3} send={4}) dirtyQ={5} rescanQ={6}",
                total, dirtyMs, rescanMs, viewMs, sendMs, dirtyChunks.Count, rescanQueue.Count);
    }

    /// <summary>
    /// Only MarkedDirty reasons count; all vertical chunks of a column collapse onto one 2D index.
    /// </summary>
    private void OnChunkDirty(Vec3i chunkCoord, IWorldChunk chunk, EnumChunkDirtyReason reason) {
        if (reason != EnumChunkDirtyReason.MarkedDirty) return;
        long idx = sapi.WorldManager.MapChunkIndex2D(chunkCoord.X, chunkCoord.Z);
        // Overwriting the time means a column under constant editing keeps being pushed back.
        dirtyChunks[idx] = DateTime.UtcNow;
    }

    /// <summary>
    /// Processes at most 5 columns whose last dirty mark is at least 10 s old; with 7 s ticks an
    /// edit is handled roughly 10 to 17 s after it stops.
    /// </summary>
    private void DrainDirtyChunks() {
        if (dirtyChunks.Count == 0) return;
        var now = DateTime.UtcNow;
        int cs    = sapi.WorldManager.ChunkSize;
        int mapW  = sapi.WorldManager.MapSizeX / cs;
        // Selection follows dictionary enumeration order, not oldest first.
        var toProcess = dirtyChunks
            .Where(kv => (now - kv.Value).TotalMilliseconds >= DIRTY_DEBOUNCE_MS)
            .Select(kv => kv.Key)
            .Take(MAX_DIRTY_PER_TICK)
            .ToArray();
        foreach (var idx in toProcess) {
            dirtyChunks.Remove(idx);
            int cx = (int)(idx % mapW);
            int cz = (int)(idx / mapW);
            var mc = sapi.WorldManager.GetMapChunk(cx, cz);
            if (mc == null) continue;
            var fresh = ExtractHeightsDynamic(mc, cx, cz, cs);
            if (fresh == null) continue;
            // Nothing is written or resent when the walked heights equal the cached ones.
            if (!cache.TryGetValue(idx, out var existing) ||
                !fresh.AsSpan().SequenceEqual(existing.AsSpan())) {
                cache[idx] = fresh;
                db.InsertChunkHeights(idx, fresh);
                // Colour is recomputed only when heights changed, and both are persisted.
                colorCache.Remove(idx);
                var color = ExtractDominantColor(mc, cx, cz, cs);
                colorCache[idx] = color;
                db.InsertChunkColor(idx, color.r, color.g, color.b);
                // Removing the index from every Sent set is what lets QueueForWanting resend it to
                // players still viewing it.
                foreach (var t in tracked.Values)
                    t.Sent.Remove(idx);
                QueueForWanting(idx);
            }
        }
    }

    /// <summary>
    /// Queues every currently loaded chunk in any player's view so DrainRescanQueue can catch
    /// changes that never raised a dirty event.
    /// </summary>
    private void ScheduleRescan() {
        if (tracked.Count == 0) return;
        int cs    = sapi.WorldManager.ChunkSize;
        int mapW  = sapi.WorldManager.MapSizeX / cs;
        // Union of all views, so a chunk seen by several players is queued once per run.
        var allInView = tracked.Values.SelectMany(t => t.InView).ToHashSet();
        int queued = 0;
        foreach (var idx in allInView) {
            int cx = (int)(idx % mapW);
            int cz = (int)(idx / mapW);
            if (sapi.WorldManager.GetMapChunk(cx, cz) != null) {
                rescanQueue.Enqueue(idx);
                queued++;
            }
        }
    }

    /// <summary>
    /// Same refresh as DrainDirtyChunks without debounce, limited to 10 dequeues per tick,
    /// including skipped ones.
    /// </summary>
    private void DrainRescanQueue() {
        if (rescanQueue.Count == 0) return;
        int cs    = sapi.WorldManager.ChunkSize;
        int mapW  = sapi.WorldManager.MapSizeX / cs;
        // Unloaded chunks are dropped from the queue, not requeued.
        for (int i = 0; i < MAX_RESCAN_PER_TICK && rescanQueue.Count > 0; i++) {
            var idx = rescanQueue.Dequeue();
            int cx = (int)(idx % mapW);
            int cz = (int)(idx / mapW);
            var mc = sapi.WorldManager.GetMapChunk(cx, cz);
            if (mc == null) continue;
            var fresh = ExtractHeightsDynamic(mc, cx, cz, cs);
            if (fresh == null) continue;
            if (!cache.TryGetValue(idx, out var existing) ||
                !fresh.AsSpan().SequenceEqual(existing.AsSpan())) {
                cache[idx] = fresh;
                db.InsertChunkHeights(idx, fresh);
                colorCache.Remove(idx);
                var color = ExtractDominantColor(mc, cx, cz, cs);
                colorCache[idx] = color;
                db.InsertChunkColor(idx, color.r, color.g, color.b);
                foreach (var t in tracked.Values)
                    t.Sent.Remove(idx);
                QueueForWanting(idx);
            }
        }
    }

    /// <summary>
    /// Rebuilds the player's view circle only after a large move, queues newly visible chunks, and
    /// tells the client to unload chunks it holds that are now out of range.
    /// </summary>
    private void UpdateView(TrackedPlayer t) {
        if (!t.Enabled) return;
        var blockPos = t.Player.Entity?.Pos?.AsBlockPos;
        if (blockPos == null) return;
        var new_ = new Vec3i(blockPos.X, blockPos.Y, blockPos.Z);

        // A move of 100 blocks returns early; at 128 or more the view is rebuilt.
        if (t.LastPos != null && t.LastPos.DistanceTo(new_) < 128) return;
        t.LastPos = new_;

        int cs    = sapi.WorldManager.ChunkSize;
        int mapW  = sapi.WorldManager.MapSizeX / cs;
        int mapH  = sapi.WorldManager.MapSizeZ / cs;
        int px = blockPos.X / cs, pz = blockPos.Z / cs;
        // Same circle as the join code: r is the search half-width in chunks and rs the squared
        // radius.
        int r  = t.MaxViewDistance / cs + 1;
        float rs = (float)t.MaxViewDistance / cs;
        rs *= rs;

        var now = new HashSet<long>();
        for (int dz = -r; dz <= r; dz++)
        for (int dx = -r; dx <= r; dx++) {
            if (dx * dx + dz * dz > rs) continue;
            int cx = px + dx, cz = pz + dz;
            if (cx < 0 || cz < 0 || cx >= mapW || cz >= mapH) continue;
            now.Add(sapi.WorldManager.MapChunkIndex2D(cx, cz));
        }

        // Enqueue incoming chunks, populate cache for uncached ones via DB batch.
        var uncached = new List<long>();
        // Only chunks new to the view and not already sent are queued; an in-view chunk that was
        // uncached before reaches the player later through QueueForWanting.
        foreach (var q in now) {
            if (t.InView.Contains(q) || t.Sent.Contains(q)) continue;
            t.ToSend.Enqueue(q);
            if (!cache.ContainsKey(q)) uncached.Add(q);
        }
        // Database lookups are batched for just the queued chunks that lack cached heights.
        if (uncached.Count > 0) {
            foreach (var kv in db.GetAllChunkHeights(uncached)) cache[kv.Key] = kv.Value;
            var uncachedC = uncached.Where(i => !colorCache.ContainsKey(i)).ToList();
            foreach (var kv in db.GetAllChunkColors(uncachedC)) colorCache[kv.Key] = kv.Value;
        }

        t.InView = now;

        // Send unload for chunks that left range.
        var gone = t.Sent.Where(i => !now.Contains(i)).ToArray();
        // One unload message carries all departed chunks as parallel X and Z arrays.
        if (gone.Length > 0) {
            var xs = gone.Select(i => (int)(i % mapW)).ToArray();
            var zs = gone.Select(i => (int)(i / mapW)).ToArray();
            sapi.Network.GetChannel("farseer").SendPacket(
                new ChunkLodUnload { ChunkXs = xs, ChunkZs = zs }, t.Player);
            foreach (var i in gone) t.Sent.Remove(i);
        }
    }

    /// <summary>
    /// Moves queued chunks into the player's batch until the queue empties or the shared 200 budget
    /// is spent; players later in Tick can get nothing that tick.
    /// </summary>
    private void SendPending(TrackedPlayer t) {
        if (!t.Enabled) return;
        int cs   = sapi.WorldManager.ChunkSize;
        int mapW = sapi.WorldManager.MapSizeX / cs;

        // Dequeued entries that left view, were already sent or are not cached are discarded
        // without spending budget.
        while (t.ToSend.Count > 0 && sentThisTick < MAX_PER_TICK) {
            var idx = t.ToSend.Dequeue();
            if (!t.InView.Contains(idx) || t.Sent.Contains(idx)) continue;
            if (!cache.TryGetValue(idx, out var heights)) continue;  // not yet generated

            int cx  = (int)(idx % mapW), cz = (int)(idx / mapW);
            // A missing colour yields the default tuple, so the packet carries black.
            colorCache.TryGetValue(idx, out var col);
            t.Batch.Add(new ChunkLodPacket { ChunkX = cx, ChunkZ = cz, QuadHeights = heights,
                ColorR = col.r, ColorG = col.g, ColorB = col.b });
            t.Sent.Add(idx);
            sentThisTick++;
        }
    }

    /// <summary>
    /// Splits the batch into messages of 50; 120 packets go out as 50, 50 and 20.
    /// </summary>
    private void Flush(TrackedPlayer t) {
        if (t.Batch.Count == 0) return;
        var channel = sapi.Network.GetChannel("farseer");
        int chunkSize = BATCH_SIZE;
        int i = 0;
        while (i < t.Batch.Count) {
            channel.SendPacket(new ChunkLodBatch {
                Chunks = t.Batch.Skip(i).Take(chunkSize).ToArray()
            }, t.Player);
            i += chunkSize;
        }
        t.Batch.Clear();
    }

    /// <summary>
    /// Builds a height grid from the live world rather than world-gen data, so built or dug terrain
    /// is reflected; returns null without a rain map so callers skip the chunk.
    /// </summary>
    private ushort[]? ExtractHeightsDynamic(IMapChunk mc, int cx, int cz, int cs) {
        var rainMap    = mc.RainHeightMap;
        var worldGenMap = mc.WorldGenTerrainHeightMap;
        if (rainMap == null) return null;
        // Samples the first 32×32 cells of the chunk using a stride of cs.
        var heights = new ushort[STORE_GRID * STORE_GRID];
        for (int gz = 0; gz < STORE_GRID; gz++)
            for (int gx = 0; gx < STORE_GRID; gx++) {
                int mapIdx = gz * cs + gx;
                int rain   = mapIdx < rainMap.Length    ? rainMap[mapIdx]        : sapi.World.SeaLevel;
                int wg     = worldGenMap != null && mapIdx < worldGenMap.Length ? worldGenMap[mapIdx] : sapi.World.SeaLevel;

                // Walk down from RainHeightMap until a block other than air, plants, leaves or wood is found.
                // This handles player-built structures above natural terrain.
                int worldX = cx * cs + gx;
                int worldZ = cz * cs + gz;
                // If the walk finds only air, plants, leaves or wood down to y = 1, the world-gen
                // height, or sea level, is kept.
                for (int y = rain; y >= 1; y--) {
                    var blk = sapi.World.BlockAccessor.GetBlock(new BlockPos(worldX, y, worldZ));
                    if (blk == null || blk.Id == 0) continue;
                    var mat = blk.BlockMaterial;
                    if (mat == EnumBlockMaterial.Plant || mat == EnumBlockMaterial.Leaves || mat == EnumBlockMaterial.Wood) continue;
                    wg = y; break;
                }

                // Heights are stored as ushort.
                heights[gz * STORE_GRID + gx] = (ushort)wg;
            }
        return heights;
    }

    /// <summary>
    /// Every newly loaded column is cached, from the database or world-gen data, and then offered
    /// to players who want it.
    /// </summary>
    private void OnChunkColumnLoaded(Vec2i coord, IWorldChunk[] chunks) {
        if (chunks.Length == 0) return;
        // The first chunk of the column supplies the shared map chunk.
        var mc = chunks[0].MapChunk;
        if (mc == null) return;
        long idx = sapi.WorldManager.MapChunkIndex2D(coord.X, coord.Y);
        int cs = sapi.WorldManager.ChunkSize;
        StoreGrid32(idx, mc, cs);
        QueueForWanting(idx);
    }

    // After the cache is updated mid-session (a column loading, or a chunk's
    // terrain changing), the tick loop's InView-diff never notices - the
    // coordinate was already there. Pushes the fresh height/color straight to
    // whoever wants it so nearby players see the change without having to move.
    private void QueueForWanting(long idx) {
        if (!cache.TryGetValue(idx, out var heights)) return;
        int cs   = sapi.WorldManager.ChunkSize;
        int mapW = sapi.WorldManager.MapSizeX / cs;
        int cx   = (int)(idx % mapW);
        int cz   = (int)(idx / mapW);
        colorCache.TryGetValue(idx, out var col);
        foreach (var t in tracked.Values) {
            // Packets go straight into Batch, bypassing ToSend and the MAX_PER_TICK check but
            // still counting toward sentThisTick; they leave on the next Flush.
            if (!t.Wants(idx)) continue;
            t.Batch.Add(new ChunkLodPacket { ChunkX = cx, ChunkZ = cz, QuadHeights = heights,
                ColorR = col.r, ColorG = col.g, ColorB = col.b });
            t.Sent.Add(idx);
            sentThisTick++;
        }
    }

    // Copies the world-gen terrain heights, or a flat height of 60 when none are available.
    private static ushort[] ExtractHeights(IMapChunk mc, int cs) {
        var wgt = mc.WorldGenTerrainHeightMap;
        if (wgt == null || wgt.Length == 0) {
            var heights = new ushort[STORE_GRID * STORE_GRID];
            Array.Fill(heights, (ushort)60);
            return heights;
        }
        // Rows are read with stride cs into a 32-wide grid.
        var result = new ushort[STORE_GRID * STORE_GRID];
        for (int cz = 0; cz < STORE_GRID; cz++)
            for (int cx = 0; cx < STORE_GRID; cx++)
                result[cz * STORE_GRID + cx] = wgt[cz * cs + cx];
        return result;
    }

    /// <summary>
    /// Detaches the chunk load and dirty handlers and closes the database.
    /// </summary>
    public void Dispose() {
        sapi.Event.ChunkColumnLoaded              -= OnChunkColumnLoaded;
        sapi.Event.ChunkDirty                     -= OnChunkDirty;
        db?.Dispose();
        GC.SuppressFinalize(this);
    }
}
