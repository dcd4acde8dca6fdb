/*
 * Draws a debug map tile that colors each large watershed chunk in a square grid around the
 * requested position by its total profiled generation time. GenLayer computes the starting
 * large-chunk coordinate, padding and grid step. GenerateLargeChunkPerformanceMap reads each
 * stored chunk without generating it and stamps a blob whose hue grows with the time, and PlotLine
 * rasterizes the blobs into the returned row-major array.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using static Vintagestory.API.MathTools.ColorUtil;

namespace Watersheds.DebugMaps
{
    public class MapLayerDebugLargeChunkProfiledGenTime : MapLayerBase
    {
        ICoreServerAPI api;
        WatershedGeneration watershedGeneration;

        public MapLayerDebugLargeChunkProfiledGenTime(long seed, ICoreServerAPI api, WatershedGeneration watershedGeneration) : base(seed)
        {
            this.api = api;
            this.watershedGeneration = watershedGeneration;
        }

        /// <summary>
        /// Cell centers map to chunk offsets x / displayStep and z / displayStep from
        /// initialChunkCoordinate. This is the same grid as the flow and stream-pathing debug
        /// layers.
        /// </summary>
        private int[] GenerateLargeChunkPerformanceMap(int mapSizeX, int mapSizeZ, int chunkBorderX, int chunkBorderZ, int pixelPadding, int displayStep, LargeChunkMapCoordinate initialChunkCoordinate)
        {
            int[] map = new int[mapSizeX * mapSizeZ];

            for (int x = pixelPadding; x <= mapSizeX - pixelPadding; x += displayStep)
            {
                for (int z = pixelPadding; z <= mapSizeZ - pixelPadding; z += displayStep)
                {
                    LargeChunkMapCoordinate mapChunkInfluence = new LargeChunkMapCoordinate(x / displayStep, z / displayStep);
                    LargeChunkMapCoordinate chunkCoord = new LargeChunkMapCoordinate(initialChunkCoordinate.X + mapChunkInfluence.X, initialChunkCoordinate.Z + mapChunkInfluence.Z);

                    // Coordinates from 0 to the border inclusive are drawn; other cells stay 0,
                    // which means empty.
                    if (chunkCoord.X < 0 || chunkCoord.Z < 0 ||
                        chunkCoord.X > chunkBorderX || chunkCoord.Z > chunkBorderZ)
                    {
                        // map out of bounds
                        continue;
                    }

                    // Reads storage only, so a chunk that has not been generated is null and
                    // leaves its cell blank.
                    LargeWatershedChunk mapChunk = watershedGeneration.chunkStorage.GetLarge(new(chunkCoord.X, chunkCoord.Z));

                    if (mapChunk == null || mapChunk.Type == ChunkType.OUT_OF_BOUNDS)
                    {
                        continue;
                    }

                    #region Draw Profiling Data
                    double profiledTime = mapChunk.Profile.GetTotalTime();
                    // Times are capped at 100 and then scaled against 0..100, so any value of 100
                    // or more gives a hue of 90. A time of 50 gives hue 45.
                    double maxProfile = Math.Min(profiledTime, 100);
                    int color = (int)Normalize(maxProfile, scaleMax: 90, scaleMin: 0, valueMin: 0, valueMax: 100);

                    int colorRgb = HsvToRgb(color, 255, 255);
                    // A blob about one grid step wide. False keeps pixels already painted, so
                    // where blobs overlap the cell drawn first wins.
                    PlotLine(map, mapSizeX, x, z, x + 1, z + 1, colorRgb, displayStep / 2, false);
                    #endregion
                }
            }

            return map;
        }

        /// <summary>
        /// Unlike the Normalize in the other debug layers, valueMin comes before valueMax here. The
        /// call above uses named arguments; a positional call copied from those files would swap
        /// the range.
        /// </summary>
        private static double Normalize(double value, double scaleMax, double scaleMin, double valueMin, double valueMax)
        {
            double valueRange = valueMax - valueMin;
            double scaleRange = scaleMax - scaleMin;

            return ((scaleRange * (value - valueMin)) / valueRange) + scaleMin;
        }

        /// <summary>
        /// Bresenham line that stamps a square of side 2 * strokeSize + 1 at each point. Here it
        /// only draws the short diagonal that forms a blob.
        /// </summary>
        private static void PlotLine(int[] map, int sizeX, int x0, int y0, int x1, int y1, int slopeColorRBG, int strokeSize, bool drawOverExistingPixel)
        {
            int dx = Math.Abs(x1 - x0);
            int sx = x0 < x1 ? 1 : -1;
            int dy = -Math.Abs(y1 - y0);
            int sy = y0 < y1 ? 1 : -1;
            int err = dx + dy;  // error value e_xy
            int e2;

            var upper_bound = map.GetUpperBound(0);
            var lower_bound = map.GetLowerBound(0);

            void _DrawWithLineSize(int x, int y, int lineSize)
            {
                // Skip points that lie outside the map
                if (x < 0 || x >= sizeX || y < 0 || y >= sizeX)
                {
                    return;
                }

                for (int i = -lineSize; i <= lineSize; i++)
                {
                    for (int j = -lineSize; j <= lineSize; j++)
                    {
                        int index = (y + j) * sizeX + x + i;

                        if (x + i < 0 || x + i >= sizeX || index > upper_bound || index < lower_bound)
                        {
                            continue;
                        }

                        if (drawOverExistingPixel || (map[index] == 0))
                        {
                            map[index] = slopeColorRBG;
                        }
                    }
                }
            }

            // The loop ends once the end point has been stamped; for (x, z) to (x + 1, z + 1) both
            // x and y step together, so only two stamps are made.
            while (true)
            {
                _DrawWithLineSize(x0, y0, strokeSize);

                if (x0 == x1 && y0 == y1)
                {
                    break;  // reached the final pixel
                }

                e2 = 2 * err;

                if (e2 >= dy)
                {
                    err += dy;
                    x0 += sx;
                }

                if (e2 <= dx)
                {
                    err += dx;
                    y0 += sy;
                }
            }
        }

        public override int[] GenLayer(int xCoord, int zCoord, int mapSizeX, int mapSizeZ)
        {
            // Highest large-chunk coordinate drawn on each axis; cells beyond it stay blank.
            int mapChunkBorderX = api.WorldManager.MapSizeX / 64;
            int mapChunkBorderZ = api.WorldManager.MapSizeZ / 64;

            // With DEBUG_MAP_VECTOR_GRID_SIZE 9 and mapSizeX 256, padding is 16 and the step is
            // 28, and chunk offsets run -4..+4 around the tile's large chunk. A setting of 1 makes
            // the divisions below throw.
            var totalGridSize = WatershedsConfigAccess.DEBUG_MAP_VECTOR_GRID_SIZE - 1;

            var initial = mapSizeX / totalGridSize / 2;
            int x1_padding = initial; // Padding needed to start iteration at proper point
            int x_gridStepSize = (mapSizeX - x1_padding * 2) / totalGridSize;

            // The raw tile coordinates go straight to Mapping.WorldToMapChunkCoordinate, and the
            // result is reduced to a large-chunk coordinate.
            SmallChunkMapCoordinate mapChunkCoord = Mapping.WorldToMapChunkCoordinate(xCoord, zCoord);
            LargeChunkMapCoordinate largeCoord = mapChunkCoord.ToLargeChunkCoordinate();

            // Math.Round rounds halves to even, so an odd totalGridSize such as 5 gives offset -2
            // rather than -3.
            LargeChunkMapCoordinate startingSamplesOffset = new((int)Math.Round(totalGridSize / 2.0) * -1, (int)Math.Round(totalGridSize / 2.0) * -1);
            LargeChunkMapCoordinate startingCoord = new(startingSamplesOffset.X + largeCoord.X, startingSamplesOffset.Z + largeCoord.Z);

            int[] map = GenerateLargeChunkPerformanceMap(mapSizeX, mapSizeZ, mapChunkBorderX, mapChunkBorderZ, x1_padding, x_gridStepSize, startingCoord);

            return map;
        }
    }
}
