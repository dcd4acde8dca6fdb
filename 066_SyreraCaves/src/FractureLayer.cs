/*
 * Carves one horizontal band of ridged-noise caves through a chunk column by setting blocks to id
 * 0, and runs once per layer for each chunk. The constructor copies a FractureLayerConfig and
 * builds two seeded simplex noise fields. Generate walks every column of the chunk and derives a
 * floor from three summed ridged noise octaves plus the layer's FloorOffset. It adds a
 * noise-driven gap height and ceiling offset, then clears that span upward. An optional elliptical
 * solid cluster, decided by the caller, stays uncarved except for a randomly eroded outer shell,
 * and carving fades out where the terrain surface nears or drops below the ocean floor cutoff.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace SyreraCaves
{
    public class FractureLayer
    {
        private readonly ICoreServerAPI api;
        private readonly SimplexNoise floorNoise;
        private readonly SimplexNoise ceilingNoise;
        private readonly int worldHeight;
        private readonly int seaLevel;
        private readonly int worldSeed;
        private readonly double noiseScale;

        // Height range parameters
        public int MinHeight { get; set; }
        /// <summary>
        /// These defaults only last until the constructor copies the config values over them.
        /// </summary>
        public int MaxHeight { get; set; } = 25;
        public int AvgHeight { get; set; } = 5;
        public string Name { get; set; }

        // -- Offsets & Radii -- //
        private readonly int floorOffset;
        public const string FractureFloorMapKey = "syrera:fracturefloors";

        // Cluster lateral radius range
        private const int GLOBAL_SKIP_RADIUS_MIN = 4;
        /// <summary>
        /// Inclusive upper bound, because Generate passes this plus one to Random.Next; it is also
        /// the offset of the cluster center from the chunk's corner.
        /// </summary>
        private const int GLOBAL_SKIP_RADIUS_MAX = 16; 

        // Edge shell controls
        private const double SHELL_START = 0.8;      // inner edge of shell (0..1 from center)
        /// <summary>
        /// Used twice: as the per-chunk chance of a shell erode pass, and as the per-block chance
        /// that a shell block is carved.
        /// </summary>
        private const double SHELL_ERODE_CHANCE = 0.2; // probability to erode a surface block in shell

        // Depth below sea level over which carving fades out towards the ocean floor
        private const int OCEAN_DEPTH_CUTOFF = 15;

        public FractureLayer(int seed, ICoreServerAPI api, FractureLayerConfig config)
        {
            this.worldSeed = seed;
            this.api = api;
            this.worldHeight = api.World.BlockAccessor.MapSizeY;
            this.floorOffset = config.FloorOffset;
            this.Name = config.Name;
            this.AvgHeight = config.AvgHeight;
            this.MinHeight = config.MinHeight;
            this.MaxHeight = config.MaxHeight;
            this.noiseScale = config.NoiseScale;

            // Cache sea level for ocean check
            this.seaLevel = api.World.SeaLevel;

            // The two fields use different seeds, seed + 100 and seed + 200, so the ceiling wobble
            // does not copy the floor shape, and a given world seed always gives the same caves.
            floorNoise = new SimplexNoise(new double[] { 0.03, 0.07, 0.15 }, new double[] { 1.0, 0.5, 0.25 }, seed + 100);
            ceilingNoise = new SimplexNoise(new double[] { 0.08, 0.25 }, new double[] { 1.0, 0.5 }, seed + 200);
        }

        // Generate a single column's fracture
        public void Generate(int chunkX, int chunkZ, IWorldGenBlockAccessor accessor, bool hasSkipCluster)
        {
            // Chunk origin in world block coordinates.
            int startX = chunkX * GlobalConstants.ChunkSize;
            int startZ = chunkZ * GlobalConstants.ChunkSize;

            // Seeded exactly like the per-chunk Random in MultiLayerFractureCaveGenerator and
            // drawn in the same order for every layer. Every layer of a chunk therefore gets the
            // same radius, Z stretch and shell pass, and the solid cluster lines up through all
            // layers. The int sum wraps on overflow in C#'s default unchecked context.
            var rnd = new Random((worldSeed + chunkX * 92821 + chunkZ * 68921));
            // Radius stays 0 without a cluster; it is then never divided by, because the distance
            // is only computed when hasSkipCluster is set.
            int radius = hasSkipCluster ? rnd.Next(GLOBAL_SKIP_RADIUS_MIN, GLOBAL_SKIP_RADIUS_MAX + 1) : 0;
            double localStretchX = 1.0;
            // Z stretch in [0.85, 1.15) turns the circular cluster into a slight ellipse.
            double localStretchZ = 0.85 + rnd.NextDouble() * 0.3;

            // Precompute cluster center integers for faster distance calc
            int globalCenterX = startX + GLOBAL_SKIP_RADIUS_MAX;
            int globalCenterZ = startZ + GLOBAL_SKIP_RADIUS_MAX;

            // Without this pass the whole ellipse, shell included, is left solid for this chunk.
            bool shellErodePass = hasSkipCluster && (rnd.NextDouble() < SHELL_ERODE_CHANCE);

            int oceanFloorY = seaLevel - OCEAN_DEPTH_CUTOFF;
            BlockPos pos = new BlockPos(0);
            // Heights may be null; every column then counts as being at sea level, which gives an
            // ocean factor of 1.
            ushort[] heights = accessor.GetMapChunk(chunkX, chunkZ)?.WorldGenTerrainHeightMap;

            // Check each column
            for (int localX = 0; localX < GlobalConstants.ChunkSize; localX++)
            {
                int globalX = startX + localX;
                for (int localZ = 0; localZ < GlobalConstants.ChunkSize; localZ++)
                {
                    int globalZ = startZ + localZ;
                    // Row-major by Z, matching the layout of the heightmap.
                    int index2d = localZ * GlobalConstants.ChunkSize + localX;

                    // === OCEAN FADE ===
                    int terrainSurfaceY = heights != null ? heights[index2d] : seaLevel;
                    // Example with sea level 110: oceanFloorY is 95. A surface at 110 gives factor
                    // 1, a surface at 101 gives 6/15 = 0.4, and a surface at 95 or lower gives 0.
                    double oceanFactor = GameMath.Clamp((terrainSurfaceY - oceanFloorY) / (double)OCEAN_DEPTH_CUTOFF, 0.0, 1.0);
                    // ==================

                    // --- compute global cluster factor early too ---
                    double distanceNorm = 0.0;
                    bool withinCluster = false;
                    if (hasSkipCluster)
                    {
                        // Example: radius 8 and Z stretch 1.0. A column 4 blocks east of the
                        // center gives distanceNorm 0.5 and stays solid. One 7 blocks east gives
                        // 0.875, which is at least SHELL_START, so it is in the shell.
                        double dx = (globalX - globalCenterX) / (radius * localStretchX);
                        double dz = (globalZ - globalCenterZ) / (radius * localStretchZ);
                        distanceNorm = Math.Sqrt(dx * dx + dz * dz); // 0 = center, 1 = radius edge
                        if (distanceNorm <= 1.0) { withinCluster = true; }
                    }
                    // -------------------------------------------------

                    // Carve outside the cluster, or in its shell on a shell erode pass
                    if (!withinCluster || (shellErodePass && distanceNorm >= SHELL_START))
                    {
                        // Primary Layer: Lowest, extremely winding, dangerous tunnels deep in the core
                        double primaryNoise = Math.Pow(1.0 - Math.Abs(floorNoise.Noise(globalX * 0.015 * noiseScale, globalZ * 0.015 * noiseScale)), 5) * 60;

                        // Secondary Layer: Middle, medium-winding, dangerous tunnels at a higher elevation
                        double secondaryRaw = 1.0 - Math.Abs(floorNoise.Noise(globalX * 0.040 * noiseScale, globalZ * 0.040 * noiseScale));
                        // Each octave uses 1 - |noise|, which peaks where the noise crosses zero
                        // and so forms ridges. The primary term peaks at 60, this one at 44 and
                        // the tertiary at 16.
                        double secondaryNoise = (secondaryRaw * secondaryRaw) * 44; // Smoothed exponent (^2)

                        // Tertiary Layer: Uppermost, slightly vertical, high-density twisting maze tunnels
                        double tertiaryRaw = 1.0 - Math.Abs(floorNoise.Noise(globalX * 0.120 * noiseScale, globalZ * 0.120 * noiseScale));
                        double tertiaryNoise = tertiaryRaw * 16;

                        // Combine primary + secondary + terniary fracture layers
                        int floorLevel = 6 + (int)((primaryNoise + secondaryNoise + tertiaryNoise) * oceanFactor) + floorOffset;
                        // Example: with all three noises at zero, ocean factor 1 and FloorOffset
                        // -85, the floor is 6 + 120 - 85 = 41. With ocean factor 0 it is 6 - 85
                        // and clamps up to 4.
                        floorLevel = Math.Max(4, Math.Min(worldHeight - 2, floorLevel));

                        // Compute vertical height
                        double heightNoise = floorNoise.Noise(globalX * 0.10 * noiseScale, globalZ * 0.10 * noiseScale);
                        // Noise swings the gap by up to half the Min–Max range around AvgHeight.
                        // With Avg 11, Min 9, Max 27 and noise 0.5, the gap is 11 + (int)4.5 = 15.
                        // Only the lower bound of 0 is enforced afterwards.
                        int height = AvgHeight + (int)((heightNoise * (MaxHeight - MinHeight) / 2.0));
                        height = (int)(height * oceanFactor);
                        height = Math.Max(0, height);

                        // Ceiling extension
                        double ceilingOffset =
                        ceilingNoise.Noise(globalX * 0.10 * noiseScale, globalZ * 0.10 * noiseScale) * 8 * 2.5 * oceanFactor +
                        ceilingNoise.Noise(globalX * 0.25 * noiseScale, globalZ * 0.25 * noiseScale) * 4 * 2.5 * oceanFactor;
                        // The ceiling offset is truncated toward zero before it is added, so it
                        // can lower the roof below floor + height.
                        int topY = floorLevel + height + (int)ceilingOffset;

                        // Carve solid rock
                        // Carve upward
                        if (floorLevel < topY)
                        {
                            // The loop is inclusive. Where the ocean factor is 0, the gap and the
                            // ceiling offset are both 0, so topY equals the floor and the guard
                            // above carves nothing.
                            for (int y = floorLevel; y <= topY; y++)
                            {
                                // False for columns outside the cluster, where distanceNorm is
                                // above 1, and for chunks without a cluster, where it stays 0.
                                bool inShell = (distanceNorm >= SHELL_START && distanceNorm <= 1.0);
                                // Shell blocks are carved with a 0.2 chance each. Skipping one
                                // leaves the blocks above it still eligible.
                                if (inShell && rnd.NextDouble() > SHELL_ERODE_CHANCE) continue;

                                pos.Set(globalX, y, globalZ);
                                if (accessor.IsValidPos(pos))
                                {
                                    var block = accessor.GetBlock(pos);
                                    // Breaking, unlike the shell skip, leaves this block and
                                    // everything above it in the column untouched.
                                    if (block.BlockMaterial == EnumBlockMaterial.Liquid) break; // hit water
                                    if (block.Code?.Path == "muddygravel") break; // hit river bank
                                    if (block.Code?.Path.StartsWith("sandwavy-") == true) break; // hit desert dune
                                    // Block id 0 replaces the block at this position.
                                    accessor.SetBlock(0, pos);
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
