/*
 * Draws a debug map that prints each small watershed chunk's last completed stage group as a
 * two-digit number in a 3x5 pixel font. GenLayer sets the grid spacing and a starting chunk
 * coordinate centred on the region. GenerateChunkNumberMap fills the map with a grey background
 * and looks each grid chunk up through WatershedGeneration. DrawNumber splits the text into two
 * digits, and DrawDigit stamps each digit's bitmap into the pixel array.
 */
using System;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.DebugMaps
{
    public class MapLayerDebugSmallChunkIterationNumbers : MapLayerBase
    {
        readonly ICoreServerAPI api;
        readonly WatershedGeneration watershedGeneration;

        public MapLayerDebugSmallChunkIterationNumbers(long seed, ICoreServerAPI api, WatershedGeneration watershedGeneration) : base(seed)
        {
            this.api = api;
            this.watershedGeneration = watershedGeneration;
        }

        /// <summary>
        /// Renders the number of the last completed stage group of each small chunk.
        /// </summary>
        public override int[] GenLayer(int xCoord, int zCoord, int mapSizeX, int mapSizeZ)
        {
            // Highest accepted chunk coordinate per axis, world size over 32; the test below
            // includes it.
            var chunkBorderX = api.WorldManager.MapSizeX / 32;
            var chunkBorderZ = api.WorldManager.MapSizeZ / 32;

            // The grid count is five times the configured size. With a size of 4: displayStep 19,
            // and on a 256-pixel map pixelPadding 256/19/2 = 6 and pixelStep (256-12)/19 = 12.
            // Samples sit at pixels 6, 18, ... 246, which are grid positions 0 to 20.
            var displayStep = (WatershedsConfigAccess.DEBUG_MAP_VECTOR_GRID_SIZE * 5) - 1;
            int pixelPadding = mapSizeX / displayStep / 2;
            int pixelStep = ((mapSizeX) - pixelPadding * 2) / displayStep;

            var genRegion = new SmallChunkMapCoordinate(xCoord, zCoord);
            var worldChunkCoords = Mapping.WorldToMapChunkCoordinate(genRegion.X, genRegion.Z);
            // Starting round(19/2) = 10 chunks back makes grid positions 0 to 20 cover the
            // region's chunk minus 10 through plus 10.
            var chunkPadding = new SmallChunkMapCoordinate(-(int)Math.Round(displayStep / 2.0), -(int)Math.Round(displayStep / 2.0));
            var sampleCoord = chunkPadding + worldChunkCoords;

            // pixelStep is passed into the displayStep parameter and serves as the pixel spacing.
            int[] generatedMap = GenerateChunkNumberMap(mapSizeX, mapSizeZ, chunkBorderX,
                chunkBorderZ, pixelPadding, pixelStep, sampleCoord);

            return generatedMap;
        }

        /// <summary>
        /// Generates chunk iteration number map.
        /// </summary>
        int[] GenerateChunkNumberMap(int mapSizeX, int mapSizeZ, int chunkBorderX, int chunkBorderZ,
            int pixelPadding, int displayStep, SmallChunkMapCoordinate initialChunkCoord)
        {
            int[] chunkNumberMap = new int[mapSizeX * mapSizeZ];
            int textColor = ColorUtil.ToRgba(255, 255, 255, 255);

            int backgroundColor = ColorUtil.ToRgba(50, 50, 50, 255);
            // Every pixel starts as background, so a cell with no found chunk stays plain grey.
            for (int i = 0; i < chunkNumberMap.Length; i++) chunkNumberMap[i] = backgroundColor;

            for (int i = pixelPadding; i <= mapSizeX - pixelPadding; i += displayStep)
            {
                for (int j = pixelPadding; j <= mapSizeZ - pixelPadding; j += displayStep)
                {
                    SmallChunkMapCoordinate chunkSamplePosition = new SmallChunkMapCoordinate(i / displayStep, j / displayStep);
                    SmallChunkMapCoordinate chunkSampleCoord = initialChunkCoord + chunkSamplePosition;

                    if (chunkSampleCoord.X < 0 || chunkSampleCoord.Z < 0 || chunkSampleCoord.X > chunkBorderX || chunkSampleCoord.Z > chunkBorderZ)
                    {
                        continue;
                    }
                    else
                    {
                        var findChunkResult = watershedGeneration.TryFindChunkWithCoordinates(chunkSampleCoord, out SmallWatershedChunk resultChunk);
                        if (findChunkResult == TryFindChunkResult.Found)
                        {
                            // D2 pads single digits with a zero, so 7 becomes "07" and both
                            // character reads in DrawNumber find a digit.
                            var chunkNblock = ((int)resultChunk.LastCompletedStageGroup).ToString("D2");

                            DrawNumber(chunkNumberMap, mapSizeX, i, j, chunkNblock, textColor);
                        }
                    }
                }
            }

            return chunkNumberMap;
        }

        /// <summary>
        /// Draws a 2-digit number using a 3x5 pixel bitmap representation of the digit
        /// </summary>
        static void DrawNumber(int[] map, int mapSizeX, int centerX, int centerZ, string numberText, int color)
        {
            // 3x5 bitmaps for digits 0-9
            // Each digit is represented as 15 bits (5 rows of 3 bits each)
            bool[,][] digitBitmaps = new bool[10, 1][]
            {
                // 0
                {new bool[]{true,true,true, true,false,true, true,false,true, true,false,true, true,true,true}},
                // 1
                {new bool[]{false,true,false, true,true,false, false,true,false, false,true,false, true,true,true}},
                // 2
                {new bool[]{true,true,true, false,false,true, true,true,true, true,false,false, true,true,true}},
                // 3
                {new bool[]{true,true,true, false,false,true, true,true,true, false,false,true, true,true,true}},
                // 4
                {new bool[]{true,false,true, true,false,true, true,true,true, false,false,true, false,false,true}},
                // 5
                {new bool[]{true,true,true, true,false,false, true,true,true, false,false,true, true,true,true}},
                // 6
                {new bool[]{true,true,true, true,false,false, true,true,true, true,false,true, true,true,true}},
                // 7
                {new bool[]{true,true,true, false,false,true, false,false,true, false,false,true, false,false,true}},
                // 8
                {new bool[]{true,true,true, true,false,true, true,true,true, true,false,true, true,true,true}},
                // 9
                {new bool[]{true,true,true, true,false,true, true,true,true, false,false,true, true,true,true}}
            };

            int tensDigit = int.Parse(numberText[0].ToString());
            int onesDigit = int.Parse(numberText[1].ToString());

            // Position: first digit at center-4, second digit at center
            int startX = centerX - 4;
            // Starting two rows up centres the five rows on the sample. The tens digit fills
            // columns centerX-4 to centerX-2, one column stays blank, and the ones digit fills
            // centerX to centerX+2.
            int startZ = centerZ - 2;

            // Draw first digit
            DrawDigit(map, mapSizeX, startX, startZ, digitBitmaps[tensDigit, 0], color);

            // Draw second digit
            DrawDigit(map, mapSizeX, startX + 4, startZ, digitBitmaps[onesDigit, 0], color);
        }

        /// <summary>
        /// Draws a single digit using its 3x5 pixel bitmap representation
        /// </summary>
        static void DrawDigit(int[] map, int mapSizeX, int startX, int startZ, bool[] digitBitmap, int color)
        {
            int width = 3;
            int height = 5;

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Flag index y*3+x walks the bitmap row by row; set flags overwrite the pixel,
                    // and clear flags leave the background.
                    if (digitBitmap[y * width + x])
                    {
                        int pixelX = startX + x;
                        int pixelZ = startZ + y;

                        // Pixels off the map are dropped one at a time, so a number near an edge
                        // is drawn in part.
                        if (pixelX >= 0 && pixelX < mapSizeX && pixelZ >= 0 && pixelZ < mapSizeX)
                        {
                            map[pixelZ * mapSizeX + pixelX] = color;
                        }
                    }
                }
            }
        }
    }
}
