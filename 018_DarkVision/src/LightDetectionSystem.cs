/*
 * Measures light around the client player for the adaptation system. It reports the light at the
 * player's cell, including dynamic light, and the brightest light seen along a bundle of camera
 * rays. It also checks whether upward rays reach sunlight, and whether held, worn or head-slot
 * items give off light. Every ray uses one DDA voxel walk that goes cell by cell, keeps the
 * highest combined block/sun light, and stops at the first solid block that is not ignored,
 * reading light from the cell it came from. Look and sky results are throttled by
 * RaycastUpdateInterval, and the shared tempPos/tempAirPos fields mean scans must not run at the
 * same time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace DarkVision
{
    public class LightDetectionSystem
    {
        // DDA 射线结果结构体
        public struct LightRayResult
        {
            /// <summary>
            /// Highest max(block light, compensated sun light) met on the ray; it starts at 0, so a
            /// ray whose cells all score 0 or below records no position.
            /// </summary>
            public int MaxLight;
            public BlockPos MaxLightPos;
            public Block MaxLightBlock;
            /// <summary>
            /// Ray parameter t at the recorded cell; with the normalized directions used by callers
            /// this is a distance in blocks.
            /// </summary>
            public float Distance;
            public int MaxBlockLight;
            public int MaxSunLight;
            /// <summary>
            /// Raw (uncompensated) sun light, read by CheckSkyAccess against SkyCheckMinSunlight.
            /// </summary>
            public int MaxSunLightRaw;
        }

        /// <summary>
        /// Summary handed to callers; Distance -1 with MaxLight 0 marks "no result".
        /// </summary>
        public struct LightRaycastResult
        {
            public float MaxLight;
            public float Distance;
            public BlockPos MaxLightPos;
            public Block MaxLightBlock;
        }

        public DebugSystem Debug { get; private set; }
        private readonly ICoreClientAPI capi;
        private DarkVisionConfig config;
        private UsefulStuffCompat usefulStuffCompat;

        // 射线检测结果缓存（结构体，避免堆分配）
        private long lastRaycastMs;
        /// <summary>
        /// Returned unchanged while fewer than RaycastUpdateInterval ms have passed since
        /// lastRaycastMs.
        /// </summary>
        private LightRaycastResult cachedRayResult;
        /// <summary>
        /// Each tuple holds (origin offset right, origin offset up, direction tilt right, direction
        /// tilt up) for one ray, in camera-relative units.
        /// </summary>
        private List<(double, double, double, double)> cachedRayPattern;
        /// <summary>
        /// Compared with config.RaycastPreset so the pattern is rebuilt when the preset changes.
        /// </summary>
        private string lastPreset = "";

        // DDA 数值稳定性阈值
        private const double DDA_EPSILON = 0.0001;

        // 可复用的 BlockPos 对象，避免 hot path 堆分配
        private readonly BlockPos tempPos = new BlockPos(0);
        /// <summary>
        /// Second scratch position for the air cell in front of a hit, kept apart from tempPos so
        /// both hold valid values at the same time.
        /// </summary>
        private readonly BlockPos tempAirPos = new BlockPos(0);

        // 动态光系统（火把、发光陷阱等）
        private DynamicLightSystem dynamicLightSystem;

        /// <summary>
        /// Builds the compatibility helper and the dynamic light system once, so both share this
        /// config and debug sink.
        /// </summary>
        public LightDetectionSystem(ICoreClientAPI api, DarkVisionConfig config, DebugSystem debug)
        {
            capi = api;
            this.config = config;
            Debug = debug;
            // Seeds the cache with the "no result" value, so an early throttled call returns
            // Distance -1.
            cachedRayResult = new LightRaycastResult { MaxLight = 0, Distance = -1 };
            usefulStuffCompat = new UsefulStuffCompat(api);
            dynamicLightSystem = new DynamicLightSystem(api, config, debug);
        }

        /// <summary>
        /// Swapping config through here keeps the dynamic light system on the same settings;
        /// assigning the field alone would leave it stale.
        /// </summary>
        public void UpdateConfig(DarkVisionConfig newConfig)
        {
            config = newConfig;
            dynamicLightSystem.UpdateConfig(newConfig); // 同步到动态光系统
        }

        /// <summary>
        /// Returns the brightest of block light, compensated sun light and dynamic light at the
        /// player's cell. For example, block 5, raw sun 14 and compensation 4 give a static value
        /// of 10, and dynamic light 12 makes the result 12. Any exception returns 0 and zeroes the
        /// debug values.
        /// </summary>
        public float GetPlayerLightLevel(EntityPlayer player)
        {
            try
            {
                BlockPos pos = player.Pos.AsBlockPos;
                
                int blockLight = capi.World.BlockAccessor.GetLightLevel(pos, EnumLightLevelType.OnlyBlockLight);
                int rawSunLight = capi.World.BlockAccessor.GetLightLevel(pos, EnumLightLevelType.OnlySunLight);
                // The compensation is truncated to int (2.7 subtracts 2), and the result can go
                // negative; it is not clamped here.
                int sunLight = rawSunLight - (int)config.SunLightCompensation;

                Debug.BlockLight = blockLight;
                Debug.SunLight = sunLight;

                // 静态光源：取最高（原版 MaxLight 已包含光照传播）
                float staticLight = Math.Max(blockLight, sunLight);
                
                // 动态光源：使用 globalPos 追踪，零 BlockPos 分配
                long nowMs = capi.World.ElapsedMilliseconds;
                float dynamicLight = dynamicLightSystem.GetDynamicLightLevel(player, nowMs);

                return Math.Max(staticLight, dynamicLight);
            }
            catch
            {
                Debug.BlockLight = 0;
                Debug.SunLight = 0;
                return 0f;
            }
        }

        /// <summary>
        /// Same sun value as GetPlayerLightLevel but clamped at 0 and without the exception guard.
        /// </summary>
        public float GetPlayerSunLight(EntityPlayer player)
        {
            BlockPos pos = player.Pos.AsBlockPos;
            return Math.Max(
                capi.World.BlockAccessor.GetLightLevel(pos, EnumLightLevelType.OnlySunLight) 
                    - (int)config.SunLightCompensation, 
                0f
            );
        }

        /// <summary>
        /// 检查方块是否应该在検出中被忽略（透過ブロック）
        /// </summary>
        private bool ShouldIgnoreBlock(Block block)
        {
            // Null or id-0 blocks are treated as air by the caller, not as ignored, so they never
            // hit the pattern list.
            if (block == null || block.Id == 0)
            {
                return false;
            }

            if (block.BlockMaterial == EnumBlockMaterial.Air)
            {
                return false;
            }

            // Matching is a case-insensitive substring test, so a pattern makes every block whose
            // code contains it see-through for the scan.
            string blockCode = block.Code.ToString().ToLower();
            foreach (string pattern in config.TransparentBlocks)
            {
                if (blockCode.Contains(pattern.ToLower()))
                {
                    return true;
                }
            }
            
            return false;
        }

        // ==================== DDA 核心射线扫描 ==================== //
        private LightRayResult DdaScanMaxLight(Vec3d start, double dx, double dy, double dz, float maxDist)
        {
            // 数值稳定性处理
            if (Math.Abs(dx) < DDA_EPSILON) dx = dx >= 0 ? DDA_EPSILON : -DDA_EPSILON;
            // Y and Z follow the same rule as X: components smaller than epsilon become ±epsilon
            // (zero becomes positive), so the 1/d divisions below stay finite and that axis's
            // crossings are pushed very far out.
            if (Math.Abs(dy) < DDA_EPSILON) dy = dy >= 0 ? DDA_EPSILON : -DDA_EPSILON;
            if (Math.Abs(dz) < DDA_EPSILON) dz = dz >= 0 ? DDA_EPSILON : -DDA_EPSILON;

            // Axis crossed by the last step (0 X, 1 Y, 2 Z). It stays -1 before the first step, so
            // a solid starting cell reads its light from that same cell.
            int lastAxis = -1;
            // The walk starts in the cell that contains the start point.
            int x = (int)Math.Floor(start.X);
            int y = (int)Math.Floor(start.Y);
            int z = (int)Math.Floor(start.Z);

            int stepX = dx > 0 ? 1 : -1;
            int stepY = dy > 0 ? 1 : -1;
            int stepZ = dz > 0 ? 1 : -1;

            // t at which the ray first crosses a cell boundary on each axis. For example, start.X
            // 2.3 and dx 0.5 give the boundary 3 and nextX (3-2.3)/0.5 = 1.4.
            double nextX = ((stepX > 0 ? x + 1 : x) - start.X) / dx;
            double nextY = ((stepY > 0 ? y + 1 : y) - start.Y) / dy;
            double nextZ = ((stepZ > 0 ? z + 1 : z) - start.Z) / dz;

            // t needed to cross one whole block on each axis; with dx 0.5, deltaX is 2, so later X
            // crossings fall at 3.4, 5.4 and so on.
            double deltaX = Math.Abs(1.0 / dx);
            double deltaY = Math.Abs(1.0 / dy);
            double deltaZ = Math.Abs(1.0 / dz);

            double currentT = 0.0;
            LightRayResult result = new LightRayResult 
            { 
                MaxLight = 0, 
                MaxLightPos = null, 
                MaxLightBlock = null, 
                Distance = 0f 
            };

            // currentT is the entry t of the current cell, so the last cell checked may reach
            // slightly past maxDist.
            while (currentT <= maxDist)
            {
                tempPos.Set(x, y, z);
                // Reuses tempPos to avoid an allocation per cell; the Block returned is kept only
                // when it is copied into the result.
                Block blk = capi.World.BlockAccessor.GetBlock(tempPos);

                bool blockIsActuallyAir = blk.Id == 0 || blk.BlockMaterial == EnumBlockMaterial.Air;
                bool blockIsIgnored = ShouldIgnoreBlock(blk);

                // 调试可视化
                Vec3d markerPos = new Vec3d(x + 0.5, y + 0.5, z + 0.5);
                // Called for every traversed cell, with a fresh Vec3d each time.
                Debug.SpawnTraversedBlockMarker(markerPos, blockIsActuallyAir, blockIsIgnored);

                // First solid, non-ignored block ends the ray; its light is taken from the cell
                // the ray came from, since a solid block's own light value tells little.
                if (!blockIsActuallyAir && !blockIsIgnored)
                {
                    // 碰撞：取相邻空气方块光
                    tempAirPos.Set(x - (lastAxis == 0 ? stepX : 0), y - (lastAxis == 1 ? stepY : 0), z - (lastAxis == 2 ? stepZ : 0));
                    
                    // Steps currentT back one block's worth of t on the axis just crossed; with
                    // lastAxis -1 (hit in the starting cell) it stays at 0.
                    double hitDist = lastAxis switch
                    {
                        0 => currentT - deltaX,
                        1 => currentT - deltaY,
                        2 => currentT - deltaZ,
                        _ => currentT
                    };
                    
                    // Same block/compensated-sun combination as the open cells below, applied to
                    // the air cell.
                    int blockLight = capi.World.BlockAccessor.GetLightLevel(tempAirPos, EnumLightLevelType.OnlyBlockLight);
                    int airSunRaw = capi.World.BlockAccessor.GetLightLevel(tempAirPos, EnumLightLevelType.OnlySunLight);
                    int airSunLight = airSunRaw - (int)config.SunLightCompensation;
                    int airFinal = Math.Max(blockLight, airSunLight);
                    
                    // On a hit this field takes the air cell's raw sun light, which is the value
                    // the sky check reads.
                    result.MaxSunLightRaw = airSunRaw;
                    
                    // The hit cell only becomes the maximum if it is brighter; either way the scan
                    // ends here.
                    if (airFinal > result.MaxLight)
                    {
                        result.MaxLight = airFinal;
                        // Copies the coordinates because tempAirPos is overwritten on the next
                        // scan.
                        result.MaxLightPos = new BlockPos(tempAirPos.X, tempAirPos.Y, tempAirPos.Z);
                        result.MaxLightBlock = capi.World.BlockAccessor.GetBlock(tempAirPos);
                        result.Distance = (float)hitDist;
                        result.MaxBlockLight = blockLight;
                        result.MaxSunLight = airSunLight;
                    }
                    
                    return result;
                }

                // 继续：更新最亮光
                int currentBlockLight = capi.World.BlockAccessor.GetLightLevel(tempPos, EnumLightLevelType.OnlyBlockLight);
                int currentSunRaw = capi.World.BlockAccessor.GetLightLevel(tempPos, EnumLightLevelType.OnlySunLight);
                int currentSunLight = currentSunRaw - (int)config.SunLightCompensation;
                int currentFinal = Math.Max(currentBlockLight, currentSunLight);

                // Raw sun light is tracked separately, so it can rise even when the combined value
                // does not.
                if (currentSunRaw > result.MaxSunLightRaw) result.MaxSunLightRaw = currentSunRaw;

                if (currentFinal > result.MaxLight)
                {
                    result.MaxLight = currentFinal;
                    // Copy needed for the same reason: tempPos is reused on the next cell.
                    result.MaxLightPos = new BlockPos(tempPos.X, tempPos.Y, tempPos.Z);
                    result.MaxLightBlock = blk;
                    result.Distance = (float)currentT;
                    result.MaxBlockLight = currentBlockLight;
                    result.MaxSunLight = currentSunLight;
                }

                // 提前终止：已有足够亮的光
                if (currentFinal >= config.MaxUnadaptationLightLevel) 
                {
                    // Stops once a cell reaches MaxUnadaptationLightLevel; brighter cells further
                    // on would not change what callers need.
                    return result;
                }

                // 选择 t 最小的轴推进
                if (nextX < nextY)
                {
                    // Advances across the nearest boundary. On ties the X branch loses: nextX ==
                    // nextY goes to the Y/Z branch, and nextX == nextZ steps Z.
                    if (nextX < nextZ)
                    {
                        x += stepX;
                        currentT = nextX;
                        nextX += deltaX;
                        lastAxis = 0;
                    }
                    else
                    {
                        z += stepZ;
                        currentT = nextZ;
                        nextZ += deltaZ;
                        lastAxis = 2;
                    }
                }
                else
                {
                    if (nextY < nextZ)
                    {
                        y += stepY;
                        currentT = nextY;
                        nextY += deltaY;
                        lastAxis = 1;
                    }
                    else
                    {
                        z += stepZ;
                        currentT = nextZ;
                        nextZ += deltaZ;
                        lastAxis = 2;
                    }
                }
            }

            // Reached only when the ray leaves maxDist without meeting a solid block.
            return result;
        }

        // 生成垂直锥形射线模式
        private List<(double, double, double, double)> GenerateRayPattern(string preset)
        {
            // Builds a grid of camera-relative ray offsets repeated at several spacing levels. The
            // preset is matched case-insensitively, and any unknown name falls back to "normal".
            int width, height;
            (double, double)[] vLevels;

            switch (preset.ToLower())
            {
                case "high":
                    // High gives 7x5 = 35 rays per level over 3 levels (105 rays); normal gives
                    // 5x3 = 15 over 2 levels (30 rays).
                    width = 7; height = 5;
                    vLevels = new[]
                    {
                        (0.1, 0.11),
                        (0.32, 0.27),
                        (0.51, 0.37)
                    };
                    break;
                case "normal":
                default:
                    width = 5; height = 3;
                    // Each pair is (origin spacing, direction spacing) for one level.
                    vLevels = new[]
                    {
                        (0.11, 0.14),
                        (0.3, 0.31)
                    };
                    break;
            }

            // 中心网格，按到中心的距离排序
            int halfW = width / 2;
            int halfH = height / 2;
            List<(int i, int j)> centerPattern = new();
            // With width 5 and height 3, h runs -2..2 and v runs -1..1.
            for (int v = -halfH; v <= halfH; v++)
            {
                for (int h = -halfW; h <= halfW; h++)
                {
                    centerPattern.Add((h, v));
                }
            }
            // Sorting by distance from the centre puts (0,0) first, so the early break in
            // GetLookTargetLight tries central rays before edge rays; List.Sort does not keep a
            // fixed order among equal distances.
            centerPattern.Sort((a, b) => Math.Sqrt(a.i * a.i + a.j * a.j).CompareTo(Math.Sqrt(b.i * b.i + b.j * b.j)));

            // 垂直锥形叠加射线
            List<(double, double, double, double)> pattern = new();
            // Every level repeats the whole sorted grid, so all rays of the first level come
            // before any ray of the next.
            foreach (var (offX, offZ) in vLevels)
            {
                double lensBase = offX;
                double vert = offZ;

                foreach (var (i, j) in centerPattern)
                {
                    // Example for level (0.11, 0.14) and cell (2, -1): origin shifted 0.22 right
                    // and 0.11 down, direction tilted 0.28 right and 0.14 down before normalizing.
                    double horr = i * lensBase;
                    double sourr = j * lensBase;
                    double horrDir = i * vert;
                    double sourrDir = j * vert;
                    pattern.Add((horr, sourr, horrDir, sourrDir));
                }
            }

            return pattern;
        }

        // 获取摄像机射线
        private IEnumerable<(Vec3d orig, Vec3d dir)> GetCameraRays(Vec3d eye, float range)
        {
            // Rebuilt on the first call or when the preset string differs by exact comparison.
            if (cachedRayPattern == null || lastPreset != config.RaycastPreset)
            {
                cachedRayPattern = GenerateRayPattern(config.RaycastPreset);
                lastPreset = config.RaycastPreset;
            }

            // Reads the camera's right, up and forward axes from the rotation part of the view
            // matrix; forward is negated because the view looks down -Z.
            float[] inv = capi.Render.CameraMatrixOriginf;
            Vec3d right = new Vec3d(inv[0], inv[4], inv[8]).Normalize();
            Vec3d up = new Vec3d(inv[1], inv[5], inv[9]).Normalize();
            Vec3d forward = new Vec3d(-inv[2], -inv[6], -inv[10]).Normalize();

            foreach (var (horr, sourr, horrDir, sourrDir) in cachedRayPattern)
            {
                // Origin offsets lie in the plane across the view, so rays start side by side
                // around the eye.
                Vec3d offset = right.Clone().Mul(horr).Add(up.Clone().Mul(sourr));
                Vec3d orig = eye.AddCopy(offset);
                // Normalizing keeps the DDA's t in blocks, so maxDist is a distance.
                Vec3d dir = forward.AddCopy(right.Clone().Mul(horrDir)).Add(up.Clone().Mul(sourrDir)).Normalize();
                // Rays are yielded lazily, so breaking out of the caller's loop skips building the
                // rest.
                yield return (orig, dir);
            }
        }

        /// <summary>
        /// Returns the brightest light found by casting the camera ray bundle from the eye,
        /// throttled by RaycastUpdateInterval and short-circuited by the light at the feet.
        /// </summary>
        public LightRaycastResult GetLookTargetLight(EntityPlayer player, long nowMs)
        {
            if (player == null || player.Pos == null) return new LightRaycastResult { MaxLight = 0, Distance = -1 };

            // 缓存检查
            if (nowMs - lastRaycastMs < config.RaycastUpdateInterval)
            {
                // A throttled call still redraws the last hit marker so the debug view does not
                // flicker.
                if (cachedRayResult.MaxLightPos != null)
                {
                    Vec3d lastVis = new Vec3d(
                        cachedRayResult.MaxLightPos.X + 0.5,
                        cachedRayResult.MaxLightPos.Y + 0.5,
                        cachedRayResult.MaxLightPos.Z + 0.5
                    );
                    Debug.SpawnHitMarker(lastVis);
                }
                return cachedRayResult;
            }
            // Stamped before the work, so the interval counts from the start of this scan.
            lastRaycastMs = nowMs;

            // 计算眼睛位置
            Vec3d eyePos = player.LocalEyePos;
            // Falls back to a 1.6-block eye height when the entity reports none.
            if (eyePos == null) eyePos = new Vec3d(0.0, 1.6, 0.0);
            Vec3d eye = player.Pos.XYZ.AddCopy(eyePos);

            float maxRange = config.RaycastMaxDistance;

            // 快速路径：玩家脚部 >15（无需射线）
            BlockPos feetPos = player.Pos.AsBlockPos;
            // Uses MaxLight and the raw, uncompensated sun light, unlike the ray scan.
            int quickBlockLight = capi.World.BlockAccessor.GetLightLevel(feetPos, EnumLightLevelType.MaxLight);
            int quickSunRaw = capi.World.BlockAccessor.GetLightLevel(feetPos, EnumLightLevelType.OnlySunLight);
            int quickLight = Math.Max(quickBlockLight, quickSunRaw);

            // Light above 15 at the feet skips all rays and caches the feet cell as the source at
            // distance 0.
            if (quickLight > 15)
            {
                cachedRayResult = new LightRaycastResult
                {
                    MaxLight = quickLight,
                    Distance = 0f,
                    MaxLightPos = feetPos,
                    MaxLightBlock = capi.World.BlockAccessor.GetBlock(feetPos)
                };
                return cachedRayResult;
            }

            // Aggregates across rays; the strict > below means the first ray to reach a level
            // keeps it.
            int maxLight = 0;
            float distAtMax = -1f;
            BlockPos posAtMax = null;
            Block blockAtMax = null;
            int lightBlockAtMax = 0;
            int lightSunAtMax = 0;

            foreach (var ray in GetCameraRays(eye, maxRange))
            {
                var orig = ray.orig;
                var dir = ray.dir;

                // The end point is only for the debug line; the DDA uses maxRange directly.
                Vec3d rayEnd = orig.AddCopy(dir * maxRange);
                Debug.VisualizeRay(orig, rayEnd);

                // DDA 射线扫描
                LightRayResult res = DdaScanMaxLight(orig, dir.X, dir.Y, dir.Z, maxRange);

                if (res.MaxLight > maxLight)
                {
                    maxLight = res.MaxLight;
                    distAtMax = res.Distance;
                    posAtMax = res.MaxLightPos;
                    blockAtMax = res.MaxLightBlock;
                    lightBlockAtMax = res.MaxBlockLight;
                    lightSunAtMax = res.MaxSunLight;
                }

                // 提前终止
                if (maxLight >= config.MaxUnadaptationLightLevel)
                {
                    // Same threshold as the per-ray early exit, so once any ray is bright enough
                    // the rest are skipped.
                    break;
                }
            }

            // 更新调试信息
            Debug.LookBlockLight = lightBlockAtMax;
            Debug.LookSunLight = lightSunAtMax;
            Debug.LookLight = maxLight;
            Debug.LookDistance = distAtMax;
            Debug.LookPos = posAtMax;
            // Shows "none" when no ray recorded a light cell.
            Debug.LookBlock = blockAtMax?.Code?.ToString() ?? "none";

            // The marker sits at the centre of the lit cell, not at the exact ray hit point.
            if (posAtMax != null)
            {
                // 使用光源位置（方块中心）生成标记
                Vec3d exactHit = new Vec3d(
                    posAtMax.X + 0.5,
                    posAtMax.Y + 0.5,
                    posAtMax.Z + 0.5
                );
                Debug.SpawnHitMarker(exactHit);
            }

            // 更新结果缓存
            cachedRayResult = new LightRaycastResult
            {
                MaxLight = maxLight,
                Distance = distAtMax,
                MaxLightPos = posAtMax,
                MaxLightBlock = blockAtMax
            };

            // Cached even when nothing was found, so the next calls in the interval return
            // Distance -1.
            return cachedRayResult;
        }

        // ==================== 天空检查（复用射线核心） ==================== //
        private long _lastSkyCheckMs;
        /// <summary>
        /// Ring of the last three raw sky samples; the stable answer changes only when all three
        /// agree, which filters out single-sample flicker.
        /// </summary>
        private readonly bool[] _skyBuffer = new bool[3];
        private int _skyBufferIndex;
        /// <summary>
        /// Starts true, so the player counts as under open sky until three matching samples say
        /// otherwise.
        /// </summary>
        private bool _skyStableState = true;

        /// <summary>
        /// Only HasSkyAccess is filled by CheckSkyAccess; the other fields keep their defaults.
        /// </summary>
        public struct SkyCheckResult
        {
            public bool HasSkyAccess;
            public int MaxSunLight;
            public int MaxSunLightRaw;
            public float Distance;
        }

        // 全向射线偏移（简化版：中心 + 4个方向）
        private static readonly (double X, double Z)[] SkyRayOffsets = new (double X, double Z)[]
        {
            (0, 0), (0.3, 0), (-0.3, 0), (0, 0.3), (0, -0.3)
        };

        /// <summary>
        /// Casts five upward rays from eye height and reports the debounced sky state; between
        /// throttled samples it returns the last stable state.
        /// </summary>
        public SkyCheckResult CheckSkyAccess(EntityPlayer player)
        {
            try
            {
                long nowMs = capi.World.ElapsedMilliseconds;
                // Shares RaycastUpdateInterval with the look scan but keeps its own timestamp.
                if (nowMs - _lastSkyCheckMs >= config.RaycastUpdateInterval)
                {
                    _lastSkyCheckMs = nowMs;

                    // Only the eye's Y offset is applied, so the rays start straight above the
                    // entity position.
                    Vec3d origin = player.Pos.XYZ.Add(0, player.LocalEyePos.Y, 0);
                    bool currentHasSky = false;

                    foreach (var (offsetX, offsetZ) in SkyRayOffsets)
                    {
                        // One vertical ray and four tilted ones; (0.3, 1, 0) has length about
                        // 1.044 and normalizes to about (0.287, 0.958, 0).
                        double dx = offsetX, dy = 1.0, dz = offsetZ;
                        double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                        
                        // 复用 DDA 核心
                        LightRayResult result = DdaScanMaxLight(origin, dx / len, dy / len, dz / len, config.SkyCheckMaxDistance);
                        
                        // Compares raw sun light with a strict >, and one passing ray is enough.
                        if (result.MaxSunLightRaw > config.SkyCheckMinSunlight)
                        {
                            currentHasSky = true;
                            break;
                        }
                    }

                    // Writes slots in turn 0, 1, 2, 0 and so on, overwriting the oldest sample.
                    _skyBuffer[_skyBufferIndex % 3] = currentHasSky;
                    _skyBufferIndex++;

                    // No change is made until three samples exist. For example, samples true,
                    // false, false leave the state as it was, while false, false, false set it to
                    // false.
                    if (_skyBufferIndex >= 3)
                    {
                        bool allSame = true;
                        for (int i = 1; i < 3; i++)
                        {
                            if (_skyBuffer[i] != _skyBuffer[0]) { allSame = false; break; }
                        }
                        if (allSame) _skyStableState = _skyBuffer[0];
                    }
                }

                return new SkyCheckResult
                {
                    HasSkyAccess = _skyStableState
                };
            }
            catch
            {
                // Any failure reports sky access, matching the default state.
                return new SkyCheckResult { HasSkyAccess = true };
            }
        }

        /// <summary>
        /// Returns 1 if either hand holds a light-emitting item and 0 otherwise; any exception also
        /// gives 0.
        /// </summary>
        public float GetHeldLightSourcePenalty(EntityPlayer player)
        {
            try
            {
                ItemSlot rightHand = player.RightHandItemSlot;
                ItemSlot leftHand = player.LeftHandItemSlot;

                if (rightHand?.Itemstack == null && leftHand?.Itemstack == null)
                {
                    return 0.0f;
                }

                if (rightHand?.Itemstack != null && IsLightEmittingItem(rightHand.Itemstack))
                {
                    return 1.0f;
                }

                if (leftHand?.Itemstack != null && IsLightEmittingItem(leftHand.Itemstack))
                {
                    return 1.0f;
                }

                return 0.0f;
            }
            catch
            {
                return 0.0f;
            }
        }

        /// <summary>
        /// Looks only at the head armour slot. The item counts as a night vision mask by type name
        /// or code substring, and its fuel decides when it exposes a public
        /// GetFuelHours(ItemStack).
        /// </summary>
        public bool IsWearingNightVisionMask(EntityPlayer player)
        {
            try
            {
                var characterInventory = player.Player?.InventoryManager?.GetOwnInventory("character");
                if (characterInventory == null)
                {
                    return false;
                }

                ItemSlot headSlot = characterInventory[(int)EnumCharacterDressType.ArmorHead];
                if (headSlot?.Itemstack == null)
                {
                    return false;
                }

                CollectibleObject itemObj = headSlot.Itemstack.Collectible;
                if (itemObj == null)
                {
                    return false;
                }

                string itemTypeName = itemObj.GetType().Name;
                string itemCode = itemObj.Code?.ToString() ?? "";
                
                bool isNightVisionMask = itemTypeName == "ItemNightvisiondevice" || 
                                         itemCode.Contains("nightvisiondevice");

                if (!isNightVisionMask)
                {
                    return false;
                }

                try
                {
                    // Found by reflection, so any item without this method, or whose method
                    // returns another type, falls through to true below.
                    MethodInfo fuelHoursMethod = itemObj.GetType().GetMethod("GetFuelHours", BindingFlags.Public | BindingFlags.Instance);
                    if (fuelHoursMethod != null)
                    {
                        object fuelValue = fuelHoursMethod.Invoke(itemObj, new object[] { headSlot.Itemstack });
                        if (fuelValue is float fuelFloat)
                        {
                            return fuelFloat > 0;
                        }
                        else if (fuelValue is double fuelDouble)
                        {
                            return fuelDouble > 0;
                        }
                    }
                }
                catch
                {

                }

                // A matching mask whose fuel cannot be read counts as worn and working.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the backpack-lantern penalty from the compatibility helper if positive;
        /// otherwise returns 1 for the first character slot holding an active light-emitting
        /// wearable, else 0.
        /// </summary>
        public float GetWearableLightSourcePenalty(EntityPlayer player)
        {
            try
            {
                var characterInventory = player.Player?.InventoryManager?.GetOwnInventory("character");
                if (characterInventory == null)
                {
                    return 0.0f;
                }

                // Only reached when a character inventory exists, so a missing inventory skips the
                // backpack check too.
                float backpackPenalty = usefulStuffCompat.GetBackpackLanternPenalty(player);
                if (backpackPenalty > 0.0f)
                {
                    return backpackPenalty;
                }

                for (int idx = 0; idx < characterInventory.Count; idx++)
                {
                    ItemSlot slot = characterInventory[idx];
                    if (slot?.Itemstack == null)
                    {
                        continue;
                    }

                    if (IsLightEmittingWearableItem(slot.Itemstack) && IsLightSourceActive(slot.Itemstack, player))
                    {
                        return 1.0f;
                    }
                }

                return 0.0f;

            }
            catch
            {
                return 0.0f;
            }
        }

        /// <summary>
        /// Decides whether a light item is switched on through an ordered chain of checks in which
        /// the first one that applies gives the answer.
        /// </summary>
        private bool IsLightSourceActive(ItemStack itemstack, EntityPlayer player)
        {
            string itemCode = itemstack.Collectible.Code?.ToString() ?? "";
            
            // Codes containing "-on" or "-lit" in any case count as lit without looking at
            // attributes.
            if (itemCode.Contains("-on", StringComparison.OrdinalIgnoreCase) ||
                itemCode.Contains("-lit", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Items with this code count as on only when a "state" attribute exists and is true.
            if (itemCode.Contains("fueledwearablelights:wearablelight", StringComparison.OrdinalIgnoreCase))
            {
                return itemstack.Attributes != null &&
                       itemstack.Attributes.HasAttribute("state") &&
                       itemstack.Attributes.GetBool("state", false) == true;
            }
            
            // The first of these attribute names present on the stack decides, in this fixed
            // order, even if a later one says otherwise.
            if (itemstack.Attributes != null)
            {
                if (itemstack.Attributes.HasAttribute("state"))
                {
                    return itemstack.Attributes.GetBool("state", false) == true;
                }
                
                if (itemstack.Attributes.HasAttribute("on"))
                {
                    return itemstack.Attributes.GetBool("on", false) == true;
                }
                
                if (itemstack.Attributes.HasAttribute("isOn"))
                {
                    return itemstack.Attributes.GetBool("isOn", false) == true;
                }
                
                if (itemstack.Attributes.HasAttribute("lit"))
                {
                    return itemstack.Attributes.GetBool("lit", false) == true;
                }

                if (itemstack.Attributes.HasAttribute("light"))
                {
                    return itemstack.Attributes.GetBool("light", false) == true;
                }

                if (itemstack.Attributes.HasAttribute("enabled"))
                {
                    return itemstack.Attributes.GetBool("enabled", false) == true;
                }
            }

            // Next tries the player's "lightsource" behaviour, reading a bool IsOn field or
            // property by reflection; reflection errors fall through.
            EntityBehavior behavior = player?.GetBehavior("lightsource");
            if (behavior != null)
            {
                try
                {
                    FieldInfo isOnField = behavior.GetType().GetField("IsOn", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (isOnField != null && isOnField.FieldType == typeof(bool))
                    {
                        return (bool)isOnField.GetValue(behavior);
                    }

                    PropertyInfo isOnProperty = behavior.GetType().GetProperty("IsOn", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (isOnProperty != null && isOnProperty.PropertyType == typeof(bool))
                    {
                        return (bool)isOnProperty.GetValue(behavior);
                    }
                }
                catch
                {

                }
            }

            // When no earlier check applies, the item counts as active whatever its light colour.
            byte[] lightHsv = itemstack.Collectible.GetLightHsv(capi.World.BlockAccessor, null, itemstack);
            if (lightHsv != null)
            {
                byte brightness = lightHsv[2];
                return true;
            }

            return true;
        }

        /// <summary>
        /// Counts an item as light-emitting if GetLightHsv gives a value (index 2) above 0, then if
        /// it is a block whose LightHsv value is above 0, then if its code contains any configured
        /// LightSources entry.
        /// </summary>
        private bool IsLightEmittingItem(ItemStack itemstack)
        {
            if (itemstack?.Collectible == null)
            {
                return false;
            }

            try
            {
                byte[] lightHsv = itemstack.Collectible.GetLightHsv(capi.World.BlockAccessor, null, itemstack);
                if (lightHsv != null && lightHsv.Length >= 3 && lightHsv[2] > 0)
                {
                    return true;
                }
            }
            catch
            {

            }

            try
            {
                if (itemstack.Collectible is Block block)
                {
                    ThreeBytes lightHsv = block.LightHsv;
                    if (lightHsv[2] > 0) return true;
                }
            }
            catch
            {

            }

            string itemCode = itemstack.Collectible.Code?.ToString() ?? "";
            
            // A null or empty list means only the HSV checks above can mark an item as emitting.
            if (config?.LightSources == null || config.LightSources.Length == 0)
            {
                return false;
            }

            foreach (string lightSource in config.LightSources)
            {
                if (itemCode.Contains(lightSource, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Same HSV test as IsLightEmittingItem, without the block fallback, then a match against
        /// WearableLightSources.
        /// </summary>
        private bool IsLightEmittingWearableItem(ItemStack itemstack)
        {
            if (itemstack?.Collectible == null)
            {
                return false;
            }

            try
            {
                byte[] lightHsv = itemstack.Collectible.GetLightHsv(capi.World.BlockAccessor, null, itemstack);
                if (lightHsv != null && lightHsv.Length >= 3 && lightHsv[2] > 0)
                {
                    return true;
                }
            }
            catch
            {

            }

            string itemCode = itemstack.Collectible.Code?.ToString() ?? "";
            
            foreach (string lightSource in config.WearableLightSources)
            {
                if (itemCode.Contains(lightSource, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get the dynamic light system instance.
        /// </summary>
        public DynamicLightSystem GetDynamicLightSystem()
        {
            // Gives callers the same instance this class queries, so their changes affect
            // GetPlayerLightLevel.
            return dynamicLightSystem;
        }
    }
}
