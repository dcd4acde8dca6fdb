/*
 * Implements admin chat-command handlers that inspect main stream pathing around the calling
 * player's position. Each handler first checks admin or root privilege, truncates the player's
 * position to whole blocks and converts it to a map chunk coordinate. The text commands then read
 * stream systems from the mod's chunk storage and build a report, while the map commands draw
 * debug bitmaps. The map commands share one piece of global state, the static NoiseBase.Debug
 * flag, which they switch on only while drawing and restore in a finally block. The largest-stream
 * command runs the same report at small and at large chunk scale and merges the two results.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Numerics;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.DebugMaps;
using Watersheds.Patches;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.Storage;

namespace Watersheds.Commands
{
    /// <summary>
    /// Holds no state of its own beyond the mod reference, so one instance can serve every command
    /// registration that points at these handlers.
    /// </summary>
    public class MainStreamPathingStageCommands
    {
        /// <summary>
        /// Gives the handlers access to the mod's world generation chunk storage, the world seed
        /// and the server API; it is set once in the constructor and never reassigned.
        /// </summary>
        private WatershedsMod ko;

        public MainStreamPathingStageCommands(WatershedsMod watershedsMod)
        {
            ko = watershedsMod;
        }

        /// <summary>
        /// Lists the streams that affect this chunk
        /// </summary>
        public TextCommandResult CmdChunkDisplayStreamPaths(TextCommandCallingArgs args)
        {
            // Is this command for admins only?  Let's check.
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
            // A caller without either privilege gets a Success result that carries only this
            // message, so the command does not report as failed and nothing below runs.
            if (!isAdmin)
            {
                // Inform caller that this command is for admins only.
                return TextCommandResult.Success("This command is for admins only.");
            }

            EntityPos playerPos = args.Caller.Player.Entity.Pos;

            // The cast truncates toward zero, so a position of -0.5 becomes 0, not -1.
            int x = (int)playerPos.X;
            int z = (int)playerPos.Z;

            // The extension is called on x with z as its argument, so the order of the two values
            // matters.
            SmallChunkMapCoordinate playersChunkCoordinates = x.WorldToMapChunkCoordinate(z);

            var chunkCoordinate = playersChunkCoordinates;
            // A null from storage is treated below as "no chunk generated or stored here" and ends
            // the command with a message instead of an exception.
            var ValueOfChunk = ko.watershedGeneration.chunkStorage.GetSmall(chunkCoordinate);

            SmallWatershedChunk chunkInQuestion;

            if (ValueOfChunk != null)
            {
                chunkInQuestion = ValueOfChunk;
            }
            else
            {
                chunkInQuestion = null;
            }

            if (chunkInQuestion == null)
            {
                return TextCommandResult.Success($"No chunk found at X:{chunkCoordinate.X},Z:{chunkCoordinate.Z}.");
            }

            // A chunk can exist in storage with no stream influencing it, which gets its own
            // message so the caller can tell it apart from a missing chunk.
            if (chunkInQuestion.StreamsInfluencingThisChunk.Value.IsEmpty)
            {
                return TextCommandResult.Success($"No stream on the chunk at X:{chunkCoordinate.X},Z:{chunkCoordinate.Z}");
            }

            // Each stream appends one or more lines ending in a newline, so the result lists one
            // paragraph per stream influencing the chunk.
            string returnstring = "";
            // Each entry is used as the key for GetDrainChunksStream, so the set holds drain
            // coordinates, one per stream system whose path touches this chunk.
            foreach (var streamchunk in chunkInQuestion.StreamsInfluencingThisChunk.Value)
            {
                var streamSystem = ko.watershedGeneration.chunkStorage.GetDrainChunksStream(streamchunk);

                var drainChunk = streamSystem.DrainCoordinate;
                var topOfStreamChunk = streamSystem.TopOfMainStreamCoordinate;
                // Manhattan distance in chunks, not blocks. For example, a player chunk at
                // X:10,Z:5 with a drain at X:7,Z:9 gives |3| + |-4| = 7.
                int distance = Math.Abs(chunkCoordinate.X - drainChunk.X) + Math.Abs(chunkCoordinate.Z - drainChunk.Z);

                // When this chunk is the drain itself, the distance would be 0, so a
                // drain-specific line with the lowest sampled terrain point is reported instead
                // and the flow line below is skipped through continue.
                if (streamSystem.DrainCoordinate == chunkInQuestion.Coordinate)
                {
                    returnstring += $"Chunk X:{chunkCoordinate.X},Z:{chunkCoordinate.Z} is a watershed drain that starts a stream {streamSystem.MainStreamChunkCoordinatesContainer.Count} chunks long which" +
                                $" ends at the chunk X:{topOfStreamChunk.X},Z:{topOfStreamChunk.Z}.\n" +
                                $"The lowest sampled point on this chunk is {chunkInQuestion.SlopeSampleData.LowestSampledPointOnChunk}.\n";

                    continue;
                }

                // Every other chunk on a stream gets the stream's length, how far away and where
                // it drains, where it starts and its total flow.
                returnstring += $"Chunk X:{chunkCoordinate.X},Z:{chunkCoordinate.Z} is part of a stream {streamSystem.MainStreamChunkCoordinatesContainer.Count} chunks long that drains {distance} chunks away at" +
                                $" X:{drainChunk.X},Z:{drainChunk.Z}, and begins up at X:{topOfStreamChunk.X},Z:{topOfStreamChunk.Z} with a total" +
                                $" flow level of {streamSystem.TotalFlow}.\n";

            }

            // Only reached when at least one stream was listed, since the empty case returned
            // earlier.
            return TextCommandResult.Success($"{returnstring}");
        }

        /// <summary>
        /// Generates the complete stream pathing debug map
        /// </summary>
        public TextCommandResult CmdWatershedStreamPathingFinalIterationMap(TextCommandCallingArgs args)
        {
            // Is this command for admins only?  Let's check.
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
            if (!isAdmin)
            {
                // Inform caller that this command is for admins only.
                return TextCommandResult.Success("This command is for admins only.");
            }

            // The truncated player position becomes the center passed to the bitmap draw call.
            EntityPos playerPos = args.Caller.Player.Entity.Pos;

            int x = (int)playerPos.X;
            int z = (int)playerPos.Z;

            // Saved before the try so the finally block can put back whatever value other code had
            // set, not simply false.
            var previousNoiseDebug = NoiseBase.Debug;
            try
            {
                // Builds a single pathing layer with iteration argument 0 and the flag true,
                // producing one map instead of the per-iteration series drawn by the next command.
                var debug_map = new MapLayerDebugSmallChunkStreamPathingIteration
                    (ko.api.World.Seed, ko.serverAPI, ko.watershedGeneration, 0, true);

                // The debug flag is set after the layer is built and before drawing, so the bitmap
                // draw sees it on. It is a static on NoiseBase, so it is restored afterwards.
                NoiseBase.Debug = true;

                // The file name argument is fixed, so each run of this command draws to the same
                // name.
                debug_map.DebugDrawBitmap(DebugDrawMode.RGB, x, z, WatershedsConfigAccess.DEBUG_MAP_RESOLUTION_IN_PIXELS, "FinalStreamPathsMap");

            }
            catch (ArgumentOutOfRangeException)
            {
                return TextCommandResult.Error($"WatershedsMod: " +
                    $"Not enough chunks generated around the player for the stream pathing debug map to be created. Move around to generate " +
                    $"enough chunks in the area for the map.");
            }
            finally
            {
                // Runs on success and also after the return in the catch block, so the static flag
                // never stays switched on after a failed draw.
                NoiseBase.Debug = previousNoiseDebug;
            }

            // The result carries no text; the output of the command is the drawn bitmap.
            return TextCommandResult.Success("");
        }

        /// <summary>
        /// Generates the stream pathing debug maps for each iteration of the paths
        /// </summary>
        public TextCommandResult CmdWatershedStreamPathingIterationMaps(TextCommandCallingArgs args)
        {
            // Is this command for admins only?  Let's check.
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
            if (!isAdmin)
            {
                // Inform caller that this command is for admins only.
                return TextCommandResult.Success("This command is for admins only.");
            }

            EntityPos playerPos = args.Caller.Player.Entity.Pos;

            int x = (int)playerPos.X;
            int z = (int)playerPos.Z;

            var previousNoiseDebug = NoiseBase.Debug;
            try
            {
                // Draws one map per iteration index, from 0 up to one less than the configured
                // distance, each with the flag false. If the configured value is 0 or less, no map
                // is drawn and the command still returns Success.
                for (int i = 0; i < WatershedsConfigAccess.MAIN_STREAM_PATH_ITERATION_DISTANCE; i++)
                {
                    // A fresh layer is built for every iteration, so each map reflects only the
                    // pathing state for its own index i.
                    var debug_map = new MapLayerDebugSmallChunkStreamPathingIteration
                        (ko.api.World.Seed, ko.serverAPI, ko.watershedGeneration, i, false);

                    // Set inside the loop after the layer is built, matching the order in the
                    // single-map command, so each draw runs with the flag on.
                    NoiseBase.Debug = true;

                    // The iteration index is part of the file name, so for example iteration 2
                    // draws to "StreamPathingMapOnIteration2" and the maps do not overwrite each
                    // other.
                    debug_map.DebugDrawBitmap(DebugDrawMode.RGB, x, z, WatershedsConfigAccess.DEBUG_MAP_RESOLUTION_IN_PIXELS, $"StreamPathingMapOnIteration{i}");

                }

            }
            catch (ArgumentOutOfRangeException)
            {
                return TextCommandResult.Error($"WatershedsMod: " +
                    $"Not enough chunks generated around the player for the stream pathing debug maps to be created. Move around to generate " +
                    $"enough chunks in the area for the maps.");
            }
            finally
            {
                // Restores the saved flag once after the whole loop, whether the loop finished or
                // was stopped by the caught exception.
                NoiseBase.Debug = previousNoiseDebug;
            }

            return TextCommandResult.Success("");
        }

        /// <summary>
        /// Show information about the largest potential stream on the chunk (from the overhead perspective)
        /// </summary>
        public TextCommandResult CmdWatershedStreamPathingLargestPotentialStreamInfo(TextCommandCallingArgs args)
        {
            // Is this command for admins only?  Let's check.
            bool isAdmin = args.Caller.Player.HasPrivilege("admin") || args.Caller.Player.HasPrivilege(Privilege.root);
            if (!isAdmin)
            {
                // As in the other handlers, a caller without privilege gets a Success result that
                // carries only this message.
                return TextCommandResult.Success("This command is for admins only.");
            }

            EntityPos playerPos = args.Caller.Player.Entity.Pos;
            int x = (int)playerPos.X;
            int z = (int)playerPos.Z;

            SmallChunkMapCoordinate smallChunkCoord = x.WorldToMapChunkCoordinate(z);
            // The large chunk containing the player's small chunk, used for the second half of the
            // report.
            LargeChunkMapCoordinate largeChunkCoord = smallChunkCoord.ToLargeChunkCoordinate();

            // Check small chunk potential paths
            string smallScaleInfo = null;
            var smallChunk = ko.watershedGeneration.chunkStorage.GetSmall(smallChunkCoord);
            if (smallChunk != null && smallChunk.MainStreamPathingData != null)
            {
                // Potential final paths are stored as drain coordinates, each resolved to its
                // stream system in the loop below.
                var potentialPaths = smallChunk.MainStreamPathingData.PotentialFinalMainStreamPath.Value;

                if (potentialPaths.Count > 0)
                {
                    StreamSystem<SmallChunkMapCoordinate> largestStream = null;
                    // Starting at the most negative double means the first stream with any finite
                    // flow is taken, and the strict comparison below keeps the earlier stream when
                    // two flows tie. For example, flows 3.0, 5.5, 5.5 select the second entry.
                    double maxFlow = double.MinValue;

                    foreach (var drainCoord in potentialPaths)
                    {
                        var streamSystem = ko.watershedGeneration.chunkStorage.GetDrainChunksStream(drainCoord);
                        if (streamSystem.TotalFlow > maxFlow)
                        {
                            maxFlow = streamSystem.TotalFlow;
                            largestStream = streamSystem;
                        }
                    }

                    // The report covers only the stream with the highest total flow; other
                    // potential paths on the chunk are not listed.
                    var drainCoordinate = largestStream.DrainCoordinate;
                    var sb = new StringBuilder();
                    sb.AppendLine($"The largest potential stream on the chunk at X:{smallChunkCoord.X},Z:{smallChunkCoord.Z}");
                    sb.AppendLine($"  Length: {largestStream.MainStreamChunkCoordinatesContainer.Count} chunks");
                    sb.AppendLine($"  Drain: X:{drainCoordinate.X}, Z:{drainCoordinate.Z}");
                    // The F2 format rounds flow to two decimals, so 12.345 prints as 12.35.
                    sb.AppendLine($"  Flow: {largestStream.TotalFlow:F2}");
                    sb.AppendLine($"  Current Source: X:{largestStream.TopOfMainStreamCoordinate.X}, Z:{largestStream.TopOfMainStreamCoordinate.Z}");

                    // Each received truncation names the stronger stream that cut this one, the
                    // chunk where they met, and this stream's length, source and flow before and
                    // after the cut.
                    var truncsRecv = largestStream.TruncationsReceivedHistory;
                    if (truncsRecv.Count > 0)
                    {
                        sb.AppendLine();
                        sb.AppendLine($"Truncations Received ({truncsRecv.Count}):");
                        // Entries are numbered from 1 in list order for the caller.
                        for (int i = 0; i < truncsRecv.Count; i++)
                        {
                            var trunc = truncsRecv[i];
                            sb.AppendLine($"  {i + 1}. Truncated by stream at X:{trunc.StrongerStreamDrainCoordinate.X}, Z:{trunc.StrongerStreamDrainCoordinate.Z} (flow: {trunc.OtherStreamTotalFlow:F2})");
                            sb.AppendLine($"     Conflict at X:{trunc.ConflictCoordinate.X}, Z:{trunc.ConflictCoordinate.Z}");
                            sb.AppendLine($"     From: {trunc.PreTruncationLength} chunks, source X:{trunc.PreTruncationSourceCoordinate.X}, Z:{trunc.PreTruncationSourceCoordinate.Z}, flow {trunc.PreTruncationTotalFlow:F2}");
                            sb.AppendLine($"     To: {trunc.PostTruncationLength} chunks, source X:{trunc.PostTruncationSourceCoordinate.X}, Z:{trunc.PostTruncationSourceCoordinate.Z}, flow {trunc.PostTruncationTotalFlow:F2}");
                        }
                    }

                    // Caused truncations are the reverse view, naming weaker streams this one cut;
                    // their lines show length and source before and after but no flow values.
                    var truncsCaused = largestStream.TruncationsCausedHistory;
                    if (truncsCaused.Count > 0)
                    {
                        sb.AppendLine();
                        sb.AppendLine($"Truncations Caused ({truncsCaused.Count}):");
                        for (int i = 0; i < truncsCaused.Count; i++)
                        {
                            var trunc = truncsCaused[i];
                            sb.AppendLine($"  {i + 1}. Truncated stream at X:{trunc.WeakerStreamDrainCoordinate.X}, Z:{trunc.WeakerStreamDrainCoordinate.Z} (flow: {trunc.OtherStreamTotalFlow:F2})");
                            sb.AppendLine($"     Conflict at X:{trunc.ConflictCoordinate.X}, Z:{trunc.ConflictCoordinate.Z}");
                            sb.AppendLine($"     From: {trunc.PreTruncationLength} chunks, source X:{trunc.PreTruncationSourceCoordinate.X}, Z:{trunc.PreTruncationSourceCoordinate.Z}");
                            sb.AppendLine($"     To: {trunc.PostTruncationLength} chunks, source X:{trunc.PostTruncationSourceCoordinate.X}, Z:{trunc.PostTruncationSourceCoordinate.Z}");
                        }
                    }

                    // Each matched status adds a blank line and one status line after the
                    // truncation history.
                    if (largestStream.Validation.Status == StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Status: Valid to generate.");
                    }
                    else if (largestStream.Validation.Status == StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.TooShort)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Status: Too short therefore invalid to generate.");
                    }
                    else if (largestStream.Validation.Status == StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.InvalidStream)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Status: Invalid to generate.");
                    }
                    else if (largestStream.Validation.Status != StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid)
                    {
                        // For this status, the report also gives where the first override happened
                        // and which stream's drain and flow caused it.
                        sb.AppendLine();
                        sb.AppendLine("Status: Overridden (fully discarded, not truncated)");
                        var firstOverriddenAt = largestStream.Validation.FirstOverriddenAt;
                        var overridingStreamDrain = largestStream.Validation.DrainCoordinateOfOverridingChunk;
                        sb.AppendLine($"  First override at X:{firstOverriddenAt.X}, Z:{firstOverriddenAt.Z}");
                        sb.AppendLine($"  By stream at X:{overridingStreamDrain.X}, Z:{overridingStreamDrain.Z} (flow: {largestStream.Validation.TotalFlowOfOverridingChunk:F2})");
                    }
                    else if (largestStream.Validation.Status == StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.ByStrongerStreamChainSafeguard)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Status: Overridden due to a lengthy chain of stronger streams that override eachother sequentially.");
                    }

                    // Only set when at least one potential path exists, so a chunk whose pathing
                    // data has an empty list still counts as having no small scale stream.
                    smallScaleInfo = sb.ToString();
                }
            }

            // Check large chunk potential paths
            string largeScaleInfo = null;
            // The large scale report repeats the small scale steps on the large chunk's pathing
            // data, but resolves drains through GetLargeStreamSystem.
            var largeChunk = ko.watershedGeneration.chunkStorage.GetLarge(largeChunkCoord);
            if (largeChunk != null && largeChunk.LargeMainStreamPathingData != null)
            {
                var potentialPaths = largeChunk.LargeMainStreamPathingData.PotentialFinalMainStreamPath.Value;

                if (potentialPaths.Count > 0)
                {
                    StreamSystem<LargeChunkMapCoordinate> largestStream = null;
                    // Same selection rule as at small scale: highest total flow wins and ties keep
                    // the earlier entry.
                    double maxFlow = double.MinValue;

                    foreach (var drainCoord in potentialPaths)
                    {
                        var streamSystem = ko.watershedGeneration.chunkStorage.GetLargeStreamSystem(drainCoord);
                        if (streamSystem.TotalFlow > maxFlow)
                        {
                            maxFlow = streamSystem.TotalFlow;
                            largestStream = streamSystem;
                        }
                    }

                    var drainCoordinate = largestStream.DrainCoordinate;
                    var sb = new StringBuilder();
                    sb.AppendLine($"The largest potential large stream on the chunk at X:{largeChunkCoord.X},Z:{largeChunkCoord.Z}");
                    // Length here is a count of large chunks, because the container holds large
                    // chunk coordinates.
                    sb.AppendLine($"  Length: {largestStream.MainStreamChunkCoordinatesContainer.Count} chunks");
                    sb.AppendLine($"  Drain: X:{drainCoordinate.X}, Z:{drainCoordinate.Z}");
                    sb.AppendLine($"  Flow: {largestStream.TotalFlow:F2}");
                    sb.AppendLine($"  Current Source: X:{largestStream.TopOfMainStreamCoordinate.X}, Z:{largestStream.TopOfMainStreamCoordinate.Z}");

                    var truncsRecv = largestStream.TruncationsReceivedHistory;
                    if (truncsRecv.Count > 0)
                    {
                        sb.AppendLine();
                        sb.AppendLine($"Truncations Received ({truncsRecv.Count}):");
                        for (int i = 0; i < truncsRecv.Count; i++)
                        {
                            var trunc = truncsRecv[i];
                            sb.AppendLine($"  {i + 1}. Truncated by stream at X:{trunc.StrongerStreamDrainCoordinate.X}, Z:{trunc.StrongerStreamDrainCoordinate.Z} (flow: {trunc.OtherStreamTotalFlow:F2})");
                            sb.AppendLine($"     Conflict at X:{trunc.ConflictCoordinate.X}, Z:{trunc.ConflictCoordinate.Z}");
                            sb.AppendLine($"     From: {trunc.PreTruncationLength} chunks, source X:{trunc.PreTruncationSourceCoordinate.X}, Z:{trunc.PreTruncationSourceCoordinate.Z}, flow {trunc.PreTruncationTotalFlow:F2}");
                            sb.AppendLine($"     To: {trunc.PostTruncationLength} chunks, source X:{trunc.PostTruncationSourceCoordinate.X}, Z:{trunc.PostTruncationSourceCoordinate.Z}, flow {trunc.PostTruncationTotalFlow:F2}");
                        }
                    }

                    var truncsCaused = largestStream.TruncationsCausedHistory;
                    if (truncsCaused.Count > 0)
                    {
                        sb.AppendLine();
                        sb.AppendLine($"Truncations Caused ({truncsCaused.Count}):");
                        for (int i = 0; i < truncsCaused.Count; i++)
                        {
                            var trunc = truncsCaused[i];
                            sb.AppendLine($"  {i + 1}. Truncated stream at X:{trunc.WeakerStreamDrainCoordinate.X}, Z:{trunc.WeakerStreamDrainCoordinate.Z} (flow: {trunc.OtherStreamTotalFlow:F2})");
                            sb.AppendLine($"     Conflict at X:{trunc.ConflictCoordinate.X}, Z:{trunc.ConflictCoordinate.Z}");
                            sb.AppendLine($"     From: {trunc.PreTruncationLength} chunks, source X:{trunc.PreTruncationSourceCoordinate.X}, Z:{trunc.PreTruncationSourceCoordinate.Z}");
                            sb.AppendLine($"     To: {trunc.PostTruncationLength} chunks, source X:{trunc.PostTruncationSourceCoordinate.X}, Z:{trunc.PostTruncationSourceCoordinate.Z}");
                        }
                    }

                    if (largestStream.Validation.Status == StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Status: Valid to generate.");
                    }
                    else if (largestStream.Validation.Status == StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.OverrideType.TooShort)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Status: Too short therefore invalid to generate.");
                    }
                    else if (largestStream.Validation.Status == StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.OverrideType.InvalidStream)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Status: Invalid to generate.");
                    }
                    else if (largestStream.Validation.Status != StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Status: Overridden (fully discarded, not truncated)");
                        
                        var firstOverriddenAt = largestStream.Validation.FirstOverriddenAt;

                        var overridingStreamDrain = largestStream.Validation.DrainCoordinateOfOverridingChunk;

                        // Unlike the small scale report, the large scale override lines also give
                        // the world coordinate at the center of each chunk, so the caller can
                        // locate it in the world.
                        WorldMapCoordinate overridingStreamDrainWorld = overridingStreamDrain.GetCenterWorldCoordinate();
                        WorldMapCoordinate firstOverriddenAtWorld = firstOverriddenAt.GetCenterWorldCoordinate();

                        sb.AppendLine($"  First override at X:{firstOverriddenAt.X}, Z:{firstOverriddenAt.Z} Worldcoordinate: X:{firstOverriddenAtWorld.X},Z:{firstOverriddenAtWorld.Z}");
                        sb.AppendLine($"  By stream at X:{overridingStreamDrain.X}, Z:{overridingStreamDrain.Z}, Worldcoordinate: X:{overridingStreamDrainWorld.X},Z:{overridingStreamDrainWorld.Z} (flow: {largestStream.Validation.TotalFlowOfOverridingChunk:F2})");
                    }
                    else if (largestStream.Validation.Status == StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.OverrideType.ByStrongerStreamChainSafeguard)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Status: Overridden due to a lengthy chain of stronger streams that override eachother sequentially.");
                    }

                    // Stays null under the same conditions as at small scale, which drives the
                    // choice of heading in the merge below.
                    largeScaleInfo = sb.ToString();
                }
            }

            // Combine results
            var result = new StringBuilder();
            // Four cases: both scales found, only small, only large, or neither. Each missing
            // scale is named so the caller can tell which half had no stream.
            if (smallScaleInfo != null && largeScaleInfo != null)
            {
                result.AppendLine("=== SMALL SCALE STREAM ===");
                result.Append(smallScaleInfo);
                result.AppendLine();
                result.AppendLine("=== LARGE SCALE STREAM ===");
                result.Append(largeScaleInfo);
            }
            else if (smallScaleInfo != null)
            {
                result.AppendLine("=== SMALL SCALE STREAM ===");
                result.Append(smallScaleInfo);
                result.AppendLine();
                result.AppendLine("(No large scale stream at this location)");
            }
            else if (largeScaleInfo != null)
            {
                result.AppendLine("(No small scale stream at this location)");
                result.AppendLine();
                result.AppendLine("=== LARGE SCALE STREAM ===");
                result.Append(largeScaleInfo);
            }
            else
            {
                // With no stream at either scale, both chunk coordinates are printed so the caller
                // can check which chunks were queried.
                result.AppendLine($"No potential streams at chunk coordinates:");
                result.AppendLine($"  Small: X:{smallChunkCoord.X}, Z:{smallChunkCoord.Z}");
                result.AppendLine($"  Large: X:{largeChunkCoord.X}, Z:{largeChunkCoord.Z}");
            }

            // Always a Success result, even when nothing was found, because the absence is
            // reported in the text.
            return TextCommandResult.Success(result.ToString());
        }
    }
}
