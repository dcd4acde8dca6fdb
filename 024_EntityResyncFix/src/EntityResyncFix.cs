/*
 * Keeps client-side entity positions in line with the server in a Vintage Story mod, and removes
 * extra player entities that share one player UID. On a timer, the server collects the positions
 * of loaded entities within a radius of each online player. It sends that player the current
 * server config and then the snapshot. The client adopts the received config as its active
 * settings. For each snapshot entity that has drifted past a distance threshold, the client
 * teleports its local copy to the server position. It also records the latest server state for
 * each player UID. Then, both after every snapshot and on its own timer, it groups non-local
 * player entities by UID and removes all but one entity per UID once they have been seen as
 * duplicates often enough.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;

namespace EntityResyncFix
{
    /// <summary>
    /// Settings loaded from and stored to a JSON mod config file; the defaults below apply when no
    /// file exists or loading fails.
    /// </summary>
    public class EntityResyncFixConfig
    {
        /// <summary>
        /// The timer interval and initial delay are read once, when the server starts, so later
        /// changes only take effect after a restart.
        /// </summary>
        public int SnapshotIntervalMs = 500;
        public int SnapshotInitialDelayMs = 3000;

        /// <summary>
        /// Compared in squared form, so the default of 80 becomes 6400 against the summed squared
        /// offsets.
        /// </summary>
        public double ScanRadius = 80.0;
        /// <summary>
        /// Entities past this cap are dropped in the iteration order of the loaded-entity
        /// collection, not by nearness.
        /// </summary>
        public int MaxEntitiesPerPlayer = 192;

        /// <summary>
        /// Both cleanup timings come from the client's own file and are read once at client start;
        /// the server's values are synced but never used for the timer.
        /// </summary>
        public int DuplicateCleanupIntervalMs = 1000;
        public int DuplicateCleanupInitialDelayMs = 2000;
        /// <summary>
        /// Counts consecutive cleanup passes in which an entity must be found as a duplicate; 1, or
        /// any value below 1, removes it on the first pass.
        /// </summary>
        public int DuplicateConfirmations = 1;

        /// <summary>
        /// Distances in world units, squared before comparison: 5 becomes 25 and 2.5 becomes 6.25.
        /// </summary>
        public double PlayerResyncThreshold = 5.0;
        public double OtherEntityResyncThreshold = 2.5;

        /// <summary>
        /// EnableLogging gates every message sent through LogClient and LogServer; the individual
        /// Log flags are checked separately at each call site.
        /// </summary>
        public bool EnableLogging = true;
        public bool LogConfigSync = true;
        public bool LogSnapshotSummary = false;
        public bool LogResyncs = true;
        public bool LogDuplicateRemoval = true;
    }

    /// <summary>
    /// All public fields are serialized implicitly, so server and client must build against the
    /// same field set.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class NearbyEntityState
    {
        public long EntityId;
        /// <summary>
        /// Left null for non-player entities; set to empty when a player entity has no UID, and the
        /// client treats both cases the same.
        /// </summary>
        public string PlayerUid;
        public double X;
        public double Y;
        public double Z;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class EntitySnapshotPacket
    {
        /// <summary>
        /// Starts as an empty list, yet the client still checks it for null after deserialization.
        /// </summary>
        public List<NearbyEntityState> Entities = new();
    }

    /// <summary>
    /// Wire copy of the config; any new config field has to be added here and to both FromConfig
    /// and ToConfig, or it silently keeps its default on the client.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class EntityResyncFixConfigPacket
    {
        public int SnapshotIntervalMs;
        public int SnapshotInitialDelayMs;

        public double ScanRadius;
        public int MaxEntitiesPerPlayer;

        public int DuplicateCleanupIntervalMs;
        public int DuplicateCleanupInitialDelayMs;
        public int DuplicateConfirmations;

        public double PlayerResyncThreshold;
        public double OtherEntityResyncThreshold;

        public bool EnableLogging;
        public bool LogConfigSync;
        public bool LogSnapshotSummary;
        public bool LogResyncs;
        public bool LogDuplicateRemoval;

        public static EntityResyncFixConfigPacket FromConfig(EntityResyncFixConfig cfg)
        {
            return new EntityResyncFixConfigPacket
            {
                SnapshotIntervalMs = cfg.SnapshotIntervalMs,
                SnapshotInitialDelayMs = cfg.SnapshotInitialDelayMs,

                ScanRadius = cfg.ScanRadius,
                MaxEntitiesPerPlayer = cfg.MaxEntitiesPerPlayer,

                DuplicateCleanupIntervalMs = cfg.DuplicateCleanupIntervalMs,
                DuplicateCleanupInitialDelayMs = cfg.DuplicateCleanupInitialDelayMs,
                DuplicateConfirmations = cfg.DuplicateConfirmations,

                PlayerResyncThreshold = cfg.PlayerResyncThreshold,
                OtherEntityResyncThreshold = cfg.OtherEntityResyncThreshold,

                EnableLogging = cfg.EnableLogging,
                LogConfigSync = cfg.LogConfigSync,
                LogSnapshotSummary = cfg.LogSnapshotSummary,
                LogResyncs = cfg.LogResyncs,
                LogDuplicateRemoval = cfg.LogDuplicateRemoval
            };
        }

        /// <summary>
        /// Returns a new object each time, so the client's active config is replaced as a whole
        /// rather than merged.
        /// </summary>
        public EntityResyncFixConfig ToConfig()
        {
            return new EntityResyncFixConfig
            {
                SnapshotIntervalMs = SnapshotIntervalMs,
                SnapshotInitialDelayMs = SnapshotInitialDelayMs,

                ScanRadius = ScanRadius,
                MaxEntitiesPerPlayer = MaxEntitiesPerPlayer,

                DuplicateCleanupIntervalMs = DuplicateCleanupIntervalMs,
                DuplicateCleanupInitialDelayMs = DuplicateCleanupInitialDelayMs,
                DuplicateConfirmations = DuplicateConfirmations,

                PlayerResyncThreshold = PlayerResyncThreshold,
                OtherEntityResyncThreshold = OtherEntityResyncThreshold,

                EnableLogging = EnableLogging,
                LogConfigSync = LogConfigSync,
                LogSnapshotSummary = LogSnapshotSummary,
                LogResyncs = LogResyncs,
                LogDuplicateRemoval = LogDuplicateRemoval
            };
        }
    }

    /// <summary>
    /// Runs on both sides. Server state and client state live in separate fields of the same
    /// instance, and each side only uses its own.
    /// </summary>
    public class EntityResyncFixSystem : ModSystem
    {
        /// <summary>
        /// Start registers this channel and its message types on both sides, so both register them
        /// in the same order.
        /// </summary>
        private const string ChannelName = "entityresyncfix";
        private const string ConfigFileName = "entityresyncfix.json";

        private ICoreClientAPI? capi;
        private ICoreServerAPI? sapi;

        private IClientNetworkChannel? clientChannel;
        private IServerNetworkChannel? serverChannel;

        private EntityResyncFixConfig serverConfig = new();
        private EntityResyncFixConfig clientLocalConfig = new();
        /// <summary>
        /// Starts as the client's local config and is swapped for the server's copy each time a
        /// config packet arrives.
        /// </summary>
        private EntityResyncFixConfig activeClientConfig = new();
        private bool receivedServerConfig = false;

        /// <summary>
        /// Keyed by entity id; entries for entities not flagged as duplicates in the latest pass
        /// are pruned, so counts only grow across consecutive passes.
        /// </summary>
        private readonly Dictionary<long, int> duplicateSeenCount = new();
        /// <summary>
        /// Latest snapshot state per player UID; entries are only overwritten, never removed.
        /// </summary>
        private readonly Dictionary<string, NearbyEntityState> authoritativePlayerStateByUid = new();

        public override void Start(ICoreAPI api)
        {
            api.Network.RegisterChannel(ChannelName)
                .RegisterMessageType(typeof(EntitySnapshotPacket))
                .RegisterMessageType(typeof(NearbyEntityState))
                .RegisterMessageType(typeof(EntityResyncFixConfigPacket));
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;
            serverChannel = api.Network.GetChannel(ChannelName);
            serverConfig = LoadOrCreateConfig(api);

            api.Logger.Notification("[EntityResyncFix] Server side started");

            api.Event.RegisterGameTickListener(
                OnServerTick,
                serverConfig.SnapshotIntervalMs,
                serverConfig.SnapshotInitialDelayMs
            );
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            capi = api;
            clientLocalConfig = LoadOrCreateConfig(api);
            activeClientConfig = clientLocalConfig;

            clientChannel = api.Network.GetChannel(ChannelName)
                .SetMessageHandler<EntitySnapshotPacket>(OnSnapshotReceived)
                .SetMessageHandler<EntityResyncFixConfigPacket>(OnConfigReceived);

            api.Logger.Notification("[EntityResyncFix] Client side started");

            // The duplicate cleanup also runs after every snapshot. With the defaults of 500 ms
            // snapshots and a 1000 ms timer, it runs about three times per second, so the
            // confirmation count measures passes rather than time.
            api.Event.RegisterGameTickListener(
                _ => CleanupDuplicatePlayers(),
                clientLocalConfig.DuplicateCleanupIntervalMs,
                clientLocalConfig.DuplicateCleanupInitialDelayMs
            );
        }

        /// <summary>
        /// When the file is missing, defaults are written to it. When loading throws, the error is
        /// logged and defaults are written over the existing file.
        /// </summary>
        private EntityResyncFixConfig LoadOrCreateConfig(ICoreAPI api)
        {
            try
            {
                var cfg = api.LoadModConfig<EntityResyncFixConfig>(ConfigFileName);
                if (cfg == null)
                {
                    cfg = new EntityResyncFixConfig();
                    api.StoreModConfig(cfg, ConfigFileName);
                    api.Logger.Notification("[EntityResyncFix] Created default config");
                }

                return cfg;
            }
            catch (Exception ex)
            {
                api.Logger.Error("[EntityResyncFix] Failed to load config, using defaults: {0}", ex);
                var cfg = new EntityResyncFixConfig();
                api.StoreModConfig(cfg, ConfigFileName);
                return cfg;
            }
        }

        /// <summary>
        /// A config packet arrives with every snapshot; receivedServerConfig only limits the sync
        /// log message to the first one.
        /// </summary>
        private void OnConfigReceived(EntityResyncFixConfigPacket packet)
        {
            if (capi == null) return;

            activeClientConfig = packet.ToConfig();

            if (!receivedServerConfig &&
                activeClientConfig.EnableLogging &&
                activeClientConfig.LogConfigSync)
            {
                capi.Logger.Notification("[EntityResyncFix] Received server config sync");
            }

            receivedServerConfig = true;
        }

        private string DescribeEntity(Entity entity)
        {
            // Falls back to the runtime type name when the entity has no properties or code.
            string? code = entity.Properties?.Code?.ToShortString() ?? entity.GetType().Name;
            return $"{code}#{entity.EntityId}";
        }

        private void LogClient(string message)
        {
            if (capi == null) return;
            if (!activeClientConfig.EnableLogging) return;
            capi.Logger.Notification(message);
        }

        private void LogServer(string message)
        {
            if (sapi == null) return;
            if (!serverConfig.EnableLogging) return;
            sapi.Logger.Notification(message);
        }

        /// <summary>
        /// Returns the squared distance; callers compare it against squared thresholds, which
        /// avoids a square root.
        /// </summary>
        private static double DistanceSq(Entity entity, NearbyEntityState state)
        {
            double dx = entity.Pos.X - state.X;
            double dy = entity.Pos.Y - state.Y;
            double dz = entity.Pos.Z - state.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        private void OnServerTick(float dt)
        {
            if (sapi == null || serverChannel == null) return;

            // Precomputed once per tick, so the radius test stays in squared form.
            double maxDistanceSq = serverConfig.ScanRadius * serverConfig.ScanRadius;
            // Built once per tick and shared by every player's send.
            var packetConfig = EntityResyncFixConfigPacket.FromConfig(serverConfig);

            foreach (var player in sapi.World.AllOnlinePlayers)
            {
                if (player is not IServerPlayer sp) continue;
                if (sp.Entity == null) continue;

                var playerPos = sp.Entity.Pos;
                var packet = new EntitySnapshotPacket();

                foreach (var entity in sapi.World.LoadedEntities.Values)
                {
                    if (entity == null) continue;
                    // The player's own entity is left out, but every other player entity in range
                    // is included.
                    if (entity.EntityId == sp.Entity.EntityId) continue;

                    double dx = entity.Pos.X - playerPos.X;
                    double dy = entity.Pos.Y - playerPos.Y;
                    double dz = entity.Pos.Z - playerPos.Z;

                    if (dx * dx + dy * dy + dz * dz > maxDistanceSq) continue;

                    // Checked only after the range test, so only nearby entities count toward the
                    // cap; the break stops scanning the rest for this player.
                    if (packet.Entities.Count >= serverConfig.MaxEntitiesPerPlayer)
                        break;

                    var state = new NearbyEntityState
                    {
                        EntityId = entity.EntityId,
                        X = entity.Pos.X,
                        Y = entity.Pos.Y,
                        Z = entity.Pos.Z
                    };

                    if (entity is EntityPlayer ep)
                    {
                        state.PlayerUid = ep.PlayerUID ?? string.Empty;
                    }

                    packet.Entities.Add(state);
                }

                // The config goes first so the client already holds this tick's thresholds when
                // the snapshot is handled.
                serverChannel.SendPacket(packetConfig, sp);
                serverChannel.SendPacket(packet, sp);

                if (serverConfig.LogSnapshotSummary)
                {
                    LogServer($"[EntityResyncFix] Sent snapshot to {sp.PlayerName}: {packet.Entities.Count} entities");
                }
            }
        }

        private void OnSnapshotReceived(EntitySnapshotPacket packet)
        {
            if (capi?.World?.Player?.Entity == null || packet?.Entities == null) return;

            long localPlayerEntityId = capi.World.Player.Entity.EntityId;

            foreach (var state in packet.Entities)
            {
                // Stored before the entity lookup, so the server state is kept even when the
                // client has not loaded that entity.
                if (!string.IsNullOrEmpty(state.PlayerUid))
                {
                    authoritativePlayerStateByUid[state.PlayerUid] = state;
                }

                var entity = capi.World.GetEntityById(state.EntityId);
                if (entity == null) continue;
                if (entity.EntityId == localPlayerEntityId) continue;

                // Skips the state when the client's entity with this id belongs to a different
                // player UID.
                if (entity is EntityPlayer ep &&
                    !string.IsNullOrEmpty(state.PlayerUid) &&
                    ep.PlayerUID != state.PlayerUid)
                {
                    continue;
                }

                double distSq = DistanceSq(entity, state);
                double threshold = entity is EntityPlayer ? activeClientConfig.PlayerResyncThreshold : activeClientConfig.OtherEntityResyncThreshold;

                // Example: with the player threshold at 5, an offset of (3, 4, 0) gives distSq 25,
                // which meets 25, so the entity is teleported. With the default 2.5 for other
                // entities, any distSq of at least 6.25 triggers a teleport.
                if (distSq >= threshold * threshold)
                {
                    if (activeClientConfig.LogResyncs)
                    {
                        double dist = Math.Sqrt(distSq);
                        LogClient(
                            $"[EntityResyncFix] Resync {DescribeEntity(entity)} | " +
                            $"dist={dist:0.00} | " +
                            $"from=({entity.Pos.X:0.00},{entity.Pos.Y:0.00},{entity.Pos.Z:0.00}) " +
                            $"to=({state.X:0.00},{state.Y:0.00},{state.Z:0.00})"
                        );
                    }

                    entity.TeleportToDouble(state.X, state.Y, state.Z, null);
                }
            }

            CleanupDuplicatePlayers();
        }

        /// <summary>
        /// Picks one entity to keep for each UID. It first takes the entity whose id matches the
        /// snapshot id. Failing that, it takes the one nearest to the snapshot position. Failing
        /// both, it takes the entity the world's player record points to. If none of these finds
        /// one, the group is left alone.
        /// </summary>
        private void CleanupDuplicatePlayers()
        {
            if (capi?.World?.Player?.Entity == null) return;

            var world = capi.World;
            long localPlayerEntityId = world.Player.Entity.EntityId;

            var playersByUid = new Dictionary<string, List<EntityPlayer>>();

            foreach (var entity in world.LoadedEntities.Values)
            {
                if (entity is not EntityPlayer player) continue;
                if (string.IsNullOrEmpty(player.PlayerUID)) continue;
                if (player.EntityId == localPlayerEntityId) continue;

                if (!playersByUid.TryGetValue(player.PlayerUID!, out var list))
                {
                    list = new List<EntityPlayer>();
                    playersByUid[player.PlayerUID!] = list;
                }

                list.Add(player);
            }

            // Collects the ids flagged as duplicates in this pass; the prune at the end drops
            // counters for everything else.
            var stillSeen = new HashSet<long>();

            foreach (var kv in playersByUid)
            {
                string uid = kv.Key;
                var list = kv.Value;
                // A UID with a single entity is not a duplicate and needs no choice.
                if (list.Count <= 1) continue;

                EntityPlayer? keep = null;

                if (authoritativePlayerStateByUid.TryGetValue(uid, out var authoritative))
                {
                    foreach (var p in list)
                    {
                        if (p.EntityId == authoritative.EntityId)
                        {
                            keep = p;
                            break;
                        }
                    }

                    if (keep == null)
                    {
                        // Strict less-than, so on equal distances the earlier entity in the list
                        // is kept.
                        double best = double.MaxValue;
                        foreach (var p in list)
                        {
                            double distSq = DistanceSq(p, authoritative);
                            if (distSq < best)
                            {
                                best = distSq;
                                keep = p;
                            }
                        }
                    }
                }

                if (keep == null)
                {
                    long? preferredEntityId = world.PlayerByUid(uid)?.Entity?.EntityId;
                    // Matches only a non-null id greater than zero.
                    if (preferredEntityId is > 0)
                    {
                        foreach (var p in list)
                        {
                            if (p.EntityId == preferredEntityId.Value)
                            {
                                keep = p;
                                break;
                            }
                        }
                    }
                }

                // With no entity to keep, nothing in this group is flagged, so any earlier counts
                // for it are pruned below.
                if (keep == null) continue;

                foreach (var p in list)
                {
                    if (p.EntityId == keep.EntityId) continue;

                    stillSeen.Add(p.EntityId);

                    // Example: with DuplicateConfirmations at 3, an entity found as a duplicate in
                    // three straight passes goes 1, 2, 3 and is removed on the third pass; missing
                    // one pass resets it.
                    int seenCount = duplicateSeenCount.TryGetValue(p.EntityId, out int prev) ? prev + 1 : 1;
                    duplicateSeenCount[p.EntityId] = seenCount;

                    if (seenCount >= activeClientConfig.DuplicateConfirmations)
                    {
                        if (activeClientConfig.LogDuplicateRemoval)
                        {
                            // The snapshot state is null here when the kept entity came from the
                            // world's player record.
                            string authDebug = authoritative != null
                                ? $"snapshotEntityId={authoritative.EntityId}"
                                : "snapshotEntityId=unknown";

                            LogClient(
                                $"[EntityResyncFix] Removing duplicate player entity | " +
                                $"uid={uid} | duplicateEntityId={p.EntityId} | " +
                                $"keepEntityId={keep.EntityId} | {authDebug}"
                            );
                        }

                        // The counter is left in place, so an entity that is still loaded on the
                        // next pass keeps counting up and is removed again.
                        p.Die(EnumDespawnReason.Removed);
                    }
                }
            }

            // Keys are copied first because entries are removed from the dictionary while
            // iterating.
            var stale = new List<long>(duplicateSeenCount.Keys);
            foreach (var entityId in stale)
            {
                if (!stillSeen.Contains(entityId))
                {
                    duplicateSeenCount.Remove(entityId);
                }
            }
        }
    }
}
