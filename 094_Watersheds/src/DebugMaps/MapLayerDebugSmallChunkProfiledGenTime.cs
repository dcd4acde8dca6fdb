/*
 * Draws a debug map that colours each small watershed chunk on a sparse grid by the total time
 * recorded in its generation profile. GenLayer sets the pixel spacing and a starting chunk
 * coordinate centred on the region. GenerateFlowIterationVectorMap looks each grid chunk up
 * through WatershedGeneration and caps its profile total at 100. Normalize turns the capped time
 * into a hue, and PlotLine paints a filled square at the grid point. Pixels with no found chunk
 * stay 0.
 */
using System;
using System.Linq;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.DebugMaps
{
    public class MapLayerDebugSmallChunkProfiledGenTime : MapLayerBase
    {
        readonly ICoreServerAPI api;
        readonly WatershedGeneration watershedGeneration;

        public readonly int flowIterationStage;

        public MapLayerDebugSmallChunkProfiledGenTime(long seed, ICoreServerAPI api, WatershedGeneration watershedGeneration) : base(seed)
        {
            this.api = api;
            this.watershedGeneration = watershedGeneration;
        }

        public override int[] GenLayer(int xCoord, int zCoord, int mapSizeX, int mapSizeZ)
        {
            // Highest accepted chunk coordinate per axis, world size over 32, tested inclusively
            // below.
            var chunkBorderX = api.WorldManager.MapSizeX / 32;
            var chunkBorderZ = api.WorldManager.MapSizeZ / 32;

            // With a grid size of 17 on a 256-pixel map: displayStep 16, pixelPadding 8, pixelStep
            // 15. Samples at pixels 8, 23, ... 248 become grid positions 0 to 16.
            var displayStep = WatershedsConfigAccess.DEBUG_MAP_VECTOR_GRID_SIZE - 1;

            int pixelPadding = mapSizeX / displayStep / 2;
            int pixelStep = ((mapSizeX) - pixelPadding * 2) / displayStep;

            var genRegion = new SmallChunkMapCoordinate(xCoord, zCoord);
            var worldChunkCoords = Mapping.WorldToMapChunkCoordinate(genRegion.X, genRegion.Z);
            // Starting round(displayStep/2) chunks back centres the grid, giving chunks minus 8 to
            // plus 8 for displayStep 16.
            var chunkPadding = new SmallChunkMapCoordinate(-(int)Math.Round(displayStep / 2.0), -(int)Math.Round(displayStep / 2.0));
            var sampleCoord = chunkPadding + worldChunkCoords;

            // The generator receives pixelStep as displayStep and uses it as the pixel spacing.
            int[] generatedMap = GenerateFlowIterationVectorMap(mapSizeX, mapSizeZ, chunkBorderX,
                chunkBorderZ, pixelPadding, pixelStep, sampleCoord);

            return generatedMap;
        }


        /// <summary>
        /// x and y are the map width and height in pixels.
        /// </summary>
        int[] GenerateFlowIterationVectorMap(int x, int y, int chunkBorderX, int chunkBorderZ,
            int pixelPadding, int displayStep, SmallChunkMapCoordinate initialChunkCoord)
        {
            int[] smallChunkVectorMap = new int[x * y];

            for (int i = pixelPadding; i <= x - pixelPadding; i += displayStep)
            {
                for (int j = pixelPadding; j <= y - pixelPadding; j += displayStep)
                {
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
                            // Only OUT_OF_BOUNDS is skipped, and its continue moves to the next
                            // sample. LAND, DRAIN and RIVER_DRAIN all go on to the timing colour.
                            switch (resultChunk.Type)
                            {
                                case ChunkType.LAND:
                                    break;
                                case ChunkType.DRAIN:
                                    break;
                                case ChunkType.OUT_OF_BOUNDS:
                                    continue;
                                case ChunkType.RIVER_DRAIN:
                                    break;
                            }

                            var profileTime = resultChunk.Profile.GetTotalTime();
                            // Times are capped at 100 before scaling, matching the top of the
                            // scale below.
                            var limitTime = Math.Min(profileTime, 100);
                            // Maps a time of 0 to hue 90 and a time of 100 to hue 0, so every
                            // capped time stays within the 0..90 span.
                            var normalizedVal = (int)Normalize(limitTime, 90, 0, 0, 100);
                            var colorRGB = ColorUtil.HsvToRgb(normalizedVal, 255, 255);

                            // The diagonal with stroke radius displayStep/2 fills a square about
                            // one step wide. It does not overwrite, so pixels painted by an
                            // earlier sample keep their colour.
                            PlotLine(smallChunkVectorMap, x, i, j, i + 1, j + 1, colorRGB, displayStep / 2, false);
                        }
                    }
                }
            }

            

            return smallChunkVectorMap;
        }

        /// <summary>
        /// Returns (scaleMax - scaleMin) * (value - valueMin) / (valueMax - valueMin) + scaleMin,
        /// with no clamping. For the call above, this is 90 * (100 - time) / 100, so a time of 25
        /// gives 67.5, truncated to 67.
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
            // Bresenham setup: dy is kept negative so err = dx + dy balances both axes, and sx and
            // sy give the step directions.
            int dx = Math.Abs(x1 - x0);
            int sx = x0 < x1 ? 1 : -1;
            int dy = -Math.Abs(y1 - y0);
            int sy = y0 < y1 ? 1 : -1;

            int err = dx + dy;

            int upperBound = map.GetUpperBound(0);
            int lowerBound = map.GetLowerBound(0);

            while (true)
            {
                // Each point of the line, endpoints included, is stamped as a square of side
                // 2*strokeSize+1; points whose centre is off the map stamp nothing.
                if (x0 >= 0 && x0 < sizeX && y0 >= 0 && y0 < sizeX)
                {
                    for (int i = -strokeSize; i <= strokeSize; i++)
                    {
                        for (int j = -strokeSize; j <= strokeSize; j++)
                        {
                            // Stroke pixels past the left or right edge are skipped. The index
                            // check only keeps writes inside the array.
                            var index = (y0 + j) * sizeX + x0 + i;

                            if (x0 + i >= 0 && x0 + i < sizeX && index <= upperBound && index >= lowerBound)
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

                // Trace for (0,0) to (3,1): the walk visits (0,0), (1,0), (2,1), (3,1), with x
                // stepping when 2*err >= dy and y stepping when 2*err <= dx.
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
