/*
 * Resolves main-stream conflicts between small-scale stream systems by supplying the small-scale
 * pieces that the generic `MainStreamConflictResolver` base works through. Most members are thin
 * adapters: they read and write stream fields, the stream's ordered main-stream section container
 * and its validation record, and they add or remove stream influence in the small-chunk storage.
 * The pairwise conflict and strength tests go to a `SmallMainStreamConflictAnalyzer` that shares
 * this resolver's generation and stopwatch. Validation statuses cross into the base as boxed
 * `object` values and are cast back to `OverrideType` here. Two public helpers, `MarkAsValid` and
 * `TruncateOrOverrideByLargeStream`, handle a small stream that collides with a large-scale
 * stream. That stream is either cut short, which asks for a restart, or marked as overridden.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.Storage.ProtoBufContainers;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.MainStreamValidationStages.Small;

public class SmallMainStreamConflictResolver : MainStreamConflictResolver<SmallChunkMapCoordinate, StreamSystem<SmallChunkMapCoordinate>, StreamChunkSection<SmallChunkMapCoordinate>, TruncationEvent<SmallChunkMapCoordinate>, MainStreamChunkCoordinatesContainer<SmallChunkMapCoordinate>>
{
    /// <summary>
    /// Built once per resolver and used only by the two `Analyzer*` hooks below.
    /// </summary>
    private readonly SmallMainStreamConflictAnalyzer analyzer;

    public SmallMainStreamConflictResolver(WatershedGeneration watershedGeneration, Stopwatch stopwatch)
        : base(watershedGeneration, stopwatch)
    {
        analyzer = new SmallMainStreamConflictAnalyzer(watershedGeneration, stopwatch);
    }

    protected override bool AnalyzerDoStreamsConflict(
        StreamSystem<SmallChunkMapCoordinate> stream1,
        StreamSystem<SmallChunkMapCoordinate> stream2) =>
        analyzer.DoStreamsConflict(stream1, stream2);

    protected override bool AnalyzerIsStreamStrongerThanConflict(
        StreamSystem<SmallChunkMapCoordinate> stream,
        StreamSystem<SmallChunkMapCoordinate> conflictingStream) =>
        analyzer.IsStreamStrongerThanConflict(stream, conflictingStream);

    /// <summary>
    /// Only looks in existing storage and never generates a chunk. When no small chunk is stored at
    /// the coordinate, `chunk` comes back null and the result is `OutOfBounds`.
    /// </summary>
    protected override FindOrGenerateChunkResult FindOrGenerateChunk(
        SmallChunkMapCoordinate coordinate,
        out WatershedChunk? chunk)
    {
        SmallWatershedChunk? smallChunk = watershedGeneration.chunkStorage.GetSmall((coordinate.X, coordinate.Z));
        chunk = smallChunk;

        if (smallChunk != null)
            return FindOrGenerateChunkResult.Found;
        return FindOrGenerateChunkResult.OutOfBounds;
    }

    /// <summary>
    /// Influence is tracked in small-chunk storage per chunk, keyed by the stream's drain
    /// coordinate. The returned bool is whatever the storage call reports.
    /// </summary>
    protected override bool AddStreamInfluence(
        (int x, int z) chunkCoordinate,
        SmallChunkMapCoordinate streamDrainCoordinate) =>
        watershedGeneration.chunkStorage.AddSmallStreamInfluence(chunkCoordinate, streamDrainCoordinate);

    protected override bool RemoveStreamInfluence(
        (int x, int z) chunkCoordinate,
        SmallChunkMapCoordinate streamDrainCoordinate) =>
        watershedGeneration.chunkStorage.RemoveSmallStreamInfluence(chunkCoordinate, streamDrainCoordinate);

    protected override TruncationEvent<SmallChunkMapCoordinate> CreateTruncationEvent(
        SmallChunkMapCoordinate preTruncationSource,
        SmallChunkMapCoordinate postTruncationSource,
        SmallChunkMapCoordinate conflictCoord,
        SmallChunkMapCoordinate strongerStreamDrain,
        SmallChunkMapCoordinate weakerStreamDrain,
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

    protected override SmallChunkMapCoordinate GetDrainCoordinate(StreamSystem<SmallChunkMapCoordinate> stream) =>
        stream.DrainCoordinate;

    protected override SmallChunkMapCoordinate GetTopOfMainStreamCoordinate(StreamSystem<SmallChunkMapCoordinate> stream) =>
        stream.TopOfMainStreamCoordinate;

    protected override void SetTopOfMainStreamCoordinate(StreamSystem<SmallChunkMapCoordinate> stream, SmallChunkMapCoordinate coordinate) =>
        stream.TopOfMainStreamCoordinate = coordinate;

    protected override double GetTotalFlow(StreamSystem<SmallChunkMapCoordinate> stream) => stream.TotalFlow;

    protected override void SetTotalFlow(StreamSystem<SmallChunkMapCoordinate> stream, double flow) =>
        stream.TotalFlow = flow;

    protected override MainStreamChunkCoordinatesContainer<SmallChunkMapCoordinate> GetMainStreamContainer(
        StreamSystem<SmallChunkMapCoordinate> stream) =>
        stream.MainStreamChunkCoordinatesContainer;

    protected override IReadOnlyList<SmallChunkMapCoordinate> GetOrderedCoordinates(
        MainStreamChunkCoordinatesContainer<SmallChunkMapCoordinate> container) =>
        container.GetOrderedCoordinates();

    protected override int GetContainerCount(MainStreamChunkCoordinatesContainer<SmallChunkMapCoordinate> container) =>
        container.Count;

    protected override void TruncateContainerAt(
        MainStreamChunkCoordinatesContainer<SmallChunkMapCoordinate> container,
        int index) =>
        container.TruncateAt(index);

    protected override StreamChunkSection<SmallChunkMapCoordinate> GetContainerAt(
        MainStreamChunkCoordinatesContainer<SmallChunkMapCoordinate> container,
        int index) =>
        container.GetAt(index);

    protected override SmallChunkMapCoordinate GetSectionCoordinate(StreamChunkSection<SmallChunkMapCoordinate> section) =>
        section.worldChunkCoordinate;

    protected override double GetSectionFlow(StreamChunkSection<SmallChunkMapCoordinate> section) =>
        section.flow;

    protected override void AddReceivedTruncation(
        StreamSystem<SmallChunkMapCoordinate> stream,
        TruncationEvent<SmallChunkMapCoordinate> truncationEvent) =>
        stream.AddReceivedTruncation(truncationEvent);

    protected override void AddCausedTruncation(
        StreamSystem<SmallChunkMapCoordinate> stream,
        TruncationEvent<SmallChunkMapCoordinate> truncationEvent) =>
        stream.AddCausedTruncation(truncationEvent);

    protected override bool GetValidationComplete(StreamSystem<SmallChunkMapCoordinate> stream) =>
        stream.validationComplete;

    protected override void SetValidationComplete(StreamSystem<SmallChunkMapCoordinate> stream, bool value) =>
        stream.validationComplete = value;

    protected override object GetValidationStatus(StreamSystem<SmallChunkMapCoordinate> stream) =>
        stream.Validation.Status;

    /// <summary>
    /// `status` must be a boxed `OverrideType`, as produced by the `Get*Status` methods or
    /// `GetValidationStatus`. Any other type fails the unboxing cast.
    /// </summary>
    protected override void SetValidationStatus(StreamSystem<SmallChunkMapCoordinate> stream, object status) =>
        stream.Validation.Status = (StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType)status;

    protected override void SetValidationFirstOverriddenAt(
        StreamSystem<SmallChunkMapCoordinate> stream,
        SmallChunkMapCoordinate coordinate) =>
        stream.Validation.FirstOverriddenAt = coordinate;

    protected override void SetValidationOverridingChunk(
        StreamSystem<SmallChunkMapCoordinate> stream,
        SmallChunkMapCoordinate drainCoordinate,
        double totalFlow)
    {
        stream.Validation.DrainCoordinateOfOverridingChunk = drainCoordinate;
        stream.Validation.TotalFlowOfOverridingChunk = totalFlow;
    }

    protected override Dictionary<StreamSystem<SmallChunkMapCoordinate>, SmallChunkMapCoordinate> GetConflictingStreams(
        StreamSystem<SmallChunkMapCoordinate> stream) =>
        stream.ConflictingStreams;

    protected override void SetConflictingStreams(
        StreamSystem<SmallChunkMapCoordinate> stream,
        Dictionary<StreamSystem<SmallChunkMapCoordinate>, SmallChunkMapCoordinate> conflicts) =>
        stream.ConflictingStreams = conflicts;

    /// <summary>
    /// Only `TooShort`, `ByLargerStream` and `ByLargeScaleStream` count as invalid.
    /// `ByStrongerStreamChainSafeguard`, `Valid` and any object that is not an `OverrideType`
    /// return false.
    /// </summary>
    protected override bool IsStatusInvalid(object status)
    {
        if (status is StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType typed)
            return typed == StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.TooShort
                || typed == StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.ByLargerStream
                || typed == StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.ByLargeScaleStream;
        return false;
    }

    protected override object GetTooShortStatus() => StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.TooShort;
    protected override object GetByLargerStreamStatus() => StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.ByLargerStream;
    protected override object GetByStrongerStreamChainSafeguardStatus() => StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.ByStrongerStreamChainSafeguard;

    /// <summary>
    /// Clears the drain chunk's back-reference only when it points at this very stream instance
    /// (reference equality), so a claim held by another stream is left untouched. Returns quietly
    /// if the drain chunk is not in storage or has no pathing data.
    /// </summary>
    protected override void ClearDrainChunkStreamReference(StreamSystem<SmallChunkMapCoordinate> stream)
    {
        SmallChunkMapCoordinate drain = stream.DrainCoordinate;
        SmallWatershedChunk? chunk = watershedGeneration.chunkStorage.GetSmall((drain.X, drain.Z));
        if (chunk?.MainStreamPathingData == null)
            return;

        if (ReferenceEquals(chunk.MainStreamPathingData.DrainChunkStream, stream))
            chunk.MainStreamPathingData.DrainChunkStream = null;
    }

    /// <summary>
    /// Sets both the `Valid` status and the completion flag, so later validation passes treat the
    /// stream as settled.
    /// </summary>
    public static void MarkAsValid(StreamSystem<SmallChunkMapCoordinate> stream)
    {
        stream.Validation.Status = StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid;
        stream.validationComplete = true;
    }

    /// <summary>
    /// Handles a small stream whose main stream runs into a large-scale stream at `conflictIndex`.
    /// Sections 0 through `conflictIndex - 1` are kept, which is `conflictIndex` sections. If that
    /// length still meets the small-scale minimum, the stream is shortened and the caller must
    /// restart validation. Otherwise the whole stream is overridden and validation for it is
    /// complete. For example, with `conflictIndex` 5 and a minimum of 4, five sections remain and
    /// the stream is truncated. With `conflictIndex` 0, no sections remain.
    /// </summary>
    public ValidationResult TruncateOrOverrideByLargeStream(
        StreamSystem<SmallChunkMapCoordinate> smallStream,
        int conflictIndex,
        SmallChunkMapCoordinate conflictCoordinate,
        LargeChunkMapCoordinate largeStreamDrainCoordinate)
    {
        // The last section kept is the one just below the conflicting chunk.
        int truncateIndex = conflictIndex - 1;

        if (truncateIndex + 1 >= WatershedsConfigAccess.SMALL_SCALE_MIN_STREAM_LENGTH)
        {
            MainStreamChunkCoordinatesContainer<SmallChunkMapCoordinate> container =
                smallStream.MainStreamChunkCoordinatesContainer;
            // `TruncateAt` keeps the section at `truncateIndex` as the new last one, which is then
            // read back as the new top.
            container.TruncateAt(truncateIndex);

            StreamChunkSection<SmallChunkMapCoordinate> newLast = container.GetAt(truncateIndex);
            smallStream.TopOfMainStreamCoordinate = newLast.worldChunkCoordinate;

            // Total flow is rebuilt as the sum of the kept sections' flows, so it matches the
            // shortened path.
            double totalFlow = 0;
            for (int i = 0; i <= truncateIndex; i++)
                totalFlow += container.GetAt(i).flow;
            smallStream.TotalFlow = totalFlow;

            // Cached conflicts refer to the old, longer path. They are dropped so the restart
            // computes them again, and the old influence is removed from chunk storage before that
            // restart.
            smallStream.ConflictingStreams = null;
            RemoveStreamFromChunks(smallStream);
            return ValidationResult.NeedsRestart;
        }

        // The stream is too short to survive truncation, so it is overridden instead of cut.
        OverrideByLargeStream(smallStream, conflictCoordinate, largeStreamDrainCoordinate);
        return ValidationResult.Completed;
    }

    /// <summary>
    /// Marks a small stream as overridden by a large-scale stream and withdraws it from the chunks.
    /// </summary>
    private void OverrideByLargeStream(
        StreamSystem<SmallChunkMapCoordinate> smallStream,
        SmallChunkMapCoordinate conflictCoordinate,
        LargeChunkMapCoordinate largeStreamDrainCoordinate)
    {
        smallStream.Validation.Status = StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.ByLargeScaleStream;
        smallStream.Validation.FirstOverriddenAt = conflictCoordinate;
        // The large drain coordinate is doubled on each axis to express it in small-chunk units,
        // for example large (3, -2) becomes small (6, -4).
        smallStream.Validation.DrainCoordinateOfOverridingChunk = new SmallChunkMapCoordinate(largeStreamDrainCoordinate.X * 2, largeStreamDrainCoordinate.Z * 2);
        smallStream.validationComplete = true;
        // Influence is removed from the chunks first. The drain chunk's back-reference is then
        // cleared only if it still names this stream.
        RemoveStreamFromChunks(smallStream);
        ClearDrainChunkStreamReference(smallStream);
    }
}
