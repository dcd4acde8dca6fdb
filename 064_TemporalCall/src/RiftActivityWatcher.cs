using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using System.Reflection;
using TemporalCall.Config;

namespace TemporalCall
{
    internal static class RiftActivityWatcher
    {
        private static ICoreServerAPI? sapi;
        private static ICoreClientAPI? capiRef;
        private static ModSystemRiftWeather? riftWeather;
        private static long listenerId;
        private static readonly List<PreStrikeGlow> preStrikeGlows = new();

        /// <summary>
        /// Fired on the server when the rift weather system transitions into the "apocalyptic" pattern.
        /// Other mods subscribe to this to be notified of apocalyptic visuals.
        /// </summary>
        public static event Action ApocalypticPatternEntered;

        // Track the last pattern we saw so we can detect transitions
        private static string lastPatternCode;

        // Server-side weather system reference (for spawning strikes)
        private static WeatherSystemServer weatherSys;

        // Network
        private const string ChannelName = "temporalsymphony_apoc";
        private static IServerNetworkChannel? serverChannel;
        private static IClientNetworkChannel? clientChannel;

        // Client-side state
        private static ApocalypticEffectRenderer? renderer;
        private const int PreStrikeGlowFadeMs = 10000;
        private const int PreStrikeGlowSteps = 100;

        [ProtoBuf.ProtoContract]
        private sealed class ApocalypticRiftPacket
        {
            // No payload needed; simple signal.
        }

        public static void InitServer(ICoreServerAPI api)
        {
            sapi = api;
            // Get the rift weather system (must exist when our system loads; we poll in OnServerTick)
            riftWeather = api.ModLoader.GetModSystem<ModSystemRiftWeather>(true);
            weatherSys = api.ModLoader.GetModSystem<WeatherSystemServer>(true);

            // Without the rift weather system there is nothing to poll, so setup stops before the
            // channel or the tick listener is registered. The command triggers below then exit on
            // their null checks.
            if (riftWeather == null)
            {
                api.Logger.Warning("[TemporalCall] ModSystemRiftWeather not found; RiftActivityWatcher disabled.");
                return;
            }
            if (weatherSys == null)
            {
                api.Logger.Warning("[TemporalCall] WeatherSystemServer not found; apocalyptic lightning will be disabled.");
            }


            // Register network channel on server
            serverChannel = api.Network
                .RegisterChannel(ChannelName)
                .RegisterMessageType<ApocalypticRiftPacket>()
                .RegisterMessageType<BrownLightningPacket>()
                .RegisterMessageType<BrownLightningVortexPacket>();

            // Poll the rift activity every 2.5 seconds so we can catch the moment
            // the rift weather system switches to the "apocalyptic" pattern.
            listenerId = api.Event.RegisterGameTickListener(OnServerTick, 2500);
        }

        public static void InitClient(ICoreClientAPI capi)
        {
            var previousApi = capiRef;
            capiRef = capi;
            TemporalCallConfig.LoadOrCreate(capi);
            clientChannel = capi.Network
                .RegisterChannel(ChannelName)
                .RegisterMessageType<ApocalypticRiftPacket>()
                .RegisterMessageType<BrownLightningPacket>()
                .RegisterMessageType<BrownLightningVortexPacket>()
                .SetMessageHandler<ApocalypticRiftPacket>(OnApocalypticPacketReceived)
                .SetMessageHandler<BrownLightningPacket>(OnBrownLightningPacketReceived)
                .SetMessageHandler<BrownLightningVortexPacket>(OnBrownLightningVortexPacketReceived);

            // The renderer is created once per client API, so a second InitClient call with the
            // same API does not register a second renderer.
            if (renderer == null || previousApi != capi)
            {
                renderer = new ApocalypticEffectRenderer(capi);
                // Render stage: before, so the ambient and shader values are set for the frame
                capi.Event.RegisterRenderer(renderer, EnumRenderStage.Before, "temporalsymphonyapoc");
            }
        }

        public static void ShutdownServer()
        {
            // A listenerId of 0 means InitServer returned early and never registered a listener,
            // so there is nothing to unregister.
            if (sapi != null && listenerId != 0)
            {
                sapi.Event.UnregisterGameTickListener(listenerId);
            }
            sapi = null;
            riftWeather = null;
            weatherSys = null;
            listenerId = 0;
            lastPatternCode = null;
            serverChannel = null;
        }

        private static void OnServerTick(float dt)
        {
            // Both fields are null after ShutdownServer, so a tick that is already queued when the
            // server shuts down does nothing.
            if (sapi == null || riftWeather == null)
                return;

            string? currentPattern = null;
            try
            {
                // CurrentPattern is the active rift pattern, set from RiftActivityPatternWeightsByWorldAge on the server.
                currentPattern = riftWeather.CurrentPattern?.Code;
            }
            catch (Exception ex)
            {
                sapi.Logger.Error("[TemporalCall] RiftActivityWatcher failed to read current rift pattern: {0}", ex);
                // If reading the pattern fails, lastPatternCode keeps its old value, so one failed
                // tick cannot cause a second trigger.
                return;
            }

            // A missing pattern code returns before lastPatternCode is updated, so a gap in
            // readings does not count as leaving the apocalyptic pattern.
            if (string.IsNullOrEmpty(currentPattern))
                return;

            // Pattern codes are compared without regard to case, so "Apocalyptic" also counts as
            // entering the phase.
            bool isApocalyptic = string.Equals(currentPattern, "apocalyptic", StringComparison.OrdinalIgnoreCase);
            bool wasApocalyptic = string.Equals(lastPatternCode, "apocalyptic", StringComparison.OrdinalIgnoreCase);

            // Only trigger on transition into apocalyptic
            if (isApocalyptic && !wasApocalyptic)
            {
                // Notify subscribed server-side consumers that the apocalyptic pattern has started.
                ApocalypticPatternEntered?.Invoke();

                // When the rift pattern becomes "apocalyptic", immediately play the thunder
                // sound to all online players and trigger a vortex of lightning
                // strikes around each player.
                foreach (var plr in sapi.World.AllOnlinePlayers)
                {
                    if (plr is not IServerPlayer srvPlayer)
                        continue;

                    sapi.World.PlaySoundFor(
                        new AssetLocation("temporalsymphony", "sounds/riftweather-apocalyptic"),
                        srvPlayer,
                        randomizePitch: false,
                        range: 32f,
                        volume: 1f
                    );
                }

                if (weatherSys != null)
                {
                    TriggerApocalypticVortex(0f);
                }

                serverChannel?.BroadcastPacket(new ApocalypticRiftPacket());
            }

            // This is stored after the trigger so that the next tick compares against this one.
            lastPatternCode = currentPattern;
        }

        /// <summary>
        /// Server-side broadcast of rust-coloured lightning strikes.
        /// Called by the caller who has already decided +how many+, +where+ (position),
        /// and +when+ (ms timing) each strike should occur.
        /// Each strike is sent to all clients and deals damage around its position.
        /// </summary>
        private static void TriggerApocalypticLightning(List<PendingStrike> strikes)
        {
            // Strikes are dropped without any message if the server has shut down or the channel
            // was never registered.
            if (sapi == null || serverChannel == null) return;
            if (strikes == null || strikes.Count == 0) return;

            // Use rust-colored lightning strikes for the apocalyptic event
            if (!TemporalSymphonyServerConfig.EnableRustLightning) return;
            foreach (var s in strikes)
            {
                var pkt = new BrownLightningPacket
                {
                    X = s.X,
                    Y = s.Y,
                    Z = s.Z,
                    Seed = s.Seed
                };
                serverChannel.BroadcastPacket(pkt);

                // Apply vanilla-style lightning damage on the server for nearby entities.
                ApplyBrownLightningDamage(new Vec3d(s.X, s.Y, s.Z));
            }
        }

