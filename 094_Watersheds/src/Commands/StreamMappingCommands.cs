/*
 * Chat command handlers that let an admin inspect stream maps at the player's position. Each
 * instance handler checks for the admin or root privilege, converts the player's block position to
 * a small chunk coordinate (and a large one where needed), fetches that watershed chunk from the
 * mod's chunk storage and walks the drain coordinates of the streams influencing it. For each
 * stream map it finds, it saves a PNG, samples the map at the player's pixel, or appends a
 * profiling report. The decoration-prerequisites command runs both scales through the Analyze
 * helpers and OutputSampleResults. The static example handler renders a fixed hand-built system
 * and needs no mod state.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using OpenTK.Mathematics;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Watersheds.Config;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.StreamSystems.StreamMapping;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.Commands
{
    /// <summary>
    /// Instance handlers need the mod reference to reach chunk storage. The example-image handler
    /// is static and builds all of its data in memory, so it does not touch storage.
    /// </summary>
    public class StreamMappingCommands
    {
        /// <summary>
        /// Source of watershedGeneration.chunkStorage, which every instance command and both
        /// Analyze helpers read through. It is set once in the constructor and never replaced in
        /// this class.
        /// </summary>
        private readonly WatershedsMod watershedsMod; 

        public StreamMappingCommands(WatershedsMod watershedsMod) 
        { 
            this.watershedsMod = watershedsMod;
        }

        /// <summary>
        /// Builds a hand-made stream system around chunk (16000,16000) and renders it to
        /// example_stream_map.png, so the renderer can be checked without generated world data. The
        /// main path steps through eleven chunk sections in X and Z, and two tributaries join it.
        /// </summary>
        public static TextCommandResult CmdCreateExampleStreamMapImageInfo(TextCommandCallingArgs args)
        {
            // Privilege check repeated in every command: a player holding either admin or root
            // passes. A refusal is still returned as Success, so the caller sees only the message
            // and no failure status.
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") ||
                           args.Caller.Player.HasPrivilege("root");
            if (!isAdmin)
            {
                return TextCommandResult.Success("This command is for admins only.");
            }


            // Create example
            SmallChunkMapCoordinate worldPositionChunkCoordinate = new SmallChunkMapCoordinate(16000, 16000);

            // Both map dimensions are (MAX_STREAM_LENGTH*2+1)*32. For example, a MAX_STREAM_LENGTH
            // of 10 gives 21*32 = 672.
            SmallStreamCoordinateTransformer Transformer = new SmallStreamCoordinateTransformer(worldPositionChunkCoordinate, 
                (WatershedsConfigAccess.MAX_STREAM_LENGTH*2+1)*32, (WatershedsConfigAccess.MAX_STREAM_LENGTH * 2 + 1) * 32, WatershedsConfigAccess.MAX_STREAM_LENGTH,
                1);

            // Each main-path section stores a pixel position. To get it, the chunk index is scaled
            // by 32 into world coordinates and passed through the transformer, so chunk
            // (16003,16001) comes from world (512096, 512032). Consecutive entries differ by
            // exactly one step in X or Z.
            StreamChunkSection<SmallChunkMapCoordinate>[] MainStreamChunkPoints =
            {
                new(new SmallChunkMapCoordinate(16000,16000),0f,0.0, Transformer.WorldToPixelCoordinate(new WorldMapCoordinate(16000 * 32, 16000 * 32))),
                new(new SmallChunkMapCoordinate(16001,16000),0f,0.0, Transformer.WorldToPixelCoordinate(new WorldMapCoordinate(16001 * 32, 16000 * 32))),
                new(new SmallChunkMapCoordinate(16002,16000),0f,0.0, Transformer.WorldToPixelCoordinate(new WorldMapCoordinate(16002 * 32, 16000 * 32))),
                new(new SmallChunkMapCoordinate(16003,16000),0f,0.0, Transformer.WorldToPixelCoordinate(new WorldMapCoordinate(16003 * 32, 16000 * 32))),
                new(new SmallChunkMapCoordinate(16003,16001),0f,0.0, Transformer.WorldToPixelCoordinate(new WorldMapCoordinate(16003 * 32, 16001 * 32))),
                new(new SmallChunkMapCoordinate(16004,16001),0f,0.0, Transformer.WorldToPixelCoordinate(new WorldMapCoordinate(16004 * 32, 16001 * 32))),
                new(new SmallChunkMapCoordinate(16004,16002),0f,0.0, Transformer.WorldToPixelCoordinate(new WorldMapCoordinate(16004 * 32, 16002 * 32))),
                new(new SmallChunkMapCoordinate(16004,16003),0f,0.0, Transformer.WorldToPixelCoordinate(new WorldMapCoordinate(16004 * 32, 16003 * 32))),
                new(new SmallChunkMapCoordinate(16003,16003),0f,0.0, Transformer.WorldToPixelCoordinate(new WorldMapCoordinate(16003 * 32, 16003 * 32))),
                new(new SmallChunkMapCoordinate(16002,16003),0f,0.0, Transformer.WorldToPixelCoordinate(new WorldMapCoordinate(16002 * 32, 16003 * 32))),
                new(new SmallChunkMapCoordinate(16002,16004),0f,0.0, Transformer.WorldToPixelCoordinate(new WorldMapCoordinate(16002 * 32, 16004 * 32)))
            };

            // MainStreamMap receives the path as this set rather than as the array.
            ConcurrentHashSet<StreamChunkSection<SmallChunkMapCoordinate>> MainStreamPath = new ConcurrentHashSet<StreamChunkSection<SmallChunkMapCoordinate>>(MainStreamChunkPoints);

            MainStreamMap<SmallChunkMapCoordinate> MainStream = new MainStreamMap<SmallChunkMapCoordinate>(
                worldPositionChunkCoordinate,
                MainStreamPath,
                null,
                1);

            System.Collections.Generic.List<TributaryStream<SmallChunkMapCoordinate>> TributaryStreams = new();

            // Tributary sections pass null where the main path passes a pixel coordinate. The
            // first section is (16004,16001), which is also the sixth main-path section, and from
            // there the path runs towards larger X.
            StreamChunkSection<SmallChunkMapCoordinate>[] TribButaryStreamChunkPoints =
            {
                new(new SmallChunkMapCoordinate(16004,16001),0f,0.0, null),
                new(new SmallChunkMapCoordinate(16005,16001),0f,0.0, null),
                new(new SmallChunkMapCoordinate(16006,16001),0f,0.0, null),
                new(new SmallChunkMapCoordinate(16006,16000),0f,0.0, null),
                new(new SmallChunkMapCoordinate(16007,16000),0f,0.0, null)
            };

            // ConnectionPointChunk repeats the first entry of StreamPath, and IsValid is set
            // directly instead of being computed.
            TributaryStream<SmallChunkMapCoordinate> Tributary = new TributaryStream<SmallChunkMapCoordinate>()
            {
                ConnectionPointChunk = new SmallChunkMapCoordinate(16004,16001),
                StreamPath = TribButaryStreamChunkPoints.ToList(),
                IsValid = true
            };

            TributaryStreams.Add(Tributary);

            // The second tributary starts at (16002,16000), the third main-path section. It runs
            // towards smaller Z for two steps, then one step towards smaller X.
            StreamChunkSection<SmallChunkMapCoordinate>[] TarryrBanksStreamChunkPoints =
            {
                new(new SmallChunkMapCoordinate(16002,16000),0f,0.0, null),
                new(new SmallChunkMapCoordinate(16002,15999),0f,0.0, null),
                new(new SmallChunkMapCoordinate(16002,15998),0f,0.0, null),
                new(new SmallChunkMapCoordinate(16001,15998),0f,0.0, null)
            };

            TributaryStream<SmallChunkMapCoordinate> Tributary2 = new TributaryStream<SmallChunkMapCoordinate>()
            {
                ConnectionPointChunk = new SmallChunkMapCoordinate(16002,16000),
                StreamPath = TarryrBanksStreamChunkPoints.ToList(),
                IsValid = true
            };

            TributaryStreams.Add(Tributary2);

            // This is a default-constructed StreamSystem; the example hands its main stream and
            // tributaries to FromStreamSystem as separate arguments.
            StreamSystem<SmallChunkMapCoordinate> system = new StreamSystem<SmallChunkMapCoordinate>();

            SmallStreamMap StreamMap = SmallStreamMap.FromStreamSystem(system, MainStream, TributaryStreams);

            // The using block disposes the bitmap after saving. The relative file name resolves
            // against the process working directory, which the result message calls the game
            // directory, and each run writes to the same name.
            using (var image = StreamMap.RenderToImage()) image.Save("example_stream_map.png", ImageFormat.Png);

            return TextCommandResult.Success("Example StreamMap image created in game directory.");
        }

        /// <summary>
        /// Renders one PNG for each stream listed on the small chunk under the player, named
        /// stream_map_1.png, stream_map_2.png and so on.
        /// </summary>
        public TextCommandResult CmdCreateStreamMapImageInfo(TextCommandCallingArgs args)
        {
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") ||
                           args.Caller.Player.HasPrivilege("root");
            if (!isAdmin)
            {
                return TextCommandResult.Success("This command is for admins only.");
            }


            // Entity position is in blocks. The int casts truncate toward zero, so an X of -3.7
            // becomes -3 rather than -4.
            EntityPos pos = args.Caller.Player.Entity.Pos;
            int worldX = (int)pos.X;
            int worldZ = (int)pos.Z;

            // The small chunk coordinate is the storage key, passed to GetSmall as an (X, Z)
            // tuple. The null check below handles a chunk that is not stored.
            SmallChunkMapCoordinate worldChunkCoord = Mapping.WorldToMapChunkCoordinate(worldX, worldZ);
            SmallWatershedChunk smallChunk = watershedsMod.watershedGeneration.chunkStorage.GetSmall((worldChunkCoord.X, worldChunkCoord.Z));

            if (smallChunk == null)
            {
                return TextCommandResult.Success($"No chunk found at X:{worldChunkCoord.X},Z:{worldChunkCoord.Z}.");
            }

            // Only a null set ends the command here. An empty set falls through, saves nothing and
            // still reports that images were created.
            if (smallChunk.StreamsInfluencingThisChunk.Value == null)
            {
                return TextCommandResult.Success($"No stream on chunk at X:{worldChunkCoord.X},Z:{worldChunkCoord.Z}.");
            }

            int imageNumber = 1;
            // Each entry is the drain coordinate of one stream influencing this chunk, and it
            // doubles as the stream-map cache key.
            foreach (var streamCoordinate in smallChunk.StreamsInfluencingThisChunk.Value)
            {
                // .Result waits synchronously for the lookup task, so the command returns only
                // after every listed map has been resolved to a map or null.
                SmallStreamMap? streamMap = watershedsMod.watershedGeneration.chunkStorage.GetCachedStreamMapAsync(streamCoordinate).Result;
                if (streamMap != null)
                {
                    using (var image = streamMap.RenderToImage()) image.Save($"stream_map_{imageNumber}.png", ImageFormat.Png);
                    // Only saved maps advance the counter, so file numbers stay contiguous even
                    // when some maps are missing.
                    imageNumber++;
                }
            }

            return TextCommandResult.Success("StreamMap image(s) for the stream(s) on the chunk at your position created in game directory.");
        }

        /// <summary>
        /// Samples each stream map influencing the player's chunk at the player's block. For each
        /// stream it lists the sampled region, distances, displacements, widths, opacities and
        /// modifiers as one block of text.
        /// </summary>
        public TextCommandResult CmdStreamMapInfo(TextCommandCallingArgs args)
        {
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") ||
                           args.Caller.Player.HasPrivilege("root");
            if (!isAdmin)
            {
                return TextCommandResult.Success("This command is for admins only.");
            }

            EntityPos pos = args.Caller.Player.Entity.Pos;
            int worldX = (int)pos.X;
            int worldZ = (int)pos.Z;

            SmallChunkMapCoordinate worldChunkCoord = Mapping.WorldToMapChunkCoordinate(worldX, worldZ);
            SmallWatershedChunk smallChunk = watershedsMod.watershedGeneration.chunkStorage.GetSmall((worldChunkCoord.X, worldChunkCoord.Z));

            if (smallChunk == null)
            {
                return TextCommandResult.Success($"No chunk found at X:{worldChunkCoord.X},Z:{worldChunkCoord.Z}.");
            }

            if (smallChunk.StreamsInfluencingThisChunk.Value == null)
            {
                return TextCommandResult.Success($"No stream on chunk at X:{worldChunkCoord.X},Z:{worldChunkCoord.Z}.");
            }

            // Uses the truncated integers, not the fractional entity position, so every point
            // within one block gives the same sample.
            WorldMapCoordinate worldCoord = new WorldMapCoordinate(worldX, worldZ);

            // Text from each stream is appended in turn. If the string is still empty after the
            // loop, no listed stream produced a map.
            string output = "";
            foreach (var streamCoordinate in smallChunk.StreamsInfluencingThisChunk.Value)
            {
                SmallStreamMap? streamMap = watershedsMod.watershedGeneration.chunkStorage.GetCachedStreamMapAsync(streamCoordinate).Result;
                if (streamMap != null)
                {
                    // Convert world position to pixel position
                    var pixelCoord = streamMap.coordinateTransformer.WorldToPixelCoordinate(worldCoord);
                    // A position outside this stream's map ends the whole command with this
                    // message, even if more streams remain in the list.
                    if (!pixelCoord.HasValue)
                    {
                        return TextCommandResult.Success($"Position X:{worldX},Z:{worldZ} is outside the stream map bounds.");
                    }

                    // Sample the stream data at this pixel
                    StreamMapSampleWithStream<SmallChunkMapCoordinate> sample = streamMap.SampleAtPoint(pixelCoord.Value);

                    // Calculate width factor for display
                    int maxLength = WatershedsConfigAccess.MAX_STREAM_LENGTH;
                    // WidthFactor is read directly from the sample; the display label further down
                    // describes 0.0 as the source end.
                    float width_factor = sample.WidthFactor;

                    // Build info string
                    string layerInfo = $"Region: {sample.streamLayer}";
                    string treamletNumberInfo = $"Tributary streams: {streamMap.TributaryStreamCount}";
                    string curveLineInfo = "";
                    // nearestPointOnCurveLine is nullable. When it is null, this entry stays empty
                    // and shows up as a blank row in the output.
                    if (sample.nearestPointOnCurveLine != null)
                    {
                        curveLineInfo = $"Nearest point on stream center: X:{sample.nearestPointOnCurveLine.Value.X},Z:{sample.nearestPointOnCurveLine.Value.Z}";
                    }
                    string distanceInfo = $"Distance from stream center: {sample.blockDistanceFromCentreStreamLine:F2} blocks";
                    string heightDisplacementInfo = $"Height displacement: {sample.totalHeightDisplacement:F2} blocks";
                    string maskedHeightDisplacementInfo = $"Slope-based displacement: {sample.slopeBasedDisplacement:F2} blocks (curve point #{sample.nearestCurvePointIndex})";
                    string regionDisplacementInfo = $"Region-based displacement: {sample.regionBasedDisplacement:F2}";
                        
                    // The default text stays unless the sampled stream has a pool-depth array and
                    // the nearest curve-point index lies inside it. The checks reject both
                    // negative indices and indices past the end.
                    string poolDepthBoostInfo = "Pool depth boost: N/A (disabled or no data)";
                    if (sample.SampledStream != null && 
                        sample.SampledStream.CurvePointPoolDepths != null && 
                        sample.nearestCurvePointIndex >= 0 && 
                        sample.nearestCurvePointIndex < sample.SampledStream.CurvePointPoolDepths.Length)
                    {
                        float poolDepthBoost = sample.SampledStream.CurvePointPoolDepths[sample.nearestCurvePointIndex];
                        // The displayed boost scales the stored depth by bed opacity and by the
                        // inverse of the mouth fade. For example, raw 2.0, bedAlpha 0.5 and
                        // streamMouthFade 0.2 give 2.0 * 0.5 * 0.8 = 0.80 blocks, and a mouth fade
                        // of 1 reduces it to zero.
                        float calculatedPoolDepthBoost = poolDepthBoost * sample.bedAlpha * (1f - sample.streamMouthFade);
                        poolDepthBoostInfo = $"Pool depth boost: {calculatedPoolDepthBoost:F2} blocks (raw: {poolDepthBoost:F2}, scaled by bed alpha & mouth fade)";
                    }
                    
                    // Add raw terrain height information for debugging pool generation
                    string terrainHeightDebugInfo = $"Curve point terrain heights - Raw: ";
                    // Needs a stream and a non-negative index. Each array is then bounds-checked
                    // on its own, and a missing or short array leaves its value at 0 instead of
                    // dropping the line. Without a stream, the line ends after "Raw: ".
                    if (sample.SampledStream != null && sample.nearestCurvePointIndex >= 0)
                    {
                        float rawHeight = 0f;
                        float smoothedDiff = 0f;
                        
                        if (sample.SampledStream.CurvePointRawTerrainHeights != null && 
                            sample.nearestCurvePointIndex < sample.SampledStream.CurvePointRawTerrainHeights.Length)
                        {
                            rawHeight = sample.SampledStream.CurvePointRawTerrainHeights[sample.nearestCurvePointIndex];
                        }
                        
                        if (sample.SampledStream.CurvePointSmoothedHeightDifferences != null && 
                            sample.nearestCurvePointIndex < sample.SampledStream.CurvePointSmoothedHeightDifferences.Length)
                        {
                            smoothedDiff = sample.SampledStream.CurvePointSmoothedHeightDifferences[sample.nearestCurvePointIndex];
                        }
                        
                        terrainHeightDebugInfo += $"{rawHeight:F1}, Smoothed difference: {smoothedDiff:F2}";
                    }
                    
                    // Add meandering-aware streambed width info at this curve point (if available)
                    string bedWidthInfo = "Calculated streambed width at curve point: N/A";
                    // Recomputes the bed width at the nearest curve point from config values. A
                    // result is shown only when both ChunkPoints and CurvePoints are non-empty;
                    // otherwise the N/A text remains.
                    if (sample.SampledStream != null && sample.nearestCurvePointIndex >= 0)
                    {
                        // Determine if this is a tributary or main stream
                        bool isTributary = sample.SampledStream is TributaryStreamMap<SmallChunkMapCoordinate>;
                        
                        // Calculate streambed width at this specific curve point
                        int curvePointCount = sample.SampledStream.ChunkPoints?.Length ?? 0;
                        // Tributary maps use the tributary width and minimum constants. Every
                        // other SampledStream type uses the main-stream constants.
                        float widthAtAnchor = isTributary 
                            ? WatershedsConfigAccess.TRIBUTARY_STREAM_BED_WIDTH_AT_ANCHOR
                            : WatershedsConfigAccess.MAIN_STREAM_BED_WIDTH_AT_ANCHOR;
                        float minWidth = isTributary 
                            ? WatershedsConfigAccess.TRIBUTARY_STREAM_MINIMUM_BED_WIDTH
                            : WatershedsConfigAccess.MAIN_STREAM_MINIMUM_BED_WIDTH;
                        
                        // Calculate curve spacing
                        int pixelsPerChunk = sample.SampledStream.ChunkSize / 32;
                        // pixelsPerChunk is integer division of ChunkSize by 32, so a ChunkSize of
                        // 96 gives 3. curveSpacing divides the configured anchor length by that
                        // value, so an anchor length of 6 gives 2.0.
                        float curveSpacing = (float)WatershedsConfigAccess.STREAM_SCALING_ANCHOR_LENGTH / pixelsPerChunk;
                        
                        // Get actual number of curve points
                        int actualCurvePointCount = sample.SampledStream.CurvePoints?.Length ?? 0;
                        
                        // Both counts must be positive; this keeps the spacing below from being
                        // zero and the padded chunk count meaningful.
                        if (actualCurvePointCount > 0 && curvePointCount > 0)
                        {
                            // Spreads the curve points over the chunk points plus two. For
                            // example, 120 curve points and 10 chunk points give 120 / 12 = 10
                            // curve points per chunk step.
                            float chunkPointSpacing = (float)actualCurvePointCount / (float)(curvePointCount + 2);
                            // Converts the curve-point index into chunk steps: index 30 with a
                            // spacing of 10 gives 3.
                            float curveProgress = sample.nearestCurvePointIndex / chunkPointSpacing;
                            // Counts back from the end of the padded count, so 12 - 3 = 9 and
                            // larger indices give smaller distances.
                            float curveDistanceFromMouth = curvePointCount + 2 - curveProgress;
                            // Expresses that distance in anchor lengths: 9 / curveSpacing 2.0 =
                            // 4.5.
                            float anchorLengths = curveDistanceFromMouth / curveSpacing;
                            
                            // Calculate streambed width at this curve point
                            float streambedWidthAtPoint = minWidth + (widthAtAnchor - minWidth) * anchorLengths;
                            // Width grows linearly from the minimum by (anchor width - minimum)
                            // per anchor length. With a minimum of 2 and an anchor width of 4, 4.5
                            // anchor lengths give 2 + 2 * 4.5 = 11. The Max clamp keeps the result
                            // at or above the minimum, for example when the anchor width is
                            // smaller than the minimum.
                            streambedWidthAtPoint = Math.Max(minWidth, streambedWidthAtPoint);
                            
                            bedWidthInfo = $"Streambed width at curve point: {streambedWidthAtPoint:F2} blocks (used for meandering wavelength/amplitude)";
                        }
                    }
                    
                    string influenceInfo = $"Stream Influence at point: {sample.streamInfluenceOnTerrain}";
                    string widthInfo = $"Stream width factor: {width_factor:F3} (0.0=source, varies by stream length)";
                    string bedAlphaInfo = $"Bed opacity at point: {sample.bedAlpha}";
                    string bankAlphaInfo = $"Bank opacity at point: {sample.bankAlpha}";
                    string valleyAlphaInfo = $"Valley opacity at point: {sample.valleyAlpha}";
                    string streamMouthAlphaInfo = $"Stream mouth opacity at point: {sample.streamMouthFade}";
                    string bedModifierInfo = $"Bed influence modifier: {sample.bedInfluenceModifier}.";
                    string bankModifierInfo = $"Bank influence modifier: {sample.bankInfluenceModifier}.";
                    string nearestBankInfo = $"Nearest bank positions: left: {sample.nearestLeftBankPoint} right: {sample.nearestRightBankPoint}.";
                                   
                    // Lines are joined with \n in a fixed order, and the curve-line entry may be a
                    // blank row. Each stream's block starts with a header naming the sampled block
                    // position.
                    output += $"Stream map info for position X:{worldX},Z:{worldZ}:" +
                        $"\n{layerInfo}" +
                        $"\n{treamletNumberInfo}" +
                        $"\n{curveLineInfo}" +
                        $"\n{distanceInfo}" +
                        $"\n{heightDisplacementInfo}" +
                        $"\n{regionDisplacementInfo}" +
                        $"\n{maskedHeightDisplacementInfo}" +
                        $"\n{poolDepthBoostInfo}" +
                        $"\n{terrainHeightDebugInfo}" +
                        $"\n{bedWidthInfo}" +
                        $"\n{influenceInfo}" +
                        $"\n{widthInfo}" +
                        $"\n{bedAlphaInfo}" +
                        $"\n{bankAlphaInfo}" +
                        $"\n{valleyAlphaInfo}" +
                        $"\n{streamMouthAlphaInfo}" +
                        $"\n{bedModifierInfo}" +
                        $"\n{bankModifierInfo}" +
                        $"\n{nearestBankInfo}";
                }
            }

            // Reached when every listed stream's map lookup returned null, or when the list was
            // empty.
            if (output == "")
            {
                output = "No stream on this chunk.";
            }

            return TextCommandResult.Success(output);
        }

        /// <summary>
        /// Prints each influencing stream's profiling report. When there is no report, it prints a
        /// note saying whether the map exists without profiling data or is missing from the cache.
        /// </summary>
        public TextCommandResult CmdStreamProfile(TextCommandCallingArgs args)
        {
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") ||
                           args.Caller.Player.HasPrivilege("root");
            if (!isAdmin)
            {
                return TextCommandResult.Success("This command is for admins only.");
            }

            EntityPos pos = args.Caller.Player.Entity.Pos;
            int worldX = (int)pos.X;
            int worldZ = (int)pos.Z;

            SmallChunkMapCoordinate worldChunkCoord = Mapping.WorldToMapChunkCoordinate(worldX, worldZ);
            SmallWatershedChunk? smallChunk = watershedsMod.watershedGeneration.chunkStorage.GetSmall((worldChunkCoord.X, worldChunkCoord.Z));

            if (smallChunk == null)
            {
                return TextCommandResult.Success($"No watershed data found for chunk ({worldChunkCoord.X}, {worldChunkCoord.Z})");
            }

            if (smallChunk.StreamsInfluencingThisChunk.Value == null)
            {
                return TextCommandResult.Success($"No streams influence chunk ({worldChunkCoord.X}, {worldChunkCoord.Z})");
            }

            string output = $"Stream Profiling Data for chunk ({worldChunkCoord.X}, {worldChunkCoord.Z}):\n";
            // The count comes from the same set the loop walks, so it matches the number of
            // sections below; an empty set prints zero and no sections.
            output += $"Streams affecting this chunk: {smallChunk.StreamsInfluencingThisChunk.Value.Count}\n\n";

            int streamIndex = 1;
            foreach (var streamCoordinate in smallChunk.StreamsInfluencingThisChunk.Value)
            {
                SmallStreamMap? streamMap = watershedsMod.watershedGeneration.chunkStorage.GetCachedStreamMapAsync(streamCoordinate).Result;
                
                // Each stream has three possible outcomes: a map with profiling, a map without it,
                // or no map. The index advances in all three, so stream numbers here match list
                // positions, unlike the image commands.
                if (streamMap != null && streamMap.Profiling != null)
                {
                    output += $"=== Stream #{streamIndex} ===\n";
                    output += streamMap.Profiling.GetProfilingReport();
                    output += "\n\n";
                }
                else if (streamMap != null)
                {
                    output += $"=== Stream #{streamIndex} ===\n";
                    output += $"  Drain at ({streamCoordinate.X}, {streamCoordinate.Z})\n";
                    output += "  No profiling data available (stream may have been generated before profiling was added)\n\n";
                }
                else
                {
                    output += $"=== Stream #{streamIndex} ===\n";
                    output += $"  Drain at ({streamCoordinate.X}, {streamCoordinate.Z})\n";
                    output += "  Stream map not in cache\n\n";
                }
                
                streamIndex++;
            }

            return TextCommandResult.Success(output);
        }

        /// <summary>
        /// Large-scale version of the image command. The player's small chunk is converted to a
        /// large chunk coordinate, and each large stream's map is saved as large_stream_map_N.png.
        /// </summary>
        public TextCommandResult CmdCreateLargeStreamMapImageInfo(TextCommandCallingArgs args)
        {
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") ||
                           args.Caller.Player.HasPrivilege("root");
            if (!isAdmin)
            {
                return TextCommandResult.Success("This command is for admins only.");
            }

            EntityPos pos = args.Caller.Player.Entity.Pos;
            int worldX = (int)pos.X;
            int worldZ = (int)pos.Z;

            SmallChunkMapCoordinate worldChunkCoord = Mapping.WorldToMapChunkCoordinate(worldX, worldZ);
            // ToLargeChunkCoordinate turns the small chunk coordinate into a large one, and large
            // chunk storage is keyed by that (X, Z) pair.
            LargeChunkMapCoordinate largeChunkCoord = worldChunkCoord.ToLargeChunkCoordinate();
            LargeWatershedChunk? largeChunk = watershedsMod.watershedGeneration.chunkStorage.GetLarge((largeChunkCoord.X, largeChunkCoord.Z));

            if (largeChunk == null)
            {
                return TextCommandResult.Success($"No large chunk found at X:{largeChunkCoord.X},Z:{largeChunkCoord.Z}.");
            }

            if (largeChunk.LargeStreamsInfluencingThisChunk.Value == null)
            {
                return TextCommandResult.Success($"No large stream on chunk at X:{largeChunkCoord.X},Z:{largeChunkCoord.Z}.");
            }

            int imageNumber = 1;
            foreach (var streamCoordinate in largeChunk.LargeStreamsInfluencingThisChunk.Value)
            {
                // The large-map cache takes a plain (X, Z) tuple, whereas the small-map cache
                // takes the coordinate object itself.
                LargeStreamMap? streamMap = watershedsMod.watershedGeneration.chunkStorage.GetCachedLargeStreamMapAsync((streamCoordinate.X, streamCoordinate.Z)).Result;
                if (streamMap != null)
                {
                    using (var image = streamMap.RenderToImage()) image.Save($"large_stream_map_{imageNumber}.png", ImageFormat.Png);
                    imageNumber++;
                }
            }

            // imageNumber starts at 1 and advances only for each saved image, so imageNumber - 1
            // is the number of files written, and 0 when no map was found.
            return TextCommandResult.Success($"Large StreamMap image(s) for the large stream(s) on the chunk at your position created in game directory. Total: {imageNumber - 1}");
        }

        /// <summary>
        /// Large-scale counterpart of CmdStreamMapInfo. It reports the same sample fields except
        /// the terrain-height and bed-width lines, and it adds a scale line.
        /// </summary>
        public TextCommandResult CmdLargeStreamMapInfo(TextCommandCallingArgs args)
        {
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") ||
                           args.Caller.Player.HasPrivilege("root");
            if (!isAdmin)
            {
                return TextCommandResult.Success("This command is for admins only.");
            }

            EntityPos pos = args.Caller.Player.Entity.Pos;
            int worldX = (int)pos.X;
            int worldZ = (int)pos.Z;

            SmallChunkMapCoordinate worldChunkCoord = Mapping.WorldToMapChunkCoordinate(worldX, worldZ);
            LargeChunkMapCoordinate largeChunkCoord = worldChunkCoord.ToLargeChunkCoordinate();
            LargeWatershedChunk? largeChunk = watershedsMod.watershedGeneration.chunkStorage.GetLarge((largeChunkCoord.X, largeChunkCoord.Z));

            if (largeChunk == null)
            {
                return TextCommandResult.Success($"No large chunk found at X:{largeChunkCoord.X},Z:{largeChunkCoord.Z}.");
            }

            if (largeChunk.LargeStreamsInfluencingThisChunk.Value == null)
            {
                return TextCommandResult.Success($"No large stream on chunk at X:{largeChunkCoord.X},Z:{largeChunkCoord.Z}.");
            }

            WorldMapCoordinate worldCoord = new WorldMapCoordinate(worldX, worldZ);

            string output = "";
            foreach (var streamCoordinate in largeChunk.LargeStreamsInfluencingThisChunk.Value)
            {
                LargeStreamMap? streamMap = watershedsMod.watershedGeneration.chunkStorage.GetCachedLargeStreamMapAsync((streamCoordinate.X, streamCoordinate.Z)).Result;
                if (streamMap != null)
                {
                    // Convert world position to pixel position
                    var pixelCoord = streamMap.coordinateTransformer.WorldToPixelCoordinate(worldCoord);
                    // As in the small command, the first stream map that does not contain the
                    // position ends the command.
                    if (!pixelCoord.HasValue)
                    {
                        return TextCommandResult.Success($"Position X:{worldX},Z:{worldZ} is outside the large stream map bounds.");
                    }

                    // Sample the stream data at this pixel
                    StreamMapSampleWithStream<LargeChunkMapCoordinate> sample = streamMap.SampleAtPoint(pixelCoord.Value);

                    // Calculate width factor for display
                    float width_factor = sample.WidthFactor;

                    // Build info string
                    string scaleInfo = $"Stream Scale: LARGE (64x64 chunks)";
                    string layerInfo = $"Region: {sample.streamLayer}";
                    string treamletNumberInfo = $"Tributary streams: {streamMap.TributaryStreamCount}";
                    string curveLineInfo = "";
                    if (sample.nearestPointOnCurveLine != null)
                    {
                        curveLineInfo = $"Nearest point on stream center: X:{sample.nearestPointOnCurveLine.Value.X},Z:{sample.nearestPointOnCurveLine.Value.Z}";
                    }
                    string distanceInfo = $"Distance from stream center: {sample.blockDistanceFromCentreStreamLine:F2} blocks";
                    string heightDisplacementInfo = $"Height displacement: {sample.totalHeightDisplacement:F2} blocks";
                    string maskedHeightDisplacementInfo = $"Slope-based displacement: {sample.slopeBasedDisplacement:F2} blocks (curve point #{sample.nearestCurvePointIndex})";
                    string regionDisplacementInfo = $"Region-based displacement: {sample.regionBasedDisplacement:F2}";
                        
                    string poolDepthBoostInfo = "Pool depth boost: N/A (disabled or no data)";
                    if (sample.SampledStream != null && 
                        sample.SampledStream.CurvePointPoolDepths != null && 
                        sample.nearestCurvePointIndex >= 0 && 
                        sample.nearestCurvePointIndex < sample.SampledStream.CurvePointPoolDepths.Length)
                    {
                        float poolDepthBoost = sample.SampledStream.CurvePointPoolDepths[sample.nearestCurvePointIndex];
                        // Uses the same display formula as the small command: stored depth times
                        // bedAlpha times (1 - streamMouthFade).
                        float calculatedPoolDepthBoost = poolDepthBoost * sample.bedAlpha * (1f - sample.streamMouthFade);
                        poolDepthBoostInfo = $"Pool depth boost: {calculatedPoolDepthBoost:F2} blocks (raw: {poolDepthBoost:F2}, scaled by bed alpha & mouth fade)";
                    }
                    
                    string influenceInfo = $"Stream Influence at point: {sample.streamInfluenceOnTerrain}";
                    string widthInfo = $"Stream width factor: {width_factor:F3} (0.0=source, varies by stream length)";
                    string bedAlphaInfo = $"Bed opacity at point: {sample.bedAlpha}";
                    string bankAlphaInfo = $"Bank opacity at point: {sample.bankAlpha}";
                    string valleyAlphaInfo = $"Valley opacity at point: {sample.valleyAlpha}";
                    string streamMouthAlphaInfo = $"Stream mouth opacity at point: {sample.streamMouthFade}";
                    string bedModifierInfo = $"Bed influence modifier: {sample.bedInfluenceModifier}";
                    string bankModifierInfo = $"Bank influence modifier: {sample.bankInfluenceModifier}";
                    string nearestBankInfo = $"Nearest bank positions: left: {sample.nearestLeftBankPoint} right: {sample.nearestRightBankPoint}";
                                   
                    output += $"Large stream map info for position X:{worldX},Z:{worldZ}:" +
                        $"\n{scaleInfo}" +
                        $"\n{layerInfo}" +
                        $"\n{treamletNumberInfo}" +
                        $"\n{curveLineInfo}" +
                        $"\n{distanceInfo}" +
                        $"\n{heightDisplacementInfo}" +
                        $"\n{regionDisplacementInfo}" +
                        $"\n{maskedHeightDisplacementInfo}" +
                        $"\n{poolDepthBoostInfo}" +
                        $"\n{influenceInfo}" +
                        $"\n{widthInfo}" +
                        $"\n{bedAlphaInfo}" +
                        $"\n{bankAlphaInfo}" +
                        $"\n{valleyAlphaInfo}" +
                        $"\n{streamMouthAlphaInfo}" +
                        $"\n{bedModifierInfo}" +
                        $"\n{bankModifierInfo}" +
                        $"\n{nearestBankInfo}";
                }
            }

            // Same fallback as the small command, used when no large map produced any text.
            if (output == "")
            {
                output = "No large stream on this chunk.";
            }

            return TextCommandResult.Success(output);
        }

        /// <summary>
        /// Checks the small scale and then the large scale, reporting storage presence, the storage
        /// reference, influencing streams and per-stream samples, and ends with a summary. A
        /// missing piece writes a line and the walk continues, so a single call shows every stage
        /// that fails.
        /// </summary>
        public TextCommandResult CmdDecorationPrerequisites(TextCommandCallingArgs args)
        {
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") ||
                           args.Caller.Player.HasPrivilege("root");
            if (!isAdmin)
            {
                return TextCommandResult.Success("This command is for admins only.");
            }

            EntityPos pos = args.Caller.Player.Entity.Pos;
            int worldX = (int)pos.X;
            int worldZ = (int)pos.Z;

            SmallChunkMapCoordinate worldChunkCoord = Mapping.WorldToMapChunkCoordinate(worldX, worldZ);
            // Both scales come from the same small chunk coordinate, so the small and large checks
            // describe the same player position.
            LargeChunkMapCoordinate largeChunkCoord = worldChunkCoord.ToLargeChunkCoordinate();

            System.Text.StringBuilder output = new System.Text.StringBuilder();
            output.AppendLine("=== Decoration Prerequisites Debug ===");
            output.AppendLine($"World Position: X:{worldX}, Z:{worldZ}");
            output.AppendLine($"Small Chunk Coordinate: X:{worldChunkCoord.X}, Z:{worldChunkCoord.Z}");
            output.AppendLine($"Large Chunk Coordinate: X:{largeChunkCoord.X}, Z:{largeChunkCoord.Z}");
            output.AppendLine();

            WorldMapCoordinate worldCoord = new WorldMapCoordinate(worldX, worldZ);
            // Set when either scale has at least one influencing stream, and it alone decides
            // which summary is printed.
            bool hasAnyStreams = false;

            // Check small chunk
            output.AppendLine("========== SMALL-SCALE STREAMS (32x32) ==========");
            SmallWatershedChunk? smallChunk = watershedsMod.watershedGeneration.chunkStorage.GetSmall((worldChunkCoord.X, worldChunkCoord.Z));
            if (smallChunk == null)
            {
                output.AppendLine("[FAIL] SmallWatershedChunk: NULL - chunk not found in storage");
            }
            else
            {
                output.AppendLine($"[OK] SmallWatershedChunk: EXISTS");
                output.AppendLine($"     Completed work unit: {smallChunk.CompletedWorkUnit}");
                
                // The storage reference is reported on its own line. The command reads
                // StreamsInfluencingThisChunk next whatever this result is.
                bool hasStorageRef = smallChunk.HasWatershedChunkStorageReference();
                if (!hasStorageRef)
                {
                    output.AppendLine($"[FAIL] Storage Reference: NULL - chunk cannot load stream influence data!");
                }
                else
                {
                    output.AppendLine($"[OK] Storage Reference: SET");
                }
                
                var streamsInfluencing = smallChunk.StreamsInfluencingThisChunk;
                // With the null-conditional chain, a null wrapper, a null set or an empty set all
                // make the comparison false, so each of those cases prints EMPTY instead of
                // throwing.
                if (streamsInfluencing?.Value?.Count > 0)
                {
                    hasAnyStreams = true;
                    output.AppendLine($"[OK] StreamsInfluencingThisChunk: {streamsInfluencing.Value.Count} small stream(s)");
                    output.AppendLine();
                    output.AppendLine("--- Small Stream Analysis ---");
                    
                    int streamIndex = 1;
                    foreach (var streamCoordinate in streamsInfluencing.Value)
                    {
                        output.AppendLine($"\nSmall Stream #{streamIndex} (drain at X:{streamCoordinate.X}, Z:{streamCoordinate.Z}):");
                        // Each stream is analysed on its own; an early return inside
                        // AnalyzeSmallStream ends only that stream's section.
                        AnalyzeSmallStream(output, streamCoordinate, worldCoord);
                        streamIndex++;
                    }
                }
                else
                {
                    output.AppendLine($"[INFO] StreamsInfluencingThisChunk: EMPTY (0 small streams)");
                }
            }

            // Check large chunk
            output.AppendLine();
            output.AppendLine("========== LARGE-SCALE STREAMS (64x64) ==========");
            LargeWatershedChunk? largeChunk = watershedsMod.watershedGeneration.chunkStorage.GetLarge((largeChunkCoord.X, largeChunkCoord.Z));
            if (largeChunk == null)
            {
                output.AppendLine("[FAIL] LargeWatershedChunk: NULL - chunk not found in storage");
            }
            else
            {
                output.AppendLine($"[OK] LargeWatershedChunk: EXISTS");
                output.AppendLine($"     Completed work unit: {largeChunk.CompletedWorkUnit}");
                
                bool hasStorageRef = largeChunk.HasWatershedChunkStorageReference();
                if (!hasStorageRef)
                {
                    output.AppendLine($"[FAIL] Storage Reference: NULL - chunk cannot load stream influence data!");
                }
                else
                {
                    output.AppendLine($"[OK] Storage Reference: SET");
                }
                
                var streamsInfluencing = largeChunk.LargeStreamsInfluencingThisChunk;
                // Same null-safe count test as the small scale.
                if (streamsInfluencing?.Value?.Count > 0)
                {
                    hasAnyStreams = true;
                    output.AppendLine($"[OK] LargeStreamsInfluencingThisChunk: {streamsInfluencing.Value.Count} large stream(s)");
                    output.AppendLine();
                    output.AppendLine("--- Large Stream Analysis ---");
                    
                    int streamIndex = 1;
                    foreach (var streamCoordinate in streamsInfluencing.Value)
                    {
                        output.AppendLine($"\nLarge Stream #{streamIndex} (drain at X:{streamCoordinate.X}, Z:{streamCoordinate.Z}):");
                        AnalyzeLargeStream(output, streamCoordinate, worldCoord);
                        streamIndex++;
                    }
                }
                else
                {
                    output.AppendLine($"[INFO] LargeStreamsInfluencingThisChunk: EMPTY (0 large streams)");
                }
            }

            // Summary
            output.AppendLine();
            output.AppendLine("=== Summary ===");
            // The checklist is printed whenever any stream was found, whether or not the
            // per-stream checks passed.
            if (!hasAnyStreams)
            {
                output.AppendLine("[INFO] No streams (small or large) influence this position.");
                output.AppendLine("       Decoration placement will skip this chunk.");
            }
            else
            {
                output.AppendLine("If all checks pass but decorations don't appear:");
                output.AppendLine("- Check if STREAMBED_DECORATION_ENABLED config is true");
                output.AppendLine("- Check if STREAMBANK_VEGETATION_ENABLED config is true");
                output.AppendLine("- Check climate requirements (temp/rain) for specific decoration types");
                output.AppendLine("- Check if terrain height is within allowed range above water");
            }

            return TextCommandResult.Success(output.ToString());
        }

        /// <summary>
        /// Diagnoses one small stream for the decoration command. It fetches the map, explains a
        /// missing one by inspecting the drain chunk, transforms the position to a pixel and prints
        /// the sample's layer and opacities. Each failure writes a line and returns early.
        /// </summary>
        private void AnalyzeSmallStream(System.Text.StringBuilder output, SmallChunkMapCoordinate streamDrainCoordinate, WorldMapCoordinate worldCoord)
        {
            // Uses the synchronous TryGetCachedStreamMap, while the info commands wait on
            // GetCachedStreamMapAsync.
            SmallStreamMap? streamMap = watershedsMod.watershedGeneration.chunkStorage.TryGetCachedStreamMap(streamDrainCoordinate);
            
            if (streamMap == null)
            {
                output.AppendLine($"  [FAIL] StreamMap: NULL - could not retrieve from cache or generate");
                
                // Narrows down a missing map into three cases: the drain chunk is absent, the
                // drain chunk has no DrainChunkStream, or both exist. A null MainStreamPathingData
                // counts as a null DrainChunkStream.
                var drainChunk = watershedsMod.watershedGeneration.chunkStorage.GetSmall((streamDrainCoordinate.X, streamDrainCoordinate.Z));
                if (drainChunk == null)
                {
                    output.AppendLine($"         Drain chunk does not exist in storage");
                }
                else if (drainChunk.MainStreamPathingData?.DrainChunkStream == null)
                {
                    output.AppendLine($"         Drain chunk exists but DrainChunkStream is null");
                }
                else
                {
                    output.AppendLine($"         Drain chunk and stream exist but map generation failed");
                }
                return;
            }

            output.AppendLine($"  [OK] StreamMap: Retrieved successfully");
            output.AppendLine($"       Tributary count: {streamMap.TributaryStreamCount}");

            var pixelCoord = streamMap.coordinateTransformer.WorldToPixelCoordinate(worldCoord);
            if (!pixelCoord.HasValue)
            {
                output.AppendLine($"  [FAIL] Coordinate Transform: Position outside stream map bounds");
                return;
            }

            // Pixel coordinates are fractional and are printed to one decimal place.
            output.AppendLine($"  [OK] Coordinate Transform: Pixel ({pixelCoord.Value.X:F1}, {pixelCoord.Value.Z:F1})");

            StreamMapSampleWithStream<SmallChunkMapCoordinate> sample = streamMap.SampleAtPoint(pixelCoord.Value);
            OutputSampleResults(output, sample.streamLayer, sample.bedAlpha, sample.bankAlpha, sample.valleyAlpha);
        }

        /// <summary>
        /// Large-scale diagnosis with an extra first step: a stream system whose validation status
        /// is anything other than Valid is reported as overridden, and its map is not fetched.
        /// </summary>
        private void AnalyzeLargeStream(System.Text.StringBuilder output, LargeChunkMapCoordinate largeStreamDrainCoordinate, WorldMapCoordinate worldCoord)
        {
            StreamSystem<LargeChunkMapCoordinate>? streamSystem = watershedsMod.watershedGeneration.chunkStorage.GetLargeStreamSystem(largeStreamDrainCoordinate);
            
            // A null stream system does not skip; the map lookup below still runs and its result
            // decides what is reported.
            if (streamSystem != null && streamSystem.Validation.Status != StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid)
            {
                output.AppendLine($"  [SKIP] Stream is overridden (status: {streamSystem.Validation.Status})");
                return;
            }

            // .Result blocks until the large-map task completes, as in the other large commands.
            LargeStreamMap? streamMap = watershedsMod.watershedGeneration.chunkStorage.GetCachedLargeStreamMapAsync((largeStreamDrainCoordinate.X, largeStreamDrainCoordinate.Z)).Result;
            
            if (streamMap == null)
            {
                output.AppendLine($"  [FAIL] LargeStreamMap: NULL - could not retrieve from cache or generate");
                
                // Same three-way explanation as the small helper, using the large chunk and its
                // LargeMainStreamPathingData.
                var drainChunk = watershedsMod.watershedGeneration.chunkStorage.GetLarge((largeStreamDrainCoordinate.X, largeStreamDrainCoordinate.Z));
                if (drainChunk == null)
                {
                    output.AppendLine($"         Drain chunk does not exist in storage");
                }
                else if (drainChunk.LargeMainStreamPathingData?.DrainChunkStream == null)
                {
                    output.AppendLine($"         Drain chunk exists but DrainChunkStream is null");
                }
                else
                {
                    output.AppendLine($"         Drain chunk and stream exist but map generation failed");
                }
                return;
            }

            output.AppendLine($"  [OK] LargeStreamMap: Retrieved successfully");
            output.AppendLine($"       Tributary count: {streamMap.TributaryStreamCount}");

            var pixelCoord = streamMap.coordinateTransformer.WorldToPixelCoordinate(worldCoord);
            if (!pixelCoord.HasValue)
            {
                output.AppendLine($"  [FAIL] Coordinate Transform: Position outside stream map bounds");
                return;
            }

            output.AppendLine($"  [OK] Coordinate Transform: Pixel ({pixelCoord.Value.X:F1}, {pixelCoord.Value.Z:F1})");

            StreamMapSampleWithStream<LargeChunkMapCoordinate> sample = streamMap.SampleAtPoint(pixelCoord.Value);
            OutputSampleResults(output, sample.streamLayer, sample.bedAlpha, sample.bankAlpha, sample.valleyAlpha);
        }

        /// <summary>
        /// Prints the layer and the three opacities, then applies the decoration thresholds. The
        /// numbers in the messages repeat the literals in the tests, so changing a threshold means
        /// updating both.
        /// </summary>
        private static void OutputSampleResults(System.Text.StringBuilder output, StreamLayerType streamLayer, float bedAlpha, float bankAlpha, float valleyAlpha)
        {
            output.AppendLine($"  Sample Results:");
            output.AppendLine($"       Stream Layer: {streamLayer}");
            output.AppendLine($"       Bed Alpha: {bedAlpha:F3} (need >0.3 for bed decorations)");
            output.AppendLine($"       Bank Alpha: {bankAlpha:F3} (need >0.1 for bank decorations)");
            output.AppendLine($"       Valley Alpha: {valleyAlpha:F3} (need >0.75 for bank decorations if bank<0.1)");
            
            bool hasBedDecoEligibility = bedAlpha > 0.3f;
            // Bank eligibility needs bankAlpha above 0.1 or valleyAlpha above 0.75, together with
            // bedAlpha below 0.4. The two ranges overlap, so bedAlpha 0.35 with bankAlpha 0.2 is
            // eligible for both bed and bank decorations.
            bool hasBankDecoEligibility = (bankAlpha > 0.1f || valleyAlpha > 0.75f) && bedAlpha < 0.4f;
            
            if (hasBedDecoEligibility)
            {
                output.AppendLine($"  [OK] Eligible for BED decorations (rocks, aquatic plants, etc.)");
            }
            else
            {
                output.AppendLine($"  [--] NOT eligible for bed decorations (bedAlpha <= 0.3)");
            }
            
            // When a point is not bank-eligible, bedAlpha >= 0.4 is reported first. So bedAlpha
            // 0.5 with bankAlpha 0.05 is reported as being in the streambed, not as lacking bank
            // opacity.
            if (hasBankDecoEligibility)
            {
                output.AppendLine($"  [OK] Eligible for BANK decorations (reeds, driftwood, etc.)");
            }
            else if (bedAlpha >= 0.4f)
            {
                output.AppendLine($"  [--] NOT eligible for bank decorations (bedAlpha >= 0.4, in streambed)");
            }
            else
            {
                output.AppendLine($"  [--] NOT eligible for bank decorations (bankAlpha <= 0.1 and valleyAlpha <= 0.75)");
            }
        }

        /// <summary>
        /// Large-scale profiling report, laid out like CmdStreamProfile. Each section is headed
        /// "Large Stream" and numbered by its list position, whatever the lookup outcome.
        /// </summary>
        public TextCommandResult CmdLargeStreamProfile(TextCommandCallingArgs args)
        {
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") ||
                           args.Caller.Player.HasPrivilege("root");
            if (!isAdmin)
            {
                return TextCommandResult.Success("This command is for admins only.");
            }

            EntityPos pos = args.Caller.Player.Entity.Pos;
            int worldX = (int)pos.X;
            int worldZ = (int)pos.Z;

            SmallChunkMapCoordinate worldChunkCoord = Mapping.WorldToMapChunkCoordinate(worldX, worldZ);
            LargeChunkMapCoordinate largeChunkCoord = worldChunkCoord.ToLargeChunkCoordinate();
            LargeWatershedChunk? largeChunk = watershedsMod.watershedGeneration.chunkStorage.GetLarge((largeChunkCoord.X, largeChunkCoord.Z));

            if (largeChunk == null)
            {
                return TextCommandResult.Success($"No large watershed data found for chunk ({largeChunkCoord.X}, {largeChunkCoord.Z})");
            }

            if (largeChunk.LargeStreamsInfluencingThisChunk.Value == null)
            {
                return TextCommandResult.Success($"No large streams influence chunk ({largeChunkCoord.X}, {largeChunkCoord.Z})");
            }

            string output = $"Large Stream Profiling Data for chunk ({largeChunkCoord.X}, {largeChunkCoord.Z}):\n";
            output += $"Large streams affecting this chunk: {largeChunk.LargeStreamsInfluencingThisChunk.Value.Count}\n\n";

            int streamIndex = 1;
            foreach (var streamCoordinate in largeChunk.LargeStreamsInfluencingThisChunk.Value)
            {
                LargeStreamMap? streamMap = watershedsMod.watershedGeneration.chunkStorage.GetCachedLargeStreamMapAsync((streamCoordinate.X, streamCoordinate.Z)).Result;
                
                if (streamMap != null && streamMap.Profiling != null)
                {
                    output += $"=== Large Stream #{streamIndex} ===\n";
                    output += streamMap.Profiling.GetProfilingReport();
                    output += "\n\n";
                }
                else if (streamMap != null)
                {
                    output += $"=== Large Stream #{streamIndex} ===\n";
                    output += $"  Drain at ({streamCoordinate.X}, {streamCoordinate.Z})\n";
                    output += $"  No profiling data available (stream may have been generated before profiling was added)\n\n";
                }
                else
                {
                    output += $"=== Large Stream #{streamIndex} ===\n";
                    output += $"  Drain at ({streamCoordinate.X}, {streamCoordinate.Z})\n";
                    output += $"  Large stream map not in cache\n\n";
                }
                
                streamIndex++;
            }

            return TextCommandResult.Success(output);
        }
    }
}
