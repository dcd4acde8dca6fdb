/*
 * Plays bat ambience on the client while the player is underground. A once-per-second tick adds up
 * time while the player is at least minDepthForBat blocks below sea level, and every 30
 * accumulated seconds it rolls batChance to start a looping bat sound. That sound plays at a
 * random ceiling spot 20 to 40 blocks away. Starting the loop also registers a 200 ms proximity
 * listener, which switches between the bat loop, a flock loop and a one-shot scared sound as the
 * player's distance changes. The two loop fields and proximityListenerId are the state these paths
 * share.
 */
using CaveSymphony.Config;
using System;
using System.IO;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace CaveSymphony.Systems
{
    /// <summary>
    /// Client-side bat ambience. At most one bat setup runs at a time; activeBatSound or activeFlockSound being
    /// non-null is what blocks new spawns, and the proximity listener then drives the loop, flock
    /// and scared states.
    /// </summary>
    public class BatSystem
    {
        private readonly ICoreClientAPI api;
        /// <summary>
        /// Seconds gathered toward the next roll; it keeps any remainder past 30 and is zeroed
        /// whenever the player is shallower than the minimum depth.
        /// </summary>
        private float timer = 0f;
        private const float BatIntervalSeconds = 30f;

        private readonly Random rng = new Random();
        private readonly int minDepthForBat;
        private readonly double batChance;
        private readonly float fadeOutDistance;
        private readonly float flockDistance;
        private readonly float scaredDistance;
        private readonly float fadeSeconds;
        /// <summary>
        /// Looping flock sound, held only while the player is within flockDistance; null otherwise.
        /// </summary>
        private ILoadedSound? activeFlockSound = null;
        private ILoadedSound? activeBatSound = null;
        /// <summary>
        /// World position of the chosen ceiling spot, set by TriggerBats and reused for the flock
        /// and scared sounds, so every state plays from the same place.
        /// </summary>
        private Vec3d? soundPos = null;
        /// <summary>
        /// -1 means no proximity listener is registered; both TriggerBats and CleanupListener reset
        /// it to -1 after unregistering.
        /// </summary>
        private int proximityListenerId = -1;

        public BatSystem(ICoreClientAPI api)
        {
            this.api = api;
            // Config values are copied once here, so later changes to BatConfig do not reach this
            // instance.
            this.minDepthForBat = BatConfig.MinDepthForBat;
            this.batChance = BatConfig.BatChance;
            this.fadeOutDistance = BatConfig.FadeOutDistance;
            this.flockDistance = BatConfig.FlockDistance;
            this.scaredDistance = BatConfig.ScaredDistance;
            this.fadeSeconds = BatConfig.FadeSeconds;

            // Ticks every 1000 ms; the dt passed to BatUpdate is the elapsed seconds added to
            // timer.
            api.Event.RegisterGameTickListener(BatUpdate, 1000);

            // Debug command that skips the timer and the chance roll, but still goes through
            // TriggerBats' depth and candidate checks.
            api.ChatCommands.Create("triggerbats")
              .WithDescription("Debug: force a bat sound spawn")
              .RequiresPlayer()
              .HandleWith(OnTriggerBatsCommand);
        }

        private TextCommandResult OnTriggerBatsCommand(TextCommandCallingArgs args)
        {
            // Reports success without doing anything while a bat loop is already held.
            if (activeBatSound != null)
                return TextCommandResult.Success();

            TriggerBats();
            return TextCommandResult.Success();
        }

        private void BatUpdate(float dt)
        {
            // While a bat or flock loop plays, no new spawn is rolled and the timer stays frozen.
            if (activeBatSound != null || activeFlockSound != null)
                return;

            var player = api.World.Player.Entity;
            if (player == null)
            {
                api.Logger.Debug("[BatSystem] No player, skipping BatUpdate.");
                return;
            }

            var playerPos = player.Pos.AsBlockPos;
            // Positive depth means below sea level; e.g. sea level 110 and Y 85 give a depth of
            // 25.
            int depth = api.World.SeaLevel - playerPos.Y;

            if (depth < minDepthForBat)
            {
                // Logs only when a partly filled timer is thrown away, so standing in shallow
                // ground does not log every second.
                if (timer != 0f)
                    api.Logger.Debug($"[BatSystem] Player only {depth} below sea level, resetting timer.");
                timer = 0f;
                return;
            }

            timer += dt;
            if (timer >= BatIntervalSeconds)
            {
                // Subtracting keeps the overshoot; e.g. a timer of 30.4 becomes 0.4, so the next
                // roll comes about 29.6 s later.
                timer -= BatIntervalSeconds;
                // NextDouble is in [0,1), so a batChance of 0.25 succeeds about a quarter of the
                // time, and a value of 1 or more succeeds every time.
                if (rng.NextDouble() <= batChance)
                {
                    TriggerBats();
                }
            }
        }

        private void TriggerBats()
        {
            if (activeBatSound != null)
                return;

            // A listener can still be registered here, e.g. when the debug command runs while only
            // the flock loop is held; removing it first leaves a single listener polling.
            if (proximityListenerId >= 0)
            {
                api.Event.UnregisterGameTickListener(proximityListenerId);
                proximityListenerId = -1;
            }

            var player = api.World.Player.Entity;
            if (player == null)
            {
                api.Logger.Debug("[BatSystem] No player, aborting TriggerBats.");
                return;
            }

            var origin = player.Pos.AsBlockPos;
            int depth = api.World.SeaLevel - origin.Y;
            if (depth < minDepthForBat)
            {
                api.Logger.Debug($"[BatSystem] Depth {depth} < {minDepthForBat}, aborting TriggerBats.");
                return;
            }

            // Candidates lie in a spherical shell with squared distance 400 to 1600, i.e. 20 to 40
            // blocks from the player.
            const int sphereHR = 20;
            const int cubeHR = 40;
            int r1sq = sphereHR * sphereHR;
            int r2sq = cubeHR * cubeHR;

            var accessor = api.World.BlockAccessor;
            var candidates = new System.Collections.Generic.List<BlockPos>();

            int ox = origin.X;
            int oy = origin.Y;
            int oz = origin.Z;

            // Scans the full 81×81×81 cube (531,441 positions) and drops those outside the shell.
            for (int dx = -cubeHR; dx <= cubeHR; dx++)
            {
                for (int dy = -cubeHR; dy <= cubeHR; dy++)
                {
                    for (int dz = -cubeHR; dz <= cubeHR; dz++)
                    {
                        int distSq = dx * dx + dy * dy + dz * dz;
                        if (distSq < r1sq || distSq > r2sq) continue;

                        var checkPos = new BlockPos(ox + dx, oy + dy, oz + dz);
                        // Block id 0 is air; a candidate must be air with a non-air block directly
                        // above it, i.e. a spot under a ceiling.
                        if (accessor.GetBlockId(checkPos) != 0) continue;

                        if (accessor.GetBlockId(checkPos.UpCopy(1)) == 0) continue;

                        candidates.Add(checkPos);
                    }
                }
            }

            if (candidates.Count == 0)
            {
                api.Logger.Debug("[BatSystem] No ceiling-air candidates found.");
                return;
            }

            var chosen = candidates[rng.Next(candidates.Count)];
            soundPos = chosen.ToVec3d();
            api.Logger.Notification($"[BatSystem] Starting looping bat at {chosen} (depth {depth}).");

            string assetPath = ChooseRandom(BatConfig.BatAssetPaths);
            var sp = new SoundParams
            {
                Location = new AssetLocation("cavesymphony", assetPath + ".ogg"),
                Position = chosen.ToVec3f(),
                ShouldLoop = true,
                DisposeOnFinish = false,
                Volume = 1f,
                Range = 16f,
                SoundType = EnumSoundType.Ambient,
            };
            // On a failed load the method returns with activeBatSound null and no listener, so
            // BatUpdate keeps rolling.
            activeBatSound = api.World.LoadSound(sp);
            if (activeBatSound == null)
            {
                api.Logger.Error($"[BatSystem] Failed to load sound '{sp.Location}'.");
                return;
            }

            activeBatSound.Start();

            proximityListenerId = (int)api.Event.RegisterGameTickListener(
                CheckProximity, 200);
        }

        /// <summary>
        /// Picks one state per tick from the squared distance to soundPos, testing in order: too
        /// far, scared, flock, leaving the flock radius, then restarting a missing bat loop. Each
        /// branch returns, so only one change happens per tick.
        /// </summary>
        private void CheckProximity(float dt)
        {
            var player = api.World.Player.Entity;
            if (player == null) return;

            var playerPos = player.Pos.XYZ;
            double distSq = playerPos.SquareDistanceTo(soundPos);

            // Squared radii avoid a square root each tick; e.g. a flockDistance of 8 compares
            // against 64.
            var scaredDistSq = scaredDistance * scaredDistance;
            var flockDistSq = flockDistance * flockDistance;
            var fadeOutDistSq = fadeOutDistance * fadeOutDistance;

            // Checked first, so moving past fadeOutDistance ends the setup whichever loop is
            // playing.
            if (distSq >= fadeOutDistSq)
            {
                CleanupAllSounds($"too far ({Math.Sqrt(distSq):0.0} blocks)");
                return;
            }

            // Tested before the flock radius, so a distance inside both radii takes this branch.
            if (distSq <= scaredDistSq)
            {
                if (activeFlockSound != null)
                {
                    // Each faded sound is stopped and disposed in its fade callback, while the
                    // field is cleared at once so the next state can start during the fade.
                    activeFlockSound.FadeOut(fadeSeconds, s =>
                    {
                        s.Stop();
                        s.Dispose();
                    });
                    activeFlockSound = null;
                }

                if (activeBatSound != null)
                {
                    activeBatSound.FadeOut(fadeSeconds, s =>
                    {
                        s.Stop();
                        s.Dispose();
                    });
                    activeBatSound = null;
                }

                // The scared sound is one-shot and disposes itself, so no field holds it. With
                // both loop fields null and the listener removed, BatUpdate can roll a new setup.
                var scaredPath = ChooseRandom(BatConfig.ScaredAssetPaths);
                var sp = new SoundParams
                {
                    Location = new AssetLocation("cavesymphony", scaredPath + ".ogg"),
                    Position = soundPos.ToVec3f(),
                    ShouldLoop = false,
                    DisposeOnFinish = true,
                    Volume = 1f,
                    Range = 16f,
                    SoundType = EnumSoundType.Ambient,
                };
                api.World.LoadSound(sp)?.Start();
                CleanupListener("scared");
                return;
            }

            // Swaps the bat loop for a flock loop once; later ticks inside the radius find
            // activeFlockSound set and keep it.
            if (distSq <= flockDistSq)
            {
                if (activeBatSound != null)
                {
                    activeBatSound.FadeOut(fadeSeconds, s =>
                    {
                        s.Stop();
                        s.Dispose();
                    });
                    activeBatSound = null;
                }

                if (activeFlockSound == null)
                {
                    var flockPath = ChooseRandom(BatConfig.FlockAssetPaths);
                    var sp = new SoundParams
                    {
                        Location = new AssetLocation("cavesymphony", flockPath + ".ogg"),
                        Position = soundPos.ToVec3f(),
                        ShouldLoop = true,
                        DisposeOnFinish = false,
                        Volume = 1f,
                        Range = 16f,
                        SoundType = EnumSoundType.Ambient,
                    };
                    activeFlockSound = api.World.LoadSound(sp);
                    activeFlockSound?.Start();
                }
                return;
            }

            // The player has moved back out past flockDistance, so the flock fades and a newly
            // chosen bat loop starts at the same spot.
            if ((distSq > flockDistSq) && distSq < fadeOutDistSq && activeFlockSound != null)
            {
                activeFlockSound.FadeOut(fadeSeconds, s =>
                {
                    s.Stop();
                    s.Dispose();
                });
                activeFlockSound = null;

                var batPath = ChooseRandom(BatConfig.BatAssetPaths);
                var spBat = new SoundParams
                {
                    Location = new AssetLocation("cavesymphony", batPath + ".ogg"),
                    Position = soundPos.ToVec3f(),
                    ShouldLoop = true,
                    DisposeOnFinish = false,
                    Volume = 1f,
                    Range = 16f,
                    SoundType = EnumSoundType.Ambient,
                };
                activeBatSound = api.World.LoadSound(spBat);
                activeBatSound?.Start();
                return;
            }

            // Restarts a bat loop when neither loop is held inside fadeOutDistance, e.g. after a
            // LoadSound above returned null.
            if (activeBatSound == null && activeFlockSound == null)
            {
                var batPath = ChooseRandom(BatConfig.BatAssetPaths);
                var spBat = new SoundParams
                {
                    Location = new AssetLocation("cavesymphony", batPath + ".ogg"),
                    Position = soundPos.ToVec3f(),
                    ShouldLoop = true,
                    DisposeOnFinish = false,
                    Volume = 1f,
                    Range = 16f,
                    SoundType = EnumSoundType.Ambient,
                };
                activeBatSound = api.World.LoadSound(spBat);
                activeBatSound?.Start();
            }
        }

        /// <summary>
        /// Fades whichever loops are held and removes the listener; BatUpdate then resumes rolling.
        /// </summary>
        private void CleanupAllSounds(string reason)
        {
            if (activeBatSound != null)
            {
                activeBatSound.FadeOut(fadeSeconds, s =>
                {
                    s.Stop();
                    s.Dispose();
                });
                activeBatSound = null;
            }
            if (activeFlockSound != null)
            {
                activeFlockSound.FadeOut(fadeSeconds, s =>
                {
                    s.Stop();
                    s.Dispose();
                });
                activeFlockSound = null;
            }
            CleanupListener(reason);
        }

        /// <summary>
        /// Only removes the listener; any loops still held are left to the caller.
        /// </summary>
        private void CleanupListener(string reason)
        {
            api.Event.UnregisterGameTickListener(proximityListenerId);
            proximityListenerId = -1;
            api.Logger.Debug($"[BatSystem] Listener removed ({reason}).");
        }

        private string ChooseRandom(System.Collections.Generic.List<string>? paths)
        {
            // Picks uniformly from the list; a null or empty list falls back to one fixed bat
            // asset path, to which callers add ".ogg".
            return (paths != null && paths.Count > 0) ? paths[rng.Next(paths.Count)] : "sounds/animals/bats";
        }
    }
}
