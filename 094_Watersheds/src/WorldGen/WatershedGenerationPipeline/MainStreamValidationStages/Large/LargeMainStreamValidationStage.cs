        /*
         * Validates the large-scale main streams named in a large chunk's final path, deciding for
         * each whether it is too short, overridden, truncated or valid. TryCompleteStage loads the
         * chunk, builds a fresh analyzer and resolver, and runs ValidateMainStream on every stream
         * system it finds. ValidateMainStream gathers conflicting streams and hands them to
         * ValidateStreamSystemAgainstConflicts, which lets a long enough chain of stronger streams
         * override the stream, then resolves each stronger conflict, and only if the status is
         * still undetermined writes influence into large and small chunks and marks the stream
         * valid.
         */
        using System;
        using System.Collections.Generic;
        using Watersheds.Config;
        using Watersheds.WorldGen.Coordinates;
        using Watersheds.WorldGen.StreamSystems;
        using Watersheds.WorldGen.WatershedChunks;

        namespace Watersheds.WorldGen.WatershedGenerationPipeline.MainStreamValidationStages.Large;

        public class LargeMainStreamValidationStage :
            WatershedGenStage<LargeChunkMapCoordinate, LargeWatershedChunk>
        {
            /// <summary>
            /// All three are replaced on every TryCompleteStage call and read with null-forgiving
            /// operators in the validation methods, so those methods need TryCompleteStage to have
            /// run first.
            /// </summary>
            private WatershedGeneration? watershedGeneration;
            private LargeMainStreamConflictAnalyzer? conflictAnalyzer;
            private LargeMainStreamConflictResolver? conflictHandler;

            public override TryCompleteStageResult TryCompleteStage(
                LargeChunkMapCoordinate chunkCoordinate,
                WatershedGeneration watershedGeneration)
            {
                this.watershedGeneration = watershedGeneration;
                conflictAnalyzer = new LargeMainStreamConflictAnalyzer(
                    watershedGeneration,
                    null);
                conflictHandler = new LargeMainStreamConflictResolver(
                    watershedGeneration,
                    null);

                switch (LoadChunk(
                            chunkCoordinate,
                            watershedGeneration,
                            out WatershedChunk chunk))
                {
                    case FindOrGenerateChunkResult.Failure:
                        // A storage failure is fatal, while an out-of-bounds coordinate is
                        // reported back without touching any stream.
                        throw new Exception(
                            "Failed to retrieve chunk");
                    case FindOrGenerateChunkResult.OutOfBounds:
                        return TryCompleteStageResult.OutOfBounds;
                    case FindOrGenerateChunkResult.Found:
                    default:
                        LargeWatershedChunk watershed =
                            chunk as LargeWatershedChunk;

                        // A chunk with no pathing data, or with a null or empty final path, still
                        // returns Completed with no stream validated.
                        if (watershed.LargeMainStreamPathingData != null)
                        {
                            var pathingData =
                                watershed.LargeMainStreamPathingData;
                            var finalPath =
                                pathingData.PotentialFinalMainStreamPath.Value;

                            if (finalPath != null && finalPath.Count > 0)
                            {
                                // Each path entry is a stream drain coordinate; drains with no
                                // stored stream system are skipped.
                                foreach (var streamDrain in finalPath)
                                {
                                    var streamSystem =
                                        this.watershedGeneration.chunkStorage
                                            .GetLargeStreamSystem(streamDrain);
                                    if (streamSystem != null)
                                    {
                                        ValidateMainStream(streamSystem);
                                    }
                                }
                            }
                        }

                        return TryCompleteStageResult.Completed;
                }
            }

            public bool ValidateMainStream(
                StreamSystem<LargeChunkMapCoordinate> streamSystem)
            {
                // A stream whose status is already decided is only flagged complete, so a drain
                // that appears in several chunks' paths is not validated twice.
                if (streamSystem.Validation.Status !=
                    StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.
                        OverrideType.NotYetDetermined)
                {
                    streamSystem.validationComplete = true;
                    return true;
                }

                // The length test counts main-stream sections: with a configured minimum of 5, a
                // stream of 4 sections is marked TooShort and its conflicts are never examined.
                if (streamSystem.MainStreamChunkCoordinatesContainer.Count <
                    WatershedsConfigAccess.LARGE_SCALE_MIN_STREAM_LENGTH)
                {
                    conflictHandler!.MarkAsTooShort(streamSystem);
                    return true;
                }

                // MarkAsTooShort is handed to the analyzer as a callback.
                Dictionary<StreamSystem<LargeChunkMapCoordinate>,
                    LargeChunkMapCoordinate> conflictingStreams =
                        conflictAnalyzer!.FindConflictingStreams(
                            streamSystem,
                            conflictHandler!.MarkAsTooShort);

                var validationResult = ValidateStreamSystemAgainstConflicts(
                    streamSystem,
                    conflictingStreams);

                // The retry re-reads the status first, so if the conflict pass already decided it,
                // the second call returns at the opening check; the result is always true, since
                // the outcome lives on the stream's status.
                if (validationResult == Small.ValidationResult.NeedsRestart)
                {
                    // Chain depth was truncated, restart validation
                    streamSystem.StrongerStreamChainDepth = -1;
                    return ValidateMainStream(streamSystem);
                }

                return true;
            }

            /// <summary>
            /// Returns NeedsRestart only when TruncateOrOverrideStream asks for it; every other
            /// path returns Completed with the real outcome stored on the stream.
            /// </summary>
            private Small.ValidationResult
                ValidateStreamSystemAgainstConflicts(
                StreamSystem<LargeChunkMapCoordinate> streamSystem,
                Dictionary<StreamSystem<LargeChunkMapCoordinate>,
                    LargeChunkMapCoordinate> conflictingStreams)
            {
                // The full conflict map, weaker conflicts included, is stored on the stream before
                // filtering down to stronger streams.
                streamSystem.ConflictingStreams = conflictingStreams;

                Dictionary<StreamSystem<LargeChunkMapCoordinate>,
                        LargeChunkMapCoordinate>
                    strongerStreams =
                        conflictAnalyzer!.GetStrongerStreamSystems(
                            streamSystem,
                            conflictingStreams);

                // With a depth setting of 3, a stronger stream whose calculated chain depth
                // reaches 3 overrides this stream outright, while one reporting 2 is left for the
                // second loop.
                int chainDepthToCheck =
                    WatershedsConfigAccess.STREAM_CONFLICT_CHAIN_DEPTH;

                // check the overriding streams for depth
                // this must be done before checking to see if a smaller stream has been overriden
                foreach (
                    var (conflictStream, conflictStreamCoordinate) in
                    strongerStreams)
                {
                    StreamSystem<LargeChunkMapCoordinate>
                        strongerOverridingStreamSystem = conflictStream;
                    LargeChunkMapCoordinate conflictCoordinate =
                        conflictStreamCoordinate;
                    var chainDepth = conflictAnalyzer.CalculateChainDepth(
                        strongerOverridingStreamSystem,
                        chainDepthToCheck,
                        conflictHandler!.MarkAsTooShort);

                    if (chainDepth < chainDepthToCheck)
                    {
                        continue;
                    }

                    // The first qualifying stronger stream, in dictionary enumeration order,
                    // overrides this stream at its conflict coordinate and ends validation.
                    conflictHandler!.OverrideStream(
                        streamSystem,
                        conflictCoordinate,
                        strongerOverridingStreamSystem);
                    return Small.ValidationResult.Completed;
                }

                foreach (
                    var (conflictingStream, conflictCoordinate) in
                    strongerStreams)
                {
                    StreamSystem<LargeChunkMapCoordinate>
                        strongerOverridingStreamSystem = conflictingStream;

                    // A stronger stream judged irrelevant leaves this stream alone; otherwise this
                    // stream is truncated or overridden at the conflict point. Any call through
                    // the TryCompleteStage callback replaces the generation, analyzer and resolver
                    // fields.
                    if (
                        !conflictHandler!
                            .CheckIfStrongerBecomesIrrelevant(
                                strongerOverridingStreamSystem,
                                streamSystem,
                                TryCompleteStage))
                    {
                        Small.ValidationResult truncationResult =
                            conflictHandler.TruncateOrOverrideStream(
                                strongerOverridingStreamSystem,
                                streamSystem,
                                conflictCoordinate);

                        if (truncationResult ==
                            Small.ValidationResult.NeedsRestart)
                        {
                            return Small.ValidationResult.NeedsRestart;
                        }
                    }

                    if (streamSystem.Validation.Status ==
                        StreamSystem<
                                LargeChunkMapCoordinate>.ValidToGenerate.
                            OverrideType.
                            ByStrongerStreamChainSafeguard)
                    {
                        // stops evaluating any other conflicts we know this and all future runs of validation will fail
                        return Small.ValidationResult.Completed;
                    }
                }

                // Final validation write: take streamSystem.influenceAdditionLock
                // around the status check and the AddStreamInfluence calls.
                lock (streamSystem.influenceAdditionLock)
                {
                    // The status is read again because the conflict loop above may have set an
                    // override without returning early; in that case no influence is added.
                    if (streamSystem.Validation.Status !=
                        StreamSystem<
                                LargeChunkMapCoordinate>.ValidToGenerate.
                            OverrideType.
                            NotYetDetermined)
                    {
                        return Small.ValidationResult.Completed;
                    }

                    // Expands the ordered main-stream path by the terrain influence radius into
                    // the set of large chunk coordinates the stream affects.
                    var visitedDrainSet = MainStreamConflictAnalyzer<
                            LargeChunkMapCoordinate,
                            LargeWatershedChunk,
                            StreamSystem<LargeChunkMapCoordinate>,
                            Storage.ProtoBufContainers.MainStreamChunkCoordinatesContainer<
                                LargeChunkMapCoordinate>>
                        .GetAffectedChunks(
                        streamSystem.MainStreamChunkCoordinatesContainer
                            .GetOrderedCoordinates(),
                        WatershedsConfigAccess.STREAM_TERRAIN_INFLUENCE_RADIUS);

                    // Influence is recorded only on large chunks already in storage, keyed by this
                    // stream's drain coordinate.
                    foreach (var u in visitedDrainSet)
                    {
                        var chunk = watershedGeneration.chunkStorage
                            .GetLarge((u.X, u.Z));
                        if (chunk != null)
                        {
                            watershedGeneration.chunkStorage
                                .AddLargeStreamInfluence((u.X, u.Z),
                                    streamSystem.DrainCoordinate);
                        }
                    }

                    // Also add the large stream buffer to the small chunks under this stream

                    foreach (var u in visitedDrainSet)
                    {
                        // Each affected large chunk is split into the small chunks it contains,
                        // and every existing one receives the large stream's buffer under the same
                        // drain key.
                        var containedSmallChunks =
                            u.GetContainedSmallChunks();
                        foreach (var smallChunkCoord in containedSmallChunks)
                        {
                            var smallChunk = watershedGeneration.chunkStorage
                                .GetSmall((
                                    smallChunkCoord.X,
                                    smallChunkCoord.Z));
                            if (smallChunk != null)
                            {
                                watershedGeneration.chunkStorage
                                    .AddLargeStreamBufferToSmallChunk(
                                        (smallChunkCoord.X,
                                            smallChunkCoord.Z),
                                        streamSystem.DrainCoordinate);
                            }
                        }
                    }

                    // Marking valid last, inside the lock, means a stream reads Valid only once
                    // all its influence and buffers are written.
                    LargeMainStreamConflictResolver.MarkAsValid(streamSystem);
                    return Small.ValidationResult.Completed;
                }
            }
        }
