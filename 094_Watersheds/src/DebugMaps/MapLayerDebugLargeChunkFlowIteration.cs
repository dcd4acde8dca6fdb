/*
 * Draws a debug map tile showing, for a square grid of large watershed chunks around the requested
 * position, each chunk's water-flow vector at one chosen flow iteration. GenLayer turns the tile
 * position into a starting large-chunk coordinate plus a pixel padding and grid step. The local
 * function walks that grid, looks up each chunk, and paints either a solid blob for drain chunks
 * or a hue-coded line for the flow stage. FlowMagnitudeDamping and Normalize turn flow strength
 * into line thickness and height into hue, and PlotLine rasterizes everything into the returned
 * row-major pixel array.
 */
using System;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using FlowStage = Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.WaterFlowCommon.FlowStage;
using Slope = Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Slope;
using static Vintagestory.API.MathTools.ColorUtil;

namespace Watersheds.DebugMaps
{
    public class MapLayerDebugLargeChunkFlowIteration : MapLayerBase
    {
        private ICoreServerAPI api;
        private WatershedGeneration watershedGeneration;
        /// <summary>
        /// Index of the flow stage read from each chunk; a chunk with no stage at this index draws
        /// no vector.
        /// </summary>
        public readonly int flowIterationStage;

        public MapLayerDebugLargeChunkFlowIteration(long seed, ICoreServerAPI api, WatershedGeneration watershedGeneration, int flowIterationStage) : base(seed)
        {
            this.api = api;
            this.watershedGeneration = watershedGeneration;
            this.flowIterationStage = flowIterationStage;
        }

