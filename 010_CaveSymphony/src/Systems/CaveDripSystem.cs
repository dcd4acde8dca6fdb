/*
 * Adds cave drip effects over dark pools of liquid. Each TryTriggerDrip call samples a grid around
 * the player for liquid with air above and low sunlight, flood-fills the connected pool at that
 * height, and starts several drip cycles for the first pool that is large enough. Each cycle drops
 * one particle from the ceiling above a random pool block, plays a drip sound at the pool surface
 * timed to its landing, and reschedules itself through client callbacks. triggeredSeeds remembers
 * the seeds of started pools, so later calls skip seeds near them; it is cleared on leaving the
 * world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaveSymphony.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace CaveSymphony.Systems
{
    public class CaveDripSystem
    {
        private readonly ICoreClientAPI api;

        public CaveDripSystem(ICoreClientAPI api)
        {
            this.api = api;
            // Clearing on LeaveWorld lets pools trigger again in the next world session.
            api.Event.LeaveWorld += ClearSeeds;
        }

        private const int ScanRadius = 10;
        /// <summary>
        /// Seeds are sampled every 2 blocks within ±10 on each axis: 11 steps per axis, so 1,331
        /// positions per call.
        /// </summary>
        private const int GridStep = 2;
        private const int TriggerDistance = 10;
        /// <summary>
        /// 100: a seed counts as fresh only when it is more than 10 blocks from every seed already
        /// triggered.
        /// </summary>
        private static readonly int TriggerDistanceSq = TriggerDistance * TriggerDistance;
        private readonly List<BlockPos> triggeredSeeds = new();

        public bool TryTriggerDrip()
        {
            if (!CaveDripConfig.Enable)
                return false;

            var playerPos = api.World.Player.Entity.Pos.AsBlockPos;

            // Bails out when the player's own block gets more sunlight than allowed, so drips only
            // start in darker places.
            int skyLight = api.World.BlockAccessor
                               .GetLightLevel(playerPos, EnumLightLevelType.OnlySunLight);
            if (skyLight > CaveDripConfig.MaxSunlightLevel)
                return false;

            var allSeeds = FindSurfaceWaterSeeds(playerPos);
            if (allSeeds.Count == 0)
                return false;

            // Each seed is tested only against seeds triggered earlier, not against the other
            // fresh seeds of this call.
            var freshSeeds = allSeeds
                .Where(s => triggeredSeeds.All(ts => DistanceSquared(ts, s) > TriggerDistanceSq))
                .ToList();
            if (freshSeeds.Count == 0)
                return false;

            foreach (var seed in freshSeeds)
            {
                var cluster = FloodFillSurfaceWater(seed);
                // Small pools are skipped without being recorded, so they are checked again on
                // later calls.
                if (cluster.Count < CaveDripConfig.MinClusterSize)
                    continue;

                // Recorded before any drip is tried, so a pool whose drips all lack a ceiling is
                // still excluded from later calls.
                triggeredSeeds.Add(seed);

                // Next's upper bound is exclusive, hence the +1: with Min 2 and Max 4 this gives
                // 2, 3 or 4 drips.
                int dripsToDo = api.World.Rand
                                     .Next(CaveDripConfig.MinDripsPerBody,
                                           CaveDripConfig.MaxDripsPerBody + 1);
                bool anyDrawn = false;
                for (int i = 0; i < dripsToDo; i++)
                {
                    // Blocks are picked with replacement, so two drips can share a column.
                    var waterBlock = cluster[api.World.Rand.Next(cluster.Count)];
                    var dripPosition = new Vec3d(
                        waterBlock.X + 0.5,
                        waterBlock.Y + 1.0,
                        waterBlock.Z + 0.5
                    );

                    var ceiling = RaycastCeiling(waterBlock);
                    if (ceiling == null)
                        continue;

                    // The particle starts 0.1 below the ceiling block's underside, centred on the
                    // column.
                    var cubePos = new Vec3d(
                        ceiling.X + 0.5,
                        ceiling.Y - 0.1,
                        ceiling.Z + 0.5
                    );

                    // Counts the air blocks between pool and ceiling; e.g. water at Y 40 and a
                    // ceiling at Y 45 give 4.
                    int vertDist = ceiling.Y - waterBlock.Y - 1;
                    // Particles fall 6 blocks per second, about 0.167 s per block; a 10-block gap
                    // gives about 1.67 s, and the 0.055 s floor covers gaps of 0
                    // blocks.
                    float lifeLen = Math.Max(vertDist / 6f, 0.055f);
                    StartSyncedCycle(dripPosition, cubePos, lifeLen, cluster.Count);
                    anyDrawn = true;
                }

                // Returns after the first pool that started at least one drip, so one call starts
                // at most one pool.
                if (!anyDrawn) continue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs one drip cycle and schedules the next with the same arguments, so cycles keep
        /// repeating until the block recovered from cubePos reads as air.
        /// </summary>
        private void StartSyncedCycle(Vec3d dripPos, Vec3d cubePos, float lifeLen, int clusterSize)
        {
            var accessor = api.World.BlockAccessor;
            // Undoes the 0.1 offset to get back the ceiling block; once that block is air, the
            // cycle stops and schedules nothing more.
            var blockPosUnderCube = new BlockPos(
                (int)cubePos.X,
                (int)Math.Floor(cubePos.Y + 0.1f),
                (int)cubePos.Z
            );
            var blockUnderCube = accessor.GetBlock(blockPosUnderCube);
            if (blockUnderCube.BlockId == 0) return;

            // Size is uniform in [0.3, 1.0); only PlayDrip reads it, choosing the big-drip list
            // above 0.9, about one cycle in seven.
            float size = 0.3f + (float)(api.World.Rand.NextDouble() * (1f - 0.3f));

            SpawnFallingParticle(cubePos, lifeLen);

            // The sound waits 0.4 s past the particle's lifetime; e.g. a lifeLen of 0.67 gives
            // 1070 ms.
            int totalMsDrip = (int)((lifeLen + 0.4f) * 1000);

            float capturedSize = size;
            var capturedCluster = clusterSize;
            var capturedDripPos = dripPos;
            api.Event.RegisterCallback(_ =>
            {
                PlayDrip(capturedDripPos, capturedSize, capturedCluster);
            }, totalMsDrip);

            // Inclusive random delay that runs independently of totalMsDrip, so a delay shorter
            // than that starts the next particle before this cycle's sound plays.
            int loopDelay = api.World.Rand.Next(
                CaveDripConfig.LoopMinMs,
                CaveDripConfig.LoopMaxMs + 1);
            var capturedDripLoopPos = dripPos;
            var capturedCubePos = cubePos;
            api.Event.RegisterCallback(_ =>
            {
                StartSyncedCycle(capturedDripLoopPos, capturedCubePos, lifeLen, clusterSize);
            }, loopDelay);
        }

        private void SpawnFallingParticle(Vec3d centerPos, float lifeLen)
        {
            double x0 = centerPos.X - 0.4;
            double x1 = centerPos.X + 0.4;
            double z0 = centerPos.Z - 0.4;
            double z1 = centerPos.Z + 0.4;

            // One particle spawns somewhere in a 0.8×0.8 square at the start height. It falls at a
            // constant 6 blocks per second with gravity effect 0, which is why a lifetime of
            // distance / 6 matches the fall. Its size is between 0.3 and 1.0.
            var particleProps = new SimpleParticleProperties(
                1f,
                1f,
                ColorUtil.ToRgba(100, 150, 255, 255),
                new Vec3d(x0, centerPos.Y, z0),
                new Vec3d(x1, centerPos.Y, z1),
                new Vec3f(0f, -6f, 0f),
                new Vec3f(0f, -6f, 0f),
                lifeLen,
                0f,
                0.30f,
                1.00f,
                EnumParticleModel.Cube
            );

            particleProps.Init(api);

            api.World.SpawnParticles(particleProps, null);
        }

        private void PlayDrip(Vec3d pos, float size, int clusterSize)
        {
            // The chosen entry is used as the full asset path, with no extension added.
            var list = (size > 0.9f)
                       ? CaveDripConfig.BigDripAssetPaths
                       : CaveDripConfig.DripAssetPaths;

            var chosen = list[api.World.Rand.Next(list.Count)];

            var sp = new SoundParams
            {
                Location = new AssetLocation("cavesymphony", chosen),
                Position = pos.ToVec3f(),
                RelativePosition = false,
                ShouldLoop = false,
                Volume = 1f,
                Range = 16f,
                SoundType = EnumSoundType.Ambient,
            };
            api.World.LoadSound(sp)?.Start();
        }

        private List<BlockPos> FindSurfaceWaterSeeds(BlockPos origin)
        {
            var result = new List<BlockPos>();
            var accessor = api.World.BlockAccessor;
            for (int dy = -ScanRadius; dy <= ScanRadius; dy += GridStep)
                for (int dx = -ScanRadius; dx <= ScanRadius; dx += GridStep)
                    for (int dz = -ScanRadius; dz <= ScanRadius; dz += GridStep)
                    {
                        var p = new BlockPos(origin.X + dx, origin.Y + dy, origin.Z + dz);
                        if (IsSurfaceWater(p, accessor))
                            result.Add(p);
                    }

            return result;
        }

        /// <summary>
        /// Any liquid block counts; it must have air directly above and sunlight at or below
        /// MaxSunlightLevel.
        /// </summary>
        private bool IsSurfaceWater(BlockPos p, IBlockAccessor ba)
        {
            var block = ba.GetBlock(p);
            if (!block.IsLiquid()) return false;
            if (ba.GetBlock(p.UpCopy(1)).BlockId != 0) return false;

            int skyL = ba.GetLightLevel(p, EnumLightLevelType.OnlySunLight);
            return skyL <= CaveDripConfig.MaxSunlightLevel;
        }

        /// <summary>
        /// Breadth-first fill over the four horizontal neighbours at the seed's Y, so the pool is
        /// one layer of surface blocks; the seed itself is taken as valid without a recheck.
        /// </summary>
        private List<BlockPos> FloodFillSurfaceWater(BlockPos seed)
        {
            var result = new List<BlockPos>();
            var queue = new Queue<BlockPos>();
            queue.Enqueue(seed);
            // Positions are marked visited when they are queued, so each block enters the queue
            // once.
            var visited = new HashSet<long> { Pack(seed) };

            var accessor = api.World.BlockAccessor;
            var dirs = new[] { (1, 0), (-1, 0), (0, 1), (0, -1) };

            while (queue.Count > 0)
            {
                var pos = queue.Dequeue();
                result.Add(pos);

                foreach (var (dx, dz) in dirs)
                {
                    var next = new BlockPos(pos.X + dx, pos.Y, pos.Z + dz);
                    long key = Pack(next);
                    if (visited.Contains(key)) continue;
                    if (!IsSurfaceWater(next, accessor)) continue;
                    visited.Add(key);
                    queue.Enqueue(next);
                }
            }

            return result;
        }

        /// <summary>
        /// Walks straight up from the block above the pool to the top of the map, returning the
        /// first non-air block, or null when the column is open.
        /// </summary>
        private BlockPos RaycastCeiling(BlockPos water)
        {
            var accessor = api.World.BlockAccessor;
            for (int y = water.Y + 1; y < api.World.MapSizeY; y++)
            {
                var p = new BlockPos(water.X, y, water.Z);
                if (accessor.GetBlock(p).BlockId != 0)
                    return p;
            }

            return null;
        }

        private static int DistanceSquared(BlockPos a, BlockPos b)
            => (a.X - b.X) * (a.X - b.X)
               + (a.Y - b.Y) * (a.Y - b.Y)
               + (a.Z - b.Z) * (a.Z - b.Z);

        /// <summary>
        /// Packs the low 21 bits of each coordinate into one long key; e.g. (5, 3, 7) becomes 5 |
        /// 3&lt;&lt;21 | 7&lt;&lt;42. Negative coordinates wrap into the 21-bit range.
        /// </summary>
        private static long Pack(BlockPos p)
            => ((long)(p.X & 0x1FFFFF)) |
               ((long)(p.Y & 0x1FFFFF) << 21) |
               ((long)(p.Z & 0x1FFFFF) << 42);

        private void ClearSeeds() => triggeredSeeds.Clear();
    }
}
