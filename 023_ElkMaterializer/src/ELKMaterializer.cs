/*
 * Keeps chosen tamed mounts reachable on the server. Each tick it finds loaded entities whose code
 * path matches the configured patterns and records their chunk column and owner in trackedElks,
 * keyed by entity id. While an owner is online, or always when require-owner is false, it
 * force-loads that column. Snapshots of each loaded tracked entity's serialized state let the
 * emconjure command respawn it under a new id. The map is written as JSON under a save-game key on
 * world save and read back on load. Start parses a YAML-like config, and AssetsFinalize writes its
 * teleport range into cometoowner AI tasks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace ElkMaterializer
{
    /// <summary>
    /// In-memory record per tracked entity; UpdateChunkPos mutates ChunkPos in place, so the Vec2i
    /// instance belongs to this entry and must not be shared.
    /// </summary>
    public class TrackedEntry
    {
        public Vec2i    ChunkPos  { get; set; } = new Vec2i();
        public string?  OwnerUid  { get; set; }
        public string?  OwnerName { get; set; }
        public EntitySnapshot Snapshot { get; set; } = new EntitySnapshot();
    }

    /// <summary>
    /// Flat JSON form of TrackedEntry written by OnSave and read by OnLoad; ChunkPos holds chunk X
    /// then chunk Z, and OnLoad falls back to a default Vec2i when fewer than two values are
    /// stored.
    /// </summary>
    public class SavedEntry
    {
        public int[]   ChunkPos               { get; set; } = Array.Empty<int>();
        public string? OwnerUid               { get; set; }
        public string? OwnerName              { get; set; }
        /// <summary>
        /// Newtonsoft.Json writes a byte array as a base64 string, so snapshots survive the UTF-8
        /// JSON round trip.
        /// </summary>
        public byte[]? SnapshotData           { get; set; }
        public string? SnapshotEntityCode     { get; set; }
        public long    SnapshotTakenAtMs      { get; set; }
    }

    public class ElkMaterializerModSystem : ModSystem
    {
        /// <summary>
        /// Keyed by EntityId; a restore moves the entry to the restored entity's new id.
        /// </summary>
        private readonly Dictionary<long, TrackedEntry> trackedElks = new Dictionary<long, TrackedEntry>();
        private ICoreServerAPI sapi;

        private int  teleportMaxRange = 1000;
        private int  tickMs           = 5000;
        /// <summary>
        /// Held in milliseconds; the config gives seconds, so "snapshot-interval: 300" becomes
        /// 300000.
        /// </summary>
        private long snapshotIntervalMs = 5 * 60 * 1000;
        /// <summary>
        /// Used only when the config has no entity-codes line; entries without '*' are matched as
        /// prefixes by GlobMatch.
        /// </summary>
        private List<string> entityCodes = new List<string> { "tameddeer" };
        private bool requireOwner = true;

        /// <summary>
        /// Static, so compiled regexes are shared by every instance and built once per distinct
        /// pattern string.
        /// </summary>
        private static readonly Dictionary<string, Regex> regexCache = new Dictionary<string, Regex>();

        private const string SAVE_KEY    = "elkmaterializer_chunks";
        private const string CONFIG_FILE = "elkmaterializer.yaml";
        /// <summary>
        /// Set only by "/emclear forreal" and never reset here, so discovery and chunk loading stop
        /// and every later save stores an empty map until the server restarts.
        /// </summary>
        private bool pendingClear = false;
        /// <summary>
        /// Remembers the current listener so RegisterTick can unregister it before registering
        /// again, avoiding two ticks running side by side.
        /// </summary>
        private long? tickListenerId = null;

        public override bool ShouldLoad(EnumAppSide side) => side == EnumAppSide.Server;

        /// <summary>
        /// Writes a default config on first run, then parses it; a failed directory creation is
        /// only logged, and the file steps still run.
        /// </summary>
        public override void Start(ICoreAPI api)
        {
            if (api.Side != EnumAppSide.Server) return;

            string configPath = Path.Combine(GamePaths.ModConfig, CONFIG_FILE);

            try { Directory.CreateDirectory(GamePaths.ModConfig); }
            catch (Exception e) { api.Logger.Error("[ElkMaterializer] ModConfig error: " + e.Message); }

            if (!File.Exists(configPath))
                CreateDefaultConfig(configPath);

            LoadConfig(api, configPath);
        }

        /// <summary>
        /// Hooks load, save and despawn events and starts the tick with the tickMs value already
        /// read from the config.
        /// </summary>
        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;

            api.Event.SaveGameLoaded  += OnLoad;
            api.Event.GameWorldSave   += OnSave;
            api.Event.OnEntityDespawn += OnEntityDespawn;
            RegisterTick();

            api.ChatCommands.Create("emdebug")
                .WithDescription("Lists all tracked elk and entities")
                .RequiresPrivilege(Privilege.controlserver)
                .HandleWith(OnDebugCommand);
            api.ChatCommands.Create("emclear")
                .WithDescription("Clears all tracked elk and entities. Disables discovery, requiring a server restart.")
                .WithArgs(api.ChatCommands.Parsers.OptionalWord("mode"))
                .RequiresPrivilege(Privilege.controlserver)
                .HandleWith(OnClearCommand);
            api.ChatCommands.Create("emconjure")
                .WithDescription("Restore a tracked elk by its entity id, if snapshotted")
                .WithArgs(
                    api.ChatCommands.Parsers.Long("entityId"),
                    api.ChatCommands.Parsers.OptionalWord("flag")
                )
                .RequiresPrivilege(Privilege.controlserver)
                .HandleWith(OnRestoreCommand);
        }

        private void RegisterTick()
        {
            if (tickListenerId != null)
                sapi.Event.UnregisterGameTickListener((long)tickListenerId);

            tickListenerId = sapi.Event.RegisterGameTickListener(OnTick, tickMs);
        }

        /// <summary>
        /// The written default tracks both tameddeer and locust-*-hacked; because LoadConfig reads
        /// this file right after, the file's list replaces the shorter in-code default.
        /// </summary>
        private void CreateDefaultConfig(string path)
        {
            File.WriteAllText(path,
                "version: 1\r\n" +
                "# How far can the elk hear the bone flute and teleport to you\r\n" +
                "teleport-max-range: 1000        # default 1000\r\n" +
                "# How often (in milliseconds) to run entity discovery logic and chunk logic\r\n" +
                "tick-ms: 5000       # default 5000\r\n" +
                "# If true, only tracks entities that have an owner. Set to false for entities that don't use the owner system\r\n" +
                "require-owner: true       # default true\r\n" +
                "# How often (in seconds) to snapshot loaded entity state for restore purposes\r\n" +
                "snapshot-interval: 300        # default 300 (5 minutes)\r\n" +
                "# Comma separated list of entity code prefixes to track\r\n" +
                "# Supports any modded tamed mount, supports wildcards\r\n" +
                "entity-codes: tameddeer, locust-*-hacked"
            );
        }

        /// <summary>
        /// Line-based parse rather than full YAML: each line is split at its first colon, and the
        /// value is cut at any '#' and trimmed. For example, "tick-ms: 5000       # default 5000"
        /// gives key "tick-ms" and value "5000". Zero or negative tick and interval values,
        /// unparsable numbers and unknown keys such as "version" leave the defaults in place.
        /// teleport-max-range accepts any integer. A read error is logged, and values parsed before
        /// it stay set.
        /// </summary>
        private void LoadConfig(ICoreAPI api, string path)
        {
            try
            {                             
                var lines = File.ReadAllLines(path);
                foreach (var line in lines)
                {
                    if (line.TrimStart().StartsWith("#")) continue;
                    if (!line.Contains(':')) continue;
                    var parts = line.Split(new[] { ':' }, 2);
                    if (parts.Length != 2) continue;
                    string key = parts[0].Trim();
                    // Any '#' ends the value, so patterns cannot contain that character.
                    string val = parts[1].Split('#')[0].Trim();
                    if (key == "teleport-max-range" && int.TryParse(val, out int range))
                        teleportMaxRange = range;
                    else if (key == "tick-ms" && int.TryParse(val, out int t) && t > 0)
                        tickMs = t;
                    else if (key == "snapshot-interval" && long.TryParse(val, out long interval) && interval > 0)
                        snapshotIntervalMs = interval * 1000;
                    else if (key == "entity-codes")
                        entityCodes = val.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
                    else if (key == "require-owner" && bool.TryParse(val, out bool ro))
                        requireOwner = ro;
                }
            }
            catch (Exception e)
            {
                api.Logger.Error("[ElkMaterializer] Config load failed: " + e.Message);
            }
        }

        public override void AssetsFinalize(ICoreAPI api)
        {
            if (api.Side != EnumAppSide.Server) return;
            PatchEntityTypes(api);
        }

        /// <summary>
        /// For each entity type whose code path matches, finds the server-side behavior with code
        /// "taskai" and sets teleportMaxRange on every "cometoowner" entry in its aitasks JSON
        /// token. Types with no server behaviors or no taskai behavior are skipped. An exception
        /// inside one type is logged as a warning and the loop moves on. The returned count
        /// includes every cometoowner task found.
        /// </summary>
        private int PatchEntityTypes(ICoreAPI api)
        {
            int patched = 0;
            foreach (var entityType in api.World.EntityTypes)
            {
                if (!IsTrackedCode(entityType.Code.Path)) continue;

                try
                {
                    var behaviors = entityType.Server?.BehaviorsAsJsonObj;
                    if (behaviors == null) continue;

                    JsonObject taskAi = null;
                    foreach (var b in behaviors)
                        if (b["code"].AsString() == "taskai") { taskAi = b; break; }
                    if (taskAi == null) continue;

                    foreach (var task in taskAi["aitasks"])
                    {
                        if (task["code"].AsString() != "cometoowner") continue;
                        if (task.Token != null) task.Token[("teleportMaxRange")] = JToken.FromObject(teleportMaxRange);
                        patched++;
                    }
                }
                catch (Exception e)
                {
                    api.Logger.Warning($"[ElkMaterializer] Could not patch {entityType.Code}: {e.Message}");
                }
            }
            return patched;
        }

        /// <summary>
        /// Rebuilds the map from the save-game blob; a missing blob or a null deserialization
        /// leaves the map unchanged, and stored entries overwrite any already held under the same
        /// id.
        /// </summary>
        private void OnLoad()
        {
            var data = sapi.WorldManager.SaveGame.GetData(SAVE_KEY);
            if (data == null) return;

            var dict = JsonConvert.DeserializeObject<Dictionary<long, SavedEntry>>(
                Encoding.UTF8.GetString(data)
            );
            if (dict == null) return;

            foreach (var (serialId, saved) in dict)
            {
                trackedElks[serialId] = new TrackedEntry
                {
                    ChunkPos  = saved.ChunkPos?.Length >= 2
                        ? new Vec2i(saved.ChunkPos[0], saved.ChunkPos[1])
                        : new Vec2i(),
                    OwnerUid  = saved.OwnerUid,
                    OwnerName = saved.OwnerName,
                    Snapshot  = new EntitySnapshot
                    {
                        Data               = saved.SnapshotData,
                        EntityCode         = saved.SnapshotEntityCode,
                        TakenAtMs          = saved.SnapshotTakenAtMs,
                    },
                };
            }
        }

        /// <summary>
        /// For each currently loaded tracked entity, refreshes chunk, owner and snapshot before
        /// serializing, so the save carries current state. Unloaded entries keep their last
        /// recorded values. With pendingClear set, the loop is skipped and an empty map overwrites
        /// the stored data.
        /// </summary>
        private void OnSave()
        {
            var dict = new Dictionary<long, SavedEntry>();

            if (!pendingClear)
            {
                foreach (var (serialId, entry) in trackedElks)
                {
                    var entity = sapi.World.GetEntityById(serialId);
                    if (entity != null)
                    {
                        UpdateChunkPos(entity, entry.ChunkPos);
                        ReadOwnerInto(entity, entry);
                        // Captures on every save regardless of snapshotIntervalMs.
                        entry.Snapshot.Capture(entity);
                    }

                    dict[serialId] = new SavedEntry
                    {
                        ChunkPos              = new[] { entry.ChunkPos.X, entry.ChunkPos.Y },
                        OwnerUid              = entry.OwnerUid,
                        OwnerName             = entry.OwnerName,
                        SnapshotData          = entry.Snapshot.Data,
                        SnapshotEntityCode    = entry.Snapshot.EntityCode,
                        SnapshotTakenAtMs     = entry.Snapshot.TakenAtMs,
                    };
                }
            }

            sapi.WorldManager.SaveGame.StoreData(SAVE_KEY, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dict)));
            sapi.Logger.Notification(pendingClear ? "[ElkMaterializer] Saved empty list (pending clear)." : $"[ElkMaterializer] Saved {dict.Count} elk positions.");
        }

        /// <summary>
        /// Works in two passes. Discovery tracks each loaded entity that matches a code, is not yet
        /// tracked, and has an owner uid when owners are required. Maintenance handles only entries
        /// whose owner is online, or all entries when owners are not required. For a loaded entity
        /// it refreshes position and owner, loads its column when no player is near, and snapshots
        /// when the last one is older than the interval. For an unloaded entity it loads the column
        /// at the last recorded chunk.
        /// </summary>
        private void OnTick(float dt)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            if (pendingClear) return;

            // Iterates a copy of the loaded entities so world changes during the loop cannot
            // disturb the enumeration.
            foreach (var entity in sapi.World.LoadedEntities.Values.ToArray())
            {
                if (!IsTrackedCode(entity.Code.Path)) continue;
                if (trackedElks.ContainsKey(entity.EntityId)) continue;
                if (GetOwnerUid(entity) == null && requireOwner) continue;
                TrackElk(entity);
            }

            // A copy is required because the loop may remove entries, and changing a Dictionary
            // while enumerating it throws InvalidOperationException.
            foreach (var kvp in trackedElks.ToArray())
            {
                long serialId = kvp.Key;
                var entry = kvp.Value;

                bool shouldLoad = !requireOwner || IsOwnerOnline(entry.OwnerUid);
                // Captured before UpdateChunkPos changes the entry, so the unloaded branch uses
                // the last recorded chunk.
                var chunkPos = (entry.ChunkPos.X, entry.ChunkPos.Y);

                var entity = sapi.World.GetEntityById(serialId);
                if (shouldLoad)
                {
                    if (entity != null)
                    {
                        UpdateChunkPos(entity, entry.ChunkPos);
                        ReadOwnerInto(entity, entry);
                        var currChunkPos = (entry.ChunkPos.X, entry.ChunkPos.Y);

                        // Uses block coordinates; when a player is within range, the column is
                        // left to the player's own chunk loading.
                        if(!IsChunkNearAnyPlayer(entity.Pos.X, entity.Pos.Z))
                        {
                            sapi.WorldManager.LoadChunkColumn(currChunkPos.Item1, currChunkPos.Item2);
                            MarkChunkFresh(currChunkPos.Item1, currChunkPos.Item2);
                        }
                        // An entry that has never been captured has TakenAtMs 0, so it is
                        // snapshotted on its first loaded tick. After a capture at 1000000 ms with
                        // the default interval, the next capture comes at the first tick where now
                        // ≥ 1300000.
                        if (now - entry.Snapshot.TakenAtMs >= snapshotIntervalMs)
                        {
                            entry.Snapshot.Capture(entity);
                        }

                        // ReadOwnerInto just refreshed the owner, so an entity that no longer has
                        // one is dropped here when owners are required.
                        if (requireOwner && entry.OwnerUid == null)
                            trackedElks.Remove(serialId);
                    }
                    else
                    {
                        sapi.WorldManager.LoadChunkColumn(chunkPos.Item1, chunkPos.Item2);
                        MarkChunkFresh(chunkPos.Item1, chunkPos.Item2);
                    }
                }
            }
        }

        /// <summary>
        /// A map chunk that is not available is skipped through the null-conditional call.
        /// </summary>
        private void MarkChunkFresh(int cx, int cz)
            => sapi.WorldManager.GetMapChunk(cx, cz)?.MarkFresh();

        /// <summary>
        /// Returns true when the horizontal squared distance to the nearest online player with an
        /// entity is below the squared radius. With no such players, DefaultIfEmpty supplies
        /// double.MaxValue, so the result is false. For example, MaxChunkRadius 12 and chunk size
        /// 32 give 384, which is capped to 128. A player at dx 100, dz 80 then has 16400 ≥ 16384
        /// and counts as far.
        /// </summary>
        private bool IsChunkNearAnyPlayer(double worldX, double worldZ)
        {
            int chunkSize = sapi.WorldManager.ChunkSize;
            // Clamp the radius to at most 128 blocks. If a chunk is out of range for a player
            // it'll reset the snapshot state, which is sometimes really undesirable, like a 
            // elk running away after dismount
            double radiusBlocks = Math.Min(
                128.0,
                sapi.Server.Config.MaxChunkRadius * chunkSize
            );
            // Comparing squared distances avoids a square root for every player.
            double radiusBlocksSq = radiusBlocks * radiusBlocks;

            return sapi.World.AllOnlinePlayers
                .Where(p => p.Entity != null)
                .Select(p =>
                {
                    double dx = p.Entity.Pos.X - worldX;
                    double dz = p.Entity.Pos.Z - worldZ;
                    return dx * dx + dz * dz;
                })
                .DefaultIfEmpty(double.MaxValue)
                .Min() < radiusBlocksSq;
        }

        /// <summary>
        /// Unload and out-of-range despawns keep the entry and record the last chunk so the tick
        /// can load it again; any other despawn reason removes the entry.
        /// </summary>
        private void OnEntityDespawn(Entity entity, EntityDespawnData data)
        {
            if (!trackedElks.ContainsKey(entity.EntityId)) return;
            if (data.Reason == EnumDespawnReason.OutOfRange || data.Reason == EnumDespawnReason.Unload)
            {
                var entry = trackedElks[entity.EntityId];
                UpdateChunkPos(entity, entry.ChunkPos);
                return;
            }
            trackedElks.Remove(entity.EntityId);
        }

        /// <summary>
        /// Prints each entry's load state, code, position, owner status and snapshot age. Unloaded
        /// entries show their chunk's centre. For example, with chunk size 32, chunk X 16010 gives
        /// 16010*32+16 = 512336, shown as 336 after subtracting 512000. The same offset is
        /// subtracted from X and Z of loaded entities.
        /// </summary>
        private TextCommandResult OnDebugCommand(TextCommandCallingArgs args)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Tracked ({trackedElks.Count}):");
            foreach (var (serialId, entry) in trackedElks)
            {
                var entity = sapi.World.GetEntityById(serialId);
                int chunkSize = sapi.WorldManager.ChunkSize;
                int wx = entry.ChunkPos.X * chunkSize + chunkSize / 2;
                int wz = entry.ChunkPos.Y * chunkSize + chunkSize / 2;
                int rx = wx - 512000, rz = wz - 512000;
                bool ownerOnline = IsOwnerOnline(entry.OwnerUid);
                string ownerStr = entry.OwnerUid == null
                    ? "no owner"
                    : $"{entry.OwnerName ?? entry.OwnerUid} [{(ownerOnline ? "ONLINE" : "offline")}]";
                string snapshotStr = entry.Snapshot.IsValid
                    ? $"snapshot age {(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - entry.Snapshot.TakenAtMs) / 1000}s ({entry.Snapshot.Data!.Length} bytes)"
                    : "no snapshot";
                // Falls back to the snapshot's code when the entity is unloaded, and to
                // "(unknown)" when neither is available.
                string codeStr = entity?.Code.ToString() ?? entry.Snapshot.EntityCode ?? "(unknown)";
                string posStr;
                if (entity != null)
                {
                    int ex = (int)entity.Pos.X - 512000, ey = (int)entity.Pos.Y, ez = (int)entity.Pos.Z - 512000;
                    posStr = $"({ex}, {ey}, {ez})";
                }
                else
                    posStr = $"chunk approx ({rx}, ?, {rz})";
                sb.AppendLine($"ID=[{serialId}] {(entity != null ? "LOADED" : "UNLOADED")} {codeStr}");
                sb.AppendLine($"pos: {posStr}");
                sb.AppendLine($"owner: {ownerStr}");
                sb.AppendLine($"snapshot: {snapshotStr}");
                sb.AppendLine();
            }
            return TextCommandResult.Success(sb.ToString());
        }

        /// <summary>
        /// Refuses when the id is untracked, when the snapshot is invalid, or when an entity with
        /// that id is still loaded, unless the second argument is exactly "iknowbetter". A
        /// successful restore is moved next to a caller that has an entity, with pitch and roll
        /// zeroed. A caller without an entity leaves it where the snapshot put it.
        /// </summary>
        private TextCommandResult OnRestoreCommand(TextCommandCallingArgs args)
        {
            long entityId = (long)args[0];
            if (!trackedElks.TryGetValue(entityId, out var entry))
                return TextCommandResult.Error($"No tracked entry found for id {entityId}.");
            if (!entry.Snapshot.IsValid)
                return TextCommandResult.Error($"Entry {entityId} exists but has no valid snapshot.");
            var force = (args[1] as string) == ("iknowbetter");
            if (sapi.World.GetEntityById(entityId) != null && !force)
                return TextCommandResult.Error($"Entity {entityId} is already loaded.");
            var restored = entry.Snapshot.Restore(sapi);
            if (restored == null)
                return TextCommandResult.Error($"Restore failed for {entityId}. Check server logs.");
            if (args.Caller.Entity != null)
            {
                restored.TeleportTo(args.Caller.Entity.Pos);
                restored.Pos.Pitch = 0;
                restored.Pos.Roll = 0;
            }
            // The restored entity has a different id, so the entry is removed from the old key
            // before being stored under the new one with refreshed chunk and owner.
            trackedElks.Remove(entityId);
            UpdateChunkPos(restored, entry.ChunkPos);
            ReadOwnerInto(restored, entry);
            trackedElks[restored.EntityId] = entry;
            return TextCommandResult.Success($"Restored '{entry.Snapshot.EntityCode}' as new id={restored.EntityId}.");
        }

        /// <summary>
        /// "orphan" removes only entries that have no owner and no loaded entity. "forreal" empties
        /// the map, stores "{}" at once rather than waiting for the next world save, and sets
        /// pendingClear. Any other or missing word returns the usage error.
        /// </summary>
        private TextCommandResult OnClearCommand(TextCommandCallingArgs args)
        {
            string mode = (args[0] as string) ?? "";
            if (mode == "orphan")
            {
                var orphanIds = trackedElks
                    .Where(kv => kv.Value.OwnerUid == null && sapi.World.GetEntityById(kv.Key) == null)
                    .Select(kv => kv.Key)
                    .ToList();
                foreach (var id in orphanIds)
                    trackedElks.Remove(id);
                return TextCommandResult.Success($"Removed {orphanIds.Count} orphaned entries.");
            }
            else if (mode == "forreal")
            {
                pendingClear = true;
                var count = trackedElks.Count;
                trackedElks.Clear();
                sapi.WorldManager.SaveGame.StoreData(SAVE_KEY, Encoding.UTF8.GetBytes("{}"));
                sapi.Logger.Notification($"[ElkMaterializer] Cleared {count} tracked entities.");
                return TextCommandResult.Success($"Cleared {count} tracked entities. Discovery disabled. Please restart the server.");
            }
            return TextCommandResult.Error("Usage: /emclear forreal  /emclear orphan");
        }

        /// <summary>
        /// A new entry starts with an empty snapshot, so the next maintenance pass that finds the
        /// entity loaded captures it.
        /// </summary>
        private void TrackElk(Entity entity)
        {
            var entry = new TrackedEntry();
            UpdateChunkPos(entity, entry.ChunkPos);
            ReadOwnerInto(entity, entry);
            trackedElks[entity.EntityId] = entry;
        }

        /// <summary>
        /// Writes into the given Vec2i rather than returning a new one, with Y holding chunk Z. For
        /// example, X 512345.7 with chunk size 32 gives 16010.
        /// </summary>
        private void UpdateChunkPos(Entity entity, Vec2i chunkPos)
        {
            int chunkSize = sapi.WorldManager.ChunkSize;
            chunkPos.X = (int)(entity.Pos.X / chunkSize);
            chunkPos.Y = (int)(entity.Pos.Z / chunkSize);
        }

        /// <summary>
        /// Both owner fields are cleared when the "ownedby" tree is absent, so a stale owner never
        /// survives.
        /// </summary>
        private void ReadOwnerInto(Entity entity, TrackedEntry entry)
        {
            var ownedBy = entity.WatchedAttributes.GetTreeAttribute("ownedby");
            if (ownedBy == null)
            {
                entry.OwnerUid  = null;
                entry.OwnerName = null;
                return;
            }
            entry.OwnerUid  = ownedBy.GetString("uid");
            entry.OwnerName = ownedBy.GetString("name");
        }

        private string GetOwnerUid(Entity entity)
            => entity.WatchedAttributes.GetTreeAttribute("ownedby")?.GetString("uid");

        /// <summary>
        /// A null uid returns false, so when owners are required, ownerless entries are never
        /// loaded by the tick.
        /// </summary>
        private bool IsOwnerOnline(string uid)
        {
            if (uid == null) return false;
            return sapi.World.AllOnlinePlayers.Any(p => p.PlayerUID == uid);
        }

        private bool IsTrackedCode(string codePath)
            => entityCodes.Any(pattern => GlobMatch(codePath, pattern));

        /// <summary>
        /// A pattern without '*' is an ordinal prefix test. With '*' the match is anchored to the
        /// whole string. For example, "locust-*-hacked" is escaped and rewritten to
        /// ^locust-.*-hacked$, so it must both start and end with those parts.
        /// </summary>
        private static bool GlobMatch(string input, string pattern)
        {
            if (!pattern.Contains('*'))
                return input.StartsWith(pattern, StringComparison.Ordinal);

            if (!regexCache.TryGetValue(pattern, out var re))
            {
                // Regex.Escape turns each '*' into "\*", which is then swapped for ".*" while all
                // other characters stay literal.
                var escaped = Regex.Escape(pattern).Replace("\\*", ".*");
                re = new Regex("^" + escaped + "$", RegexOptions.Compiled);
                regexCache[pattern] = re;
            }

            return re.IsMatch(input);
        }
    }
}
