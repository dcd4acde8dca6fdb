using System;
using System.Collections.Generic;
using CaveSymphony.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace CaveSymphony.Sounds
{
    /// <summary>
    /// Manages looping wind howls anchored at cave openings. Each howl is re-validated every
    /// CheckInterval and faded out once its anchor stops qualifying.
    /// </summary>
    public class CaveEntranceSounds
    {
        private readonly ICoreClientAPI api;
        private readonly List<AssetLocation> howlLocs = new List<AssetLocation>();
        private readonly List<ActiveHowl> activeHowls = new List<ActiveHowl>();
        private readonly List<ActiveHowl> pendingRemovals = new List<ActiveHowl>();

        private class ActiveHowl
        {
            public ILoadedSound Sound;
            public BlockPos Anchor;              // underground position
            public bool IsFadingOut;

            public float TimeSinceLastCheck = 0f;   // accumulate elapsed time
            public bool IsIndoor = false;
            public float CurrentPitch = 1f;         // smoothed pitch
            public float TargetPitch = 1f;          // hopping between 1.0 and IndoorPitchFactor
        }

        // Tunnel must be at least this many blocks
        private const int TunnelMinBlocks = 8;

        public CaveEntranceSounds(ICoreClientAPI api)
        {
            this.api = api;
            foreach (var path in CaveEntranceConfig.HowlAssetPaths)
                howlLocs.Add(new AssetLocation("cavesymphony", path));
        }

        // Start a new hallway‐howl at anchorPos unless one is already playing nearby
        public void TriggerAt(BlockPos anchorPos)
        {
            // Radius is compared squared against squared distances, so with NearbyRadius 10
            // anything within 100 squared blocks counts as the same area.
            int rad = CaveEntranceConfig.NearbyRadius;
            int radiusSq = rad * rad;
            // Check for any existing, non‐fading howl whose anchor lies within “rad”
            var sameBubble = activeHowls.Find(h =>
                !h.IsFadingOut
                && h.Anchor != null
                && ((h.Anchor.X - anchorPos.X) * (h.Anchor.X - anchorPos.X)
                    + (h.Anchor.Y - anchorPos.Y) * (h.Anchor.Y - anchorPos.Y)
                    + (h.Anchor.Z - anchorPos.Z) * (h.Anchor.Z - anchorPos.Z)
                ) <= radiusSq
            );

            if (sameBubble != null)
            {
                // Already playing in roughly the same area; do nothing.
                return;
            }

            // Otherwise start a fresh howl at anchorPos
            StartNewHowl(anchorPos);
        }

        // Checks each active howl’s anchor and light/wind conditions
        public void Update(float dt)
        {
            int worldHeight = api.World.MapSizeY;
            var ba = api.World.BlockAccessor;
            float fadeOut = CaveEntranceConfig.FadeOutTime;
            double th = CaveEntranceConfig.WindThreshold;
            double thSq = th * th;
            int minT = CaveEntranceConfig.MinLightThreshold;
            int maxT = CaveEntranceConfig.MaxLightThreshold;
            // Exponential smoothing factor that does not depend on frame rate. With dt 0.05 and a
            // fade time of 1 s it gives about 0.049, so pitch closes roughly 63% of the gap per
            // second.
            float smooth = 1f - (float)Math.Exp(-dt / (IndoorFadeTime));

            // Grab the RoomRegistry and compute whether the player is indoors
            var roomReg = api.ModLoader.GetModSystem<RoomRegistry>();
            var plPos = api.World.Player.Entity.Pos;
            var plBlockPos = new BlockPos((int)Math.Floor(plPos.X), (int)Math.Floor(plPos.Y), (int)Math.Floor(plPos.Z));
            var playerRoom = roomReg.GetRoomForPosition(plBlockPos);
            // Zero exits is treated as a closed room. This player state drives the volume and
            // pitch of every howl at once.
            bool playerInClosedRoom = playerRoom.ExitCount == 0;

            // Removals are collected here because the list cannot change while foreach runs.
            // Fade-out callbacks also add to this list; entries added after the loop ends get
            // removed in a later call.
            var toRemove = pendingRemovals;

            // Loop through each active howl:
            foreach (var howl in activeHowls)
            {
                // If it’s not fading out, handle indoor volume and pitch:
                if (howl.Sound != null && !howl.IsFadingOut)
                {
                    // Check if player should be in indoor or outdoor state
                    if (playerInClosedRoom && !howl.IsIndoor)
                    {
                        // Instant jump: outdoor → indoor
                        howl.IsIndoor = true;
                        // Fade loop volume while keeping position intact
                        howl.Sound.FadeTo(IndoorVolumeFactor, IndoorFadeTime, _ => { });
                        howl.TargetPitch = IndoorPitchFactor;
                    }
                    else if (!playerInClosedRoom && howl.IsIndoor)
                    {
                        // Instant jump: indoor → outdoor
                        howl.IsIndoor = false;
                        // Fade loop volume back up
                        howl.Sound.FadeTo(1.0, IndoorFadeTime, _ => { });
                        howl.TargetPitch = 1.0f;
                    }

                    // Smoothly interpolate CurrentPitch toward TargetPitch each frame
                    howl.CurrentPitch += (howl.TargetPitch - howl.CurrentPitch) * smooth;
                    howl.Sound.SetPitch(howl.CurrentPitch);
                }

                // Skip checks if Anchor is null (shouldn’t normally happen).
                if (howl.Anchor == null)
                {
                    continue;
                }

                // 1) Update elapsed‐time counter:
                howl.TimeSinceLastCheck += dt;
                // Time carries over between checks: subtracting the interval, rather than zeroing
                // it, keeps the check cadence at one per 0.5 s on average.
                if (howl.TimeSinceLastCheck < CheckInterval)
                {
                    continue;
                }
                // Consume one CheckInterval:
                howl.TimeSinceLastCheck -= CheckInterval;

                // 2) Perform the checks (closed room, light, tunnel‐size, wind) on howl.Anchor:
                var pos = howl.Anchor;
                var room = roomReg.GetRoomForPosition(pos);
                if (!howl.IsFadingOut && room.ExitCount == 0)
                {
                    FadeOutHowl(howl, fadeOut, toRemove, $"Anchor inside closed room → {pos}");
                    continue;
                }

                int light = ba.GetLightLevel(pos, EnumLightLevelType.OnlySunLight);
                // Light must lie inside [minT, maxT]. The branch after this one also rejects light
                // exactly equal to minT, so the usable range is effectively (minT, maxT].
                if (!howl.IsFadingOut && (light < minT || light > maxT))
                {
                    FadeOutHowl(howl, fadeOut, toRemove, $"Light out of range → {pos}");
                    continue;
                }
                else if (!howl.IsFadingOut && light <= minT)
                {
                    FadeOutHowl(howl, fadeOut, toRemove, $"Light hit min threshold → {pos}");
                    continue;
                }

                if (!howl.IsFadingOut && !IsTunnelStillOpen(pos, ba))
                {
                    FadeOutHowl(howl, fadeOut, toRemove, $"Tunnel too small → {pos}");
                    continue;
                }

                // Wind is sampled at the first fully sunlit block above the anchor. If none
                // exists, the anchor itself is used.
                BlockPos top = FindOpenSkyFrom(pos, ba, worldHeight);
                Vec3d w = ba.GetWindSpeedAt(top);
                // Only horizontal wind counts; the vertical component is ignored, and magnitudes
                // are compared squared to avoid a square root.
                double wSq = w.X * w.X + w.Z * w.Z;
                if (!howl.IsFadingOut && wSq < thSq)
                {
                    FadeOutHowl(howl, fadeOut, toRemove, $"Wind low → {pos}");
                }
            }

            // Actually remove them from the active list:
            foreach (var h3 in toRemove)
                activeHowls.Remove(h3);
            toRemove.Clear();
        }


        /// <summary>
        /// Marks the howl as fading at once, so later checks and TriggerAt skip it. It only joins
        /// the removal list when the fade callback fires. With a null Sound the callback never
        /// runs, so the howl is never removed.
        /// </summary>
        private void FadeOutHowl(ActiveHowl howl, float fadeOut, List<ActiveHowl> toRemove, string logMessage)
        {
            howl.IsFadingOut = true;
            howl.Sound?.FadeOut(fadeOut, snd => {
                snd.Stop();
                snd.Dispose();
                toRemove.Add(howl);
                if (CaveEntranceConfig.EnableLogging)
                    api.Logger.Debug($"[HallwayWind] {logMessage}");
            });
        }

        // Create and start a new hallway‐wind loop at “pos.”
        private void StartNewHowl(BlockPos pos)
        {
            // Throws if HowlAssetPaths is empty.
            int idx = api.World.Rand.Next(howlLocs.Count);
            var loc = howlLocs[idx];

            var sp = new SoundParams
            {
                Location = loc,
                ShouldLoop = true,
                Volume = 0f,
                Range = 24f,
                Position = pos.ToVec3f(),
                SoundType = EnumSoundType.Ambient
            };

            var snd = api.World.LoadSound(sp);
            if (snd == null)
            {
                if (CaveEntranceConfig.EnableLogging)
                    api.Logger.Debug($"[HallwayWind] Failed to load howl");
                return;
            }

            snd.Start();
            snd.FadeIn(CaveEntranceConfig.FadeInTime, _ => {
                if (CaveEntranceConfig.EnableLogging)
                    api.Logger.Debug($"[HallwayWind] Fade‐in complete at {pos}");
            });

            // Store it with its anchor position
            activeHowls.Add(new ActiveHowl
            {
                Sound = snd,
                Anchor = pos.Copy(),
                IsFadingOut = false,
                TimeSinceLastCheck = 0f
            });
            if (CaveEntranceConfig.EnableLogging)
                api.Logger.Debug($"[HallwayWind] Spawned new howl at {pos}, idx={idx}");
        }


        // Find the first block above “anchor,” iterating (anchor.Y+1)→worldHeight−1,
        // whose sunlight is ≥ SunBrightness (i.e. fully open to sunlight).
        private BlockPos FindOpenSkyFrom(
            BlockPos anchor,
            Vintagestory.API.Common.IBlockAccessor ba,
            int worldHeight)
        {
            int sunBright = api.World.SunBrightness;
            int cx = anchor.X, cz = anchor.Z;

            // Step strictly upward: just (anchor.Y+1), then +2, +3, … < worldHeight
            for (int y = anchor.Y + 1; y < worldHeight; y++)
            {
                // If this position is already line-of-sight (light ≥ sunBright)
                int light = ba.GetLightLevel(cx, y, cz, EnumLightLevelType.OnlySunLight);
                if (light >= sunBright)
                {
                    return new BlockPos(cx, y, cz);
                }
            }

            // If we never found any block above that meets “sun light,” just return the anchor
            return anchor;
        }


        /// <summary>
        /// The face-adjacent neighbours, so the flood fill never moves diagonally.
        /// </summary>
        private static readonly (int dx, int dy, int dz)[] SixDirs = {
            (+1,0,0),(-1,0,0),(0,+1,0),(0,-1,0),(0,0,+1),(0,0,-1)
        };

        // Sun brightness is re-acquired on every call
        private bool IsTunnelStillOpen(BlockPos anchor, IBlockAccessor ba)
        {
            int sunBrightNow = api.World.SunBrightness;
            int minT = CaveEntranceConfig.MinLightThreshold;
            int maxT = CaveEntranceConfig.MaxLightThreshold;

            // Bounded flood fill over air blocks that are dim but not sky-exposed. The tunnel
            // counts as open once TunnelMinBlocks blocks have been dequeued, and the anchor itself
            // counts as one of them.
            var visited = new HashSet<long>();
            Queue<BlockPos> q = new();
            q.Enqueue(anchor);
            visited.Add(Pack(anchor));
            int visitedCount = 0;

            while (q.Count > 0 && visitedCount < TunnelMinBlocks)
            {
                BlockPos cur = q.Dequeue();
                visitedCount++;

                foreach (var (dx, dy, dz) in SixDirs)
                {
                    var nxt = new BlockPos(cur.X + dx, cur.Y + dy, cur.Z + dz);
                    long key = Pack(nxt);
                    if (visited.Contains(key)) continue;
                    visited.Add(key);

                    /* 1) must be air */
                    if (ba.GetBlockId(nxt) != 0) continue;

                    /* 2) inside threshold range */
                    int lvl = ba.GetLightLevel(nxt, EnumLightLevelType.OnlySunLight);
                    if (lvl < minT || lvl > maxT) continue;

                    /* 3) the block directly above is not open to full sunlight */
                    if (ba.GetLightLevel(nxt.X, nxt.Y + 1, nxt.Z, EnumLightLevelType.OnlySunLight) >= sunBrightNow)
                        continue;

                    q.Enqueue(nxt);
                }
            }

            // The loop stops at the cap, so this holds only if the connected region has at least 8
            // qualifying blocks.
            return visitedCount >= TunnelMinBlocks;
        }

        private static long Pack(BlockPos p)
        {
            // Each coordinate keeps its low 21 bits, so coordinates differing by a multiple of
            // 2^21 share a key. Negative values keep their two's-complement low bits.
            long x = p.X & 0x1FFFFF, y = p.Y & 0x1FFFFF, z = p.Z & 0x1FFFFF;
            return x | (y << 21) | (z << 42);
        }

        private const float CheckInterval = 0.5f;   // seconds between BFS checks
        private const float IndoorFadeTime = 1.0f;  // seconds to fade loop volume (in or out)
        private const float IndoorVolumeFactor = 0.1f;  // how quiet it becomes when in a closed room
        private const float IndoorPitchFactor = 0.8f;  // how deep it becomes when in a closed room
    }
}
