using System;
using System.Collections.Generic;
using CaveSymphony.Config;
using CaveSymphony.Sounds;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace CaveSymphony.Systems
{
    /// <summary>
    /// Cave detection core, ticked every 500 ms: measures sunlight and depth below sea level at the
    /// player, drives the hum (CaveSounds) and tells the earthquake system when the hum starts and
    /// ends; finds tunnel openings near the player for the wind howls (CaveEntranceSounds).
    /// </summary>
    public class CaveSystem
    {
        private readonly ICoreClientAPI api;
        private readonly CaveSounds caveSounds;
        private readonly CaveEntranceSounds entranceSounds;

        /// <summary>True while the hum plays (between OnHumDetected and OnHumEnded).</summary>
        public bool HumActive { get; private set; }
        private bool wasSuppressed;

        // How far the opening search walks through air from the player.
        private const int OpeningSearchBlocks = 512;
        private const int OpeningSearchRadius = 12;

        public CaveSystem(ICoreClientAPI api)
        {
            this.api = api;
            caveSounds = new CaveSounds(api);
            entranceSounds = new CaveEntranceSounds(api);
        }

        /// <summary>Hum volume at the player: the darkness share plus the depth share, of MaxVolume; 0 outside caves.</summary>
        public static float TargetVolume(int sunlight, int depthBelowSea)
        {
            int maxDark = CavesystemsConfig.MaxDarkLevel;
            if (sunlight > maxDark) return 0f;
            float dark = maxDark <= 0 ? 1f : (maxDark - sunlight) / (float)maxDark;
            float depth = CavesystemsConfig.MaxDepthBelowSea <= 0 ? 0f : GameMath.Clamp(depthBelowSea / CavesystemsConfig.MaxDepthBelowSea, 0f, 1f);
            return CavesystemsConfig.MaxVolume * (CavesystemsConfig.LightVolumeShare * dark + CavesystemsConfig.DepthVolumeShare * depth);
        }

        public void Update(float dt)
        {
            var entity = api.World.Player?.Entity;
            if (entity == null) return;
            var pos = entity.Pos.AsBlockPos;
            var ba = api.World.BlockAccessor;

            if (CavesystemsConfig.EnableHumSystem) UpdateHum(ba, pos, dt);

            if (CaveEntranceConfig.EnableHallwaySystem)
            {
                var anchor = FindTunnelOpening(ba, pos);
                if (anchor != null) entranceSounds.TriggerAt(anchor);
                entranceSounds.Update(dt);
            }
        }

        private void UpdateHum(IBlockAccessor ba, BlockPos pos, float dt)
        {
            int sun = ba.GetLightLevel(pos, EnumLightLevelType.OnlySunLight);
            float target = TargetVolume(sun, api.World.SeaLevel - pos.Y);
            var quake = EarthQuakeSystem.Instance;

            // A pre-quake or quake keeps the hum quiet; ending the hum is what lets the quake start.
            if (quake != null && quake.IsHumSuppressed)
            {
                if (HumActive)
                {
                    HumActive = false;
                    caveSounds.FadeOutCurrentHum();
                    quake.OnHumEnded();
                }
                wasSuppressed = true;
                return;
            }

            if (target > 0 && !HumActive)
            {
                HumActive = true;
                if (wasSuppressed) caveSounds.StartHumFadeIn(CavesystemsConfig.FadeInTime);
                quake?.OnHumDetected();
            }
            else if (target <= 0 && HumActive)
            {
                HumActive = false;
                quake?.OnHumEnded();
            }
            wasSuppressed = false;
            caveSounds.UpdateAmbient(target, dt);
        }

        /// <summary>
        /// Walks the air around the player (face neighbours, within OpeningSearchRadius) to the first
        /// block open to full sunlight; the air block it was reached from is the anchor when its
        /// sunlight lies in the howl's light range. Null when no opening is near.
        /// </summary>
        public BlockPos FindTunnelOpening(IBlockAccessor ba, BlockPos start)
        {
            int sunBright = api.World.SunBrightness;
            // Standing in the open is no tunnel.
            if (ba.GetLightLevel(start, EnumLightLevelType.OnlySunLight) >= sunBright) return null;

            var visited = new HashSet<BlockPos> { start.Copy() };
            var queue = new Queue<BlockPos>();
            queue.Enqueue(start.Copy());
            while (queue.Count > 0 && visited.Count < OpeningSearchBlocks)
            {
                var cur = queue.Dequeue();
                foreach (var face in BlockFacing.ALLFACES)
                {
                    var next = cur.AddCopy(face);
                    if (Math.Abs(next.X - start.X) > OpeningSearchRadius || Math.Abs(next.Y - start.Y) > OpeningSearchRadius || Math.Abs(next.Z - start.Z) > OpeningSearchRadius) continue;
                    if (!visited.Add(next)) continue;
                    if (ba.GetBlockId(next) != 0) continue;
                    if (ba.GetLightLevel(next, EnumLightLevelType.OnlySunLight) >= sunBright)
                    {
                        int light = ba.GetLightLevel(cur, EnumLightLevelType.OnlySunLight);
                        return light > CaveEntranceConfig.MinLightThreshold && light <= CaveEntranceConfig.MaxLightThreshold ? cur : null;
                    }
                    queue.Enqueue(next);
                }
            }
            return null;
        }
    }
}
