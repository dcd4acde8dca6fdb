/*
 * Drives a client-side cave earthquake in two phases. While an outside caller reports a hum
 * through OnHumDetected, Update rolls the configured chance once per 60 seconds. A successful
 * roll, the debug command or a server broadcast runs FireEarthquakeEvents, which checks that the
 * player is dark and deep enough and then arms a pre-quake. When the hum ends during a pre-quake,
 * StartQuake runs four seconds later and opens a 35-second window with a rumble sound, camera
 * shake, a walk-speed penalty and smoke and ceiling-dust particles, all driven by a 50 ms tick
 * listener. Update counts that window down and calls EndQuake, which stops the sound, shake and
 * penalty, and the two phase flags block a second quake while one is running.
 */
using CaveSymphony.Config;
using CaveSymphony.Network;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace CaveSymphony.Systems
{
    public class EarthQuakeSystem
    {
        /// <summary>
        /// Holds the most recently constructed instance so other systems can reach it without a
        /// reference; a later construction replaces it.
        /// </summary>
        public static EarthQuakeSystem Instance { get; private set; }
        /// <summary>
        /// True from the moment a pre-quake is armed until EndQuake clears the window, which
        /// includes the four-second gap between the hum ending and StartQuake.
        /// </summary>
        public bool IsHumSuppressed => preQuakeActive || quakeWindowActive;

        private readonly ICoreClientAPI api;
        private ILoadedSound quakeSound;
        const float QuakeSoundFadeSeconds = 2;
        /// <summary>
        /// Set and cleared only by the hum notifications; Update rolls for a quake only while it is
        /// true.
        /// </summary>
        private bool humActive = false;
        /// <summary>
        /// Seconds of hum counted toward the next 60-second roll. It is reset whenever the hum
        /// starts or ends, so each hum waits a full interval before its first roll.
        /// </summary>
        private float timer = 0f;
        const float IntervalSeconds = 60f; // every minute
        private readonly Random rng = new Random();

        // QuakeWindow + PreQuake state
        private bool preQuakeActive = false;
        /// <summary>
        /// Length of the quake in seconds. Update's window timer and the shake curve in
        /// UpdateCameraShake both measure against this value.
        /// </summary>
        const float QuakeWindowSeconds = 35f;
        private bool quakeWindowActive = false;
        private float quakeWindowTimer = 0f;

        // Camera-shake & speed-debuff state
        private int cameraShakeCallbackId = -1;
        /// <summary>
        /// Length of both the shake ramp-up and the ramp-down. With the 35-second window, full
        /// strength holds from 9 to 26 seconds.
        /// </summary>
        const float CameraShakeFadeSeconds = 9f;
        private float cameraShakeTimer = 0f;
        /// <summary>
        /// Stat source key for the walk-speed penalty. The penalty is set under this key on each
        /// shake tick, so EndQuake can remove exactly this modifier.
        /// </summary>
        const string SpeedSrc = "cavesymphony-quake-speed";

        // Smoke burst state
        private ExplosionSmokeParticles smokeParticles;
        /// <summary>
        /// Seconds since the last smoke burst; a burst fires each time this passes the configured
        /// interval.
        /// </summary>
        private float smokeSpawnTimer = 0f;

        // Ceiling particle state
        private SimpleParticleProperties ceilingParticleProps;
        private readonly Random ceilingRng = new Random();
        /// <summary>
        /// Seconds left until the next ceiling-dust attempt. The shake listener counts it down, and
        /// it is redrawn at random between the configured min and max.
        /// </summary>
        private float nextCeilingSpawnTime = 0f;

        /// <summary>
        /// Sunlight above this level at the player's block cancels a quake, so quakes happen only
        /// away from direct daylight.
        /// </summary>
        const int SunLightThreshold = 2;
        /// <summary>
        /// Minimum depth in blocks below sea level. For example, with sea level 110 a player at Y
        /// 85 has depth 25 and qualifies, while at Y 95 the depth is 15 and the quake aborts.
        /// </summary>
        const int MinDepthForQuake = 20;

        private readonly QuakeChannel quakeChannel;

        /// <summary>
        /// Loads the quake config and acquires the network channel that FireEarthquakeEvents sends
        /// through, so no quake can fire before this constructor has run.
        /// </summary>
        public EarthQuakeSystem(ICoreClientAPI api)
        {
            this.api = api;
            Instance = this;

            api.Logger.Notification($"[CaveSymphony] EarthQuakeSystem::.ctor (side={api.Side})");
            EarthQuakeConfig.LoadOrCreate(api);

            // Initialize network channel (common init)
            quakeChannel = QuakeChannel.GetOrCreate(api);
            api.Logger.Notification($"[CaveSymphony] EarthQuakeSystem: QuakeChannel acquired");

            // Wire the broadcast event on the client
            if (api.Side == EnumAppSide.Client)
            {
                // A server broadcast re-enters through TriggerQuakeFromNetwork. That path runs the
                // same local checks but passes broadcast=false, so a broadcast never sends another
                // request back to the server.
                quakeChannel.OnQuakeBroadcast += () =>
                {
                    api.Logger.Notification($"[CaveSymphony] EarthQuakeSystem: OnQuakeBroadcast received");
                    TriggerQuakeFromNetwork();
                };
            }

            // register .triggerearthquake
            api.ChatCommands.Create("triggerearthquake")
                            .WithDescription("Debug: fire pre-quake & quake events")
                            .RequiresPlayer()
                            .HandleWith(OnTriggerEarthquake);
        }

        /// <summary>
        /// Arms the periodic roll in Update and restarts its 60-second countdown.
        /// </summary>
        public void OnHumDetected()
        {
            api.Logger.Debug($"[CaveSymphony] EarthQuakeSystem: HUM detected");
            humActive = true;
            timer = 0f;
        }

        /// <summary>
        /// The end of the hum is what turns an armed pre-quake into the real quake four seconds
        /// later; if nothing is armed, this only disarms the roll.
        /// </summary>
        public void OnHumEnded()
        {
            api.Logger.Debug($"[CaveSymphony] EarthQuakeSystem: HUM ended (preQuakeActive={preQuakeActive})");
            if (preQuakeActive)
            {
                api.Logger.Debug($"[CaveSymphony] EarthQuakeSystem: scheduling StartQuake in 4s");
                // The callback fires once, and StartQuake clears preQuakeActive itself.
                api.Event.RegisterCallback(_ => StartQuake(), 4000);
            }
            humActive = false;
            timer = 0f;
        }

        // Debug command handler to fire earthquake events on client
        private TextCommandResult OnTriggerEarthquake(TextCommandCallingArgs args)
        {
            api.Logger.Notification($"[CaveSymphony] EarthQuakeSystem: .triggerearthquake invoked");
            // When the config disables quakes, the command still reports success and only logs the
            // refusal.
            if (!EarthQuakeConfig.Enabled)
            {
                api.Logger.Warning($"[CaveSymphony] EarthQuakeSystem: disabled by config");
                return TextCommandResult.Success();
            }

            FireEarthquakeEvents();
            return TextCommandResult.Success();
        }

        // Shared helper to trigger the pre-quake and sound, used by both command and HUM-trigger
        private void FireEarthquakeEvents(bool broadcast = true)
        {
            api.Logger.Debug($"[CaveSymphony] EarthQuakeSystem.FireEarthquakeEvents(broadcast={broadcast})");
            // Prevents stacking: any trigger that arrives while a pre-quake or window is running
            // is ignored, including one from the network.
            if (preQuakeActive || quakeWindowActive)
            {
                api.Logger.Debug($"[CaveSymphony] EarthQuakeSystem: already active (pre={preQuakeActive}, window={quakeWindowActive})");
                return;
            }

            // Null when the client has no player entity yet; in that case nothing is armed.
            var pos = api.World.Player?.Entity?.Pos.AsBlockPos;
            if (pos == null)
            {
                api.Logger.Warning($"[CaveSymphony] EarthQuakeSystem: player pos null");
                return;
            }

            int sunlight = api.World.BlockAccessor.GetLightLevel(pos, EnumLightLevelType.OnlySunLight);
            if (sunlight > SunLightThreshold)
            {
                api.Logger.Debug($"[CaveSymphony] EarthQuakeSystem: sunlight {sunlight} > {SunLightThreshold}, abort");
                return;
            }
            int depth = api.World.SeaLevel - pos.Y;
            if (depth < MinDepthForQuake)
            {
                api.Logger.Debug($"[CaveSymphony] EarthQuakeSystem: depth {depth} < {MinDepthForQuake}, abort");
                return;
            }

            // start pre-quake now
            preQuakeActive = true;
            api.Logger.Notification($"[CaveSymphony] EarthQuakeSystem: pre-quake started at {pos}");
            // play rock echo for pre-quake
            RockSlideSystem.Instance?.PlayRockEcho();

            // Send notification to server for multiplayer if initiated by client
            if (broadcast && api.Side == EnumAppSide.Client)
            {
                api.Logger.Notification($"[CaveSymphony] EarthQuakeSystem: sending quake request to server");
                quakeChannel.SendClientQuakeRequest();
            }
        }

        // Handler for incoming broadcast quake trigger from server
        public void TriggerQuakeFromNetwork()
        {
            api.Logger.Notification($"[CaveSymphony] EarthQuakeSystem: TriggerQuakeFromNetwork");
            // Locally fire quake (pre-quake) without re-broadcasting
            FireEarthquakeEvents(false);
        }

        /// <summary>
        /// Runs only from the four-second callback in OnHumEnded. It moves from pre-quake to the
        /// quake window and creates the per-quake sound, particle objects and tick listener that
        /// UpdateCameraShake and EndQuake later use.
        /// </summary>
        private void StartQuake()
        {
            // Transition from pre-quake to quake window
            preQuakeActive = false;
            quakeWindowActive = true;
            // Update advances this timer and calls EndQuake once it reaches 35 seconds.
            quakeWindowTimer = 0f;
            api.Logger.Notification($"[CaveSymphony] EarthQuakeSystem: StartQuake");

            // start shake fade-in & speed debuff
            cameraShakeTimer = 0f;
            // Store the callback ID and cast to int explicitly
            cameraShakeCallbackId = (int)api.Event.RegisterGameTickListener(UpdateCameraShake, 50);

            // Seismic rumble
            var rumble = new SoundParams
            {
                Location = new AssetLocation("cavesymphony", "sounds/environment/earthquake"),
                RelativePosition = false,
                ShouldLoop = false,
                Volume = 1f,
                Range = 16f,
                SoundType = EnumSoundType.Ambient
            };
            // LoadSound may return null, so the start is null-conditional and EndQuake checks for
            // null before fading.
            quakeSound = api.World.LoadSound(rumble);
            quakeSound?.Start();

            // Initialize smoke burst system
            smokeParticles = new ExplosionSmokeParticles();
            // Recreated on every quake; the shake listener spawns smoke bursts only while this is
            // non-null.
            smokeParticles.Init(api);
            smokeSpawnTimer = 0f;

            // Initialize ceiling particle system
            ceilingParticleProps = new SimpleParticleProperties(
                1, 1, 0,
                new Vec3d(), new Vec3d(),
                new Vec3f(), new Vec3f(),
                5.0f,  // lifeLength
                1f,    // gravityEffect
                EarthQuakeConfig.CeilingMinSize,
                EarthQuakeConfig.CeilingMaxSize,
                EnumParticleModel.Cube
            );

            // Schedule first ceiling particle spawn
            nextCeilingSpawnTime = EarthQuakeConfig.CeilingSpawnIntervalMin +
                (float)ceilingRng.NextDouble() * (EarthQuakeConfig.CeilingSpawnIntervalMax - EarthQuakeConfig.CeilingSpawnIntervalMin);
        }

        /// <summary>
        /// Reached from Update when the window timer hits 35 seconds. It undoes the sound, shake
        /// listener and speed penalty; the particle objects remain until the next StartQuake
        /// replaces them.
        /// </summary>
        private void EndQuake()
        {
            quakeWindowActive = false;
            quakeWindowTimer = 0f;
            api.Logger.Notification($"[CaveSymphony] EarthQuakeSystem: EndQuake");

            // Fade out and dispose quake sound
            if (quakeSound != null)
            {
                // The fade runs on its own and disposes the sound when it finishes. The field is
                // cleared right away so a later quake loads a fresh sound.
                quakeSound.FadeOut(QuakeSoundFadeSeconds, sound =>
                {
                    sound.Dispose();
                });
                quakeSound = null;
            }

            // Stop camera shake
            if (cameraShakeCallbackId >= 0)
            {
                // The listener may already be gone, because UpdateCameraShake removes itself once
                // its own timer passes 35 seconds; the -1 check prevents unregistering it twice.
                api.Event.UnregisterGameTickListener(cameraShakeCallbackId);
                cameraShakeCallbackId = -1;
            }
            // Zeroed explicitly because the last shake tick may have left a nonzero intensity.
            api.World.SetCameraShake(0f);

            // reset speed
            var player = api.World.Player.Entity;
            if (player != null)
            {
                player.Stats.Remove("walkspeed", SpeedSrc);
            }
        }

        /// <summary>
        /// Called every client tick.
        /// </summary>
        public void Update(float dt)
        {
            // While the config is disabled nothing advances, including a window already running,
            // so EndQuake is not reached until quakes are enabled again.
            if (!EarthQuakeConfig.Enabled) return;

            if (quakeWindowActive)
            {
                quakeWindowTimer += dt;
                if (quakeWindowTimer >= QuakeWindowSeconds)
                {
                    EndQuake();
                }
            }
            else
            {
                if (preQuakeActive) return; // wait for RockSlide to finish
                if (!humActive) return;

                // Only roll once per minute while HUM is active:
                timer += dt;
                if (timer < IntervalSeconds) return;
                // Subtracting keeps the overshoot: a timer of 60.3 leaves 0.3 toward the next roll
                // instead of dropping it.
                timer -= IntervalSeconds;

                // chance from config
                if (rng.NextDouble() <= EarthQuakeConfig.QuakeChance)
                {
                    api.Logger.Debug($"[CaveSymphony] EarthQuakeSystem: random roll passed, firing events");
                    FireEarthquakeEvents();
                }
            }
        }

        // Drive camera shake & speed-debuff over the 35s window
        private void UpdateCameraShake(float dt)
        {
            // Runs every 50 ms from StartQuake's listener. This timer, not quakeWindowTimer,
            // shapes the curve below.
            cameraShakeTimer += dt;

            // shake intensity fades in over 0-9s, sustained 9-26s, fades out 26-35s
            float intensity;
            if (cameraShakeTimer <= CameraShakeFadeSeconds)
            {
                // Linear ramp: at 4.5 s the intensity is half of CameraShakeMax.
                intensity = EarthQuakeConfig.CameraShakeMax * (cameraShakeTimer / CameraShakeFadeSeconds);
            }
            else if (cameraShakeTimer >= QuakeWindowSeconds - CameraShakeFadeSeconds)
            {
                // Time since the ramp-down began at 26 s; at 30.5 s this is 4.5, so the intensity
                // is back to half.
                float fadeOut = cameraShakeTimer - (QuakeWindowSeconds - CameraShakeFadeSeconds);
                intensity = EarthQuakeConfig.CameraShakeMax * (1f - (fadeOut / CameraShakeFadeSeconds));
            }
            else
            {
                intensity = EarthQuakeConfig.CameraShakeMax;
            }
            api.World.SetCameraShake(intensity);

            var player = api.World.Player.Entity;
            if (player != null)
            {
                // Use Set so the value is absolute and updates each tick
                float fade = intensity / EarthQuakeConfig.CameraShakeMax;
                // The speed penalty follows the shake curve: full shake gives a walkspeed modifier
                // of -SpeedReduction, and half shake gives half of that.
                float slow = -fade * EarthQuakeConfig.SpeedReduction;
                player.Stats.Set("walkspeed", SpeedSrc, slow, true);
            }

            // Smoke bursts around player
            if (smokeParticles != null)
            {
                smokeSpawnTimer += dt;
                if (smokeSpawnTimer >= EarthQuakeConfig.SmokeSpawnInterval)
                {
                    // Subtracting keeps the remainder, so bursts stay evenly spaced on average
                    // even though ticks don't land exactly on the interval.
                    smokeSpawnTimer -= EarthQuakeConfig.SmokeSpawnInterval;

                    // spawn one puff per random offset
                    Vec3d origin = api.World.Player.Entity.Pos.XYZ;
                    for (int i = 0; i < EarthQuakeConfig.SmokeSpawnCount; i++)
                    {
                        // pick a random angle around the player
                        double angle = rng.NextDouble() * Math.PI * 2;
                        // pick a random distance between MinSmokeRadius and SmokeRadius
                        double dist = EarthQuakeConfig.MinSmokeRadius + rng.NextDouble() * (EarthQuakeConfig.SmokeRadius - EarthQuakeConfig.MinSmokeRadius);
                        // The angle and distance place each puff on a horizontal ring between
                        // MinSmokeRadius and SmokeRadius around the player.
                        double dx = Math.Cos(angle) * dist;
                        double dz = Math.Sin(angle) * dist;
                        // pick a random vertical offset between -SmokeRadius and +SmokeRadius
                        double dy = (rng.NextDouble() * 2 - 1) * EarthQuakeConfig.SmokeRadius;

                        double sx = origin.X + dx;
                        double sy = origin.Y + dy;
                        double sz = origin.Z + dz;

                        // Only spawn if target block is not air
                        var blockPos = new BlockPos((int)sx, (int)sy, (int)sz);
                        var block = api.World.BlockAccessor.GetBlock(blockPos);
                        // Block id 0 is treated as air, so puffs appear only at solid blocks.
                        if (block.BlockId == 0) continue;
                        // Only spawn if target block is not fully enclosed
                        bool hasAirNeighbor = false;
                        foreach (var dir in new[] {
                            new BlockPos(1, 0, 0), new BlockPos(-1, 0, 0),
                            new BlockPos(0, 1, 0), new BlockPos(0, -1, 0),
                            new BlockPos(0, 0, 1), new BlockPos(0, 0, -1) })
                        {
                            var neighbor = blockPos.AddCopy(dir.X, dir.Y, dir.Z);
                            var neighborBlock = api.World.BlockAccessor.GetBlock(neighbor);
                            if (neighborBlock.BlockId == 0)
                            {
                                hasAirNeighbor = true;
                                break;
                            }
                        }
                        // Requiring an air face keeps puffs on exposed cave surfaces rather than
                        // inside solid rock.
                        if (!hasAirNeighbor) continue;

                        // A single particle object is reused; its base position is moved before
                        // each spawn.
                        smokeParticles.basePos.Set((float)sx, (float)sy, (float)sz);
                        api.World.SpawnParticles(smokeParticles);
                    }
                }
            }

            // Ceiling particles
            if (ceilingParticleProps != null)
            {
                nextCeilingSpawnTime -= dt;
                // Dust falls in bursts: after each countdown, every ceiling spot found rolls its
                // own chance.
                if (nextCeilingSpawnTime <= 0)
                {
                    // Schedule next spawn
                    nextCeilingSpawnTime = EarthQuakeConfig.CeilingSpawnIntervalMin +
                        (float)ceilingRng.NextDouble() * (EarthQuakeConfig.CeilingSpawnIntervalMax - EarthQuakeConfig.CeilingSpawnIntervalMin);
                    // Find ceiling blocks above player
                    Vec3d playerPos = api.World.Player.Entity.Pos.XYZ;
                    int px = (int)Math.Floor(playerPos.X);
                    int pz = (int)Math.Floor(playerPos.Z);
                    // Columns are scanned up to the top of the world, and the first solid block
                    // with air beneath it counts as the ceiling.
                    int mapHeight = api.World.BlockAccessor.MapSizeY - 1;
                    // Collect possible spots
                    var possibleSpots = new System.Collections.Generic.List<BlockPos>();
                    // With CeilingAreaRadius 2, this scans a 5 by 5 square of columns centred on
                    // the player.
                    for (int dx = -EarthQuakeConfig.CeilingAreaRadius; dx <= EarthQuakeConfig.CeilingAreaRadius; dx++)
                    {
                        for (int dz = -EarthQuakeConfig.CeilingAreaRadius; dz <= EarthQuakeConfig.CeilingAreaRadius; dz++)
                        {
                            // A solid block with solid beneath it is skipped and the scan keeps
                            // climbing, so only the first solid block over an air gap ends the
                            // column.
                            int startY = (int)Math.Floor(playerPos.Y) + 1;
                            for (int y = startY; y <= mapHeight; y++)
                            {
                                var pos = new BlockPos(px + dx, y, pz + dz);
                                var block = api.World.BlockAccessor.GetBlock(pos);
                                if (block.BlockId == 0) continue; // must be non-air
                                var below = api.World.BlockAccessor.GetBlock(pos.DownCopy());
                                if (below.BlockId != 0) continue; // below must be air
                                possibleSpots.Add(pos);
                                break; // found lowest ceiling, stop for this column
                            }
                        }
                    }
                    // For each possible spot, random chance to spawn particle
                    foreach (var spot in possibleSpots)
                    {
                        // Each spot spawns a particle with probability CeilingSpawnChance; with 25
                        // spots and a chance of 0.2, about five particles fall per burst.
                        if (ceilingRng.NextDouble() > EarthQuakeConfig.CeilingSpawnChance) continue;
                        double sx = spot.X + ceilingRng.NextDouble();
                        double sz = spot.Z + ceilingRng.NextDouble();
                        double sy = spot.Y - 0.1; // slightly below the underside
                        ceilingParticleProps.MinPos.Set(sx, sy, sz);
                        // A zero AddPos shrinks the spawn area to a single point, so each particle
                        // appears exactly at the randomized spot.
                        ceilingParticleProps.AddPos.Set(0, 0, 0);
                        // Set particle color to match block
                        ceilingParticleProps.ColorByBlock = api.World.BlockAccessor.GetBlock(spot);
                        api.World.SpawnParticles(ceilingParticleProps);
                    }
                }
            }

            // safety: ensure we end after window
            if (cameraShakeTimer >= QuakeWindowSeconds && cameraShakeCallbackId >= 0)
            {
                // The window itself ends on Update's timer, but this listener keeps its own. Once
                // that timer passes 35 seconds, the listener removes itself so the shake and speed
                // penalty stop being reapplied.
                api.Event.UnregisterGameTickListener(cameraShakeCallbackId);
                cameraShakeCallbackId = -1;
            }
        }
    }
}
