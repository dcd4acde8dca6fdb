/*
 * Carries a client-triggered quake signal over a custom network channel. On the server it also
 * runs a timed window of forced cave-ins around the player who sent it. A client calls
 * SendClientQuakeRequest. The server handler forwards an empty packet to other players within 50
 * blocks on every axis, and their client instances raise OnQuakeBroadcast. The handler then queues
 * StartServerCaveInWindow on the main thread. That method waits a fixed delay, then ticks every
 * 100 ms for a fixed span, scanning at random intervals for ceilings above the latest requester
 * and making some of them fall. The window fields are shared by the delay callback, the tick and
 * repeated requests.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;
using ProtoBuf;
using System;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace CaveSymphony.Network {
    public class QuakeChannel {
        /// <summary>
        /// Holds the most recent requester. Each scan reads its current position, so a repeat
        /// request during a window moves where later scans happen.
        /// </summary>
        private IServerPlayer? windowSource;
        private const string ChannelCode = "cavesymphony-quake";
        private const double BroadcastRadiusSq = 16384.0;
        /// <summary>
        /// Time in milliseconds from the server handling a request until the window opens. With the
        /// 35 s window, forced cave-ins stop about 43 s after the request.
        /// </summary>
        private const int PreQuakeDelayMs = 8000;
        private const float QuakeWindowSeconds = 35f;
        /// <summary>
        /// In seconds. Each gap between scans is drawn uniformly between this and ScanIntervalMax.
        /// </summary>
        private const float ScanIntervalMin = 3f;
        private const float ScanIntervalMax = 35f;
        /// <summary>
        /// Applied once per ceiling found. A failed roll ends that column for the current scan.
        /// </summary>
        private const double CeilingCollapseChance = 0.05;

        /// <summary>
        /// One slot per side lets a client and a server instance exist in the same process. Each is
        /// tied to the api that built it.
        /// </summary>
        private static QuakeChannel? clientInstance;
        private static QuakeChannel? serverInstance;

        /// <summary>
        /// Builds a new instance, which registers the channel again, only when the slot is empty or
        /// was built from a different api object. Any side that isn't Client uses the server slot.
        /// </summary>
        public static QuakeChannel GetOrCreate(ICoreAPI api) {
            if (api.Side == EnumAppSide.Client) {
                if (clientInstance == null || clientInstance.api != api) {
                    api.Logger.Notification("[CaveSymphony] QuakeChannel.GetOrCreate: creating new CLIENT instance (side={0})", api.Side);
                    clientInstance = new QuakeChannel(api);
                } else {
                    api.Logger.Notification("[CaveSymphony] QuakeChannel.GetOrCreate: reusing CLIENT instance (side={0})", api.Side);
                }
                return clientInstance;
            } else {
                if (serverInstance == null || serverInstance.api != api) {
                    api.Logger.Notification("[CaveSymphony] QuakeChannel.GetOrCreate: creating new SERVER instance (side={0})", api.Side);
                    serverInstance = new QuakeChannel(api);
                } else {
                    api.Logger.Notification("[CaveSymphony] QuakeChannel.GetOrCreate: reusing SERVER instance (side={0})", api.Side);
                }
                return serverInstance;
            }
        }

        /// <summary>
        /// Raised on the client each time a relayed packet arrives. Subscribers run inside the
        /// channel's message handler.
        /// </summary>
        public event Action? OnQuakeBroadcast;

        private readonly IClientNetworkChannel? cchan;
        private readonly IServerNetworkChannel? schan;
        private readonly ICoreAPI api;

        /// <summary>
        /// -1 means no tick listener is registered. Together with windowPending it shows whether a
        /// window is waiting out its delay or running.
        /// </summary>
        private int caveinListenerId = -1;
        private bool windowPending = false;
        private float windowTimer = 0f;
        /// <summary>
        /// Seconds left before the next scan, counted down by each tick's dt.
        /// </summary>
        private float nextScanIn = 0f;
        private readonly Random rand = new Random();

        /// <summary>
        /// Registers the same channel code and packet type on whichever side the api belongs to. So
        /// only one of cchan and schan is ever set on an instance.
        /// </summary>
        private QuakeChannel(ICoreAPI api) {
            this.api = api;
            api.Logger.Notification("[CaveSymphony] QuakeChannel::.ctor entered (side={0})", api.Side);
            if (api.Side == EnumAppSide.Client) {
                var capi = (ICoreClientAPI)api;
                cchan = capi.Network
                    .RegisterChannel(ChannelCode)
                    .RegisterMessageType<QuakeEventPacket>()
                    .SetMessageHandler<QuakeEventPacket>(_ => {
                        capi.Logger.Notification("[CaveSymphony] QuakeChannel: client received QuakeEventPacket");
                        OnQuakeBroadcast?.Invoke();
                    });
                capi.Logger.Notification("[CaveSymphony] QuakeChannel: client channel registered: {0}", ChannelCode);
            } else {
                var sapi = (ICoreServerAPI)api;
                schan = sapi.Network
                    .RegisterChannel(ChannelCode)
                    .RegisterMessageType<QuakeEventPacket>()
                    .SetMessageHandler<QuakeEventPacket>(OnClientSentRequest);
                sapi.Logger.Notification("[CaveSymphony] QuakeChannel: server channel registered: {0}", ChannelCode);
            }
        }

        /// <summary>
        /// This is the only sending path, and it is client-only. On the server, or without a
        /// channel, it logs an error and sends nothing.
        /// </summary>
        public void SendClientQuakeRequest() {
            if (api.Side != EnumAppSide.Client) {
                api.Logger.Error("[CaveSymphony] QuakeChannel.SendClientQuakeRequest called on non-client side");
                return;
            }
            if (cchan == null) {
                api.Logger.Error("[CaveSymphony] QuakeChannel: cchan is NULL");
                return;
            }
            api.Logger.Notification("[CaveSymphony] QuakeChannel: sending QuakeEventPacket to server (connected={0})", cchan.Connected);
            cchan.SendPacket(new QuakeEventPacket());
        }

        /// <summary>
        /// Runs on the server when a client's packet arrives. It relays first, then starts or
        /// retargets the cave-in window.
        /// </summary>
        private void OnClientSentRequest(IServerPlayer fromPlayer, QuakeEventPacket _) {
            if (api.Side != EnumAppSide.Server || schan == null) return;
            var sapi = (ICoreServerAPI)api;
            sapi.Logger.Notification("[CaveSymphony] QuakeChannel: received client quake request from {0}", fromPlayer.PlayerName ?? "unknown");

            int sent = 0;

            // The sender is skipped, as is any player without an entity.
            foreach (var p in sapi.World.AllOnlinePlayers) {
                if (p.Entity == null || p == fromPlayer) continue;
                var src = fromPlayer.Entity.Pos.AsBlockPos;
                var dst = p.Entity.Pos.AsBlockPos;

                // The range is a cube, not a sphere. A player 40 blocks east and 60 blocks up is
                // skipped even though each offset alone is small.
                if (Math.Abs(src.X - dst.X) > 50 ||
                    Math.Abs(src.Y - dst.Y) > 50 ||
                    Math.Abs(src.Z - dst.Z) > 50) continue;

                schan.SendPacket(new QuakeEventPacket(), p as IServerPlayer);
                sent++;
            }
            sapi.Logger.Notification("[CaveSymphony] QuakeChannel: relayed quake to {0} nearby players", sent);

            // The window start is queued as a main-thread task, so the timer and listener fields
            // are changed there and not inside the network handler.
            sapi.Event.EnqueueMainThreadTask(() => {
                StartServerCaveInWindow(sapi, fromPlayer);
            }, "quake-caveins-window");
        }

        private void StartServerCaveInWindow(ICoreServerAPI sapi, IServerPlayer source) {
            // While a window is waiting or running, further requests only change windowSource.
            // They never stack a second delay or listener.
            if (caveinListenerId >= 0 || windowPending) {
                windowSource = source;
                sapi.Logger.Notification("[CaveSymphony] QuakeChannel: cave-in window already active, updated source to {0}", source.PlayerName ?? "unknown");
                return;
            }

            windowSource = source;
            windowPending = true;
            sapi.Logger.Notification("[CaveSymphony] QuakeChannel: scheduling cave-in window after HUM delay {0}ms", PreQuakeDelayMs);

            // Delay before any forced cave-ins occur during the quake
            sapi.Event.RegisterCallback(_ => {
                // Clearing windowPending and resetting the timer here starts the 35 s count when
                // the listener is registered, not when the request came in.
                windowPending = false;
                windowTimer = 0f;
                nextScanIn = RandBetween(ScanIntervalMin, ScanIntervalMax);

                // The listener fires about every 100 ms. Storing its id, which is never negative,
                // is what marks the window as running.
                caveinListenerId = (int)sapi.Event.RegisterGameTickListener(dt => ServerQuakeWindowTick(dt, sapi), 100);
                sapi.Logger.Notification("[CaveSymphony] QuakeChannel: cave-in window started, first scan in ~{0:0.00}s", nextScanIn);
            }, PreQuakeDelayMs);
        }

        private void ServerQuakeWindowTick(float dt, ICoreServerAPI sapi) {
            // dt is the elapsed time the tick listener reports, so the window is measured in real
            // tick time.
            windowTimer += dt;

            // After about 35 s of ticks the listener removes itself and the id goes back to -1,
            // which lets the next request open a new window.
            if (windowTimer >= QuakeWindowSeconds) {
                sapi.Event.UnregisterGameTickListener(caveinListenerId);
                caveinListenerId = -1;
                sapi.Logger.Notification("[CaveSymphony] QuakeChannel: cave-in window ended at t={0:0.00}s", windowTimer);
                return;
            }

            nextScanIn -= dt;
            // The end check comes first, so a first draw close to 35 s can close the window before
            // any scan runs.
            if (nextScanIn > 0f) return;

            // If the source player or its entity is gone, the scan is skipped, but a fresh
            // interval is still drawn below.
            var pos = windowSource?.Entity?.Pos.AsBlockPos;
            if (pos != null) {
                sapi.Logger.Debug("[CaveSymphony] QuakeChannel: timed cave-in scan at t={0:0.00}s around {1}", windowTimer, pos);
                TriggerForcedCaveInsAround(sapi, pos);
            } else {
                sapi.Logger.Debug("[CaveSymphony] QuakeChannel: timed scan skipped, no valid source");
            }

            nextScanIn = RandBetween(ScanIntervalMin, ScanIntervalMax);
        }

        /// <summary>
        /// For example, a=3, b=35 and NextDouble 0.5 give 3 + 0.5 × 32 = 19 seconds.
        /// </summary>
        private float RandBetween(float a, float b) => (float)(a + rand.NextDouble() * (b - a));

        /// <summary>
        /// Walks each column in a square around center and climbs from just above it to the top of
        /// the map until it reaches the first non-air block that has air directly below it. It then
        /// rolls the collapse chance and acts on that single block by its behavior. Each column
        /// stops after its first ceiling or first uninteresting block.
        /// </summary>
        private void TriggerForcedCaveInsAround(ICoreServerAPI sapi, BlockPos center) {
            int R = 6; // horizontal radius
            int checkedColumns = 0, checkedCeilings = 0, ceilingRockChecks = 0, ceilingFallingChecks = 0, collapseRequests = 0, forcedSpawns = 0;

            var accessor = sapi.World.BlockAccessor;
            int minX = center.X, minZ = center.Z;
            // The start is clamped to the top layer, so a center at or above the map top still
            // gives a valid range of one layer.
            int minY = Math.Min(center.Y + 1, accessor.MapSizeY - 1);
            int maxY = accessor.MapSizeY - 1;

            sapi.Logger.Debug(
                "[CaveSymphony] QuakeChannel: cave-in scan start at {0}, r={1}, y=[{2}..{3}]",
                center, R, minY, maxY
            );

            // R = 6 gives a 13 × 13 area of 169 columns. Both loops stop once 32 falling blocks
            // have been forced.
            for (int dx = -R; dx <= R && forcedSpawns < 32; dx++)
            for (int dz = -R; dz <= R; dz++) {
                if (forcedSpawns >= 32) break;
                checkedColumns++;

                // scan upward to find first solid -> treat as ceiling
                for (int y = minY; y <= maxY; y++) {
                    var posStart = new BlockPos(minX + dx, y, minZ + dz);
                    var block = accessor.GetBlock(posStart);

                    // air stays air, keep climbing
                    if (block.BlockId == 0) continue;

                    // DownCopy reads the block one below. A solid block resting on solid isn't a
                    // ceiling, so in unbroken rock the climb goes on toward the map top.
                    var blockAbove = accessor.GetBlock(posStart.DownCopy());
                    if (blockAbove.BlockId != 0) continue;
                    // found a ceiling
                    checkedCeilings++;

                    // With a 5% chance and all 169 columns having a ceiling, about 8 or 9 ceilings
                    // per scan pass the roll.
                    if (rand.NextDouble() >= CeilingCollapseChance) {
                        sapi.Logger.Debug("[CaveSymphony] Cave-in: per-ceiling chance failed at {0}", posStart);
                        break;
                    }

                    /* -------- two cases -------- */
                    var urb = block.GetBehavior<BlockBehaviorUnstableRock>();
                    if (urb != null) {
                        // coalblock (and others with URB)
                        ceilingRockChecks++;
                        // When CheckCollapsible returns true, that counts as a collapse request.
                        // When it returns false, the block is forced to fall here instead.
                        bool collapsed = urb.CheckCollapsible(sapi.World, posStart);
                        if (collapsed) {
                            collapseRequests++;
                            sapi.Logger.Debug("[CaveSymphony] Cave-in: BlockBehaviorUnstableRock collapsed at {0}", posStart);
                        }
                        else {
                            if (TryForceSpawnFalling(sapi, posStart, block)) {
                                forcedSpawns++;
                                sapi.Logger.Debug("[CaveSymphony] Cave-in: Forced falling rock at {0}", posStart);
                            }
                        }
                        break; // stop scanning this column
                    }

                    // gravel-type
                    var ubf = block.GetBehavior<BlockBehaviorUnstableFalling>();
                    if (ubf != null) {
                        ceilingFallingChecks++;
                        // The block falls only when the block below reports Replaceable above
                        // 6000. Otherwise the column ends with no spawn.
                        if (PosUtil.GetBlockBelow(accessor, posStart, 1, 0).Replaceable > 6000) {
                            // safe if there's air below
                            if (TryForceSpawnFalling(sapi, posStart, block))
                            {
                                forcedSpawns++;
                                sapi.Logger.Debug("[CaveSymphony] Cave-in: Forced unstable-falling at {0}", posStart);
                            }
                        }
                        break;
                    }

                    // not interesting: stop this column
                    break;
                }
            }

            sapi.Logger.Debug(
                "[CaveSymphony] QuakeChannel: cave-in scan end. columns={0}, ceilings={1}, rockChecks={2}, fallingChecks={3}, requestedCollapses={4}, forcedSpawns={5}",
                checkedColumns, checkedCeilings, ceilingRockChecks, ceilingFallingChecks, collapseRequests, forcedSpawns
            );
        }
        // pop cobble/gravel once.
        private bool TryForceSpawnFalling(ICoreServerAPI sapi, BlockPos pos, Block block) {
            // already spawning?
            var existing = sapi.World.GetNearestEntity(
                pos.ToVec3d().Add(0.5, 0.5, 0.5),
                1.0f, 1.5f,
                e => e is EntityBlockFalling f && f.initialPos.Equals(pos)
            );
            // GetNearestEntity above searches 1.0 horizontally and 1.5 vertically around the block
            // centre for a falling-block entity that started at this exact position. Finding one
            // returns false, so repeated scans don't spawn a second entity for the same block.
            if (existing != null) {
                sapi.Logger.Debug("[CaveSymphony] Cave-in: falling entity already exists at {0}", pos);
                return false;
            }

            // The block entity at pos, which may be null, is handed to the falling entity along
            // with the block.
            var be = sapi.World.BlockAccessor.GetBlockEntity(pos);
            var ebf = new EntityBlockFalling(
                block,
                be,
                pos,
                null,
                1f,
                true,
                1f
            );
            // Returns true only after spawning, and the caller counts that toward its 32-spawn
            // cap.
            sapi.World.SpawnEntity(ebf);
            sapi.Logger.Debug("[CaveSymphony] Cave-in: spawned EntityBlockFalling for {0} at {1}",
                block.Code?.ToShortString() ?? "unknown", pos);
            return true;
        }
    }

    /// <summary>
    /// The packet has no fields. Its arrival alone is the whole message, both when a client sends
    /// it and when the server relays it.
    /// </summary>
    [ProtoContract]
    public class QuakeEventPacket { }
}
