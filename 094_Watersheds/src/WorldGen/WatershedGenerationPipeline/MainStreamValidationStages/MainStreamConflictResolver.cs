/*
 * Settles a clash between two main streams once the analyzer has found it. Through a validation
 * callback, it first checks whether the stronger rival still matters. If it does, the weaker
 * stream is either cut back to just before the rival's buffer zone or, when that would leave it
 * too short, marked as overridden. Truncation rewrites the weaker stream's top coordinate and
 * total flow, records a truncation event on both streams and clears the weaker stream's cached
 * conflicts so validation can restart. Every terminal outcome (too short, overridden) marks
 * validation complete, withdraws the stream's terrain influence from nearby chunks and clears its
 * drain-chunk reference.
 */
using System.Diagnostics;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.WatershedChunks;
using static Watersheds.Config.WatershedsConfigAccess;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.MainStreamValidationStages;

public abstract class MainStreamConflictResolver<TCoordinate, TStreamSystem, TStreamSection, TTruncationEvent, TMainStreamContainer>
    where TCoordinate : struct, IChunkCoordinate
{
    protected readonly WatershedGeneration watershedGeneration;
    protected readonly Stopwatch stopwatch;

    /// <summary>
    /// These analyzer calls are delegated so this resolver shares the analyzer's buffer rule and
    /// strength ordering.
    /// </summary>
    protected abstract bool AnalyzerDoStreamsConflict(TStreamSystem stream1, TStreamSystem stream2);
    protected abstract bool AnalyzerIsStreamStrongerThanConflict(TStreamSystem stream, TStreamSystem conflictingStream);
    protected abstract FindOrGenerateChunkResult FindOrGenerateChunk(TCoordinate coordinate, out WatershedChunk chunk);
    protected abstract bool AddStreamInfluence((int x, int z) chunkCoordinate, TCoordinate streamDrainCoordinate);
    protected abstract bool RemoveStreamInfluence((int x, int z) chunkCoordinate, TCoordinate streamDrainCoordinate);

    /// <summary>
    /// Builds the record stored on both streams after a truncation: source before and after,
    /// conflict location, both drains, flows and lengths.
    /// </summary>
    protected abstract TTruncationEvent CreateTruncationEvent(
        TCoordinate preTruncationSource,
        TCoordinate postTruncationSource,
        TCoordinate conflictCoord,
        TCoordinate strongerStreamDrain,
        TCoordinate weakerStreamDrain,
        double otherStreamFlow,
        double preTruncationFlow,
        double postTruncationFlow,
        int preTruncationLength,
        int postTruncationLength);

    protected abstract TCoordinate GetDrainCoordinate(TStreamSystem stream);
    protected abstract TCoordinate GetTopOfMainStreamCoordinate(TStreamSystem stream);
    protected abstract void SetTopOfMainStreamCoordinate(TStreamSystem stream, TCoordinate coordinate);
    protected abstract double GetTotalFlow(TStreamSystem stream);
    protected abstract void SetTotalFlow(TStreamSystem stream, double flow);
    protected abstract TMainStreamContainer GetMainStreamContainer(TStreamSystem stream);
    protected abstract IReadOnlyList<TCoordinate> GetOrderedCoordinates(TMainStreamContainer container);
    protected abstract int GetContainerCount(TMainStreamContainer container);
    protected abstract void TruncateContainerAt(TMainStreamContainer container, int index);
    protected abstract TStreamSection GetContainerAt(TMainStreamContainer container, int index);
    protected abstract TCoordinate GetSectionCoordinate(TStreamSection section);
    protected abstract double GetSectionFlow(TStreamSection section);
    protected abstract void AddReceivedTruncation(TStreamSystem stream, TTruncationEvent truncationEvent);
    protected abstract void AddCausedTruncation(TStreamSystem stream, TTruncationEvent truncationEvent);
    protected abstract bool GetValidationComplete(TStreamSystem stream);
    protected abstract void SetValidationComplete(TStreamSystem stream, bool value);
    protected abstract object GetValidationStatus(TStreamSystem stream);
    protected abstract void SetValidationStatus(TStreamSystem stream, object status);
    protected abstract void SetValidationFirstOverriddenAt(TStreamSystem stream, TCoordinate coordinate);
    protected abstract void SetValidationOverridingChunk(TStreamSystem stream, TCoordinate drainCoordinate, double totalFlow);
    protected abstract Dictionary<TStreamSystem, TCoordinate>? GetConflictingStreams(TStreamSystem stream);
    protected abstract void SetConflictingStreams(TStreamSystem stream, Dictionary<TStreamSystem, TCoordinate>? conflicts);
    /// <summary>
    /// Validation statuses are opaque objects; subclasses decide which values exist and which count
    /// as invalid.
    /// </summary>
    protected abstract bool IsStatusInvalid(object status);
    protected abstract object GetTooShortStatus();
    protected abstract object GetByLargerStreamStatus();
    protected abstract object GetByStrongerStreamChainSafeguardStatus();
    protected abstract void ClearDrainChunkStreamReference(TStreamSystem stream);

    protected MainStreamConflictResolver(WatershedGeneration watershedGeneration, Stopwatch stopwatch)
    {
        this.watershedGeneration = watershedGeneration;
        this.stopwatch = stopwatch;
    }

    public bool CheckIfStrongerBecomesIrrelevant(TStreamSystem conflictingStream, TStreamSystem streamToValidate, Func<TCoordinate, WatershedGeneration, TryCompleteStageResult> tryCompleteStage)
    {
        // Validates the conflicting stream first, so its status and main stream are final before
        // they are compared.
        var conflictingStreamValidateResult = tryCompleteStage(
            GetDrainCoordinate(conflictingStream), watershedGeneration);

        if (conflictingStreamValidateResult == TryCompleteStageResult.Failed)
        {
            throw new Exception("Conflicting stream was called for validation but was not validated.");
        }

        // A rival outside the generated area cannot block this stream.
        if (conflictingStreamValidateResult == TryCompleteStageResult.OutOfBounds)
        {
            // Can't validate it - not stronger from our perspective
            return true;
        }

        var conflictingStreamStatus = GetValidationStatus(conflictingStream);
        if (IsStatusInvalid(conflictingStreamStatus))
        {
            return true;
        }

        // The rival may have been truncated during its own validation, so the overlap is checked
        // again.
        if (!AnalyzerDoStreamsConflict(streamToValidate, conflictingStream))
        {
            return true;
        }

        if (AnalyzerIsStreamStrongerThanConflict(streamToValidate, conflictingStream))
        {
            return true;
        }

        // Returns false only when the rival is valid, still overlaps and is still stronger.
        return false;
    }

    public Small.ValidationResult TruncateOrOverrideStream(TStreamSystem strongerConflictingStream, TStreamSystem weakerStreamToValidate, TCoordinate conflictCoordinate)
    {
        // FindTruncationIndex returns the last valid index (conflicting index - 1)
        var truncationIndex = FindTruncationIndex(weakerStreamToValidate, strongerConflictingStream);
        // The minimum length comes from the scale of the conflict coordinate; any other coordinate
        // type throws.
        var minStreamLength = conflictCoordinate switch
        {
            LargeChunkMapCoordinate => LARGE_SCALE_MIN_STREAM_LENGTH,
            SmallChunkMapCoordinate => SMALL_SCALE_MIN_STREAM_LENGTH,
            _ => throw new Exception("Unimplemented coordinate scale used."),
        };

        // truncationIndex is the last valid index, so length is truncationIndex + 1
        if (truncationIndex + 1 >= minStreamLength)
        {
            RecalculateStreamAfterTruncation(weakerStreamToValidate, truncationIndex, strongerConflictingStream, conflictCoordinate);
            // The main stream just changed, so the cached conflict map is stale and must be
            // rebuilt on restart.
            SetConflictingStreams(weakerStreamToValidate, null);
            return Small.ValidationResult.NeedsRestart;
        }

        OverrideStream(weakerStreamToValidate, conflictCoordinate, strongerConflictingStream);
        return Small.ValidationResult.Completed;
    }

    private int FindTruncationIndex(TStreamSystem weakerStream, TStreamSystem strongerStream)
    {
        var strongerAffectedChunks = MainStreamConflictAnalyzer<TCoordinate, WatershedChunk, TStreamSystem, TMainStreamContainer>
            .GetAffectedChunks(GetOrderedCoordinates(GetMainStreamContainer(strongerStream)), STREAM_GENERATION_BUFFER_BETWEEN_STREAMS);

        var weakerStreamCoordinates = GetOrderedCoordinates(GetMainStreamContainer(weakerStream));

        // The limit comes from the runtime type of the stronger stream system; any other type
        // throws.
        var conflictingLimit = strongerStream switch
        {
            StreamSystem<LargeChunkMapCoordinate> => LARGE_SCALE_MIN_STREAM_LENGTH,
            StreamSystem<SmallChunkMapCoordinate> => SMALL_SCALE_MIN_STREAM_LENGTH,
            _ => throw new Exception("Unimplemented streamsystem scale used."),
        };

        // Scans from index 0 upward and stops at the first chunk inside the stronger stream's
        // buffer zone.
        for (var i = 0; i < weakerStreamCoordinates.Count; i++)
        {
            var coord = weakerStreamCoordinates[i];

            if (strongerAffectedChunks.Contains(coord))
            {
                var conflictingStreamTruncationIndex = i - 1;
                // If fewer chunks come before the clash than the minimum length, -1 is returned,
                // which the caller treats as too short.
                if (conflictingStreamTruncationIndex + 1 < conflictingLimit)
                {
                    return -1;
                }
                return conflictingStreamTruncationIndex;
            }
        }

        // Reaching this point means no chunk of the weaker stream lies in the buffer zone.
        throw new InvalidOperationException(
            $"No intersection found between weaker stream (drain: {GetDrainCoordinate(weakerStream)}) " +
            $"and stronger stream's buffer zone (drain: {GetDrainCoordinate(strongerStream)}). " +
            $"This indicates FindTruncationIndex was called when streams don't actually conflict.");
    }

    // Recalculate top coordinate and total flow from the truncated stream
    private void RecalculateStreamAfterTruncation(TStreamSystem weakerStreamToRecalculate, int truncateAtIndex, TStreamSystem causingStream, TCoordinate conflictCoord)
    {
        var conflictingStreamDrainCoordinate = GetDrainCoordinate(causingStream);
        var conflictingStreamFlow = GetTotalFlow(causingStream);

        var mainStreamContainer = GetMainStreamContainer(weakerStreamToRecalculate);

        // The pre-truncation values are read before the container is changed, because the
        // truncation event needs them.
        var preTruncationLength = GetContainerCount(mainStreamContainer);
        var preTruncationFlow = GetTotalFlow(weakerStreamToRecalculate);
        var preTruncationTopCoord = GetTopOfMainStreamCoordinate(weakerStreamToRecalculate);

        TruncateContainerAt(mainStreamContainer, truncateAtIndex);

        // The section at the truncation index becomes the new top of the main stream.
        var newTopSection = GetContainerAt(mainStreamContainer, truncateAtIndex);
        var postTruncationSourceCoord = GetSectionCoordinate(newTopSection);
        SetTopOfMainStreamCoordinate(weakerStreamToRecalculate, postTruncationSourceCoord);

        var newTotalFlow = 0.0;
        // Example: section flows 2, 3, 4 and 5 truncated at index 1 give a new total flow of 2 + 3
        // = 5.
        for (var i = 0; i <= truncateAtIndex; i++)
        {
            var section = GetContainerAt(mainStreamContainer, i);
            newTotalFlow += GetSectionFlow(section);
        }
        SetTotalFlow(weakerStreamToRecalculate, newTotalFlow);

        var postTruncationLength = truncateAtIndex + 1;
        var truncationEvent = CreateTruncationEvent(
            preTruncationTopCoord,
            postTruncationSourceCoord,
            conflictCoord,
            conflictingStreamDrainCoordinate,
            GetDrainCoordinate(weakerStreamToRecalculate),
            conflictingStreamFlow,
            preTruncationFlow,
            newTotalFlow,
            preTruncationLength,
            postTruncationLength);

        AddReceivedTruncation(weakerStreamToRecalculate, truncationEvent);
        AddCausedTruncation(causingStream, truncationEvent);

        // This runs after truncation, so the influence zone is built from the coordinates that
        // were kept.
        RemoveStreamFromChunks(weakerStreamToRecalculate);
    }

    /// <summary>
    /// Matches the markAsTooShort callback that the analyzer expects.
    /// </summary>
    public void MarkAsTooShort(TStreamSystem stream)
    {
        SetValidationStatus(stream, GetTooShortStatus());
        SetValidationComplete(stream, true);
        RemoveStreamFromChunks(stream);
        ClearDrainChunkStreamReference(stream);
    }

    public void OverrideStream(TStreamSystem streamToOverride, TCoordinate? conflictCoordinate = default, TStreamSystem? strongerStream = default)
    {
        // Without a conflict coordinate, the first-overridden location is left unset.
        if (conflictCoordinate != null)
        {
            // No lock needed: only the weaker stream sets FirstOverriddenAt when it gets overridden
            SetValidationFirstOverriddenAt(streamToOverride, conflictCoordinate.Value);
        }

        // With no stronger stream given, the override is attributed to the chain-depth safeguard.
        if (!EqualityComparer<TStreamSystem>.Default.Equals(strongerStream, default))
        {
            // Overridden by direct stronger stream
            SetValidationStatus(streamToOverride, GetByLargerStreamStatus());
            SetValidationOverridingChunk(streamToOverride, GetDrainCoordinate(strongerStream), GetTotalFlow(strongerStream));
        }
        else
        {
            // Overridden by the stronger stream chain safeguard
            SetValidationStatus(streamToOverride, GetByStrongerStreamChainSafeguardStatus());
        }

        SetValidationComplete(streamToOverride, true);
        RemoveStreamFromChunks(streamToOverride);
        ClearDrainChunkStreamReference(streamToOverride);
    }

    public void RemoveStreamFromChunks(TStreamSystem streamToRemove)
    {
        // Uses the terrain-influence radius, not the conflict buffer radius, so the cleared zone
        // can differ from the zone used for conflict detection.
        var affectedChunks = MainStreamConflictAnalyzer<TCoordinate, WatershedChunk, TStreamSystem, TMainStreamContainer>
            .GetAffectedChunks(GetOrderedCoordinates(GetMainStreamContainer(streamToRemove)), STREAM_TERRAIN_INFLUENCE_RADIUS);

        foreach (var coord in affectedChunks)
        {
            // Influence is removed by drain coordinate; the result of each removal is ignored.
            RemoveStreamInfluence((coord.X, coord.Z), GetDrainCoordinate(streamToRemove));
        }
    }
}