        private static void ApplyBrownLightningDamage(Vec3d origin)
        {
            var sapi = TemporalCall.RiftActivityWatcher.sapi;
            if (sapi == null) return;
            // The world's lightningDamage setting is respected, and it counts as on when the key
            // is missing.
            if (!sapi.World.Config.GetBool("lightningDamage", true)) return;

            var dmgSrc = new DamageSource
            {
                KnockbackStrength = 2f,
                Source = EnumDamageSource.Weather,
                Type = EnumDamageType.Electricity,
                SourcePos = origin,
                HitPosition = new Vec3d()
            };

            var partitioning = sapi.ModLoader.GetModSystem<EntityPartitioning>();
            if (partitioning == null) return;

            // Only creatures within 2 blocks of the strike point are hit, and the callback returns
            // true so the walk carries on to every entity in range.
            partitioning.WalkEntities(origin, 2, entity =>
            {
                // Entities that are not interactable are skipped, but the walk continues.
                if (!entity.IsInteractable) return true;

                // Fixed base damage per strike.
                entity.ReceiveDamage(dmgSrc, 6f);
                return true;
            }, EnumEntitySearchType.Creatures);
        }

        /// <summary>
        /// Server-side ring of rust-coloured lightning around online players,
        /// using the apocalyptic strike/ring settings.
        /// </summary>
        public static void TriggerApocalypticVortex(float dt)
        {
            // Use the Apocalyptic process/spawn configuration.
            TriggerApocalypticVortexInternal(
                dt,
                totalStrikes: TemporalSymphonyServerConfig.ApocalypticStrikes,
                baseDelayMs: TemporalSymphonyServerConfig.ApocalypticBaseDelayMs,
                spacingMinMs: TemporalSymphonyServerConfig.ApocalypticSpacingMinMs,
                spacingMaxMs: TemporalSymphonyServerConfig.ApocalypticSpacingMaxMs,
                minDist: TemporalSymphonyServerConfig.ApocalypticMinDist,
                maxDist: TemporalSymphonyServerConfig.ApocalypticMaxDist
            );
        }

        /// <summary>
        /// Command-only variant of the vortex so /songs vortex can be tuned separately
        /// from the apocalyptic trigger. Same math as TriggerApocalypticVortex but uses
        /// the Command strike/ring settings instead.
        /// </summary>
        public static void TriggerApocalypticVortexCommand(float dt)
        {
            TriggerApocalypticVortexInternal(
                dt,
                totalStrikes: TemporalSymphonyServerConfig.CommandStrikes,
                baseDelayMs: TemporalSymphonyServerConfig.CommandBaseDelayMs,
                spacingMinMs: TemporalSymphonyServerConfig.CommandSpacingMinMs,
                spacingMaxMs: TemporalSymphonyServerConfig.CommandSpacingMaxMs,
                minDist: TemporalSymphonyServerConfig.CommandMinDist,
                maxDist: TemporalSymphonyServerConfig.CommandMaxDist
            );
        }

        private static void TriggerApocalypticVortexInternal(float dt, int totalStrikes, int baseDelayMs, int spacingMinMs, int spacingMaxMs, int minDist, int maxDist)
        {
            if (sapi == null || weatherSys == null || riftWeather == null || serverChannel == null) return;

            // Gate vortex strikes behind the same master toggle.
            if (!TemporalSymphonyServerConfig.EnableRustLightning) return;

            // Use the caller's total strike count and distance ring.

            // Gather online players to center each ring around.
            var players = new List<IServerPlayer>();
            foreach (var plr in sapi.World.AllOnlinePlayers)
            {
                if (plr is IServerPlayer srvPlayer)
                {
                    players.Add(srvPlayer);
                }
            }

            if (players.Count == 0) return;
            if (totalStrikes <= 0) return;

            // Clamp and normalise distance ring parameters.
            if (maxDist < minDist)
            {
                var tmp = minDist;
                minDist = maxDist;
                maxDist = tmp;
            }

            // Use a coarse calendar tick as extra entropy for how the ring is distributed this tick.
            double now = sapi.World.Calendar.TotalHours;

            int localDelayMs = 0;

            for (int i = 0; i < totalStrikes; i++)
            {
                // Strikes are handed out to players in turn. With 5 strikes and 2 players, the
                // first player gets strikes 0, 2 and 4 and the second gets strikes 1 and 3.
                var pl = players[i % players.Count];
                var pos = pl.Entity.Pos.XYZ;

                // Random point inside an annulus between minDist and maxDist around the player
                double angle = sapi.World.Rand.NextDouble() * GameMath.TWOPI;
                double radius;

                // Once the swap above has run, this branch is reached only when minDist equals
                // maxDist, and then every strike lands exactly on that circle.
                if (maxDist <= minDist)
                {
                    radius = minDist;
                }
                else
                {
                    // Use sqrt sampling so density is roughly uniform over the disc area, with an inner
                    // radius that keeps strikes off the player's head.
                    double r2Min = (double)minDist * minDist;
                    double r2Max = (double)maxDist * maxDist;
                    radius = Math.Sqrt(r2Min + sapi.World.Rand.NextDouble() * (r2Max - r2Min));
                }

                double dx = Math.Cos(angle) * radius;
                double dz = Math.Sin(angle) * radius;
                // The ring is centred on where the player stands when the strike is scheduled, not
                // when it fires. A player who moves during the delay leaves the ring behind.
                var targetPos = new Vec3d(pos.X + dx, pos.Y, pos.Z + dz);

                // Snap to ground synchronously at the spawn time so the strikes
                // connect from cloud → ground with no visual disconnect.
                targetPos.Y = GetStrikeGroundY(targetPos.X, targetPos.Z, targetPos.Y);

                // Seed for the bolt pattern, built from the player's entity ID,
                // the strike index and the current calendar hour.
                int strikeSeed = (int)pl.Entity.EntityId * 397
                               ^ (i * 7919)
                               ^ (int)now * 101;

                // Spawn strikes a *bit later* by using small casting delays
                var single = new PendingStrike
                {
                    X = targetPos.X,
                    Y = targetPos.Y,
                    Z = targetPos.Z,
                    Seed = strikeSeed
                };

                // Each strike is wrapped in a list of one, so it can go through
                // TriggerApocalypticLightning in its own delayed callback.
                var singleStrikeList = new List<PendingStrike>(1) { single };

                // Strikes fire at baseDelayMs plus the sum of all earlier spacings. For example,
                // with base 500 and spacings 200, 300, they fire at 500, 700 and 1000 ms.
                int externalDelayMs = baseDelayMs + localDelayMs;
                sapi.Event.RegisterCallback(dt2 =>
                {
                    // Because this goes through TriggerApocalypticLightning, the master toggle is
                    // checked again when the strike fires.
                    TriggerApocalypticLightning(singleStrikeList);
                }, externalDelayMs);

                // Advance local delay for the next callback by a bit of uniform randomness.
                localDelayMs += PickSpacingMs(spacingMinMs, spacingMaxMs);
            }
        }

