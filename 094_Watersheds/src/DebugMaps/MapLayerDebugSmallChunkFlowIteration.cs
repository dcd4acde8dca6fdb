/*
 * Draws a debug map of the water flow that small watershed chunks hold at one chosen flow stage.
 * GenLayer works out a pixel grid and a starting chunk coordinate centred on the region.
 * GenerateFlowIterationVectorMap walks that grid and looks each chunk up through
 * WatershedGeneration. It marks drain chunks with filled squares and land chunks with an arrow
 * coloured by height and thickened by the damped flow magnitude. Normalize rescales values into
 * hue or stroke ranges. PlotLine rasterises every shape into one pixel array, which starts at 0
 * and treats 0 as empty.
 */
using System;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.WorldGen;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages;
using static Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.WaterFlowCommon;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.DebugMaps
{
    public class MapLayerDebugSmallChunkFlowIteration : MapLayerBase
    {
        readonly ICoreServerAPI api;
        readonly WatershedGeneration watershedGeneration;

        /// <summary>
        /// Index of the flow stage asked of each chunk's WaterFlowData; when the lookup yields no
        /// stage, that chunk gets no arrow.
        /// </summary>
        public readonly int flowIterationStage;

        public MapLayerDebugSmallChunkFlowIteration(long seed, ICoreServerAPI api, WatershedGeneration watershedGeneration,
            int flowIterationStage) : base(seed)
        {
            this.api = api;
            this.watershedGeneration = watershedGeneration;
            this.flowIterationStage = flowIterationStage;
        }

        public override int[] GenLayer(int xCoord, int zCoord, int mapSizeX, int mapSizeZ)
        {
            // Highest accepted small chunk coordinate on each axis, the world size in blocks over
            // 32; the check further down includes this value.
            var chunkBorderX = api.WorldManager.MapSizeX / 32;
            var chunkBorderZ = api.WorldManager.MapSizeZ / 32;

            // Example with a grid size of 17 on a 256-pixel map: displayStep 16, pixelPadding
            // 256/16/2 = 8, pixelStep (256-16)/16 = 15. Samples then sit at pixels 8, 23, ... 248,
            // which are grid positions 0 to 16.
            var displayStep = WatershedsConfigAccess.DEBUG_MAP_VECTOR_GRID_SIZE - 1;
            int pixelPadding = mapSizeX / displayStep / 2;
            int pixelStep = (mapSizeX - pixelPadding * 2) / displayStep;

            var genRegion = new SmallChunkMapCoordinate(xCoord, zCoord);
            var worldChunkCoords = Mapping.WorldToMapChunkCoordinate(genRegion.X, genRegion.Z);
            // Starting round(displayStep/2) chunks back centres the grid on the region's chunk;
            // with displayStep 16 it covers that chunk minus 8 through plus 8.
            var chunkPadding = new SmallChunkMapCoordinate(-(int)Math.Round(displayStep / 2.0), -(int)Math.Round(displayStep / 2.0));
            var sampleCoord = chunkPadding + worldChunkCoords;

            // pixelStep is passed into the displayStep parameter, so inside the generator
            // displayStep means pixel spacing.
            int[] generatedMap = GenerateFlowIterationVectorMap(mapSizeX, mapSizeZ, chunkBorderX,
                chunkBorderZ, pixelPadding, pixelStep, sampleCoord);

            return generatedMap;
        }

        /// <summary>
        /// Computes 1000 * (flow/1000)^0.4: 0 stays 0 and 1000 stays 1000, but 100 becomes about
        /// 398, so weak flows still get a visible stroke while strong ones grow slowly.
        /// </summary>
        static double FlowMagnitudeDamping(double flowToDampen)
        {
            double a = 0.4;
            double m = 1000;
            double n = 1000;

            return Math.Pow(flowToDampen, a) / Math.Pow(m, a) * n;
        }

        int[] GenerateFlowIterationVectorMap(int mapSizeX, int mapSizeZ, int chunkBorderX, int chunkBorderZ,
            int pixelPadding, int displayStep, SmallChunkMapCoordinate initialChunkCoord)
        {
            int[] smallChunkVectorMap = new int[mapSizeX * mapSizeZ];

            int lowSlopeRGB = ColorUtil.ColorFromRgba(121, 0, 2, 255);
            int drainColour = ColorUtil.ColorFromRgba(200, 100, 50, 255);

            // Hue used for heights at or below sea level, set apart from the 85-to-0 span used
            // above it.
            int startingAngle = 170;

            for (int i = pixelPadding; i <= mapSizeX - pixelPadding; i += displayStep)
            {
                for (int j = pixelPadding; j <= mapSizeZ - pixelPadding; j += displayStep)
                {
                    // Pixel position over pixel step gives the grid index; in the example above, i
                    // = 8 + 15k divides to k.
                    SmallChunkMapCoordinate chunkSamplePosition = new SmallChunkMapCoordinate(i / displayStep, j / displayStep);
                    SmallChunkMapCoordinate chunkSampleCoord = initialChunkCoord + chunkSamplePosition;

                    if (chunkSampleCoord.X < 0 || chunkSampleCoord.Z < 0 || chunkSampleCoord.X > chunkBorderX || chunkSampleCoord.Z > chunkBorderZ)
                    {
                        continue;
                    }
                    else
                    {
                        TryFindChunkResult findChunkResult = watershedGeneration.TryFindChunkWithCoordinates(
                           chunkSampleCoord, out SmallWatershedChunk resultChunk);

                        if (findChunkResult == TryFindChunkResult.Found)
                        {
                            // Inside the switch, continue moves on to the next sample. LAND uses
                            // break instead and goes on to the flow drawing.
                            switch (resultChunk.Type)
                            {
                                case ChunkType.OUT_OF_BOUNDS:
                                    continue;
                                case ChunkType.DRAIN:
                                    // A one-pixel diagonal with stroke radius pixelStep/2 fills a
                                    // square about one step wide. It is drawn without overwrite,
                                    // so only pixels still at 0 take the colour.
                                    PlotLine(smallChunkVectorMap, mapSizeX, i, j, i + 1, j + 1, lowSlopeRGB, displayStep / 2, false);
                                    continue;
                                case ChunkType.RIVER_DRAIN:
                                    PlotLine(smallChunkVectorMap, mapSizeX, i, j, i + 1, j + 1, drainColour, displayStep / 2, false);
                                    continue;
                                case ChunkType.LAND:
                                    break;
                            }

                            if (resultChunk.WaterFlowData != null && resultChunk.WaterFlowData.FlowStageCount != 0)
                            {
                                var iterationResult = resultChunk.WaterFlowData.TryGetFlowStage(flowIterationStage, out FlowStage flowStage);

                                var flowSlope = flowStage?.Slope;

                                if (flowStage != null)
                                {
                                    var total = flowStage.Magnitude;

                                    var dampenedTotal = FlowMagnitudeDamping(total);

                                    int x = flowSlope.Height;
                                    int chunkSlopeYNorm;

                                    // Heights above sea level are capped at MapSizeY minus a third
                                    // of MapSizeY, then mapped to a hue.
                                    if (x <= WatershedsMod.SeaLevel)
                                    {
                                        chunkSlopeYNorm = startingAngle;
                                    }
                                    else
                                    {
                                        double rangeMin = 0.0;
                                        double rangeMax = 85.0;
                                        double valueMin = api.WorldManager.MapSizeY - api.WorldManager.MapSizeY / 3;
                                        double valueMax = WatershedsMod.SeaLevel;

                                        if (x > valueMin)
                                        {
                                            x = api.WorldManager.MapSizeY - api.WorldManager.MapSizeY / 3;
                                        }

                                        if (x < valueMax)
                                        {
                                            x = WatershedsMod.SeaLevel;
                                        }

                                        // Evaluates -85 * (x - SeaLevel) / (cap - SeaLevel) + 85,
                                        // so sea level gives 85 and the cap gives 0. With MapSizeY
                                        // 256 the cap is 171; if sea level were 110, a height of
                                        // 140 gives about 43.
                                        chunkSlopeYNorm = (int)Normalize(x, rangeMin, rangeMax, valueMin, valueMax);
                                    }

                                    int chunkSlopeRGB = ColorUtil.HsvToRgb(chunkSlopeYNorm, 255, 255);

                                    if (i < mapSizeX && j < mapSizeZ)
                                    {
                                        smallChunkVectorMap[j * mapSizeX + i] = chunkSlopeRGB;
                                    }

                                    // The offset is the slope vector times 10, negated, so the
                                    // arrow points opposite to DegreesAngle; magnitude 2 at 0
                                    // degrees gives (-20, 0).
                                    var angleRadians = (Math.PI * flowSlope.DegreesAngle) / 180;
                                    var vectorLength = -(int)(flowSlope.Magnitude * Math.Cos(angleRadians) * 10);
                                    var vectorHeight = -(int)(flowSlope.Magnitude * Math.Sin(angleRadians) * 10);

                                    var normMin = 10.0;
                                    var normMax = 0.0;

                                    var totalMax = 1000.0;
                                    var totalMin = 0.0;

                                    // Works out to dampenedTotal / 100, truncated: 1000 gives
                                    // radius 10, and about 398 gives 3.
                                    var strokeSize = (int)Normalize(dampenedTotal, normMin, normMax, totalMax, totalMin);

                                    // Three overwriting passes draw a wide band in the height
                                    // colour, then a black line of radius 1, then a one-pixel line
                                    // in the height colour. Black equals 0, the empty value, so a
                                    // later drain square may fill those pixels.
                                    PlotLine(smallChunkVectorMap, mapSizeX, i, j, i + vectorLength, j + vectorHeight, chunkSlopeRGB, strokeSize, true);

                                    PlotLine(smallChunkVectorMap, mapSizeX, i, j, i + vectorLength, j + vectorHeight, 0, 1, true);

                                    PlotLine(smallChunkVectorMap, mapSizeX, i, j, i + vectorLength, j + vectorHeight, chunkSlopeRGB, 0, true);
                                }
                            }
                        }
                    }
                }
            }

            return smallChunkVectorMap;
        }

        /// <summary>
        /// Maps value linearly from valueMin..valueMax onto scaleMin..scaleMax, with no clamping:
        /// valueMin gives scaleMin and valueMax gives scaleMax.
        /// </summary>
        static double Normalize(double value, double scaleMax, double scaleMin, double valueMax, double valueMin)
        {
            var rangeValue = valueMax - valueMin;
            var rangeTarget = scaleMax - scaleMin;

            var normalizedValue = (((rangeTarget) * (value - valueMin)) / (rangeValue)) + scaleMin;

            return normalizedValue;
        }

        /// <summary>
        /// https://bresenham.io/
        /// </summary>
        static void PlotLine(int[] map, int sizeX, int x0, int y0, int x1, int y1, int slopeColorRBG, int strokeSize, bool drawOverExistingPixel = false)
        {
            int dx = Math.Abs(x1 - x0);
            int sx = x0 < x1 ? 1 : -1;
            int dy = -Math.Abs(y1 - y0);
            int sy = y0 < y1 ? 1 : -1;

            int err = dx + dy;

            int upperBound = map.GetUpperBound(0);
            int lowerBound = map.GetLowerBound(0);

            while (true)
            {
                // Every point of the line, endpoints included, is stamped as a square of side
                // 2*strokeSize+1. Points whose centre lies off the map stamp nothing.
                if (x0 >= 0 && x0 < sizeX && y0 >= 0 && y0 < sizeX)
                {
                    for (int i = -strokeSize; i <= strokeSize; i++)
                    {
                        if (x0 + i < 0 || x0 + i >= sizeX)
                        {
                            continue;
                        }

                        for (int j = -strokeSize; j <= strokeSize; j++)
                        {
                            // Stroke pixels past the left or right edge are skipped above. The
                            // index check below only keeps writes inside the array.
                            var index = (y0 + j) * sizeX + x0 + i;

                            if (index <= upperBound && index >= lowerBound)
                            {
                                if (drawOverExistingPixel)
                                {
                                    map[index] = slopeColorRBG;
                                }
                                else
                                {
                                    if (map[index] == 0)
                                    {
                                        map[index] = slopeColorRBG;
                                    }
                                }
                            }
                        }
                    }
                }

                if (x0 == x1 && y0 == y1)
                {
                    break;
                }

                // Trace for (0,0) to (3,1): dx 3, dy -1, err 2. The walk visits (0,0), (1,0),
                // (2,1), (3,1); x steps when 2*err >= dy, and y steps when 2*err <= dx.
                int e2 = 2 * err;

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
