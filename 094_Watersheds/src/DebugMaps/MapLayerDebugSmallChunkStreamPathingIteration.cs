/*
 * Renders a debug image as an array of packed colours, sampling one small watershed chunk per grid
 * cell around the requested position to show main-stream pathing at a chosen iteration stage.
 * GenLayer derives the cell spacing and the chunk under the first cell. The local
 * GenerateStreamPathingIterationVectorMap then walks the grid, requesting each chunk at the
 * SmallMainStreamPathing stage. Each cell gets a stroke for its chunk type or stream membership,
 * then a line for its latest water-flow stage, coloured by terrain height and widened by damped
 * flow. Main-stream marks are queued and painted after the grid, above every flow line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.DebugMaps
{
    public class MapLayerDebugSmallChunkStreamPathingIteration : MapLayerBase
    {
        /// <summary>
        /// Captures every argument of one PlotLine call, so main-stream strokes can wait in a queue
        /// and be replayed after the grid loop.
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
        }
        private ICoreServerAPI _api;

        //variables for watershed vector map
        private WatershedGeneration _debugwatershedGeneration;
        /// <summary>
        /// For main-stream chunks, true swaps the iteration-stage stroke for the queued two-layer
        /// mark.
        /// </summary>
        private bool _drawFinalStreamPathInstead;
        /// <summary>
        /// Passed to TryGetStreams and fixed for the layer's lifetime, so each stage needs its own
        /// layer instance.
        /// </summary>
        public readonly int streamPathingIterationStage;
        //end variables for watershed vector map

        public MapLayerDebugSmallChunkStreamPathingIteration(long seed, ICoreServerAPI api, WatershedGeneration watershedGeneration, int streamPathingIterationStage, bool drawFinalStreamPathInstead) : base(seed)
        {
            _api = api;
            _debugwatershedGeneration = watershedGeneration;
            _drawFinalStreamPathInstead = drawFinalStreamPathInstead;
            this.streamPathingIterationStage = streamPathingIterationStage;
        }

        public override int[] GenLayer(int xCoord, int zCoord, int mapSizeX, int mapSizeZ)
        {
            // Parameters shadow the outer ones. pixelPadding is the pixel position of the first
            // cell and displayStep the pixel spacing between cells, and pixel (x, z) maps to chunk
            // offset (x / displayStep, z / displayStep) from initialChunkCoord.
            int[] GenerateStreamPathingIterationVectorMap(int mapSizeX, int mapSizeZ, int chunkBorderX, int chunkBorderZ, int pixelPadding, int displayStep, SmallChunkMapCoordinate initialChunkCoord)
            {
                int[] map = new int[mapSizeX * mapSizeZ];
                int grey = 170;
                //                           RGBA
                //                           RRGGBBAA
                int oceanRGB = ColorUtil.ColorFromRgba(0x79, 0x00, 0x02, 0xff);
                int riverDrain = ColorUtil.ColorFromRgba(0xc8, 0x64, 0x32, 0xff);
                var mainRGB = ColorUtil.ColorFromRgba(255, 180, 0, 255);
                var riverRGB = ColorUtil.ColorFromRgba(180, 0, 100, 255);

                Queue<PlotLineParams> lakeShorelinePlotLineParams = new Queue<PlotLineParams>();

                // With padding 16 and step 28, x takes the values 16, 44, …, 240. Integer division
                // turns these into chunk offsets 0 through 8, and the inclusive bound admits the
                // last column.
                for (int x = pixelPadding; x <= mapSizeX - pixelPadding; x += displayStep)
                {
                    for (int z = pixelPadding; z <= mapSizeZ - pixelPadding; z += displayStep)
                    {

                        var debugC = new SmallChunkMapCoordinate(x / displayStep, z / displayStep);  

                        SmallChunkMapCoordinate thisStreamC = initialChunkCoord + debugC;

                        if (thisStreamC.X < 0 || thisStreamC.Z < 0 || thisStreamC.X > chunkBorderX || thisStreamC.Z > chunkBorderZ)
                        {
                            //vector map draws a border of ocean chunks around the map, but in a shape - we don't want to do that work or draw that shape
                            continue;
                        }

                        //the real stream chunk
                        SmallWatershedChunk thisStreamsChunk = _debugwatershedGeneration.EnsureSmallChunkAtStage(thisStreamC.X, thisStreamC.Z, GenerationStage.SmallMainStreamPathing);
                        if (thisStreamsChunk == null)
                        {
                            continue;
                        }

                        // OUT_OF_BOUNDS cells are skipped, and drain cells get a square with no
                        // flow line. LAND, and any value not listed, leaves the switch and
                        // continues.
                        switch (thisStreamsChunk.Type)
                        {
                            case ChunkType.OUT_OF_BOUNDS:
                                continue;
                            case ChunkType.DRAIN:
                                // The stroke from (x, z) to (x + 1, z + 1) with radius displayStep
                                // / 2 paints two overlapping squares, about 30 by 30 pixels at a
                                // step of 28. Because it does not overdraw, it only fills pixels
                                // that are still 0.
                                PlotLine(map, mapSizeX, x, z, x + 1, z + 1, oceanRGB, displayStep / 2, false); //ocean colour bleeds over end of map a little, but want to show to user
                                continue;
                            case ChunkType.RIVER_DRAIN:
                                PlotLine(map, mapSizeX, x, z, x + 1, z + 1, riverDrain, displayStep / 2, false); //ocean colour bleeds over end of map a little, but want to show to user
                                continue;
                            case ChunkType.LAND:
                                //allow
                                break;
                        }

                        if (thisStreamsChunk.MainStreamPathingData == null)
                        {
                            continue;
                        }

                        //we want the main stream, or the streams that the main stream flows into
                        thisStreamsChunk.MainStreamPathingData.TryGetStreams(streamPathingIterationStage, out ConcurrentHashSet<SmallChunkMapCoordinate> thisStreamsChunkIterationStreams);

                        Nullable<SmallChunkMapCoordinate> streamMouthChunkCoord = null;
                        bool streamMouthChunkCoordIsMainStream = false;
                        // Takes the first influencing stream whose main-stream set contains this
                        // chunk. Its drain coordinate later seeds the core colour, so main-stream
                        // chunks of one drain share a colour.
                        foreach (var streamC in thisStreamsChunk.StreamsInfluencingThisChunk.Value)
                        {
                            var drainStream = _debugwatershedGeneration.chunkStorage.GetDrainChunksStream(streamC);
                            if (drainStream.MainStreamChunkCoordinatesContainer.Contains(thisStreamsChunk.Coordinate))
                            {
                                streamMouthChunkCoordIsMainStream = true;
                                streamMouthChunkCoord = drainStream.DrainCoordinate;
                                break;
                            }
                        }

                        // Queues an overdrawing wide stroke in mainRGB, then a core in the drain's
                        // colour on top of it. At a step of 28 their radii are 14 and 3. Painting
                        // them after the loop keeps later cells' flow lines from covering them.
                        if (_drawFinalStreamPathInstead && thisStreamsChunk.StreamsInfluencingThisChunk.Value != null && streamMouthChunkCoordIsMainStream)
                        {
                            int mainstreamColor = mainRGB;
                            lakeShorelinePlotLineParams.Enqueue(new PlotLineParams()
                            { 
                                Map = map, 
                                SizeX = mapSizeX, 
                                X0 = x, 
                                Y0 = z, 
                                X1 = x + 1, 
                                Y1 = z + 1, 
                                SlopeColorRGB = mainstreamColor, 
                                StrokeSize = displayStep / 2, 
                                DrawOverExistingPixel = true 
                            });
                            int mainstreamColorEnd = GenerateColor(streamMouthChunkCoord.Value.X, streamMouthChunkCoord.Value.Z);
                            
                            lakeShorelinePlotLineParams.Enqueue(new PlotLineParams()
                            { 
                                Map = map, 
                                SizeX = mapSizeX, 
                                X0 = x, 
                                Y0 = z, 
                                X1 = x + 1, 
                                Y1 = z + 1, 
                                SlopeColorRGB = mainstreamColorEnd, 
                                StrokeSize = displayStep / 8, 
                                DrawOverExistingPixel = true 
                            });
                        }
                        else if (thisStreamsChunkIterationStreams != null && thisStreamsChunkIterationStreams.Count != 0)
                        {
                            // This stroke does not overdraw, so pixels already coloured by earlier
                            // cells keep their colour.
                            int riverColor = riverRGB;
                            PlotLine(map, mapSizeX, x, z, x + 1, z + 1, riverColor, displayStep / 2, false);
                        }
                            
                        var waterFlow = thisStreamsChunk.WaterFlowData;
                        if (waterFlow == null || waterFlow.FlowStageCount <= 0)
                        {
                            continue;
                        }

                        var waterFlowStage = waterFlow.CurrentLastFlowStage;
                        if (waterFlowStage == null)
                        {
                            continue;
                        }

                        var waterFlowSlope = waterFlowStage.Slope;
                        double flow = waterFlowStage.Magnitude;
                        var dampedFlow = FlowMagnitudeDamping(flow);
                        int colorHue;
                        int terrainHeight = waterFlowSlope.Height; //surface height up to ~512
                        // Heights at or below sea level use 170 as the HSV hue instead of the
                        // height scale.
                        if (terrainHeight <= WatershedsMod.SeaLevel)
                        {
                            colorHue = grey;
                        }
                        else
                        {
                            double normalvalueMin = 0;
                            double normalvalueMax = 85; //blue end of hues
                            // The cap is MapSizeY - MapSizeY / 3 in integer arithmetic. With
                            // MapSizeY 256 that is 256 - 85 = 171, and any greater height is
                            // clamped to it.
                            double normalscaleMax = _api.WorldManager.MapSizeY - _api.WorldManager.MapSizeY / 3;
                            double normalscaleMin = WatershedsMod.SeaLevel;
                            
                            if (terrainHeight > normalscaleMax)
                            {
                                terrainHeight = _api.WorldManager.MapSizeY - _api.WorldManager.MapSizeY / 3;
                            }
                            if (terrainHeight < normalscaleMin)
                            {
                                terrainHeight = WatershedsMod.SeaLevel;
                            }

                            // Normalize takes scale max before scale min, so heights from sea
                            // level up to the cap map onto hues 85 down to 0. With a sea level of
                            // 110 and a cap of 171, a height of 140 gives 85 - 85 × 30 / 61 ≈
                            // 43.2, truncated to 43.
                            colorHue = (int)Normalize(terrainHeight, normalvalueMin, normalvalueMax, normalscaleMax, normalscaleMin);
                        }

                        int altWaterColour = ColorUtil.HsvToRgb(colorHue, 255, 255);
                        if (x < mapSizeX && z < mapSizeZ)
                        { map[(z * mapSizeX) + x] = altWaterColour; }

                        double waterFlowRadians = Math.PI * waterFlowSlope.DegreesAngle / 180;

                        // The line follows the negated slope vector at ten pixels per unit of
                        // magnitude, with the int cast truncating toward zero. Magnitude 1 at 0
                        // degrees gives an offset of (-10, 0); at 90 degrees it gives (0, -10).
                        int offsetX = -(int)(waterFlowSlope.Magnitude * Math.Cos(waterFlowRadians) * 10);
                        int offsetY = -(int)(waterFlowSlope.Magnitude * Math.Sin(waterFlowRadians) * 10);

                        double dampenedFlowMaxValue = 10; //basically zero flow - note that this is dampened, so these values are even much lower than they first seem
                        double dampenedFlowMinValue = 0;
                        double dampenedFlowMaxScale = 1000; //point at which both values above plateau
                        double dampenedFlowMinScale = 0; //zero value
                        // These arguments reduce Normalize to dampedFlow / 100. Flow 100 damps to
                        // about 398, giving stroke 3; flow 1000 gives 10; flow 10000 gives 25.
                        // Flows under about 3.2 give stroke 0.
                        int strokeSize = (int)Normalize(dampedFlow, dampenedFlowMaxValue, dampenedFlowMinValue, dampenedFlowMaxScale, dampenedFlowMinScale);

                        // Three passes build the line: a wide stroke in the height colour, then
                        // radius-1 zeros along the path, then a one-pixel line in the colour
                        // again. The result is a coloured core inside a band of 0 pixels. Since
                        // PlotLine treats 0 as empty when not overdrawing, later strokes from
                        // other cells can fill that band.
                        PlotLine(map, mapSizeX, x, z, x + offsetX, z + offsetY, altWaterColour, strokeSize, true);

                        //pixelate
                        PlotLine(map, mapSizeX, x, z, x + offsetX, z + offsetY, 0, 1, true);

                        //blur
                        PlotLine(map, mapSizeX, x, z, x + offsetX, z + offsetY, altWaterColour, 0, true);
                    }
                }

                //connect the final maps by drawing over it
                foreach (var heavyPlotLine in lakeShorelinePlotLineParams)
                {
                    // Replayed in enqueue order, so each chunk's core lands on its own wide stroke
                    // and both cover anything the loop painted.
                    PlotLine(heavyPlotLine.Map, heavyPlotLine.SizeX, heavyPlotLine.X0, heavyPlotLine.Y0, heavyPlotLine.X1, heavyPlotLine.Y1, heavyPlotLine.SlopeColorRGB, heavyPlotLine.StrokeSize, heavyPlotLine.DrawOverExistingPixel);
                }

                return map;
            }


            // World size in chunks of 32 blocks; cells whose chunk index is beyond this are
            // skipped.
            int mapChunkBorderX = _api.WorldManager.MapSizeX / 32;
            int mapChunkBorderZ = _api.WorldManager.MapSizeZ / 32;

            // potential values (divide by max dist)
            var stepCountPartial = mapSizeX / (Config.WatershedsConfigAccess.DEBUG_MAP_VECTOR_GRID_SIZE - 1);

            // figure out if we are overfull on X or Z - chunkvectormap is SQUARE, map is NOT square, so this is/was necessary
            var stepMin = stepCountPartial / 2;
            // Only mapSizeX drives the spacing, so rows reuse the column step. With mapSizeX 256
            // and a grid size of 9, the partial is 256 / 8 = 32, the padding 16 and the step (256
            // - 32) / 8 = 28.
            var stepMax = (mapSizeX - (stepMin * 2)) / (Config.WatershedsConfigAccess.DEBUG_MAP_VECTOR_GRID_SIZE - 1);

            // The middle chunk is shifted by minus half of (grid size - 1), rounded with
            // Math.Round's default to-even rule, to find the first cell's chunk. A grid size of 9
            // shifts by -4 on each axis, so offsets 0 to 8 cover the middle chunk ±4.
            var requestedRangeChunkCoordinate = new SmallChunkMapCoordinate(xCoord, zCoord);  

            //first, get the chunk coordinate of the Map's middle (these chunk coordinates can be negative)
            SmallChunkMapCoordinate mapMiddleChunkCoordinate = Mapping.WorldToMapChunkCoordinate(requestedRangeChunkCoordinate.X, requestedRangeChunkCoordinate.Z);

            //we want the center of our map to be the player's chunk - given this is an odd kind of viewport, we want to center it better, so we divide by 2 like so
            SmallChunkMapCoordinate centeringOffsetChunkCoordinate = new SmallChunkMapCoordinate(-(int)Math.Round((Config.WatershedsConfigAccess.DEBUG_MAP_VECTOR_GRID_SIZE - 1) / (double)2), -(int)Math.Round((Config.WatershedsConfigAccess.DEBUG_MAP_VECTOR_GRID_SIZE - 1) / (double)2));

            //for our SQUARE for loop, we want to draw vector stats around the center chunk - for instance, our hope is to display a 5x5 grid of chunks around the centre.
            SmallChunkMapCoordinate originChunkCoordinate = centeringOffsetChunkCoordinate + mapMiddleChunkCoordinate;

            //now we can generate our map chunks were using this border area to do that work we've already done

            int[] streamPathingIterationVectorMap = GenerateStreamPathingIterationVectorMap(mapSizeX, mapSizeZ, mapChunkBorderX, mapChunkBorderZ, stepMin, stepMax, originChunkCoordinate);

            return streamPathingIterationVectorMap;
        }

        /// <summary>
        /// Equals 1000 × (flow / 1000)^0.4, so flow 1000 stays 1000 while small flows are lifted:
        /// flow 10 becomes about 158.
        /// </summary>
        private static double FlowMagnitudeDamping(double flowToDampen)
        {
            double intensityReducer = 0.4; //0 is no relation to value, 1 is the greatest relation to value
            double powWithValue = 1000;
            double multWithValue = 1000;

            return Math.Pow(flowToDampen, intensityReducer) / Math.Pow(powWithValue, intensityReducer) * multWithValue;
        }


        /// <summary>
        /// Linearly maps value from [valueMin, valueMax] onto [scaleMin, scaleMax] with no
        /// clamping. A scaleMax below scaleMin inverts the direction, as the hue call does. Equal
        /// valueMax and valueMin make valueRange zero, which in double arithmetic gives an infinite
        /// or NaN result.
        /// </summary>
        private static double Normalize(double value, double scaleMax, double scaleMin, double valueMax, double valueMin)
        {
            double valueRange = valueMax - valueMin;
            double scaleRange = scaleMax - scaleMin;

            double normalizedvalue = ((scaleRange * (value - valueMin)) / valueRange) + scaleMin;

            return normalizedvalue;
        }

        /// <summary>
        /// Bresenham line that paints a square of side 2 × strokeSize + 1 at every step, so
        /// strokeSize 0 is one pixel. For (0,0) to (1,1): dx 1, dy -1, err 0, and the first step
        /// moves both axes, so two points are drawn before the loop ends.
        /// </summary>
        private static void PlotLine(int[] map, int sizeX, int x0, int y0, int x1, int y1, int slopeColorRBG, int strokeSize, bool drawOverExistingPixel)
        {
            int dx = Math.Abs(x1 - x0);
            int sx = x0 < x1 ? 1 : -1;

            int dy = -Math.Abs(y1 - y0);
            int sy = y0 < y1 ? 1 : -1;

            int err = dx + dy, e2; /* error value e_xy */
            var limit = map.GetUpperBound(0);
            var minimum = map.GetLowerBound(0);
            while (true)
            {
                // A centre point outside the tested range paints nothing, even where part of its
                // square would land on the image.
                if ((x0 >= 0) && (x0 < (sizeX)) && (y0 >= 0) && (y0 < (sizeX)))
                {
                    for (int j = -strokeSize; j <= strokeSize; j++)
                    {
                        for (int k = -strokeSize; k <= strokeSize; k++)
                        {
                            var index = (((y0 + k) * sizeX) + (x0 + j));
                            // Pixels of a stroke beyond the left or right edge are skipped, so
                            // they cannot wrap onto the next or previous row.
                            if (x0 + j >= 0 && x0 + j < sizeX && index <= limit && index >= minimum)
                            {
                                if (drawOverExistingPixel || map[index] == 0)
                                {
                                    map[index] = slopeColorRBG;
                                }
                            }
                        }

                    }
                }

                if (x0 == x1 && y0 == y1)
                {
                    break;
                }

                e2 = 2 * err;
                if (e2 >= dy)
                {   /* e_xy+e_x > 0 */
                    err += dy;
                    x0 += sx;
                }
                if (e2 <= dx)
                {   /* e_xy+e_y < 0 */
                    err += dx;
                    y0 += sy;
                }
            }
        }

        /// <summary>
        /// Mixes each seed with a multiply-add, which wraps in the default unchecked context, and
        /// shift-xor rounds, so the same pair always yields the same colour. R and G come from one
        /// seed each and B from their xor, and they are passed to ColorFromRgba in B, G, R order.
        /// </summary>
        public static int GenerateColor(int seed1, int seed2)
        {
            uint rng1 = (uint)(seed1 * 1103515245 + 12345);
            uint rng2 = (uint)(seed2 * 1103515245 + 12345);
            rng1 = (rng1 ^ (rng1 << 13)) ^ (rng1 >> 17) ^ (rng1 << 5);
            rng2 = (rng2 ^ (rng2 << 13)) ^ (rng2 >> 17) ^ (rng2 << 5);
            int R = (int)(rng1 % 256);
            int G = (int)(rng2 % 256);
            int B = (int)((rng1 ^ rng2) % 256);

            return ColorUtil.ColorFromRgba(B, G, R, 255);
        }
    }
}