        /// <summary>
        /// Imminent Lightning - spawns a configured number of lightning strikes
        /// around online players within configurable radius and timing.
        /// Triggerable via chat command /songs lightning.
        /// </summary>
        public static void TriggerImminentLightning()
        {
            if (sapi == null || weatherSys == null || riftWeather == null || serverChannel == null) return;

            // Gate imminent strikes behind the same master toggle.
            if (!TemporalSymphonyServerConfig.EnableRustLightning) return;

            // Gather online players to center strikes around.
            var players = new List<IServerPlayer>();
            foreach (var plr in sapi.World.AllOnlinePlayers)
            {
                if (plr is IServerPlayer srvPlayer)
                {
                    players.Add(srvPlayer);
                }
            }

            if (players.Count == 0) return;

            int totalStrikes = TemporalSymphonyServerConfig.ImminentStrikes;
            if (totalStrikes <= 0) return;

            int baseDelayMs = TemporalSymphonyServerConfig.ImminentBaseDelayMs;
            int spacingMinMs = TemporalSymphonyServerConfig.ImminentSpacingMinMs;
            int spacingMaxMs = TemporalSymphonyServerConfig.ImminentSpacingMaxMs;

            int minDist = TemporalSymphonyServerConfig.ImminentMinDist;
            int maxDist = TemporalSymphonyServerConfig.ImminentMaxDist;

            if (maxDist < minDist)
            {
                var tmp = minDist;
                minDist = maxDist;
                maxDist = tmp;
            }

            double now = sapi.World.Calendar.TotalHours;

            int localDelayMs = 0;

            for (int i = 0; i < totalStrikes; i++)
            {
                var pl = players[i % players.Count];
                var pos = pl.Entity.Pos.XYZ;

                // Random point inside an annulus between minDist and maxDist around the player
                double angle = sapi.World.Rand.NextDouble() * GameMath.TWOPI;
                double radius;

                if (maxDist <= minDist)
                {
                    radius = minDist;
                }
                else
                {
                    double r2Min = (double)minDist * minDist;
                    double r2Max = (double)maxDist * maxDist;
                    radius = Math.Sqrt(r2Min + sapi.World.Rand.NextDouble() * (r2Max - r2Min));
                }

                double dx = Math.Cos(angle) * radius;
                double dz = Math.Sin(angle) * radius;
                var targetPos = new Vec3d(pos.X + dx, pos.Y, pos.Z + dz);

                // Snap to ground synchronously at the spawn time so the strikes
                // connect from cloud → ground with no visual disconnect.
                targetPos.Y = GetStrikeGroundY(targetPos.X, targetPos.Z, targetPos.Y);

                // Spatial seed for consistent bolt pattern.
                int strikeSeed = (int)pl.Entity.EntityId * 397
                               ^ (i * 7919)
                               ^ (int)now * 101;

                var strike = new PendingStrike
                {
                    X = targetPos.X,
                    Y = targetPos.Y,
                    Z = targetPos.Z,
                    Seed = strikeSeed
                };

                int externalDelayMs = baseDelayMs + localDelayMs;
                sapi.Event.RegisterCallback(dt =>
                {
                    if (sapi == null || serverChannel == null) return;

                    // Re-check the toggle at fire time so disabling rust lightning
                    // cancels the strike without needing to unregister callbacks.
                    if (!TemporalSymphonyServerConfig.EnableRustLightning) return;

                    var pkt = new BrownLightningPacket
                    {
                        X = strike.X,
                        Y = strike.Y,
                        Z = strike.Z,
                        Seed = strike.Seed,
                        IsImminent = true
                    };
                    serverChannel.BroadcastPacket(pkt);

                    ApplyBrownLightningDamage(new Vec3d(strike.X, strike.Y, strike.Z));
                }, externalDelayMs);

                localDelayMs += PickSpacingMs(spacingMinMs, spacingMaxMs);
            }
        }

        /// <summary>
        /// Temporal Lightning: same timing as Imminent Lightning, with its own strike count and ring.
        /// If scheduled during an active temporal storm, pending strikes are skipped once the storm is no longer active.
        /// </summary>
        public static void TriggerTemporalLightning()
        {
            if (sapi == null || weatherSys == null || riftWeather == null || serverChannel == null) return;

            // Gate temporal lightning behind the same master toggle.
            if (!TemporalSymphonyServerConfig.EnableRustLightning) return;

            // The storm state is captured once when strikes are scheduled. Only strikes that were
            // scheduled during a storm are later cancelled when the storm ends.
            bool scheduledDuringActiveStorm = false;
            try
            {
                var system = sapi!.ModLoader.GetModSystem<SystemTemporalStability>(true);
                var storm = system?.StormData;
                scheduledDuringActiveStorm = storm != null && storm.nowStormActive;
            }
            catch
            {
                scheduledDuringActiveStorm = false;
            }

            // Gather online players to center strikes around.
            var players = new List<IServerPlayer>();
            foreach (var plr in sapi.World.AllOnlinePlayers)
            {
                if (plr is IServerPlayer srvPlayer)
                {
                    players.Add(srvPlayer);
                }
            }

            if (players.Count == 0) return;

            int totalStrikes = TemporalSymphonyServerConfig.TemporalStrikeAmount;
            if (totalStrikes <= 0) return;

            // Reuse imminent timing constants so behaviour is consistent.
            int baseDelayMs = TemporalSymphonyServerConfig.ImminentBaseDelayMs;
            int spacingMinMs = TemporalSymphonyServerConfig.ImminentSpacingMinMs;
            int spacingMaxMs = TemporalSymphonyServerConfig.ImminentSpacingMaxMs;

            int minDist = TemporalSymphonyServerConfig.TemporalMinDist;
            int maxDist = TemporalSymphonyServerConfig.TemporalMaxDist;

            if (maxDist < minDist)
            {
                var tmp = minDist;
                minDist = maxDist;
                maxDist = tmp;
            }

            double now = sapi.World.Calendar.TotalHours;

            int localDelayMs = 0;

            for (int i = 0; i < totalStrikes; i++)
            {
                var pl = players[i % players.Count];
                var pos = pl.Entity.Pos.XYZ;

                // Random point inside an annulus between minDist and maxDist around the player
                double angle = sapi.World.Rand.NextDouble() * GameMath.TWOPI;
                double radius;

                if (maxDist <= minDist)
                {
                    radius = minDist;
                }
                else
                {
                    double r2Min = (double)minDist * minDist;
                    double r2Max = (double)maxDist * maxDist;
                    radius = Math.Sqrt(r2Min + sapi.World.Rand.NextDouble() * (r2Max - r2Min));
                }

                double dx = Math.Cos(angle) * radius;
                double dz = Math.Sin(angle) * radius;
                var targetPos = new Vec3d(pos.X + dx, pos.Y, pos.Z + dz);

                // Snap to ground synchronously at the spawn time so the strikes
                // connect from cloud → ground with no visual disconnect.
                targetPos.Y = GetStrikeGroundY(targetPos.X, targetPos.Z, targetPos.Y);

                // Spatial seed for consistent bolt pattern.
                int strikeSeed = (int)pl.Entity.EntityId * 397
                               ^ (i * 7919)
                               ^ (int)now * 101;

                var strike = new PendingStrike
                {
                    X = targetPos.X,
                    Y = targetPos.Y,
                    Z = targetPos.Z,
                    Seed = strikeSeed
                };

                int externalDelayMs = baseDelayMs + localDelayMs;
                sapi.Event.RegisterCallback(dt =>
                {
                    if (sapi == null || serverChannel == null) return;

                    // If this setting was scheduled during an active storm and the storm has ended,
                    // skip firing this strike.
                    if (scheduledDuringActiveStorm)
                    {
                        try
                        {
                            var system = sapi!.ModLoader.GetModSystem<SystemTemporalStability>(true);
                            var storm = system?.StormData;
                            if (storm == null || !storm.nowStormActive)
                            {
                                return;
                            }
                        }
                        catch
                        {
                            // If the storm state cannot be read when a strike fires, the strike is
                            // skipped.
                            return;
                        }
                    }

                    // Re-check the toggle at fire time so disabling rust lightning
                    // cancels the strike without needing to unregister callbacks.
                    if (!TemporalSymphonyServerConfig.EnableRustLightning) return;

                    var pkt = new BrownLightningPacket
                    {
                        X = strike.X,
                        Y = strike.Y,
                        Z = strike.Z,
                        Seed = strike.Seed,
                        IsImminent = true
                    };
                    serverChannel.BroadcastPacket(pkt);

                    ApplyBrownLightningDamage(new Vec3d(strike.X, strike.Y, strike.Z));
                }, externalDelayMs);

                localDelayMs += PickSpacingMs(spacingMinMs, spacingMaxMs);
            }
        }