        public override int[] GenLayer(int xCoord, int zCoord, int mapSizeX, int mapSizeZ)
        {
            // Cell x maps to chunk offset x / displayStep: with padding 16 and step 28 the centers
            // 16, 44, ..., 240 give offsets 0 to 8 added to initialChunkCoord. A pixel value of 0
            // means still empty, which the non-overwriting blobs rely on.
            int[] _GenerateFlowIterationVectorMap(int mapSizeX, int mapSizeZ, int chunkBorderX, int chunkBorderZ, int pixelPadding, int displayStep, LargeChunkMapCoordinate initialChunkCoord)
            {
                int[] map = new int[mapSizeX * mapSizeZ];
                int ySeaLevel = 170;
                int drainChunkColor = ColorFromRgba(121, 0, 2, 255);
                int riverDrainChunkColor = ColorFromRgba(200, 100, 50, 255);

                for (int x = pixelPadding; x <= mapSizeX - pixelPadding; x += displayStep)
                {
                    for (int z = pixelPadding; z <= mapSizeZ - pixelPadding; z += displayStep)
                    {
                        LargeChunkMapCoordinate mapChunkInfluence = new LargeChunkMapCoordinate(x / displayStep, z / displayStep);
                        LargeChunkMapCoordinate chunkCoord = initialChunkCoord + mapChunkInfluence;

                        // The border is inclusive: coordinates from 0 up to chunkBorderX and
                        // chunkBorderZ are drawn, and other cells stay 0.
                        if (chunkCoord.X < 0 || chunkCoord.Z < 0 ||
                            chunkCoord.X > chunkBorderX || chunkCoord.Z > chunkBorderZ)
                        {
                            // map out of bounds
                            continue;
                        }

                        // Only chunks the lookup reports as found are drawn; any other result
                        // leaves the cell blank.
                        TryFindChunkResult result = watershedGeneration.TryFindLargeChunkWithCoordinates(chunkCoord, out LargeWatershedChunk mapChunk);
                        if (result == TryFindChunkResult.Found)
                        {
                            if (mapChunk.Type == ChunkType.OUT_OF_BOUNDS)
                            {
                                continue;
                            }
                            else if (mapChunk.Type == ChunkType.DRAIN)
                            {
                                // Drawing from (x, z) to (x + 1, z + 1) with stroke displayStep /
                                // 2 stamps two overlapping squares, giving a blob about one grid
                                // step wide. False keeps pixels already painted by earlier cells.
                                PlotLine(map, mapSizeX, x, z, x + 1, z + 1, drainChunkColor, displayStep / 2, false);
                                continue;
                            }
                            else if (mapChunk.Type == ChunkType.RIVER_DRAIN)
                            {
                                PlotLine(map, mapSizeX, x, z, x + 1, z + 1, riverDrainChunkColor, displayStep / 2, false);
                                continue;
                            }

                            if (mapChunk.WaterFlowData == null || mapChunk.WaterFlowData.FlowStageCount == 0)
                            {
                                continue;
                            }

                            // The returned bool is not checked; stage stays null when the index is
                            // missing, and the null test below then skips the vector.
                            mapChunk.WaterFlowData.TryGetFlowStage(flowIterationStage, out FlowStage stage);

                            #region Draw Vector
                            Slope slope = stage?.Slope;
                            if (stage != null)
                            {
                                double flowMagnitude = stage.Magnitude;
                                double damped = FlowMagnitudeDamping(flowMagnitude);

                                int color = ySeaLevel;


                                #region Slope Angle Color

                                // Heights at or below sea level all get the fixed hue 170; only
                                // land heights go through the gradient.
                                if (slope.Height <= WatershedsMod.SeaLevel)
                                {
                                    color = ySeaLevel;
                                }
                                else
                                {
                                    double min = 0;
                                    double max = 85;
                                    // The upper clamp is the world height minus a third of it,
                                    // using integer division: MapSizeY 256 gives 256 - 85 = 171.
                                    double yMax = api.WorldManager.MapSizeY - api.WorldManager.MapSizeY / 3;
                                    double yMin = WatershedsMod.SeaLevel;
                                    double y = slope.Height;
                                    if (y > yMax)
                                    {
                                        y = api.WorldManager.MapSizeY - api.WorldManager.MapSizeY / 3;
                                    }

                                    if (y < yMin)
                                    {
                                        y = WatershedsMod.SeaLevel;
                                    }

                                    // This Normalize takes (value, scaleMax, scaleMin, valueMax,
                                    // valueMin), so sea level maps to hue 85 and yMax to hue 0. A
                                    // height halfway between gives 42 after truncation.
                                    color = (int)Normalize(y, min, max, yMax, yMin);
                                }

                                #endregion

                                int basePixelColor = HsvToRgb(color, 255, 255);

                                if (x < mapSizeX && z < mapSizeZ)
                                {
                                    // Marks the cell's center pixel before the vector is drawn
                                    // across it.
                                    map[z * mapSizeX + x] = basePixelColor;
                                }

                                #region Slope Visualization

                                double rads = Math.PI * slope.DegreesAngle / 180;

                                int x1 = -(int)(slope.Magnitude * Math.Cos(rads) * 10f);
                                int y1 = -(int)(slope.Magnitude * Math.Sin(rads) * 10f);

                                double maxThickness = 10;
                                double minThickness = 0;
                                double maxScale = 1000;
                                double minScale = 0;
                                // Maps damped flow 0..1000 onto stroke 0..10, which is damped /
                                // 100 truncated. Flow 100 damps to about 398 and draws stroke 3;
                                // flow 1000 draws stroke 10.
                                int strokeSize = (int)Normalize(damped, maxThickness, minThickness, maxScale, minScale);
                                // The order of these three overwriting passes matters. First comes
                                // the thick colored line, then a zero-colored stroke-1 line
                                // hollows a 3-pixel core, then a 1-pixel colored center line. With
                                // stroke 0 or 1 only the center line shows. The hollowed pixels
                                // read as empty, so later non-overwriting blobs can fill them.
                                PlotLine(map, mapSizeX, x, z, x + x1, z + y1, basePixelColor, strokeSize, true);
                                PlotLine(map, mapSizeX, 0 + x, 0 + z, x + x1, z + y1, 0, 1, true);
                                PlotLine(map, mapSizeX, x, z, x + x1, z + y1, basePixelColor, 0, true);

                                #endregion

                            }
                            #endregion
                        }
                    }
                }

                return map;
            }

            #region Get Map Info
            // Highest large-chunk coordinate drawn on each axis; dividing by 32 and then 2 equals
            // dividing by 64.
            int mapChunkBorderX = api.WorldManager.MapSizeX / 32 / 2;
            int mapChunkBorderZ = api.WorldManager.MapSizeZ / 32 / 2;


            // Grid points run from offset 0 to totalGridSize, so each side has
            // DEBUG_MAP_VECTOR_GRID_SIZE cells. A setting of 1 makes this 0, and the integer
            // divisions below then throw.
            var totalGridSize = WatershedsConfigAccess.DEBUG_MAP_VECTOR_GRID_SIZE - 1;
            // Half a cell of padding: mapSizeX 256 with totalGridSize 8 gives padding 16 and step
            // (256 - 32) / 8 = 28, so the last center sits at 240. Only mapSizeX is used, so z
            // reuses the same padding and step.
            var initial = mapSizeX / totalGridSize / 2;
            int x1_padding = initial; // Padding needed to start iteration at proper point
            int x_gridStepSize = (mapSizeX - x1_padding * 2) / totalGridSize;

            SmallChunkMapCoordinate smallCoord = new SmallChunkMapCoordinate(xCoord, zCoord);
            SmallChunkMapCoordinate mapChunkCoord = Mapping.WorldToMapChunkCoordinate(smallCoord.X, smallCoord.Z);
            LargeChunkMapCoordinate largeCoord = mapChunkCoord.ToLargeChunkCoordinate();

            // Centers the grid on the tile's own large chunk: totalGridSize 8 gives offset -4 and
            // chunks -4..+4. Math.Round rounds halves to even, so 7 gives -4 but 5 gives -2.
            LargeChunkMapCoordinate startingSamplesOffset = new(-(int)Math.Round(totalGridSize / 2.0), -(int)Math.Round(totalGridSize / 2.0));

            LargeChunkMapCoordinate startingCoord = startingSamplesOffset + largeCoord;

            #endregion

            int[] map = _GenerateFlowIterationVectorMap(mapSizeX, mapSizeZ, mapChunkBorderX, mapChunkBorderZ, x1_padding, x_gridStepSize, startingCoord);

            return map;
        }

