/*
 * Decides whether each main stream that passes through a small chunk may generate. Every
 * coordinate in the chunk's potential final main-stream path is used as a drain coordinate to
 * fetch a stream system, which is then validated. A stream already decided is left alone, and one
 * that is too short is marked. One crossing a chunk buffered by a large stream is truncated or
 * overridden by that large stream. Otherwise stronger conflicting small streams are checked first
 * by chain depth and then resolved one by one. A surviving stream records its influence in every
 * chunk near its main path and is marked valid. The analyzer and resolver fields are set in
 * TryCompleteStage, so that method must run before ValidateMainStream is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.MathTools;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage.ProtoBufContainers;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.MainStreamValidationStages.Small
{
    public class SmallMainStreamValidationStage : WatershedGenStage<SmallChunkMapCoordinate, SmallWatershedChunk>
    {
        /// <summary>
        /// Holds the argument of the latest TryCompleteStage call and stays null until the first
        /// one.
        /// </summary>
        private WatershedGeneration watershedGeneration = null!;
        private SmallMainStreamConflictAnalyzer conflictAnalyzer = null!;
        private SmallMainStreamConflictResolver conflictHandler = null!;

        public override TryCompleteStageResult TryCompleteStage(SmallChunkMapCoordinate chunkCoordinate, WatershedGeneration watershedGeneration)
        {
            this.watershedGeneration = watershedGeneration;
            
            conflictAnalyzer = new SmallMainStreamConflictAnalyzer(watershedGeneration, null);
            conflictHandler = new SmallMainStreamConflictResolver(watershedGeneration, null);

            FindOrGenerateChunkResult result = LoadChunk(chunkCoordinate, watershedGeneration, out var chunk);
            switch (result)
            {
                case FindOrGenerateChunkResult.Failure:
                    // A Failure result ends the stage with an exception instead of a result value.
                    throw new Exception("Failed to retrieve chunk");

                case FindOrGenerateChunkResult.OutOfBounds:
                    return TryCompleteStageResult.OutOfBounds;

                default:
                    // Any result other than Failure or OutOfBounds is treated as a loaded chunk,
                    // and the cast assumes it is a SmallWatershedChunk.
                    SmallWatershedChunk smallWatershedChunk = (chunk as SmallWatershedChunk)!;
                    if (smallWatershedChunk.MainStreamPathingData != null)
                    {
                        var potentialMainStreamCoords = smallWatershedChunk.MainStreamPathingData.PotentialFinalMainStreamPath.Value;
                        if (potentialMainStreamCoords != null && potentialMainStreamCoords.Count > 0)
                        {
                            foreach (var potentialStreamCoordinate in potentialMainStreamCoords)
                            {
                                // Coordinates with no stream system draining there are skipped.
                                var potentialStream = this.watershedGeneration.chunkStorage.GetDrainChunksStream(potentialStreamCoordinate);

                                if (potentialStream != null)
                                {
                                    ValidateMainStream(potentialStream);
                                }
                            }   
                        }
                    }
                    return TryCompleteStageResult.Completed;
            }
        }


        /// <summary>
        /// Public entry point for main stream validation.
        /// </summary>
        public bool ValidateMainStream(StreamSystem<SmallChunkMapCoordinate> streamSystem)
        {
            // Skip if already validated
            if (streamSystem.Validation.Status != StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.NotYetDetermined)
            {
                // A status already set, by this or an earlier call, counts as done; the flag is
                // set and true is returned without any analysis.
                streamSystem.validationComplete = true;
                return true;
            }

            //Check for too short stream
            if (streamSystem.MainStreamChunkCoordinatesContainer.Count < WatershedsConfigAccess.SMALL_SCALE_MIN_STREAM_LENGTH)
            {
                // For example, if the configured minimum were 5, a main stream of 4 chunks would
                // be marked here and skip conflict analysis entirely.
                conflictHandler.MarkAsTooShort(streamSystem);
                return true;
            }

            // Analyze conflicts and get stronger streams
            var conflictingStreams = conflictAnalyzer.FindConflictingStreams(streamSystem, conflictHandler.MarkAsTooShort);
            
            // Validate stream against conflicts
            var result = ValidateStreamSystemAgainstConflicts(streamSystem, conflictingStreams);

            // Handle restart
            if (result == ValidationResult.NeedsRestart)
            {
                streamSystem.StrongerStreamChainDepth = -1; // Reset for fresh analysis
                // The recursion reruns every step on the updated stream, including the early exit
                // at the top for an already-set status.
                return ValidateMainStream(streamSystem);
            }

            return true;
        }


        private ValidationResult ValidateStreamSystemAgainstConflicts(
            StreamSystem<SmallChunkMapCoordinate> streamSystem, 
            Dictionary<StreamSystem<SmallChunkMapCoordinate>, SmallChunkMapCoordinate> conflictingStreams)
        {
            //Check if the stream will be buffered by any large stream
            IReadOnlyList<SmallChunkMapCoordinate> mainStreamCoordinates = streamSystem.MainStreamChunkCoordinatesContainer.GetOrderedCoordinates();
            // Walks the main path in order and stops at the first buffered chunk; its index i
            // tells the resolver where along the path the buffer starts.
            for (int i = 0; i < mainStreamCoordinates.Count; i++)
            {
                SmallChunkMapCoordinate coordinate = mainStreamCoordinates[i];
                SmallWatershedChunk? chunk = watershedGeneration.chunkStorage.GetSmall((coordinate.X, coordinate.Z));

                // Chunks missing from storage cannot be checked for buffering and are passed over.
                if (chunk == null) continue;

                if (chunk.BufferData?.IsBuffered == true)
                {
                    // Only the first large stream recorded as buffering this chunk is used.
                    LargeChunkMapCoordinate largeCoordinate = chunk.BufferData.BufferedByLargeStreams.Value.First();
                    ValidationResult bufferResult = conflictHandler.TruncateOrOverrideByLargeStream(streamSystem, i, coordinate, largeCoordinate);
                    
                    if (bufferResult == ValidationResult.NeedsRestart)
                    {
                        return ValidationResult.NeedsRestart;
                    }

                    // After the first buffered chunk is handled, small-stream conflicts are not
                    // looked at, and the conflict dictionary is left unchanged.
                    return ValidationResult.Completed;
                }
            }

            streamSystem.ConflictingStreams = conflictingStreams;

            // Calculate chain depth requirements
            var strongerStreams = conflictAnalyzer.GetStrongerStreamSystems(streamSystem, conflictingStreams);
            int requiredChainLength = WatershedsConfigAccess.STREAM_CONFLICT_CHAIN_DEPTH;

            // First pass: Check chain depth
            foreach (var (strongerStream, conflictCoord) in strongerStreams)
            {
                int chainDepth = conflictAnalyzer.CalculateChainDepth(
                    strongerStream, requiredChainLength, conflictHandler.MarkAsTooShort);
                
                // For example, with a required depth of 3, a stronger stream whose chain depth
                // comes back as 3 or more overrides this stream at once, and the second pass never
                // runs.
                if (chainDepth >= requiredChainLength)
                {
                    conflictHandler.OverrideStream(streamSystem, conflictCoord, strongerStream);
                    return ValidationResult.Completed;
                }
            }

            // Second pass: Handle conflicts
            foreach (var (strongerStream, conflictCoord) in strongerStreams)
            {
                // Check if stronger stream will become irrelevant
                if (!conflictHandler.CheckIfStrongerBecomesIrrelevant(strongerStream, streamSystem, TryCompleteStage))
                {
                    // Reached only when the stronger stream stays relevant; a restart request is
                    // passed straight up to ValidateMainStream.
                    var result = conflictHandler.TruncateOrOverrideStream(strongerStream, streamSystem, conflictCoord);

                    if (result == ValidationResult.NeedsRestart)
                    {
                        return ValidationResult.NeedsRestart;
                    }
                }

                // Once an override sets the status to anything but valid, the remaining stronger streams are
                // ignored.
                if (streamSystem.Validation.Status is not (StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid or StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.NotYetDetermined))
                {
                    return ValidationResult.Completed;
                }
            }

            //Just incase it gets completed somewhere else
            lock (streamSystem.influenceAdditionLock)
            {
                // Status is checked again inside the lock, so among callers that take this lock,
                // only one that still sees NotYetDetermined adds influences and marks the stream
                // valid.
                if (streamSystem.Validation.Status != StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.NotYetDetermined)
                {
                    return ValidationResult.Completed;
                }

                //Stream is valid, add all influences to real data
                var influenceGeneratingCoords = MainStreamConflictAnalyzer<SmallChunkMapCoordinate, SmallWatershedChunk, StreamSystem<SmallChunkMapCoordinate>, MainStreamChunkCoordinatesContainer<SmallChunkMapCoordinate>>.GetAffectedChunks(streamSystem.MainStreamChunkCoordinatesContainer.GetOrderedCoordinates(), WatershedsConfigAccess.STREAM_TERRAIN_INFLUENCE_RADIUS);

                int successCount = 0;
                int failCount = 0;
                var failedChunks = new List<(SmallChunkMapCoordinate coord, FindOrGenerateChunkResult result)>();

                foreach (var influenceCoordinate in influenceGeneratingCoords)
                {
                    var influenceGeneratingChunk = watershedGeneration.chunkStorage.GetSmall((influenceCoordinate.X, influenceCoordinate.Z));
                    if (influenceGeneratingChunk != null)
                    {
                        bool influenceAdded = watershedGeneration.chunkStorage.AddSmallStreamInfluence((influenceCoordinate.X, influenceCoordinate.Z), streamSystem.DrainCoordinate);
                        // A false return counts as neither success nor failure; only chunks
                        // missing from storage count as failures.
                        if (influenceAdded)
                        {
                            successCount++;
                        }
                    }
                    else
                    {
                        failCount++;
                        // OutOfBounds is a label for the missing chunk here; no lookup result is
                        // involved.
                        failedChunks.Add((influenceCoordinate, FindOrGenerateChunkResult.OutOfBounds));
                    }
                }

                // If any chunks failed, throw an exception with details
                if (failCount > 0)
                {
                    var failedChunkDetails = string.Join(", ", failedChunks.ConvertAll(f => 
                        $"[X:{f.coord.X}, Z:{f.coord.Z} => {f.result}]"));

                    string errorMessage = $"Failed to generate all affected chunks for valid stream at drain " +
                        $"X:{streamSystem.DrainCoordinate.X}, Z:{streamSystem.DrainCoordinate.Z}. " +
                        $"Stream details: Flow={streamSystem.TotalFlow:F2}, Length={streamSystem.MainStreamChunkCoordinatesContainer.Count} chunks. " +
                        $"Influence additions: {successCount} successful, {failCount} failed. " +
                        $"Failed chunks: {failedChunkDetails}";

                    // Throwing skips MarkAsValid, so the status stays NotYetDetermined, while
                    // influences already added to chunks that were present remain.
                    throw new InvalidOperationException(errorMessage);
                }

                // The stream is marked valid only after every affected chunk has been given its
                // influence.
                SmallMainStreamConflictResolver.MarkAsValid(streamSystem);
                return ValidationResult.Completed;
            }
        }
    }
}