        /// <summary>
        /// Thunderlord Roar lightning: a ring of strikes around online players using the
        /// Thunderlord Roar strike/ring settings. Each hit is scheduled as an independent callback.
        ///
        /// When requireActiveStorm is set, nothing is scheduled unless a temporal storm is active,
        /// and each strike is skipped if the storm has ended by the time it fires.
        /// </summary>
        public static void TriggerThunderlordRoarLightning(bool requireActiveStorm = true)
        {
            if (sapi == null || weatherSys == null || riftWeather == null || serverChannel == null) return;

            // Gate Thunderlord Roar behind the same master toggle.
            if (!TemporalSymphonyServerConfig.EnableRustLightning) return;

            bool activeStorm = false;
            try
            {
                var system = sapi!.ModLoader.GetModSystem<SystemTemporalStability>(true);
                var storm = system?.StormData;
                activeStorm = storm != null && storm.nowStormActive;
            }
            catch
            {
                activeStorm = false;
            }

            // With requireActiveStorm set, nothing is scheduled outside a temporal storm. Without
            // it, strikes go ahead whether or not a storm is active.
            if (requireActiveStorm && !activeStorm) return;

            var players = new List<IServerPlayer>();
            foreach (var plr in sapi.World.AllOnlinePlayers)
            {
                if (plr is IServerPlayer srvPlayer)
                {
                    players.Add(srvPlayer);
                }
            }

            if (players.Count == 0) return;

            int totalStrikes = TemporalSymphonyServerConfig.ThunderlordRoarStrikes;
            if (totalStrikes <= 0) return;

            int baseDelayMs = TemporalSymphonyServerConfig.ThunderlordRoarBaseDelayMs;
            int spacingMinMs = TemporalSymphonyServerConfig.ThunderlordRoarSpacingMinMs;
            int spacingMaxMs = TemporalSymphonyServerConfig.ThunderlordRoarSpacingMaxMs;

            int minDist = TemporalSymphonyServerConfig.ThunderlordRoarMinDist;
            int maxDist = TemporalSymphonyServerConfig.ThunderlordRoarMaxDist;

            if (maxDist < minDist)
            {
                var tmp = minDist;
                minDist = maxDist;
                maxDist = tmp;
            }

            double now = sapi.World.Calendar.TotalHours;
            int localDelayMs = 0;

            for (int i = 0; i < totalStrikes; i++)
            {
                var pl = players[i % players.Count];
                var pos = pl.Entity.Pos.XYZ;

                double angle = sapi.World.Rand.NextDouble() * GameMath.TWOPI;
                double radius;

                if (maxDist <= minDist)
                {
                    radius = minDist;
                }
                else
                {
                    double r2Min = (double)minDist * minDist;
                    double r2Max = (double)maxDist * maxDist;
                    radius = Math.Sqrt(r2Min + sapi.World.Rand.NextDouble() * (r2Max - r2Min));
                }

                double dx = Math.Cos(angle) * radius;
                double dz = Math.Sin(angle) * radius;
                var targetPos = new Vec3d(pos.X + dx, pos.Y, pos.Z + dz);

                targetPos.Y = GetStrikeGroundY(targetPos.X, targetPos.Z, targetPos.Y);

                int strikeSeed = (int)pl.Entity.EntityId * 397
                               ^ (i * 7919)
                               ^ (int)now * 101;

                var strike = new PendingStrike
                {
                    X = targetPos.X,
                    Y = targetPos.Y,
                    Z = targetPos.Z,
                    Seed = strikeSeed
                };

                int externalDelayMs = baseDelayMs + localDelayMs;
                sapi.Event.RegisterCallback(dt =>
                {
                    if (sapi == null || serverChannel == null) return;

                    // The storm is checked again when each strike fires, so strikes still queued
                    // after the storm ends are dropped.
                    if (requireActiveStorm)
                    {
                        try
                        {
                            var system = sapi!.ModLoader.GetModSystem<SystemTemporalStability>(true);
                            var storm = system?.StormData;
                            if (storm == null || !storm.nowStormActive)
                            {
                                return;
                            }
                        }
                        catch
                        {
                            return;
                        }
                    }

                    if (!TemporalSymphonyServerConfig.EnableRustLightning) return;

                    var pkt = new BrownLightningPacket
                    {
                        X = strike.X,
                        Y = strike.Y,
                        Z = strike.Z,
                        Seed = strike.Seed,
                        IsImminent = true
                    };
                    serverChannel.BroadcastPacket(pkt);

                    ApplyBrownLightningDamage(new Vec3d(strike.X, strike.Y, strike.Z));
                }, externalDelayMs);

                localDelayMs += PickSpacingMs(spacingMinMs, spacingMaxMs);
            }
        }

        public static void TriggerApocalypticDebugEffect()
        {
            if (sapi == null || serverChannel == null) return;

            // Also play the apocalyptic thunder debug sound (to all online players)
            foreach (var plr in sapi.World.AllOnlinePlayers)
            {
                if (plr is not IServerPlayer srvPlayer)
                    continue;

                sapi.World.PlaySoundFor(
                    new AssetLocation("temporalsymphony", "sounds/riftweather-apocalyptic"),
                    srvPlayer,
                    randomizePitch: false,
                    range: 32f,
                    volume: 1f
                );
            }

            // Also trigger the vortex of strikes.
            if (weatherSys != null)
            {
                TriggerApocalypticVortex(0f);
            }

            serverChannel.BroadcastPacket(new ApocalypticRiftPacket());
        }

