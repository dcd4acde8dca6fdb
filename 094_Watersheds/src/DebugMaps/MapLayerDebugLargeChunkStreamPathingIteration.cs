/*
 * Draws a debug map tile of large watershed chunks around the requested position, showing stream
 * pathing together with each chunk's last water-flow vector. Each chunk in the grid is generated
 * on demand up to the LargeWaterFlow stage, and drain chunks get solid blobs. Chunks on a main
 * stream get either deferred blobs tinted per stream, when drawFinalStreamPathInstead is set, or a
 * blob marking pathing at the chosen iteration. Every chunk with flow data also gets the hue-coded
 * vector used by the flow-iteration layer. Deferred blobs wait in a queue of PlotLineParams and
 * are painted after the grid loop, and GenerateColor derives each stream's tint from its drain
 * coordinate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.WatershedChunks;
using FlowStage = Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.WaterFlowCommon.FlowStage;
using Slope = Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Slope;
using static Vintagestory.API.MathTools.ColorUtil;

namespace Watersheds.DebugMaps
{
    public class MapLayerDebugLargeChunkStreamPathingIteration : MapLayerBase
    {
        private ICoreServerAPI api;
        private WatershedGeneration watershedGeneration;
        /// <summary>
        /// When true, chunks found on a main stream are drawn in their stream's tint instead of the
        /// per-iteration pathing blob.
        /// </summary>
        private bool drawFinalStreamPathInstead;
        /// <summary>
        /// Passed to TryGetStreams; it selects which pathing iteration's stream set decides the
        /// pathing blob.
        /// </summary>
        public readonly int streamPathingIterationStage;

        public MapLayerDebugLargeChunkStreamPathingIteration(long seed, ICoreServerAPI api, WatershedGeneration watershedGeneration, int streamPathingIterationStage, bool drawFinalStreamPathInstead) : base(seed)
        {
            this.api = api;
            this.watershedGeneration = watershedGeneration;
            this.drawFinalStreamPathInstead = drawFinalStreamPathInstead;
            this.streamPathingIterationStage = streamPathingIterationStage;
        }

        public override int[] GenLayer(int xCoord, int zCoord, int mapSizeX, int mapSizeZ)
        {
            int[] GenerateStreamPathingIterationVectorMap(
                int mapSizeX, int mapSizeZ, int chunkBorderX, int chunkBorderZ,
                int pixelPadding, int displayStep, LargeChunkMapCoordinate initialChunkCoord)
            {
                int[] map = new int[mapSizeX * mapSizeZ];
                int ySeaLevel = 170;
                int drainChunkColor = ColorFromRgba(121, 0, 2, 255);
                int riverDrainChunkColor = ColorFromRgba(200, 100, 50, 255);
                int streamPathingColor = ColorFromRgba(255, 180, 0, 255);
                int streamPathingFinalColor = ColorFromRgba(180, 0, 100, 255);

                // Lines queued here are drawn only after every cell is done, so they overwrite
                // vectors and blobs painted by cells visited later in the loop.
                Queue<PlotLineParams> plotLines = new();

                for (int x = pixelPadding; x <= mapSizeX - pixelPadding; x += displayStep)
                {
                    for (int z = pixelPadding; z <= mapSizeZ - pixelPadding; z += displayStep)
                    {
                        LargeChunkMapCoordinate mapChunkInfluence = new(x / displayStep, z / displayStep);
                        LargeChunkMapCoordinate chunkCoord = new(initialChunkCoord.X + mapChunkInfluence.X, initialChunkCoord.Z + mapChunkInfluence.Z);

                        if (chunkCoord.X < 0 || chunkCoord.Z < 0 ||
                            chunkCoord.X > chunkBorderX || chunkCoord.Z > chunkBorderZ)
                        {
                            // map out of bounds
                            continue;
                        }

                        // Force the chunk to be generated up to the stream pathing stage, so that
                        // no temporary chunks are created as they would be through a try method.
                        var mapChunk = watershedGeneration.EnsureLargeChunkAtStage(chunkCoord.X, chunkCoord.Z, GenerationStage.LargeWaterFlow);

                        if (mapChunk == null)
                        {
                            continue;
                        }

                        // A null chunk and an out-of-bounds chunk both leave the cell blank and
                        // skip the vector too.
                        if (mapChunk.Type == ChunkType.OUT_OF_BOUNDS)
                        {
                            continue;
                        }
                        else if (mapChunk.Type == ChunkType.DRAIN)
                        {
                            // Drain blobs do not overwrite, so pixels already painted by an
                            // earlier neighbour's vector are kept.
                            PlotLine(map, mapSizeX, x, z, x + 1, z + 1, drainChunkColor, displayStep / 2, false);
                            continue;
                        }
                        else if (mapChunk.Type == ChunkType.RIVER_DRAIN)
                        {
                            PlotLine(map, mapSizeX, x, z, x + 1, z + 1, riverDrainChunkColor, displayStep / 2, false);
                            continue;
                        }

                        // Chunks without pathing data skip the blobs but can still draw a flow
                        // vector below.
                        if (mapChunk.LargeMainStreamPathingData != null)
                        {
                            // The returned bool is ignored; streamCoords may stay null, which the
                            // else-if below checks before use.
                            mapChunk.LargeMainStreamPathingData.TryGetStreams(streamPathingIterationStage, out ConcurrentHashSet<LargeChunkMapCoordinate> streamCoords);

                            LargeChunkMapCoordinate? drainCoordinateFound = null;

                            bool isInMainStream = false;
                            // Takes the first stream system that lists this chunk among its
                            // main-stream coordinates and records that system's drain; later
                            // systems are not checked.
                            foreach (LargeChunkMapCoordinate streamDrainCoordinate in mapChunk.LargeStreamsInfluencingThisChunk.Value)
                            {
                                StreamSystem<LargeChunkMapCoordinate> streamSystem = watershedGeneration.chunkStorage.GetLargeStreamSystem(streamDrainCoordinate);
                                
                                // note: we need to check if it's in the main stream sys, not just the sub branch system!
                                if (streamSystem.MainStreamChunkCoordinatesContainer.Contains(chunkCoord))
                                {
                                    isInMainStream = true;
                                    drainCoordinateFound = streamSystem.DrainCoordinate;
                                    break;
                                }
                            }
                            
                            // isInMainStream and drainCoordinateFound are set together, so the
                            // drain value exists inside this branch. Two blobs are queued: a wide
                            // one with stroke displayStep / 2 in the shared pathing color, then a
                            // narrow one with stroke displayStep / 8 in the stream's tint. With
                            // displayStep 28 these strokes are 14 and 3, and queue order keeps the
                            // tinted core on top.
                            if (drawFinalStreamPathInstead && mapChunk.LargeStreamsInfluencingThisChunk.Value != null && isInMainStream)
                            {
                                // Drawing the final path

                                plotLines.Enqueue(new() { Map = map, SizeX = mapSizeX, X0 = x, Y0 = z, X1 = x + 1, Y1 = z + 1, SlopeColorRGB = streamPathingColor, StrokeSize = displayStep / 2, DrawOverExistingPixel = true });

                                // Each stream is semi-procedurally generated based on the final stream coordinate
                                int colorRgb = GenerateColor(drainCoordinateFound.Value.X, drainCoordinateFound.Value.Z);

                                plotLines.Enqueue(new() { Map = map, SizeX = mapSizeX, X0 = x, Y0 = z, X1 = x + 1, Y1 = z + 1, SlopeColorRGB = colorRgb, StrokeSize = displayStep / 8, DrawOverExistingPixel = true });
                            }
                            else if (streamCoords != null && streamCoords.Count > 0)
                            {
                                int color = streamPathingFinalColor;

                                PlotLine(map, mapSizeX, x, z, x + 1, z + 1, color, displayStep / 2, false);
                            }
                        }

                        #region Draw Vector
                        // The vector always comes from the last flow stage, not from
                        // streamPathingIterationStage. Because it overwrites, it lands on top of
                        // this chunk's own immediate blob.
                        if (mapChunk.WaterFlowData != null && mapChunk.WaterFlowData.FlowStageCount > 0)
                        {
                            FlowStage stage = mapChunk.WaterFlowData.CurrentLastFlowStage;

                            Slope slope = stage?.Slope;
                            if (stage != null)
                            {
                                double flowMagnitude = stage.Magnitude;
                                double damped = FlowMagnitudeDamping(flowMagnitude);

                                int color = ySeaLevel;


                                #region Slope Angle Color

                                // Heights at or below sea level all share the fixed hue 170.
                                if (slope.Height <= WatershedsMod.SeaLevel)
                                {
                                    color = ySeaLevel;
                                }
                                else
                                {
                                    double min = 0;
                                    double max = 85;
                                    // World height minus a third of it, with integer division:
                                    // MapSizeY 256 gives 171.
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

                                    // With this Normalize's (value, scaleMax, scaleMin, valueMax,
                                    // valueMin) order, sea level maps to hue 85 and yMax to hue 0.
                                    color = (int)Normalize(y, min, max, yMax, yMin);
                                }

                                #endregion

                                int basePixelColor = HsvToRgb(color, 255, 255);

                                if (x < mapSizeX && z < mapSizeZ)
                                {
                                    map[z * mapSizeX + x] = basePixelColor;
                                }

                                #region Slope Visualization

                                double rads = Math.PI * slope.DegreesAngle / 180;

                                // The end point lies opposite the slope angle, at 10 pixels per
                                // unit of magnitude, truncated toward zero.
                                int x1 = -(int)(slope.Magnitude * Math.Cos(rads) * 10f);
                                int y1 = -(int)(slope.Magnitude * Math.Sin(rads) * 10f);

                                double maxThickness = 10;
                                double minThickness = 0;
                                double maxScale = 1000;
                                double minScale = 0;
                                // The stroke is damped / 100 truncated: flow 100 gives stroke 3
                                // and flow 1000 gives stroke 10.
                                int strokeSize = (int)Normalize(damped, maxThickness, minThickness, maxScale, minScale);
                                // First a thick colored line, then a zero-colored stroke-1 line
                                // hollows its core, then a 1-pixel colored center. The zeroed
                                // pixels count as empty for later non-overwriting blobs.
                                PlotLine(map, mapSizeX, x, z, x + x1, z + y1, basePixelColor, strokeSize, true);
                                PlotLine(map, mapSizeX, 0 + x, 0 + z, x + x1, z + y1, 0, 1, true);
                                PlotLine(map, mapSizeX, x, z, x + x1, z + y1, basePixelColor, 0, true);

                                #endregion

                            }
                        }
                        #endregion
                    }
                }

                // Draw lines after everything else is drawn
                foreach (var line in plotLines)
                {
                    // The queue is read in insertion order without removing entries, and every
                    // queued line overwrites.
                    PlotLine(line.Map, line.SizeX, line.X0, line.Y0, line.X1, line.Y1, line.SlopeColorRGB, line.StrokeSize, line.DrawOverExistingPixel);
                }

                return map;
            }

            #region Get Map Info
            // Highest large-chunk coordinate drawn on each axis; larger or negative coordinates
            // are skipped.
            int mapChunkBorderX = api.WorldManager.MapSizeX / 64;
            int mapChunkBorderZ = api.WorldManager.MapSizeZ / 64;


            // With DEBUG_MAP_VECTOR_GRID_SIZE 9 and mapSizeX 256, padding is 16 and the step is
            // 28, so centers sit at 16, 44, ..., 240. A setting of 1 makes these divisions throw.
            var totalGridSize = WatershedsConfigAccess.DEBUG_MAP_VECTOR_GRID_SIZE - 1;
            var initial = mapSizeX / totalGridSize / 2;
            int x1_padding = initial; // Padding needed to start iteration at proper point
            int x_gridStepSize = (mapSizeX - x1_padding * 2) / totalGridSize;

            SmallChunkMapCoordinate smallCoord = new SmallChunkMapCoordinate(xCoord, zCoord);
            SmallChunkMapCoordinate mapChunkCoord = Mapping.WorldToMapChunkCoordinate(smallCoord.X, smallCoord.Z);
            LargeChunkMapCoordinate largeCoord = mapChunkCoord.ToLargeChunkCoordinate();

            // Centers the grid on the tile's large chunk; Math.Round rounds halves to even, so
            // totalGridSize 7 gives -4 and 5 gives -2.
            LargeChunkMapCoordinate startingSamplesOffset = new((int)Math.Round(totalGridSize / 2.0) * -1, (int)Math.Round(totalGridSize / 2.0) * -1);
            LargeChunkMapCoordinate startingCoord = new(startingSamplesOffset.X + largeCoord.X, startingSamplesOffset.Z + largeCoord.Z);

            #endregion

            int[] map = GenerateStreamPathingIterationVectorMap(mapSizeX, mapSizeZ, mapChunkBorderX, mapChunkBorderZ, x1_padding, x_gridStepSize, startingCoord);

            return map;
        }

        /// <summary>
        /// A 0.4 power scaled so that 1000 returns 1000: input 1 gives about 63 and input 100 about
        /// 398.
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
        /// inverts the output.
        /// </summary>
        private static double Normalize(double value, double scaleMax, double scaleMin, double valueMax, double valueMin)
        {
            double valueRange = valueMax - valueMin;
            double scaleRange = scaleMax - scaleMin;

            return ((scaleRange * (value - valueMin)) / valueRange) + scaleMin;
        }

        /// <summary>
        /// Bresenham line that stamps a square of side 2 * strokeSize + 1 at each visited point,
        /// both ends included. For (0,0) to (3,1) it visits (0,0), (1,0), (2,1), (3,1).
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

            // A center off the map draws nothing at all, even if its square would reach onto the
            // map; lineSize 0 writes one pixel.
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

                        // Rows outside the array fail the index bounds and are dropped.
                        if (x + i < 0 || x + i >= sizeX || index > upper_bound || index < lower_bound)
                        {
                            continue;
                        }

                        // Without overwrite, only pixels that are still 0 are written.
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

                // Checked after stamping, so the last point is drawn; equal start and end give one
                // stamp.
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

        /// <summary>
        /// Holds the arguments of one deferred PlotLine call. The required members force every
        /// value to be set in the initializer. Map keeps a reference to the array being built, so
        /// queued lines draw into the map that is returned.
        /// </summary>
        public class PlotLineParams
        {
            public required int[] Map { get; set; }
            public required int SizeX { get; set; }
            public required int X0 { get; set; }
            public required int Y0 { get; set; }
            public required int X1 { get; set; }
            public required int Y1 { get; set; }
            public required int SlopeColorRGB { get; set; }
            public required int StrokeSize { get; set; }
            public required bool DrawOverExistingPixel { get; set; }
            public PlotLineParams() { }
        }

        /// <summary>
        /// Deterministic: the same coordinate pair always gives the same color. The multiplication
        /// wraps in C#'s default unchecked context before the cast to uint. When seed1 equals
        /// seed2, hash1 equals hash2, so r equals g and b is 0; alpha is always 255.
        /// </summary>
        public static int GenerateColor(int seed1, int seed2)
        {
            // Ensure deterministic variation
            uint hash1 = (uint)(seed1 * 1103515245 + 12345);  // LCG (Linear Congruential Generator)
            uint hash2 = (uint)(seed2 * 1103515245 + 12345);

            // Mix in shifted copies of the value for extra bit shuffling
            hash1 ^= (hash1 << 13) ^ (hash1 >> 17) ^ (hash1 << 5);

            // Each shift-xor mixes one hash on its own; the two seeds only meet in the value
            // computed for b.
            hash2 ^= (hash2 << 13) ^ (hash2 >> 17) ^ (hash2 << 5);

            // Convert to RGB values (keeping colors conceptually similar)
            int r = (int)(hash1 % 256);  // First seed influences red
            int g = (int)(hash2 % 256);  // Second seed influences green
            int b = (int)((hash1 ^ hash2) % 256);  // Mix both for blue

            return ColorFromRgba(b, g, r, 255);
        }
    }
}
