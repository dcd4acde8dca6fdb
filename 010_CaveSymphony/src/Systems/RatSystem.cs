/*
 * Plays hidden-rat sounds for a player deep underground. A one-second tick listener counts time
 * spent below the configured depth and, every 30 seconds, rolls the configured chance to call
 * TriggerRats. TriggerRats picks a random solid block buried inside rock within 20 blocks and
 * starts a looping squeak there. A 200 ms proximity listener then swaps the squeak for a looping
 * sniff when the player comes within the close distance and swaps back when they leave it. Once
 * the player reaches the max distance, it stops everything and removes itself, and while a rat
 * sound is active no new one starts.
 */
using CaveSymphony.Config;
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace CaveSymphony.Systems
{
    public class RatSystem
    {
        private readonly ICoreClientAPI api;
        private readonly double ratChance;
        private readonly int minDepthForRat;
        private readonly float maxDistance;
        private readonly float closeDistance;
        /// <summary>
        /// Squared distances let the proximity check compare against SquareDistanceTo without a
        /// square root; for example, a MaxDistance of 24 gives 576.
        /// </summary>
        private readonly double maxDistanceSq;
        private readonly double closeDistanceSq;
        const float RatIntervalSeconds = 30f;
        const int SearchRadius = 20;
        const float FadeSeconds = 1f;
        private ILoadedSound activeRatSound;
        private ILoadedSound activeSniffSound;
        private Vec3d soundPos;
        private float timer = 0f;
        private readonly Random rng = new Random();
        /// <summary>
        /// Id of the 200 ms proximity listener, or -1 when none is registered.
        /// </summary>
        private int proximityListenerId = -1;

        public RatSystem(ICoreClientAPI api)
        {
            this.api = api;
            // Config values are copied once here, so later changes to RatConfig do not reach an
            // existing instance.
            ratChance = RatConfig.RatChance;
            minDepthForRat = RatConfig.MinDepthForRat;
            maxDistance = RatConfig.MaxDistance;
            closeDistance = RatConfig.CloseDistance;
            maxDistanceSq = maxDistance * maxDistance;
            closeDistanceSq = closeDistance * closeDistance;

            // Update runs about once a second, and each call adds its dt toward the 30-second
            // interval.
            api.Event.RegisterGameTickListener(Update, 1000);
            api.ChatCommands.Create("triggerrats")
                .WithDescription("Debug: force a rat sound spawn")
                .RequiresPlayer()
                .HandleWith(_ => { TriggerRats(); return TextCommandResult.Success(); });
        }

        private void Update(float dt)
        {
            var player = api.World.Player.Entity;
            if (player == null) return;

            int depth = api.World.SeaLevel - player.Pos.AsBlockPos.Y;
            if (depth < minDepthForRat)
            {
                // Rising above the depth threshold restarts the countdown, so a roll needs 30
                // uninterrupted seconds at depth.
                timer = 0f;
                return;
            }

            timer += dt;
            if (timer >= RatIntervalSeconds)
            {
                // Keeps the overshoot, so rolls stay 30 seconds apart on average.
                timer -= RatIntervalSeconds;
                if (rng.NextDouble() <= ratChance)
                {
                    TriggerRats();
                }
            }
        }

        /// <summary>
        /// Shared by the roll in Update and the triggerrats command. It re-checks depth, so the
        /// command also does nothing near the surface.
        /// </summary>
        private void TriggerRats()
        {
            // If a sound is already active, skip triggering a new one
            if (activeRatSound != null || activeSniffSound != null) return;
            // Clean up any existing listener
            if (proximityListenerId >= 0)
            {
                // Removes a leftover listener so it does not keep running alongside the new one.
                api.Event.UnregisterGameTickListener(proximityListenerId);
                proximityListenerId = -1;
            }

            var player = api.World.Player.Entity;
            if (player == null) return;
            var center = player.Pos.AsBlockPos;

            // Depth check
            int depth = api.World.SeaLevel - center.Y;
            if (depth < minDepthForRat) return;

            // Find all valid candidate blocks: not air, no face-adjacent neighbor is air
            var blockAccessor = api.World.BlockAccessor;
            var candidates = new List<BlockPos>();
            int r = SearchRadius;
            int rSq = r * r;
            // Scans the 41 by 41 by 41 cube around the player and keeps only positions inside the
            // radius-20 sphere.
            for (int dx = -r; dx <= r; dx++)
            for (int dy = -r; dy <= r; dy++)
            for (int dz = -r; dz <= r; dz++)
            {
                int distSq = dx * dx + dy * dy + dz * dz;
                if (distSq > rSq) continue;
                var pos = new BlockPos(center.X + dx, center.Y + dy, center.Z + dz);
                var block = blockAccessor.GetBlock(pos);
                if (block.BlockId == 0) continue; // air
                // Check six faces for air
                bool enclosed = true;
                // A candidate must have no air on any face, so the rat sits inside solid material
                // rather than on an open surface.
                foreach (var dir in new[] {
                    new BlockPos(1,0,0), new BlockPos(-1,0,0),
                    new BlockPos(0,1,0), new BlockPos(0,-1,0),
                    new BlockPos(0,0,1), new BlockPos(0,0,-1)
                })
                {
                    var neighbor = pos.AddCopy(dir.X, dir.Y, dir.Z);
                    var nb = blockAccessor.GetBlock(neighbor);
                    if (nb.BlockId == 0)
                    {
                        enclosed = false;
                        break;
                    }
                }
                if (!enclosed) continue;
                candidates.Add(pos);
            }
            // Pick one at random
            if (candidates.Count == 0) return;
            // When no buried block is in range, nothing plays and no listener is registered.
            var chosen = candidates[rng.Next(candidates.Count)];
            soundPos = chosen.ToVec3d();
            string assetPath = ChooseRandom(RatConfig.RatAssetPaths);
            var loc = new AssetLocation("cavesymphony", assetPath + ".ogg");
            var p = new SoundParams
            {
                Location = loc,
                Position = chosen.ToVec3f(),
                ShouldLoop = true,
                DisposeOnFinish = false,
                Volume = 1.0f,
                Range = 16,
                SoundType = EnumSoundType.Ambient
            };
            // The sound loops and is not disposed on finish, so it plays until CheckProximity
            // stops or fades it.
            activeRatSound = api.World.LoadSound(p);
            activeRatSound?.Start();
            // Proximity listener every 200ms
            proximityListenerId = (int)api.Event.RegisterGameTickListener((dt2) => CheckProximity(dt2), 200);
        }

        /// <summary>
        /// Called every 200ms to check player distance and swap sounds
        /// </summary>
        private void CheckProximity(float dt)
        {
            var player = api.World.Player.Entity;
            if (player == null) return;
            Vec3d pp = player.Pos.XYZ;
            // Distance is measured to the chosen block's position and compared in squared form
            // against the configured thresholds.
            double distSq = pp.SquareDistanceTo(soundPos);

            // Out of max distance: stop all and cleanup
            if (distSq >= maxDistanceSq)
            {
                if (activeRatSound != null)
                {
                    activeRatSound.Stop();
                    activeRatSound.Dispose();
                    activeRatSound = null;
                }
                if (activeSniffSound != null)
                {
                    activeSniffSound.Stop();
                    activeSniffSound.Dispose();
                    activeSniffSound = null;
                }
                // Leaving max range ends this rat; a new one can come only from another roll or
                // the command.
                api.Event.UnregisterGameTickListener(proximityListenerId);
                proximityListenerId = -1;
                return;
            }

            // Switch to sniff sound when within close distance
            if (distSq < closeDistanceSq && activeSniffSound == null)
            {
                // Fade out and remove the squeak sound
                if (activeRatSound != null)
                {
                    // The fading sound is cleared from the field at once, and its fade callback
                    // stops and disposes it on its own.
                    activeRatSound.FadeOut(FadeSeconds, s => { s.Stop(); s.Dispose(); });
                    activeRatSound = null;
                }
                // Choose and start the sniff sound
                string sniffPath = ChooseRandom(RatConfig.SniffAssetPaths);
                var loc = new AssetLocation("cavesymphony", sniffPath + ".ogg");
                var p = new SoundParams
                {
                    Location = loc,
                    Position = soundPos.ToVec3f(),
                    ShouldLoop = true,
                    DisposeOnFinish = false,
                    Volume = 1.0f,
                    Range = 16,
                    SoundType = EnumSoundType.Ambient
                };
                // The sniff plays from the same spot as the squeak and is picked anew from the
                // sniff list each time.
                activeSniffSound = api.World.LoadSound(p);
                activeSniffSound?.Start();
            }
            // Switch back to squeak if moved beyond close distance
            else if (distSq >= closeDistanceSq && activeSniffSound != null)
            {
                // Fade out and remove the sniff sound
                activeSniffSound.FadeOut(FadeSeconds, s => { s.Stop(); s.Dispose(); });
                // Moving back out swaps again to a freshly chosen squeak, so the two sounds
                // alternate as the player crosses the close distance.
                activeSniffSound = null;
                // Choose and start the squeak sound
                string squeakPath = ChooseRandom(RatConfig.RatAssetPaths);
                var loc = new AssetLocation("cavesymphony", squeakPath + ".ogg");
                var p = new SoundParams
                {
                    Location = loc,
                    Position = soundPos.ToVec3f(),
                    ShouldLoop = true,
                    DisposeOnFinish = false,
                    Volume = 1.0f,
                    Range = 16,
                    SoundType = EnumSoundType.Ambient
                };
                activeRatSound = api.World.LoadSound(p);
                activeRatSound?.Start();
            }
        }

        /// <summary>
        /// A null or empty list falls back to one fixed path, and callers append .ogg to whichever
        /// path is returned.
        /// </summary>
        private string ChooseRandom(List<string> paths)
        {
            // Use defaults if null or empty
            if (paths == null || paths.Count == 0) return "sounds/animals/rats";
            return paths[rng.Next(paths.Count)];
        }
    }
}