        /// <summary>
        /// Client: start a brown glow at the strike position that slowly brightens
        /// until the strike arrives (or a safety timeout removes it).
        /// </summary>
        private static void StartPreStrikeBrownGlow(ICoreClientAPI capi, Vec3d strikePos)
        {
            try
            {
                if (capi == null || capi.World == null) return;

                var glow = new PreStrikeGlow { StrikePos = strikePos.Clone() };
                var lowPos = new Vec3d(strikePos.X, strikePos.Y + 0.5, strikePos.Z);
                var highPos = new Vec3d(strikePos.X, strikePos.Y + 6, strikePos.Z);

                glow.Lights[0] = new LightiningPointLight(new Vec3f(0f, 0f, 0f), lowPos);
                glow.Lights[1] = new LightiningPointLight(new Vec3f(0f, 0f, 0f), highPos);
                capi.Render.AddPointLight(glow.Lights[0]);
                capi.Render.AddPointLight(glow.Lights[1]);
                preStrikeGlows.Add(glow);

                // Ramp the glow up in steps over the fade window.
                for (int step = 1; step <= PreStrikeGlowSteps; step++)
                {
                    // The intensity factor moves in steps of 1/100, one step every 100 ms. For
                    // example, step 50 gives a factor of 0.5 at 5000 ms.
                    float factor = step / (float)PreStrikeGlowSteps;
                    int delayMs = (int)(PreStrikeGlowFadeMs * factor);
                    capi.Event.RegisterCallback(dt =>
                    {
                        // Every step checks Disposed, so a glow that was stopped by a strike or by
                        // the timeout is not lit again by callbacks that are still queued.
                        if (glow.Disposed) return;
                        ApplyPreStrikeGlowIntensity(glow, factor);
                    }, delayMs);
                }

                // Safety cleanup in case the strike never arrives.
                capi.Event.RegisterCallback(dt =>
                {
                    if (glow.Disposed) return;

                    glow.Disposed = true;
                    for (int i = 0; i < glow.Lights.Length; i++)
                    {
                        var light = glow.Lights[i];
                        if (light != null)
                        {
                            capi.Render.RemovePointLight(light);
                        }
                    }
                    preStrikeGlows.Remove(glow);
                }, 19000);
            }
            catch
            {
                // no-op
            }
        }

        private static void ApplyPreStrikeGlowIntensity(PreStrikeGlow glow, float factor)
        {
            if (glow == null || glow.Lights == null) return;

            // The factor is clamped to the range 0 to 1, so the brightest the glow can get is 3
            // times the base colour ratios.
            if (factor < 0f) factor = 0f;
            if (factor > 1f) factor = 1f;

            // At full factor the low light gets the colour (0.3, 0.6, 0.9) and the high light gets
            // 0.6 times that, which is (0.18, 0.36, 0.54).
            float intensity = 3f * factor;
            float r = intensity * 0.1f;
            float g = intensity * 0.2f;
            float b = intensity * 0.3f;

            for (int i = 0; i < glow.Lights.Length; i++)
            {
                var light = glow.Lights[i];
                if (light == null) continue;

                // The upper light is dimmer than the one near the ground.
                float scale = i == 0 ? 1f : 0.6f;
                light.Color.Set(r * scale, g * scale, b * scale);
            }
        }

        private static void StopPreStrikeGlowForStrike(ICoreClientAPI capi, Vec3d strikePos)
        {
            if (preStrikeGlows.Count == 0) return;

            // The list is walked backwards so that RemoveAt does not shift entries that have not
            // been checked yet. Disposed glows left behind by the timeout callback are removed in
            // the same pass.
            for (int i = preStrikeGlows.Count - 1; i >= 0; i--)
            {
                var glow = preStrikeGlows[i];
                if (glow.Disposed)
                {
                    preStrikeGlows.RemoveAt(i);
                }
                else if (glow.StrikePos.SquareDistanceTo(strikePos) <= 9)
                {
                    glow.Disposed = true;
                    for (int j = 0; j < glow.Lights.Length; j++)
                    {
                        var light = glow.Lights[j];
                        if (light != null)
                        {
                            capi.Render.RemovePointLight(light);
                        }
                    }
                    preStrikeGlows.RemoveAt(i);
                }
            }
        }

        private static void OnApocalypticPacketReceived(ApocalypticRiftPacket _)
        {
            // Start the local full-screen apocalyptic effect
            renderer?.Trigger();
        }

        private static void OnBrownLightningPacketReceived(BrownLightningPacket pkt)
        {
            var capi = capiRef;
            if (capi == null || capi.World == null) return;

            var weatherSys = capi.ModLoader.GetModSystem<WeatherSystemClient>(true);
            if (weatherSys == null || weatherSys.simLightning == null) return;

            // Brown lightning & smoke at this spot, both visible and with physical height
            var simLightning = weatherSys.simLightning;
            var strikePos = new Vec3d(pkt.X, pkt.Y, pkt.Z);

            // "Roar / vortex" smoke around the bolt using extra point-like particles
            SpawnBrownVortexParticles(strikePos);

            // If we had a pre-strike glow near this position, remove it now that the strike is here
            StopPreStrikeGlowForStrike(capi, strikePos);

            // Create bolt that grows downward
            BrownLightningFlash flashLocal;
            try
            {
                flashLocal = new BrownLightningFlash(
                    weatherSys,
                    capi,
                    pkt.Seed,
                    strikePos
                );
            }
            catch
            {
                return;
            }

            // Recolour the bolt brown to match the pre-strike glow / vertical transitions
            TryTintLightningBrown(flashLocal);
            // ClientInit has to run after the tint and before the other tweaks. It rebuilds the
            // points and the mesh, and both the ground-growth rewrite and the light darkening work
            // on what it creates.
            flashLocal.ClientInit();

            // Stop vanilla sfx, particles & pseudo frame recalcs
            TryDisableVanillaLightningParticles(flashLocal);
            // This has to come after ClientInit, because it reads flash.points and replaces the
            // mesh that ClientInit generated.
            TryMakeLightningGrowFromGround(flashLocal);

            // Reduce world brightness
            TryRemoveLightningBrightness(flashLocal);

            // Play a dedicated brown thunder sound on the client when the player
            // is at least 90% of sea level height.
            TryPlayBrownThunderSound(capi, flashLocal);

            // The flash is added to the vanilla flash list last, so the lightning simulation only
            // ever sees a flash that is already fully tinted and adjusted.
            simLightning.lightningFlashes.Add(flashLocal);
        }

        private static void OnBrownLightningVortexPacketReceived(BrownLightningVortexPacket pkt)
        {
            var capi = capiRef;
            if (capi == null || capi.World == null) return;

            var strikePos = new Vec3d(pkt.X, pkt.Y, pkt.Z);
            StartPreStrikeBrownGlow(capi, strikePos);
        }

        /// <summary>
        /// Client-side tint: make the existing White Lightning look brown by
        /// overriding its internal color field with a dark brownish hue. This
        /// survives multiple frames because it runs once at flash creation.
        /// </summary>
        private static void TryTintLightningBrown(LightningFlash flash)
        {
            try
            {
                // The private "color" field is written through reflection. If the field is not
                // found, the bolt keeps its default colour.
                var colorField = typeof(LightningFlash).GetField("color", BindingFlags.NonPublic | BindingFlags.Instance);
                if (colorField == null) return;

                // Dark brownish colour for the lightning finger
                var brown = new Vec4f(0.04f, 0.020f, 0.010f, 1f);
                colorField.SetValue(flash, brown);
            }
            catch
            {
                // If reflection fails, just leave the vanilla white colour
            }
        }

