        /*
         * Adapts the generic main-stream conflict resolver to large-scale chunks by filling in its
         * hooks with large-chunk storage calls and direct reads and writes on
         * StreamSystem<LargeChunkMapCoordinate>. Questions of whether two streams conflict and
         * which is stronger go to a LargeMainStreamConflictAnalyzer built in the constructor from
         * the same generation and stopwatch. Chunk lookups, stream-influence bookkeeping and
         * drain-chunk clean-up go through watershedGeneration.chunkStorage's large-scale methods.
         * Validation statuses cross the base class as object but are OverrideType values here, so
         * the status getter, setter, factories and IsStatusInvalid must stay in agreement.
         */
        using System.Collections.Generic;
        using System.Diagnostics;
        using Watersheds.WorldGen.Coordinates;
        using Watersheds.WorldGen.StreamSystems;
        using static Watersheds.WorldGen.StreamSystems.StreamSystem<Watersheds.WorldGen.Coordinates.LargeChunkMapCoordinate>.ValidToGenerate;

        namespace Watersheds.WorldGen.WatershedGenerationPipeline.MainStreamValidationStages.Large
        {
            public class LargeMainStreamConflictResolver : MainStreamConflictResolver<
                LargeChunkMapCoordinate,
                StreamSystem<LargeChunkMapCoordinate>,
                StreamChunkSection<LargeChunkMapCoordinate>,
                TruncationEvent<LargeChunkMapCoordinate>,
                Storage.ProtoBufContainers.MainStreamChunkCoordinatesContainer<
                    LargeChunkMapCoordinate>>
            {
                /// <summary>
                /// Used only by the two Analyzer-prefixed hooks below; the validation stage builds
                /// its own separate analyzer instance.
                /// </summary>
                private readonly LargeMainStreamConflictAnalyzer
                    analyzer;

                /// <summary>
                /// The stopwatch is handed unchanged to both the base class and the analyzer, and
                /// the large validation stage passes null for it.
                /// </summary>
                public LargeMainStreamConflictResolver(
                    WatershedGeneration watershedGeneration,
                    Stopwatch stopwatch)
                    : base(watershedGeneration, stopwatch)
                {
                    analyzer = new LargeMainStreamConflictAnalyzer(
                        watershedGeneration,
                        stopwatch
                    );
                }

                protected override bool AnalyzerDoStreamsConflict(
                    StreamSystem<LargeChunkMapCoordinate> stream1,
                    StreamSystem<LargeChunkMapCoordinate> stream2)
                {
                    return analyzer.DoStreamsConflict(stream1, stream2);
                }

                protected override bool AnalyzerIsStreamStrongerThanConflict(
                    StreamSystem<LargeChunkMapCoordinate> stream,
                    StreamSystem<LargeChunkMapCoordinate>
                        conflictingStream)
                {
                    return analyzer.IsStreamStrongerThanConflict(
                        stream,
                        conflictingStream
                    );
                }

                // Drain methods
                protected override FindOrGenerateChunkResult FindOrGenerateChunk(
                    LargeChunkMapCoordinate coordinate,
                    out Watersheds.WorldGen.WatershedChunks.WatershedChunk
                        chunk)
                {
                    // Only looks up an existing large chunk and never generates one. A null lookup
                    // sets chunk to null and reports OutOfBounds, so this override never returns
                    // Failure.
                    var largeChunk = watershedGeneration.chunkStorage.GetLarge(
                        (coordinate.X, coordinate.Z)
                    );
                    chunk = largeChunk;
                    return largeChunk == null
                        ? FindOrGenerateChunkResult.OutOfBounds
                        : FindOrGenerateChunkResult.Found;
                }

                /// <summary>
                /// Returns the storage call's result unchanged, keyed by the stream's drain
                /// coordinate; RemoveStreamInfluence takes the same chunk and drain pair to undo an
                /// addition.
                /// </summary>
                protected override bool AddStreamInfluence(
                    (int, int) chunkCoordinate,
                    LargeChunkMapCoordinate
                        streamDrainCoordinate) =>
                    watershedGeneration.chunkStorage.AddLargeStreamInfluence(
                        chunkCoordinate,
                        streamDrainCoordinate
                    );

                protected override bool RemoveStreamInfluence(
                    (int, int) chunkCoordinate,
                    LargeChunkMapCoordinate
                        streamDrainCoordinate) =>
                    watershedGeneration
                        .chunkStorage.RemoveLargeStreamInfluence(
                            chunkCoordinate,
                            streamDrainCoordinate
                        );

                /// <summary>
                /// Copies each argument into the matching property. Several parameters share a
                /// type, so swapping strongerStreamDrain and weakerStreamDrain, or two of the
                /// flows, would still compile but record the wrong stream.
                /// </summary>
                protected override TruncationEvent<LargeChunkMapCoordinate>
                    CreateTruncationEvent(
                        LargeChunkMapCoordinate preTruncationSource,
                        LargeChunkMapCoordinate postTruncationSource,
                        LargeChunkMapCoordinate conflictCoord,
                        LargeChunkMapCoordinate strongerStreamDrain,
                        LargeChunkMapCoordinate weakerStreamDrain,
                        double otherStreamFlow,
                        double preTruncationFlow,
                        double postTruncationFlow,
                        int preTruncationLength,
                        int postTruncationLength) =>
                    new()
                    {
                        PreTruncationSourceCoordinate = preTruncationSource,
                        PostTruncationSourceCoordinate = postTruncationSource,
                        ConflictCoordinate = conflictCoord,
                        StrongerStreamDrainCoordinate = strongerStreamDrain,
                        WeakerStreamDrainCoordinate = weakerStreamDrain,
                        OtherStreamTotalFlow = otherStreamFlow,
                        PreTruncationTotalFlow = preTruncationFlow,
                        PostTruncationTotalFlow = postTruncationFlow,
                        PreTruncationLength = preTruncationLength,
                        PostTruncationLength = postTruncationLength
                    };

                // Stream property accessors
                protected override LargeChunkMapCoordinate GetDrainCoordinate(
                    StreamSystem<LargeChunkMapCoordinate> stream) =>
                    stream.DrainCoordinate;

                /// <summary>
                /// The top-of-main-stream coordinate and the total flow both have setters, so the
                /// base class can rewrite a stream's upstream end and flow in place; nothing here
                /// ties them to the container's contents.
                /// </summary>
                protected override LargeChunkMapCoordinate
                    GetTopOfMainStreamCoordinate(
                    StreamSystem<LargeChunkMapCoordinate> stream) =>
                    stream.TopOfMainStreamCoordinate;

                protected override void SetTopOfMainStreamCoordinate(
                    StreamSystem<LargeChunkMapCoordinate> stream,
                    LargeChunkMapCoordinate coordinate) =>
                    stream.TopOfMainStreamCoordinate = coordinate;

                protected override double GetTotalFlow(
                    StreamSystem<LargeChunkMapCoordinate> stream) =>
                    stream.TotalFlow;

                protected override void SetTotalFlow(
                    StreamSystem<LargeChunkMapCoordinate> stream,
                    double flow) => stream.TotalFlow = flow;

                // Container operations
                protected override Storage.ProtoBufContainers.MainStreamChunkCoordinatesContainer<
                        LargeChunkMapCoordinate>
                    GetMainStreamContainer(
                        StreamSystem<LargeChunkMapCoordinate> stream)
                {
                    return stream.MainStreamChunkCoordinatesContainer;
                }

                protected override IReadOnlyList<LargeChunkMapCoordinate>
                    GetOrderedCoordinates(
                    Storage.ProtoBufContainers.MainStreamChunkCoordinatesContainer<
                    LargeChunkMapCoordinate> container) =>
                    container.GetOrderedCoordinates();

                protected override int GetContainerCount(
                    Storage.ProtoBufContainers.MainStreamChunkCoordinatesContainer<
                    LargeChunkMapCoordinate> container) => container.Count;

                protected override void TruncateContainerAt(
                    Storage.ProtoBufContainers.MainStreamChunkCoordinatesContainer<
                    LargeChunkMapCoordinate> container,
                    int index) => container.TruncateAt(index);

                /// <summary>
                /// Sections are read through their public fields, worldChunkCoordinate for the
                /// chunk a section lies in and flow for the flow stored on that section.
                /// </summary>
                protected override
                    StreamChunkSection<LargeChunkMapCoordinate> GetContainerAt(
                    Storage.ProtoBufContainers.MainStreamChunkCoordinatesContainer<
                    LargeChunkMapCoordinate> container,
                    int index) => container.GetAt(index);

                protected override LargeChunkMapCoordinate GetSectionCoordinate(
                    StreamChunkSection<LargeChunkMapCoordinate> section) =>
                    section.worldChunkCoordinate;

                protected override double GetSectionFlow(
                    StreamChunkSection<LargeChunkMapCoordinate> section) =>
                    section.flow;

                // Event propagation
                protected override void AddReceivedTruncation(
                    StreamSystem<LargeChunkMapCoordinate> stream,
                    TruncationEvent<LargeChunkMapCoordinate> truncationEvent)
                =>
                    stream.AddReceivedTruncation(truncationEvent);

                protected override void AddCausedTruncation(
                    StreamSystem<LargeChunkMapCoordinate> stream,
                    TruncationEvent<LargeChunkMapCoordinate> truncationEvent)
                =>
                    stream.AddCausedTruncation(truncationEvent);

                // State flags
                protected override bool GetValidationComplete(
                    StreamSystem<LargeChunkMapCoordinate> stream) =>
                    stream.validationComplete;

                /// <summary>
                /// The completion flag is separate from Validation.Status; this setter touches only
                /// the flag, while MarkAsValid sets both.
                /// </summary>
                protected override void SetValidationComplete(
                    StreamSystem<LargeChunkMapCoordinate> stream,
                    bool value) => stream.validationComplete = value;

                protected override object GetValidationStatus(
                    StreamSystem<LargeChunkMapCoordinate> stream) =>
                    stream.Validation.Status;

                /// <summary>
                /// Unboxes the object back to OverrideType, so the caller must pass a status like
                /// those returned by the factory methods below.
                /// </summary>
                protected override void SetValidationStatus(
                    StreamSystem<LargeChunkMapCoordinate> stream,
                    object status) =>
                    stream.Validation.Status =
                        (StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.
                             OverrideType)status;

                /// <summary>
                /// Records the coordinate at which the stream was first overridden, apart from the
                /// overriding stream's drain and flow, which the next method stores together.
                /// </summary>
                protected override void SetValidationFirstOverriddenAt(
                    StreamSystem<LargeChunkMapCoordinate> stream,
                    LargeChunkMapCoordinate coordinate) =>
                    stream.Validation.FirstOverriddenAt = coordinate;

                protected override void SetValidationOverridingChunk(
                    StreamSystem<LargeChunkMapCoordinate> stream,
                    LargeChunkMapCoordinate drainCoordinate,
                    double totalFlow)
                {
                    stream.Validation.DrainCoordinateOfOverridingChunk =
                        drainCoordinate;
                    stream.Validation.TotalFlowOfOverridingChunk = totalFlow;
                }

                // Conflict storage
                protected override Dictionary<StreamSystem<LargeChunkMapCoordinate>,
                    LargeChunkMapCoordinate> GetConflictingStreams(
                    StreamSystem<LargeChunkMapCoordinate> stream) =>
                    stream.ConflictingStreams;

                /// <summary>
                /// Replaces the stream's whole conflict map with the given dictionary instance
                /// rather than merging into it.
                /// </summary>
                protected override void SetConflictingStreams(
                    StreamSystem<LargeChunkMapCoordinate> stream,
                    Dictionary<StreamSystem<LargeChunkMapCoordinate>,
                        LargeChunkMapCoordinate> conflicts) =>
                    stream.ConflictingStreams = conflicts;

                /// <summary>
                /// Only TooShort, ByLargerStream and ByLargeScaleStream count as invalid. Every
                /// other status, including Valid, NotYetDetermined and
                /// ByStrongerStreamChainSafeguard, gives false, as does an object that is not an
                /// OverrideType.
                /// </summary>
                protected override bool IsStatusInvalid(object status)
                {
                    return status is OverrideType.TooShort or OverrideType.ByLargerStream or OverrideType.ByLargeScaleStream;
                }

                /// <summary>
                /// These factories give the base class the status values it later hands back to
                /// SetValidationStatus and IsStatusInvalid; the chain-safeguard status is produced
                /// here but is not treated as invalid above.
                /// </summary>
                protected override object GetTooShortStatus()
                {
                    return OverrideType.TooShort;
                }

                protected override object GetByLargerStreamStatus()
                {
                    return OverrideType.ByLargerStream;
                }

                protected override object
                    GetByStrongerStreamChainSafeguardStatus()
                {
                    return OverrideType.ByStrongerStreamChainSafeguard;
                }

                /// <summary>
                /// Looks up the large chunk at the stream's drain coordinate and clears its
                /// DrainChunkStream field so the chunk no longer refers to this stream.
                /// </summary>
                protected override void ClearDrainChunkStreamReference(
                    StreamSystem<LargeChunkMapCoordinate> stream)
                {
                    var drainCoordinate = stream.DrainCoordinate;
                    var drainChunk = watershedGeneration.chunkStorage.GetLarge(
                        (
                            drainCoordinate.X,
                            drainCoordinate.Z
                        )
                    );

                    // Only clear the reference if it still points to this stream
                    // (a new stream may have already been assigned)
                    if (drainChunk?.LargeMainStreamPathingData == null)
                    {
                        // Nothing to clear when the drain chunk is missing or has no pathing data.
                        return;
                    }

                    if (
                        drainChunk.LargeMainStreamPathingData.DrainChunkStream
                        == stream)
                    {
                        drainChunk.LargeMainStreamPathingData.DrainChunkStream =
                            null;
                    }
                }

                /// <summary>
                /// Sets status Valid and the completion flag together with no check of the previous
                /// status, so it overwrites whatever was there; the large validation stage calls it
                /// after writing the stream's influence.
                /// </summary>
                public static void MarkAsValid(
                    StreamSystem<LargeChunkMapCoordinate> stream)
                {
                    stream.Validation.Status = OverrideType.Valid;
                    stream.validationComplete = true;
                }
            }

        }
