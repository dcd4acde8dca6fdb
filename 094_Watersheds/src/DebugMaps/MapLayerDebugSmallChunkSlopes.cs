/*
 * Draws a debug map of raw terrain slopes for small chunks on a sparse grid. The slopes are
 * sampled straight from the terrain sampler, not from stored watershed chunks. GenLayer sets the
 * pixel spacing and a starting chunk coordinate centred on the region. GenerateSlopeVectorMap asks
 * SmallSlopeSampleStage for each grid chunk's slope, colours the slope by height and marks the
 * sample pixel. It then has PlotLine draw a one-pixel line along the negated slope vector.
 */
using System;
using System.Collections.Concurrent;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Small;
using Watersheds.WorldGen.Terrain;

namespace Watersheds.DebugMaps
{
    public class MapLayerDebugSmallChunkSlopes : MapLayerBase
    {
        readonly ICoreServerAPI api;
        /// <summary>
        /// Terrain source handed to every slope sample; this layer reads no stored chunks.
        /// </summary>
        readonly GenTerraSampler terrainSampler;

        public MapLayerDebugSmallChunkSlopes(long seed, ICoreServerAPI api, GenTerraSampler terrainSampler) : base(seed)
        {
            this.api = api;
            this.terrainSampler = terrainSampler;
        }

        public override int[] GenLayer(int xCoord, int zCoord, int mapSizeX, int mapSizeZ)
        {
            // Highest accepted chunk coordinate per axis, world size over 32; the check below
            // includes it.
            var chunkBorderX = api.WorldManager.MapSizeX / 32;
            var chunkBorderZ = api.WorldManager.MapSizeZ / 32;

            // With a grid size of 17 on a 256-pixel map: displayStep 16, pixelPadding 8, pixelStep
            // 15, so pixels 8, 23, ... 248 become grid positions 0 to 16.
            var displayStep = WatershedsConfigAccess.DEBUG_MAP_VECTOR_GRID_SIZE - 1;
            int pixelPadding = mapSizeX / displayStep / 2;
            int pixelStep = (mapSizeX - pixelPadding * 2) / displayStep;

            var genRegion = new SmallChunkMapCoordinate(xCoord, zCoord);
            var worldChunkCoords = Mapping.WorldToMapChunkCoordinate(genRegion.X, genRegion.Z);
            // Starting round(displayStep/2) chunks back centres the grid on the region's chunk.
            var chunkPadding = new SmallChunkMapCoordinate(-(int)Math.Round(displayStep / 2.0), -(int)Math.Round(displayStep / 2.0));
            var sampleCoord = chunkPadding + worldChunkCoords;

            int[] generatedMap = GenerateSlopeVectorMap(mapSizeX, mapSizeZ, chunkBorderX,
                chunkBorderZ, pixelPadding, pixelStep, sampleCoord);

            return generatedMap;
        }

        int[] GenerateSlopeVectorMap(int mapSizeX, int mapSizeZ, int chunkBorderX, int chunkBorderZ,
            int pixelPadding, int displayStep, SmallChunkMapCoordinate initialChunkCoord)
        {
            int[] smallChunkVectorMap = new int[mapSizeX * mapSizeZ];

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
                        // A null result leaves that grid point undrawn.
                        var result = SmallSlopeSampleStage.TryGenerateRawChunkSlope(chunkSampleCoord, terrainSampler);

                        if (result != null)
                        {
                            var chunkSlope = result.Value.ChunkSlope;

                            double rangeMin = 0.0;
                            double rangeMax = 85.0;

                            double valueMin = api.WorldManager.MapSizeY - api.WorldManager.MapSizeY / 3;
                            double valueMax = WatershedsMod.SeaLevel;

                            int chunkSlopeYNorm;
                            int x = chunkSlope.Height;

                            // Heights at or below sea level get the fixed hue 170. Higher ones are
                            // capped at MapSizeY minus a third of MapSizeY before mapping.
                            if (x <= WatershedsMod.SeaLevel)
                            {
                                chunkSlopeYNorm = 170;
                            }
                            else
                            {
                                if (x > valueMin)
                                {
                                    x = api.WorldManager.MapSizeY - api.WorldManager.MapSizeY / 3;
                                }

                                if (x < valueMax)
                                {
                                    x = WatershedsMod.SeaLevel;
                                }

                                double valueRange = valueMin - valueMax;
                                double scaleRange = rangeMin - rangeMax;
                                // Evaluates -85 * (x - SeaLevel) / (cap - SeaLevel) + 85, giving
                                // 85 at sea level and 0 at the cap. With MapSizeY 256 the cap is
                                // 171; if sea level were 110, a height of 140 gives about 43.
                                double normValue = scaleRange * (x - valueMax) / valueRange + rangeMax;

                                chunkSlopeYNorm = (int)normValue;
                            }

                            int chunkSlopeRGB = ColorUtil.HsvToRgb(chunkSlopeYNorm, 255, 255);

                            if (i < mapSizeX && j < mapSizeZ)
                            {
                                smallChunkVectorMap[j * mapSizeX + i] = chunkSlopeRGB;
                            }

                            var angleRadians = (Math.PI * chunkSlope.DegreesAngle) / 180;

                            // The slope vector is scaled by 10, negated and truncated, so the line
                            // runs opposite to DegreesAngle; magnitude 1.5 at 90 degrees gives (0,
                            // -15).
                            var vectorLength = -(int)(chunkSlope.Magnitude * Math.Cos(angleRadians) * 10);
                            var vectorHeight = -(int)(chunkSlope.Magnitude * Math.Sin(angleRadians) * 10);

                            // The line overwrites, so where lines cross, the later sample's colour
                            // wins.
                            PlotLine(smallChunkVectorMap, mapSizeX, i, j, i + vectorLength, j + vectorHeight, chunkSlopeRGB);
                        }
                    }
                }
            }

            return smallChunkVectorMap;
        }

        /// <summary>
        /// https://bresenham.io/
        /// </summary>
        static void PlotLine(int[] map, int sizeX, int x0, int y0, int x1, int y1, int slopeColorRBG)
        {
            int dx = Math.Abs(x1 - x0);
            int sx = x0 < x1 ? 1 : -1;
            int dy = -Math.Abs(y1 - y0);
            int sy = y0 < y1 ? 1 : -1;

            int err = dx + dy;

            while (true)
            {
                // Points off the map are skipped but the walk goes on, so a line that leaves the
                // map is clipped.
                if (x0 >= 0 && x0 < sizeX && y0 >= 0 && y0 < sizeX)
                {
                    map[y0 * sizeX + x0] = slopeColorRBG;
                }

                if (x0 == x1 && y0 == y1)
                {
                    break;
                }

                // Trace for (0,0) to (3,1): dx 3, dy -1, err 2. The walk visits (0,0), (1,0),
                // (2,1), (3,1).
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