        /// <summary>
        /// Client-side smoke/roar effect: spawn waves of brown smoke particles around
        /// the strike position, scheduled over several seconds.
        /// </summary>
        private static void SpawnBrownVortexParticles(Vec3d strikePos)
        {
            var capi = capiRef;
            if (capi == null || capi.World == null) return;

            // Spawn a dense "swirling" cloud of brown smoke around the strike:
            // 500 waves, one every 14 ms.
            int waveCount = 500;
            // There are 500 waves at 14 ms intervals, so the smoke is spawned over about 7
            // seconds, from 0 to 6986 ms.
            for (int k = 0; k < waveCount; k++)
            {
                int delayMs = k * 14;

                // Compute fresh per-wave values so the alpha and position never share
                // state between waves. Alpha rises linearly from 0.2 to 1.0 over the waves.
                float waveT = (k + 1) / (float)waveCount;
                float safeAlpha = GameMath.Clamp(0.2f + (1.0f - 0.2f) * waveT, 0.2f, 1.0f);
                // Each wave gets its own copy of the position, so no callback shares a Vec3d with
                // the caller or with another wave.
                Vec3d safePos = new Vec3d(strikePos.X, strikePos.Y, strikePos.Z);

                // The first wave is spawned right away instead of going through the scheduler.
                if (delayMs == 0)
                {
                    SpawnBrownVortexWave(capi, safePos, safeAlpha);
                }
                else
                {
                    // Use the API's own callback scheduler so the wave spawns on the main thread.
                    capi.Event.RegisterCallback(dt =>
                    {
                        SpawnBrownVortexWave(capi, safePos, safeAlpha);
                    }, delayMs);
                }
            }
        }

        /// <summary>
        /// One wave of brown smoke particles emitted around the strike.
        /// Uses AdvancedParticleProperties with a brown HSVA colour whose alpha is scaled
        /// by alphaMul, fading out and shrinking over its lifetime.
        /// </summary>
        private static void SpawnBrownVortexWave(ICoreClientAPI capi, Vec3d strikePos, float alphaMul)
        {
            var brownSmokePieces = new AdvancedParticleProperties();
            brownSmokePieces.basePos = new Vec3d(
                strikePos.X,
                strikePos.Y + 0.1, // slightly above strike point so bolt passes through still shows
                strikePos.Z
            );
            brownSmokePieces.baseVelocity = new Vec3f(0f, 0f, 0f);

            // Flat quad particles
            brownSmokePieces.ParticleModel = EnumParticleModel.Quad;
            brownSmokePieces.WindAffectednes = 0f;
            brownSmokePieces.TerrainCollision = true; // makes the puffs bounce/hover at terrain height

            // Each particle lives between 1 and 1.5 seconds, since this is a uniform value of 1
            // plus up to 0.5.
            brownSmokePieces.LifeLength = NatFloat.createUniform(1f, 0.5f);

            brownSmokePieces.Quantity = NatFloat.createUniform(1f, 2f);
            brownSmokePieces.Size = NatFloat.createUniform(1f, 1f);
            // A negative gravity effect makes the puffs drift upward.
            brownSmokePieces.GravityEffect = NatFloat.createUniform(-0.5f, -0.4f);

            brownSmokePieces.HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(25f, 5f),
                NatFloat.createUniform(220f, 20f),
                NatFloat.createUniform(180f, 30f),
                NatFloat.createUniform(255f * alphaMul, 0f)
            };

            // fade transparency out over time so the cloud dissipates like vanilla
            brownSmokePieces.OpacityEvolve = new EvolvingNatFloat(
                EnumTransformFunction.LINEARREDUCE,
                255f
            );