        /// <summary>
        /// Compresses flow with a 0.4 power, scaled so that 1000 returns 1000. An input of 1 gives
        /// about 63 and 100 gives about 398, while inputs above 1000 return more than 1000.
        /// </summary>
        private static double FlowMagnitudeDamping(double flowToDampen)
        {
            double epsilon = 0.4;
            double maxInput = 1000;
            double maxOutput = 1000;

            return Math.Pow(flowToDampen, epsilon) / Math.Pow(maxInput, epsilon) * maxOutput;
        }


        /// <summary>
        /// Linear remap from valueMin..valueMax onto scaleMin..scaleMax; a scaleMax below scaleMin
        /// inverts the scale.
        /// </summary>
        private static double Normalize(double value, double scaleMax, double scaleMin, double valueMax, double valueMin)
        {
            double valueRange = valueMax - valueMin;
            double scaleRange = scaleMax - scaleMin;

            return ((scaleRange * (value - valueMin)) / valueRange) + scaleMin;
        }

        /// <summary>
        /// Bresenham line for every direction: dx is positive, dy negative, and err decides per
        /// step whether x, y or both advance. It stamps a square of side 2 * strokeSize + 1 at each
        /// point, both ends included. For (0,0) to (3,1) it visits (0,0), (1,0), (2,1), (3,1).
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

            // Stamps one square centered on (x, y); lineSize 0 writes just that pixel. A center
            // off the map draws nothing, even if its square would reach onto the map.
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
                        // A stamp near a side edge is clipped per column, so it cannot wrap into
                        // the next row.
                        int index = (y + j) * sizeX + x + i;

                        // Rows above or below the array fail the index bounds and are dropped;
                        // lower_bound is 0 for this one-dimensional array.
                        if (x + i < 0 || x + i >= sizeX || index > upper_bound || index < lower_bound)
                        {
                            continue;
                        }

                        // With drawOverExistingPixel false, only pixels still 0 are written, so
                        // whatever was drawn first wins.
                        if (drawOverExistingPixel || (map[index] == 0))
                        {
                            map[index] = slopeColorRBG;
                        }
                    }
                }
            }

            while (true)
            {
                _DrawWithLineSize(x0, y0, strokeSize);

                // The end test runs after stamping, so the final point is drawn; equal start and
                // end give a single stamp.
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
    }
}