            // random horizontal spread with a mostly downward-to-slight-upward vertical velocity
            brownSmokePieces.Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.6f, 1.2f),
                NatFloat.createUniform(-1.1f, 0.3f),
                NatFloat.createUniform(-0.6f, 1.2f),
            };
            brownSmokePieces.RandomVelocityChange = true;

            var props = brownSmokePieces;
            // offset so the vortex forms a visible area around the bolt strike location
            props.PosOffset = new NatFloat[]
            {
                NatFloat.createUniform(0f, 3f),
                NatFloat.createUniform(0f, 3f),
                NatFloat.createUniform(0f, 3f),
            };

            // shrink over time
            props.SizeEvolve = new EvolvingNatFloat(
                EnumTransformFunction.LINEARREDUCE,
                0.1f
            );

            props.Init(capi);
            capi.World.SpawnParticles(props);
        }

        /// <summary>
        /// Replace the bolt's mesh with an instanced small cube mesh whose instance
        /// positions run from the bottom point of the bolt upward.
        ///
        /// No-op off the client and in any situation where field access fails.
        /// </summary>
        private static void TryMakeLightningGrowFromGround(LightningFlash flash)
        {
            try
            {
                // Only run on the client
                var apiField = typeof(LightningFlash).GetField("api", BindingFlags.NonPublic | BindingFlags.Instance);
                // The api field is checked for the client side, so this rewrite only touches
                // flashes that are on the client.
                var api = apiField?.GetValue(flash) as ICoreAPI;
                if (api == null || api.Side != EnumAppSide.Client) return;

                var capiField = typeof(LightningFlash).GetField("capi", BindingFlags.NonPublic | BindingFlags.Instance);
                var capi = capiField?.GetValue(flash) as ICoreClientAPI;
                if (capi == null) return;

                var quadRefField = typeof(LightningFlash).GetField("quadRef", BindingFlags.NonPublic | BindingFlags.Instance);
                if (quadRefField == null) return;

                var pts = flash.points;
                if (pts == null || pts.Count == 0) return;

                // Instance positions, one per bolt point.
                int count = pts.Count;
                float[] arr = new float[count * 3];
                for (int i = 0; i < count; i++)
                {
                    // The points are copied in reverse, so the bottom of the bolt becomes the
                    // first instance and the cube column is laid out from the ground upward.
                    var p = pts[count - 1 - i]; // reverse: bottom first (true "grow upward" order)
                    arr[i * 3 + 0] = (float)p.X;
                    arr[i * 3 + 1] = (float)p.Y;
                    arr[i * 3 + 2] = (float)p.Z;
                }

                // The mesh already assigned to quadRef is disposed before it is replaced, so the
                // old GPU buffer does not outlive the flash.
                var existing = quadRefField.GetValue(flash) as MeshRef;
                existing?.Dispose();

                // minimal cube for every section
                MeshData mesh = CubeMeshUtil.GetCube(0.5f, 0.5f, 0.5f, new Vec3f(0f, 0f, 0f));
                // Flags and Rgba are cleared, so the cube uploads only positions, UVs and indices,
                // plus the instance floats set up below.
                mesh.Flags = null;
                mesh.Rgba = null;
                mesh.CustomFloats = new CustomMeshDataPartFloat
                {
                    Instanced = true,
                    InterleaveOffsets = new[] { 0 },
                    InterleaveSizes = new[] { 3 },
                    InterleaveStride = 12,
                    StaticDraw = false,
                    Values = arr,
                    Count = arr.Length
                };

                // This second MeshData carries only the instance floats, and UpdateMesh then
                // pushes those floats into the buffer that was just uploaded.
                var updated = new MeshData(false) { CustomFloats = mesh.CustomFloats };
                var newRef = capi.Render.UploadMesh(mesh);
                capi.Render.UpdateMesh(newRef, updated);

                quadRefField.SetValue(flash, newRef);
            }
            catch
            {
                // no-op; bolt keeps vanilla appearance
            }
        }

        /// <summary>
        /// Stop vanilla lightning sounds.
        /// </summary>
        private static void TryDisableVanillaLightningParticles(LightningFlash flash)
        {
            try
            {
                // mark as "sound already played" so the vanilla thunder sound is not played
                var soundPlayedField = typeof(LightningFlash).GetField("soundPlayed", BindingFlags.NonPublic | BindingFlags.Instance);
                // Setting soundPlayed to true ahead of time stops the base class from playing its
                // own thunder, so only the brown thunder is heard.
                soundPlayedField?.SetValue(flash, true);
            }
            catch
            {
                // no-op
            }
        }

        /// <summary>
        /// Zeroes out the per-frame brightness coefficients that drive the rest
        /// of the renderer's brightness-pump.
        /// </summary>
        /// <param name="flash">LightningFlash instance</param>
        private static void TryRemoveLightningBrightness(LightningFlash flash)
        {
            try
            {
                // Zero out the per-frame brightness accumulator that drives the rest
                // of the renderer's brightness-pump.
                flash.flashAccum = 0f;
                // rndVal is set to float.MaxValue so that a later comparison of rndVal against an
                // accumulated value cannot come out in favour of a new burst.
                flash.rndVal = float.MaxValue; // equivalent to skip queued bursts if "if (rndVal <= accum)" is ever used on maxValue

                // Nothing to darken if the point lights are not set
                var lightsField = flash.pointLights;
                if (lightsField == null) return;

                for (int i = 0; i < lightsField.Length; i++)
                {
                    var pl = lightsField[i];
                    if (pl == null) continue;
                    pl.Color.Set(0f, 0f, 0f);
                }
            }
            catch
            {
                // no-op
            }
        }

        /// <summary>
        /// Play brown thunder sound.
        /// </summary>
        private static void TryPlayBrownThunderSound(ICoreClientAPI capi, LightningFlash flash)
        {
            try
            {
                var playerClient = capi.World.Player;
                if (playerClient == null)
                    return;

                double playerY = playerClient.Entity.Pos.Y;
                double seaLevel = Vintagestory.ServerMods.TerraGenConfig.seaLevel;

                // Only trigger when the player is at least 90% of sea level height.
                if (playerY < seaLevel * 0.9)
                    return;

                // Position the thunder at the bolt's origin.
                var strikePos = flash.origin.Clone();
                strikePos.Y = flash.origin.Y;

                // Play one of eight special thunder sound variants, chosen at random
                float pitch = 1.0f;
                float volume = 1.0f;

                // The upper bound of Rand.Next is exclusive, so kind is between 1 and 8, which
                // picks one of eight sound files.
                int kind = capi.World.Rand.Next(1, 9);
                var thunderSound = new AssetLocation(
                    "temporalsymphony",
                    "sounds/thunder/specialthunder" + kind.ToString()
                );
                // The sound can be heard up to 400 blocks away, far beyond the 32-block range of
                // the server's warning sound.
                capi.World.PlaySoundAt(thunderSound, strikePos.X, strikePos.Y, strikePos.Z, null, EnumSoundType.Weather, pitch, 400f, volume);
            }
            catch
            {
                // no-op
            }
        }

        /// <summary>
        /// Pick a delay in spacing using a uniform integer distribution between min and max (inclusive).
        /// </summary>
        private static int PickSpacingMs(int minMs, int maxMs)
        {
            // With no server API this returns 0 spacing, which would make all remaining strikes
            // fire together.
            if (sapi == null) return 0;
            // When max is not above min, the method returns min. This also guards Rand.Next, which
            // throws when its lower bound is greater than its upper bound.
            if (maxMs <= minMs) return minMs;

            // Random.Next treats its upper bound as exclusive, so 1 is added to make maxMs itself
            // a possible result.
            return sapi.World.Rand.Next(minMs, maxMs + 1);
        }

        private static double GetStrikeGroundY(double worldX, double worldZ, double fallbackY)
        {
            if (sapi == null) return fallbackY;

            try
            {
                // Math.Floor is used instead of a plain cast, so negative coordinates map to the
                // right block column. For example, -0.5 becomes -1, not 0.
                int x = (int)Math.Floor(worldX);
                int z = (int)Math.Floor(worldZ);

                // Strike one block above the rain map height of this column.
                int groundY = sapi.World.BlockAccessor.GetRainMapHeightAt(x, z);
                // One block is added above the rain map height, so the strike point sits on top of
                // the highest block that rain would hit. In a column whose rain map height is 110,
                // the strike lands at Y 111.
                return groundY + 1;
            }
            catch
            {
                // Defensive fallback: use whatever Y we already had
                return fallbackY;
            }
        }

        /// <summary>
        /// PendingStrike holds a strike position snapped to the ground and a bolt seed, filled in
        /// when the strike is scheduled and read when it fires.
        /// </summary>
        private sealed class PendingStrike
        {
            public double X;
            public double Y;
            public double Z;
            public int Seed;
        }

        [ProtoBuf.ProtoContract]
        private sealed class BrownLightningPacket
        {
            [ProtoBuf.ProtoMember(1)]
            public double X { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public double Y { get; set; }

            [ProtoBuf.ProtoMember(3)]
            public double Z { get; set; }

            [ProtoBuf.ProtoMember(4)]
            public int Seed { get; set; }

            /// <summary>
            /// IsImminent is sent as field 5, but the client handler never reads it.
            /// </summary>
            [ProtoBuf.ProtoMember(5)]
            public bool IsImminent { get; set; }
        }

        [ProtoBuf.ProtoContract]
        private sealed class BrownLightningVortexPacket
        {
            [ProtoBuf.ProtoMember(1)]
            public double X { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public double Y { get; set; }

            [ProtoBuf.ProtoMember(3)]
            public double Z { get; set; }
        }

        /// <summary>
        /// PreStrikeGlow holds the two lights for one upcoming strike, matched to that strike by
        /// StrikePos. Disposed is set once both lights have been removed.
        /// </summary>
        private sealed class PreStrikeGlow
        {
            // Two glow points: a brighter one low to the ground and a dimmer one higher up,
            // so the effect follows the incoming lightning shape.
            public LightiningPointLight?[] Lights = new LightiningPointLight?[2];
            public Vec3d StrikePos = new();
            public bool Disposed;
        }

        private sealed class BrownLightningFlash : LightningFlash
        {
            // Store references locally in case base implementation did not make them available in time.
            private readonly WeatherSystemBase weatherSysLocal;
            private readonly ICoreClientAPI capiLocal;

            public BrownLightningFlash(WeatherSystemBase weatherSys, ICoreClientAPI capi, int? seed, Vec3d startpoint)
                : base(weatherSys, capi, seed, startpoint)
            {
                weatherSysLocal = weatherSys;
                capiLocal = capi;
            }

            /// <summary>
            /// Points and mesh are generated again here with the weather system captured in the
            /// constructor, and the two end lights are added at the bolt's top and bottom.
            /// </summary>
            public void ClientInit()
            {
                // Regenerate the points and mesh for this bolt.
                base.genPoints(weatherSysLocal);
                base.genMesh(base.points);

                // Point lights at both ends of the bolt.
                float lightBoost = 200f;
                // The end lights are placed at the bolt points offset by the origin, because the
                // points are stored relative to the origin.
                pointLights[0] = new LightiningPointLight(
                    new Vec3f(lightBoost, lightBoost, lightBoost),
                    base.points[0].AddCopy(base.origin)
                );
                // The bottom light starts black, so at this stage only the top end of the bolt
                // gives light.
                pointLights[1] = new LightiningPointLight(
                    new Vec3f(0, 0, 0),
                    base.points[base.points.Count - 1].AddCopy(base.origin)
                );

                // Register lights.
                capiLocal.Render.AddPointLight(pointLights[0]);
                capiLocal.Render.AddPointLight(pointLights[1]);
            }
        }

        private sealed class ApocalypticEffectRenderer : Vintagestory.API.Client.IRenderer
        {
            private readonly ICoreClientAPI capi;
            private readonly AmbientModifier fogMod;

            private bool effectActive;
            private float remainingSeconds;

            // How long the overall wind-like window lasts
            private const float EffectDuration = 21f;

            // Fade-in over 6s, hold at full strength, then fade out over the last 7s
            private const float FadeInSeconds = 6f;
            /// <summary>
            /// Fade-out starts 14 seconds into the 21-second effect and lasts the remaining 7
            /// seconds.
            /// </summary>
            private const float FadeOutStartSeconds = EffectDuration - 7f; // elapsed seconds

            public double RenderOrder => 1.0;

            public int RenderRange => 99;

            public ApocalypticEffectRenderer(ICoreClientAPI capi)
            {
                this.capi = capi;

                // Initialise ambient modifier with the same colour as rift wind,
                // but with 0 weight so it starts invisible and we only tween it
                // while the effect is active.
                fogMod = new AmbientModifier
                {
                    AmbientColor = new WeightedFloatArray(new float[] { 0.6f, 0.45f, 0.3f, 1f }, 0f),
                    FogColor = new WeightedFloatArray(new float[] { 0.6f, 0.45f, 0.3f, 1f }, 0f),
                    FogDensity = new WeightedFloat(TemporalCallConfig.FogDensityApocalyptic, 0f)
                }.EnsurePopulated();
            }

            public void Trigger()
            {
                effectActive = true;
                remainingSeconds = EffectDuration;

                // Ensure our modifier is active but starts at 0 weight; the fade-in logic will raise it.
                capi.Ambient.CurrentModifiers["temporalsymphony-riftapoc"] = fogMod;
            }

            public void OnRenderFrame(float dt, EnumRenderStage stage)
            {
                if (!effectActive)
                {
                    return;
                }

                // remainingSeconds counts down using real frame time.
                remainingSeconds -= dt;
                // When the effect ends, the fog modifier is removed and the warp and glitch
                // uniforms are set back to 0. Leaving this out would keep the last tinted frame
                // showing.
                if (remainingSeconds <= 0f)
                {
                    // Effect finished: remove modifier and reset shake-like uniforms.
                    effectActive = false;

                    capi.Ambient.CurrentModifiers.Remove("temporalsymphony-riftapoc");

                    capi.Render.ShaderUniforms.GlobalWorldWarp = 0f;
                    capi.Render.ShaderUniforms.GlitchStrength = 0f;
                    capi.Render.ShaderUniforms.GlitchWaviness = 0f;

                    // This undoes the shake set during the effect.
                    capi.World.ReduceCameraShake(1.0f);
                    return;
                }

                float elapsed = EffectDuration - remainingSeconds;

                // 1) Fade-in: 0->1 over first FadeInSeconds
                float fadeInFactor = GameMath.Clamp(elapsed / FadeInSeconds, 0f, 1f);

                // 2) Fade-out factor based on elapsed time: 1 until FadeOutStartSeconds, then
                //    linearly 1->0 over the remaining fade-out duration.
                float fadeOutFactor;
                if (elapsed <= FadeOutStartSeconds)
                {
                    fadeOutFactor = 1f;
                }
                else
                {
                    float fadeOutProgress = elapsed - FadeOutStartSeconds; // 0..FadeOutDuration
                    float fadeOutDuration = 7f; // matches fadeOutProgress bounds
                    fadeOutFactor = GameMath.Clamp(1f - (fadeOutProgress / fadeOutDuration), 0f, 1f);
                }

                // Combined factor: ensures the wind-like effect both eases in and softly eases out.
                float factor = Math.Min(fadeInFactor, fadeOutFactor);

                float baseShake        = TemporalCallConfig.ShakeStrengthApocalyptic;
                float baseFogDensity   = TemporalCallConfig.FogDensityApocalyptic;
                float baseWorldWarp    = TemporalCallConfig.WorldWarpApocalyptic;
                float baseGlitch       = TemporalCallConfig.GlitchStrengthApocalyptic;
                float baseGlitchWave   = TemporalCallConfig.GlitchWavinessApocalyptic;

                capi.World.SetCameraShake(factor * baseShake);

                // Fog: tween density and colour weights
                fogMod.FogDensity.Value = baseFogDensity;
                fogMod.AmbientColor.Weight = factor;
                fogMod.FogColor.Weight = factor;
                fogMod.FogDensity.Weight = factor;

                // Shader warp/glitch: same factor as camera shake
                capi.Render.ShaderUniforms.GlobalWorldWarp = factor * baseWorldWarp;
                capi.Render.ShaderUniforms.GlitchStrength  = factor * baseGlitch;
                capi.Render.ShaderUniforms.GlitchWaviness  = factor * baseGlitchWave;
            }

            #region IDisposable Support
            private bool disposedValue;

            private void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                    }

                    disposedValue = true;
                }
            }

            public void Dispose()
            {
                Dispose(disposing: true);
                GC.SuppressFinalize(this);
            }
            #endregion
        }
        /// <summary>
        /// Client: a brief brownish ambient tint (optionally with fog) that fades out over about 300 ms.
        /// </summary>
        private static void TriggerBlackLightningFlash(ICoreClientAPI capi, bool affectFog)
        {
            try
            {
                var ambient = capi.Ambient;

                var blackMod = new AmbientModifier
                {
                    AmbientColor = new WeightedFloatArray(new float[] { 0.35f, 0.23f, 0.15f, 1f }, 1f),
                    FogColor     = new WeightedFloatArray(new float[] { 0.35f, 0.23f, 0.15f, 1f }, affectFog ? 1f : 0f),
                    FogDensity   = new WeightedFloat(0.004f, affectFog ? 1f : 0f)
                }.EnsurePopulated();

                ambient.CurrentModifiers["temporalsymphony-blackflash"] = blackMod;

                // The tint fades over 10 steps, one every 30 ms. At step 10, t is 1, so f is 0 and
                // the modifier is removed.
                for (int step = 1; step <= 10; step++)
                {
                    float t = step / 10f;
                    int delayMs = (int)(300f * t);
                    capi.Event.RegisterCallback(dt =>
                    {
                        // Each callback checks that the stored modifier is still this flash's
                        // instance. If a newer flash has replaced it, the older callbacks stop
                        // without touching it.
                        if (!ambient.CurrentModifiers.TryGetValue("temporalsymphony-blackflash", out var m) || m != blackMod)
                            return;

                        float f = 1f - t;
                        if (f <= 0f)
                        {
                            ambient.CurrentModifiers.Remove("temporalsymphony-blackflash");
                            return;
                        }

                        blackMod.AmbientColor.Weight = f;
                        if (affectFog) {
                            blackMod.FogColor.Weight = f;
                            blackMod.FogDensity.Weight = f;
                        } else {
                            blackMod.FogColor.Weight = 0f;
                            blackMod.FogDensity.Weight = 0f;
                        }
                    }, delayMs);
                }
            }
            catch
            {
                // no-op
            }
        }
    }
}
